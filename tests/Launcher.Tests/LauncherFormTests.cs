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
		internal static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		[Fact]
		public void MainFormComesUpFromItsSettingsAndLocalizationFiles()
		{
			GameInstallationRegistry.Init();
			using (cMain main = new cMain())
			{
				Assert.False(Field<bool>(main, "m_bIsErrorInitialize"));
				Assert.Equal("http://127.0.0.1:8080/Patches.xml", cPatcherSettings.PatchURL);
				Assert.Equal(new[] { "ENGLISH", "RUSSIAN" }, new[] { cLocalization.GetLanguage(0), cLocalization.GetLanguage(1) });
				Assert.NotNull(cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				// The only region is taken without asking.
				Assert.Equal("NA", cPatcherSettings.CurrentRegion.ShortName);
				Assert.False(RegionSelection.ErrorUserSelectionRequired);
			}
		}

		[Fact]
		public void LanguageChangeReloadsTheTextsAndTheNextStartKeepsIt()
		{
			GameInstallationRegistry.Init();
			try
			{
				using (cMain main = new cMain())
				{
					main.RuntimeLanguageChange("Russian");
					Assert.Equal("Готово", cLocalizationTable.Done);
					Assert.Equal("Russian", GameInstallationRegistry.GetRegistryLanguage("English"));
				}
				using (cMain next = new cMain())
				{
					Assert.Equal("Russian", cPatcherSettings.Language.ToString());
					Assert.Equal("Проверка", cLocalizationTable.Scanning);
				}
			}
			finally
			{
				GameInstallationRegistry.SetRegistryLanguage("English", "English");
			}
		}
	}
}
