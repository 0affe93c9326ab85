/*
 * Tests the client pass's third-party installer step. Each test publishes a newer Client version
 * whose TPI folder holds the sample installer, its setup program and TPI.XML. It then runs a pass
 * and checks the messages, the setup.log the setup writes in the game folder, and the launcher
 * log. Environment variables SAMPLE_SETUP_EXIT and SAMPLE_INSTALLER_REFUSE steer the sample's exit
 * code and refusal, and they are cleared in finally. Update answers the reboot message box from
 * another thread by clicking a named button.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// The third-party installers of the client patch's TPI folder, as cPatcher.ClientUpdate runs
	/// them through ThirdParyInstallerManager, with the tests' sample installer and setup.
	/// </summary>
	public class TpiTests
	{
		/// <summary>
		/// Starts at 2 because PatchRig already publishes 1.0.0.1. Each Publish takes the next
		/// number, so every call is newer than what the game holds. The field is static, so the
		/// count continues across tests and rigs.
		/// </summary>
		private static int s_nVersion = 2;

		/// <summary>
		/// Publishes the next client version with the sample installer in TPI (and the TPI.XML
		/// given), and clears what earlier runs left: the installed mark and a pending reboot.
		/// </summary>
		private static void Publish(PatchRig rig, string tpiXml = null)
		{
			Directory.CreateDirectory(Path.Combine(rig.Source, "TPI"));
			foreach (string file in new[] { "SampleInstaller.dll", "SampleSetup.exe", "TPI.XML" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(rig.Source, "TPI", file), true);
			if (tpiXml != null)
				File.WriteAllText(Path.Combine(rig.Source, "TPI", "TPI.XML"), tpiXml);
			// The TPI folder is published along with the three game folders.
			PatchServer.Program.Build(rig.Source, rig.Server, "Client", "1.0.0." + s_nVersion++, new[] { "Binaries", "STFUGame", "Engine", "TPI" });
			// Earlier runs' traces are cleared: setup.log, the installed-version value, and
			// cReboot's private m_Info, which is replaced with a fresh cInfo so no reboot is left
			// pending.
			File.Delete(rig.GameFile("TPI/setup.log"));
			GameInstallationRegistry.SetRegistryValue("Sample Runtime", "");
			Type info = typeof(cReboot).GetNestedType("cInfo", BindingFlags.NonPublic);
			typeof(cReboot).GetField("m_Info", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(info));
		}

		/// <summary>
		/// The client pass, answering the reboot box with the button given.
		/// </summary>
		private static string Update(PatchRig rig, DialogResult button)
		{
			string status = null;
			// The handler is registered before the pass. It clicks the button whose text, with &
			// mnemonics removed, equals the DialogResult name; for example, "&No" matches No.
			BugReportTests.WhenShown<Form>(box => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button.ToString()).PerformClick(), "ZALTALIA Launcher");
			// The pass runs on a separate thread while the box is answered; status holds its
			// completion result once that returns.
			BugReportTests.OnOwnThread(() => status = rig.Update());
			return status;
		}

		[Fact]
		public void AnInstallerNotInstalledRunsItsSetupAndItsResultIsLogged()
		{
			using (PatchRig rig = new PatchRig())
			{
				try
				{
					Publish(rig);
					int start = PatchTests.LogText().Length;
					Assert.Equal("", rig.Update());
					// The message pads Installing to 16 characters before the installer name.
					Assert.True(rig.Said(string.Format("{0,-16} {1}", cLocalizationTable.Installing, "Sample Runtime.")));
					// setup.log shows the setup ran with the quiet, no-restart arguments.
					Assert.Equal("/quiet /norestart", File.ReadAllText(rig.GameFile("TPI/setup.log")));
					Assert.Contains("Sample Runtime:1.0 install complete.", PatchTests.LogText().Substring(start));

					// Exit code 43 still logs "install complete", followed by the failure and its
					// code.
					Environment.SetEnvironmentVariable("SAMPLE_SETUP_EXIT", "43");
					Publish(rig);
					start = PatchTests.LogText().Length;
					Assert.Equal("", rig.Update());
					Assert.Contains("Sample Runtime:1.0 install complete. but failed ErrorCode:43", PatchTests.LogText().Substring(start));
				}
				finally
				{
					Environment.SetEnvironmentVariable("SAMPLE_SETUP_EXIT", null);
				}
			}
		}

		[Fact]
		public void ARestartOrAPendingRebootAsksToRebootLaterOrNow()
		{
			using (PatchRig rig = new PatchRig())
			{
				try
				{
					// Exit code 1 leads to the reboot prompt. Answering No gives reboot_later, and
					// cReboot keeps the installer's name and version.
					Environment.SetEnvironmentVariable("SAMPLE_SETUP_EXIT", "1");
					Publish(rig);
					Assert.Equal("reboot_later", Update(rig, DialogResult.No));
					Assert.True(rig.Said(cLocalizationTable.ARebootIsRequiredInOrderToContinue));
					string name, version;
					cReboot.GetInfo(out name, out version);
					Assert.Equal("Sample Runtime 1.0", name + " " + version);
					using (cMain main = new cMain())
					{
						// reboot_later as the client result leaves Start disabled.
						typeof(cMain).GetMethod("GUIMessageHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED, "reboot_later" });
						Assert.False(LauncherFormTests.Field<Button>(main, "btnStart").Enabled);
					}

					Environment.SetEnvironmentVariable("SAMPLE_SETUP_EXIT", null);
					// A "pending reboot" refusal asks for a reboot without running setup, so there
					// is no setup.log. Answering Yes gives reboot_now.
					Environment.SetEnvironmentVariable("SAMPLE_INSTALLER_REFUSE", "pending reboot");
					Publish(rig);
					int start = PatchTests.LogText().Length;
					Assert.Equal("reboot_now", Update(rig, DialogResult.Yes));
					Assert.False(File.Exists(rig.GameFile("TPI/setup.log")));
					// The restart request cannot run here; it is logged.
					Assert.Contains("WARNING: System.ComponentModel.Win32Exception", PatchTests.LogText().Substring(start));

					// Yes in a box that is no reboot prompt only answers it.
					start = PatchTests.LogText().Length;
					BugReportTests.WhenShown<Form>(box => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Yes").PerformClick(), "ZALTALIA Launcher");
					BugReportTests.OnOwnThread(() => cMessageBoxEx.Show("Continue?", cMessageBoxEx.etID_BUTTON_TYPE.YesNoCancel, MessageBoxIcon.Question));
					// Only text logged since start is checked: no restart attempt was logged for
					// this box.
					Assert.DoesNotContain("Win32Exception", PatchTests.LogText().Substring(start));
				}
				finally
				{
					Environment.SetEnvironmentVariable("SAMPLE_SETUP_EXIT", null);
					Environment.SetEnvironmentVariable("SAMPLE_INSTALLER_REFUSE", null);
				}
			}
		}

		[Fact]
		public void SkippedInstallersAndDeploymentErrorsAreLoggedAndThePassEnds()
		{
			using (PatchRig rig = new PatchRig())
			{
				try
				{
					Publish(rig);
					// With the installed-version value at 1.0, the installer counts as installed
					// and is skipped.
					GameInstallationRegistry.SetRegistryValue("Sample Runtime", "1.0");
					int start = PatchTests.LogText().Length;
					Assert.Equal("", rig.Update());
					Assert.Contains("Sample Runtime:1.0 already installed.", PatchTests.LogText().Substring(start));

					// Any other refusal reason is logged after the name and version, and setup
					// does not run.
					Environment.SetEnvironmentVariable("SAMPLE_INSTALLER_REFUSE", "needs a newer system");
					Publish(rig);
					start = PatchTests.LogText().Length;
					Assert.Equal("", rig.Update());
					Assert.Contains("Sample Runtime:1.0 needs a newer system.", PatchTests.LogText().Substring(start));
					Assert.False(File.Exists(rig.GameFile("TPI/setup.log")));

					string tpiXml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TPI.XML"));
					// TPI.XML now names a file that is not the installer library; the resulting
					// error is logged and the pass still completes empty.
					Publish(rig, tpiXml.Replace("SampleInstaller.dll", "SampleSetup.pdb"));
					start = PatchTests.LogText().Length;
					Assert.Equal("", rig.Update());
					Assert.Contains("third party libraries error", PatchTests.LogText().Substring(start));

					// An extra Vendor element inserted before Name makes TPI.XML rejected as bad
					// format.
					Publish(rig, tpiXml.Replace("<Name>", "<Vendor>Sample</Vendor><Name>"));
					start = PatchTests.LogText().Length;
					Assert.Equal("", rig.Update());
					Assert.Contains("Bad TPI.XML format.", PatchTests.LogText().Substring(start));
				}
				finally
				{
					Environment.SetEnvironmentVariable("SAMPLE_INSTALLER_REFUSE", null);
				}
			}
		}
	}
}
