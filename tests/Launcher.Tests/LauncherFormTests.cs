/*
 * Checks how cMain comes up and how its settings round-trip. Building cMain loads settings,
 * localization, skin and region. Saving and reloading the environment XML keeps region selection
 * off. Language codes map to the longest enum code they contain. A runtime language change is
 * stored in the installation entry and picked up by the next cMain. These tests and those in the
 * other classes set shared static state such as cPatcherSettings and the installation entry, so
 * parallel test runs are turned off for the whole assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
	/// <summary>
	/// The main window as Program starts it: settings, localization, skin, language and region.
	/// </summary>
	public class LauncherFormTests
	{
		/// <summary>
		/// Reads a non-public instance field through reflection and casts it to T. Only fields
		/// declared on the object's runtime type are searched. For a name that is not found,
		/// GetField returns null and the GetValue call then throws.
		/// </summary>
		internal static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		[Fact]
		public void MainFormComesUpFromItsSettingsAndLocalizationFiles()
		{
			// Init sets up the installation entry before cMain is built; a later test shows a new
			// cMain reading the stored language from it.
			GameInstallationRegistry.Init();
			using (cMain main = new cMain())
			{
				// False means cMain's constructor recorded no initialization error; the flag is
				// private, so it is read through Field.
				Assert.False(Field<bool>(main, "m_bIsErrorInitialize"));
				Assert.Equal("http://127.0.0.1:8080/Patches.xml", cPatcherSettings.PatchURL);
				Assert.Equal(new[] { "ENGLISH", "RUSSIAN" }, new[] { cLocalization.GetLanguage(0), cLocalization.GetLanguage(1) });
				Assert.NotNull(cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				// The only region is taken without asking.
				Assert.Equal("NA", cPatcherSettings.CurrentRegion.ShortName);
				Assert.False(RegionSelection.ErrorUserSelectionRequired);

				// The window's button places are saved with a language's new localization file.
				string folder = Path.Combine(cGlobals.APPLICATION_DIRECTORY, "SavedLocalization");
				// Save writes into SavedLocalization under the application directory, one
				// subfolder per language, using the file name GetLocalizationFileName gives. The
				// folder is deleted afterwards so later runs start without it.
				cUISettings.Save("SavedLocalization", "English");
				Assert.Contains("StartButtonX", File.ReadAllText(Path.Combine(folder, "English", cLocalization.GetLocalizationFileName("English"))));
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void RegionSelectionTurnedOffStaysOffOnceTheEnvironmentIsSavedAndRead()
		{
			string file = Path.GetTempFileName();
			try
			{
				// The flag is saved as false and then set to true, so only LoadEnvironment can
				// bring it back to false.
				cPatcherSettings.m_bRegionSelectionEnabled = false;
				Assert.True(cPatcherSettings.SaveEnvironment(file));
				cPatcherSettings.m_bRegionSelectionEnabled = true;
				Dictionary<string, cGlobals.sFunctor> dictionary = new Dictionary<string, cGlobals.sFunctor>();
				// The dictionary maps the EnvironmentSettings key to LoadEnvironment, which
				// LoadXml calls while reading the saved file.
				dictionary["EnvironmentSettings"] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(cPatcherSettings.LoadEnvironment));
				cGlobals.LoadXml(file, ref dictionary);
				Assert.False(cPatcherSettings.m_bRegionSelectionEnabled);
			}
			finally
			{
				// The flag is static, so it is reset to true in finally even when an assertion
				// fails.
				cPatcherSettings.m_bRegionSelectionEnabled = true;
				File.Delete(file);
			}
		}

		[Fact]
		public void ALanguageCodeReadsAsTheLongestCodeItHolds()
		{
			cLanguageIdentifier.etPrimeLangISO iso;
			// "fil" matches the three-letter member whole, while "en-US" gives _en because no
			// member covers the full regional code.
			Assert.True(cLanguageIdentifier.Convert("fil", out iso));
			Assert.Equal(cLanguageIdentifier.etPrimeLangISO._fil, iso);
			Assert.True(cLanguageIdentifier.Convert("en-US", out iso));
			Assert.Equal(cLanguageIdentifier.etPrimeLangISO._en, iso);
		}

		[Fact]
		public void LanguageChangeReloadsTheTextsAndTheNextStartKeepsIt()
		{
			GameInstallationRegistry.Init();
			try
			{
				using (cMain main = new cMain())
				{
					// The change reloads cLocalizationTable at once and writes the choice into the
					// installation entry, which is read back next.
					main.RuntimeLanguageChange("Russian");
					Assert.Equal("Готово", cLocalizationTable.Done);
					Assert.Equal("Russian", GameInstallationRegistry.GetRegistryLanguage("English"));
				}
				// A second cMain reads the stored language, so its texts are Russian without
				// another change.
				using (cMain next = new cMain())
				{
					Assert.Equal("Russian", cPatcherSettings.Language.ToString());
					Assert.Equal("Проверка", cLocalizationTable.Scanning);
				}
			}
			finally
			{
				// The stored language is set back to English so later tests start from it.
				GameInstallationRegistry.SetRegistryLanguage("English", "English");
			}
		}
	}
}
