/*
 * Runs the main window's Start button handler through reflection and checks what follows. With a
 * background patch, the game starts with its command line, the window minimises, and the
 * background download resumes after the game exits. A missing executable leads to the error state,
 * and a game running from this folder makes the launcher exit before its window. The tests copy a
 * program into Binaries/Win64 under GetParentDir, then remove it and reset the settings they
 * changed in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// Start, as the main window's button runs it, with the stand-in game in the game folder.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void StartWithABackgroundPatchRunsTheGameMinimisedAndResumesTheDownloadWhenItExits()
		{
			GameInstallationRegistry.Init();
			string game = cGlobals.GetParentDir();
			string exe = Path.Combine(game, "Binaries", "Win64", "STFU.exe");
			// The copied program writes its arguments to commandline.txt beside itself, which the
			// test reads back.
			string commandLine = Path.Combine(game, "Binaries", "Win64", "commandline.txt");
			string clientConfig = Path.Combine(game, "Binaries", "client.config");
			FieldInfo user = typeof(Program).GetField("s_sArcUsername", BindingFlags.NonPublic | BindingFlags.Static);
			Directory.CreateDirectory(Path.GetDirectoryName(exe));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "STFU.exe"), exe, true);
			File.Delete(commandLine);
			// client.config adds -windowed, which leads the command line asserted below.
			File.WriteAllText(clientConfig, "<Launcher><Settings OverrideParams=\"-windowed\" /></Launcher>");
			// The private static user name is set so the account argument appears in the command
			// line.
			user.SetValue(null, "tester");
			try
			{
				using (cMain main = new cMain())
				{
					main.Patcher.Init(null, game);
					// The region's environment file is in place, so Start does not warn.
					RegionSelection.EnvironmentGameTempPathsPerRegion[RegionSelection.PlayerChoices[0]] = Path.GetTempFileName();
					RegionSelection.EnvironmentGameCopyTargetPath = Path.Combine(game, "STFUGame", "Config", "EnvironmentGame.ini");
					RegionSelection.CopyEnvironmentGameForRegionInToPlace(RegionSelection.PlayerChoices[0]);
					// A background download is marked available with its event unset, so the test
					// can see Start set it.
					main.Patcher.IsBGDownloadAvailable = true;
					main.Patcher.m_StartBackgroundDownload = new ManualResetEvent(false);

					// The click handler is called directly with a null sender.
					typeof(cMain).GetMethod("btnStart_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });

					Assert.Equal(FormWindowState.Minimized, main.WindowState);
					Assert.Equal(etLauncherProgressionState.LAUCHINGGAME, cGlobals.eLauncherProgressionState);
					Assert.True(main.Patcher.m_bIsBlockRepairAfterClientLaunch);
					// The event is set once the game exits and the background download resumes;
					// the wait gives up after 30 s.
					Assert.True(main.Patcher.m_StartBackgroundDownload.WaitOne(30000));
					Assert.Equal(etApplicationState.RUNNING, cGlobals.eApplicationState);
					// The client.config override comes first, then the language and the account
					// name.
					Assert.Equal("-windowed -language=INT -ArcAccountName=tester", File.ReadAllText(commandLine).Trim());
					Assert.Equal("GAMESTART", GameInstallationRegistry.GetSharedRegistryValue("Launcher Status"));
				}
			}
			finally
			{
				user.SetValue(null, "");
				// An empty override is written and reloaded before the file is deleted, so the
				// static client settings do not keep -windowed for later tests.
				File.WriteAllText(clientConfig, "<Launcher><Settings OverrideParams=\"\" /></Launcher>");
				cClientSettings.LoadGameClientExecutePath();
				File.Delete(clientConfig);
				File.Delete(exe);
			}
		}

		[Fact]
		public void StartWithoutAGameExecutableSaysFileNotFoundAndStaysInTheErrorState()
		{
			GameInstallationRegistry.Init();
			using (cMain main = new cMain())
			{
				main.Patcher.Init(null, cGlobals.GetParentDir());
				RegionSelection.EnvironmentGameTempPathsPerRegion[RegionSelection.PlayerChoices[0]] = Path.GetTempFileName();
				// The environment copy goes to the temp folder, so the game folder stays without
				// it.
				RegionSelection.EnvironmentGameCopyTargetPath = Path.Combine(Path.GetTempPath(), "EnvironmentGame.ini");
				RegionSelection.CopyEnvironmentGameForRegionInToPlace(RegionSelection.PlayerChoices[0]);

				typeof(cMain).GetMethod("btnStart_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });

				// The status label starts with FileNotFound and a space, and Start stays disabled.
				Assert.StartsWith(cLocalizationTable.FileNotFound + " ", LauncherFormTests.Field<Label>(main, "lblStatus").Text);
				Assert.False(LauncherFormTests.Field<Button>(main, "btnStart").Enabled);
				Assert.Equal(etLauncherProgressionState.PATCHERROR, cGlobals.eLauncherProgressionState);
			}
		}

		/// <summary>
		/// Mono names a managed program's process "mono", so the stand-in game cannot be found by
		/// its name; a native program copied as the game executable stands in for a running game.
		/// </summary>
		[Fact]
		public void RunningGameFromThisFolderEndsTheLauncherBeforeItsWindow()
		{
			string exe = Path.Combine(cGlobals.GetParentDir(), "Binaries", "Win64", "STFU.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(exe));
			// A native program copied as the game executable keeps running for 30 seconds under
			// the game's name.
			File.Copy("/bin/sleep", exe, true);
			using (Process game = Process.Start(exe, "30"))
			{
				try
				{
					Thread main = new Thread(() => Program.Main(new string[0]));
					// Main runs on an STA thread because it starts Windows Forms. It must return
					// within 30 s and log why it exited.
					main.SetApartmentState(ApartmentState.STA);
					main.Start();
					Assert.True(main.Join(30000));
					Assert.Contains("Exit: Prevent Launcher patch when 'STFU.exe' running.", PatchTests.LogText());
				}
				finally
				{
					// The game process is killed and awaited before its file can be deleted.
					game.Kill();
					game.WaitForExit();
					File.Delete(exe);
				}
			}
		}
	}
}
