/*
 * Runs cPatcher's launcher, client and background passes and the -patchtest command line against
 * the server each PatchRig starts. Each test changes game files or server packages, runs passes
 * through the rig, and checks the completion message, the game folder, cStats counters and the
 * status messages sent. A clean pass completes with an empty string, a failed one with "error",
 * and other outcomes with their own word, such as "repair" or "restart_start". LogText lets the
 * patchtest tests check only what a run appended to the launcher log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// The patch passes through cPatcher and cDownloader against the stand-in patch server.
	/// </summary>
	public class PatchTests
	{
		[Fact]
		public void ClientUpdateFetchesChangedAndMissingFilesOnceAndSkipsIgnored()
		{
			using (PatchRig rig = new PatchRig())
			{
				// One file is changed, one removed, and two given local content; the pass must
				// restore the first two and keep the last two.
				File.WriteAllText(rig.GameFile("Binaries/readme.txt"), "old readme");
				File.Delete(rig.GameFile("Engine/Config/BaseEngine.ini"));
				File.WriteAllText(rig.GameFile("Binaries/dxdiag.txt"), "local copy");
				File.WriteAllText(rig.GameFile("STFUGame/Config/Account/Account.ini"), "local copy");

				Assert.Equal("", rig.Update());
				Assert.Equal("sample readme", File.ReadAllText(rig.GameFile("Binaries/readme.txt")));
				Assert.Equal("[Engine]", File.ReadAllText(rig.GameFile("Engine/Config/BaseEngine.ini")));
				Assert.Equal("local copy", File.ReadAllText(rig.GameFile("Binaries/dxdiag.txt")));
				Assert.Equal("local copy", File.ReadAllText(rig.GameFile("STFUGame/Config/Account/Account.ini")));
				Assert.Equal("[Environment]", File.ReadAllText(rig.GameFile("STFUGame/Config/EnvironmentGame.ini")));
				Assert.True(File.Exists(rig.GameFile("STFUGame/Content/Armas/ArmasLink.dat")));
				Assert.True(File.Exists(rig.GameFile("ClientFiles.xml")));
				Assert.True(rig.Said(cLocalizationTable.Scanning));
				// FILE_PATCHED is 2: the changed readme and the missing BaseEngine.ini. The two
				// kept files are not counted.
				Assert.Equal("2", cStats.GetStats("Client").m_dicOverall[cStats.etOverall.FILE_PATCHED]);
				Assert.Equal(etLauncherProgressionState.PATCHINGCOMPLETE, cGlobals.eLauncherProgressionState);

				// Stats are reset so the second pass counts on its own; with nothing changed, no
				// file requires a patch.
				cStats.CreatePatcherStats();
				Assert.Equal("", rig.Update());
				Assert.Equal("0", cStats.GetStats("Client").m_dicOverall[cStats.etOverall.FILE_REQUIRED_PATCH]);
			}
		}

		[Fact]
		public void TheMainWindowRecordsAPassAsSuccessfulBeforeStartingTheNext()
		{
			// cMain is built before the rig, so the rig's settings overwrite what the window's
			// startup loaded.
			using (cMain main = new cMain())
			using (PatchRig rig = new PatchRig())
			{
				File.Delete(rig.GameFile("Binaries/readme.txt"));
				// After SetNoThread, the GUIMessageHandler call below must have finished both
				// passes by the time Invoke returns, as the assertions after it need.
				main.SetNoThread();
				// The patcher is joined to the window's own status handler, as the window does,
				// but with the rig's game folder.
				main.Patcher.Init(main.StatusMessageHandler, rig.Game);
				// The launcher-start code begins the chain. With one deleted file, FILE_PATCHED is
				// 1 and both passes are marked successful.
				typeof(cMain).GetMethod("GUIMessageHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { etStatusCode.STATUS_PATCHER_UPDATE_START, "" });
				Assert.Equal("1", cStats.GetStats("Client").m_dicOverall[cStats.etOverall.FILE_PATCHED]);
				Assert.Equal("TRUE", cStats.GetStats("Launcher").m_dicOverall[cStats.etOverall.PATCH_SUCCESS]);
				Assert.Equal("TRUE", cStats.GetStats("Client").m_dicOverall[cStats.etOverall.PATCH_SUCCESS]);
			}
		}

		[Fact]
		public void ManifestWithAForeignSignatureIsDeletedAndStopsThePass()
		{
			using (PatchRig rig = new PatchRig())
			{
				// A signature not made with the publishing key replaces the server's, so the
				// downloaded manifest must fail the check.
				File.WriteAllBytes(Path.Combine(rig.Server, "Client1.0.0.1.xml.zip.sig"), new byte[256]);
				Assert.Equal("error", rig.Update());
				Assert.True(rig.Said(cLocalizationTable.ClientManifestSignatureIsInvalid));
				// The manifest zip whose signature failed is removed from downloads.
				Assert.False(File.Exists(rig.GameFile("downloads/Client1.0.0.1.xml.zip")));
			}
		}

		[Fact]
		public void ManifestOfAnotherVersionIsRefused()
		{
			using (PatchRig rig = new PatchRig())
			{
				// Patches.xml now asks for Client 1.0.0.2.
				File.WriteAllText(Path.Combine(rig.Server, "Patches.xml"), "<Patches><Patch Name=\"Launcher\" Version=\"1.0.0.1\"/><Patch Name=\"Client\" Version=\"1.0.0.2\"/></Patches>");
				// A validly signed manifest named 1.0.0.2 that says 1.0.0.1 inside.
				string dir = Path.Combine(rig.Root, "v2");
				new FastZip().ExtractZip(Path.Combine(rig.Server, "Client1.0.0.1.xml.zip"), dir, null);
				File.Move(Path.Combine(dir, "Client1.0.0.1.xml"), Path.Combine(dir, "Client1.0.0.2.xml"));
				string zip = Path.Combine(rig.Server, "Client1.0.0.2.xml.zip");
				new FastZip().CreateZip(zip, dir, false, null);
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					// The test private key signs the new zip with SHA256, so the signature check
					// passes and only the version inside can fail.
					rsa.FromXmlString(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "private-key.xml")));
					File.WriteAllBytes(zip + ".sig", rsa.SignData(File.ReadAllBytes(zip), "SHA256"));
				}
				Assert.Equal("error", rig.Update());
				Assert.True(rig.Said(cLocalizationTable.ClientManifestVersionIsInvalid));
			}
		}

		[Fact]
		public void DownloadWithAWrongMD5IsRefused()
		{
			using (PatchRig rig = new PatchRig())
			{
				File.Delete(rig.GameFile("Binaries/readme.txt"));
				string zip = Path.Combine(rig.Server, "Client1.0.0.1", "Binaries", "readme.txt.zip");
				// Appending bytes changes the package's hash while the manifest keeps the old MD5,
				// so the download fails the check.
				File.AppendAllText(zip, "tail");
				// A file that another reader holds open still hashes.
				using (new FileStream(zip, FileMode.Open, FileAccess.Read, FileShare.Read))
					Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(zip))).Replace("-", ""), cGlobals.GetMD5HashFromFile(zip), true);
				Assert.Equal("error", rig.Update());
				Assert.True(rig.Said(cLocalizationTable.CheckFailed));
				// A download that failed its check is not installed, so the deleted file stays
				// missing.
				Assert.False(File.Exists(rig.GameFile("Binaries/readme.txt")));
			}
		}

		[Fact]
		public void UnreachableServerEndsInDoneWithTheOfflineNote()
		{
			using (PatchRig rig = new PatchRig())
			{
				// No patch server answers at this URL; the pass still completes with an empty
				// string. IsPatchServerOffline then holds the offline note as " <note>".
				cPatcherSettings.PatchURL = "http://127.0.0.1:9/Patches.xml";
				Assert.Equal("", rig.Update());
				Assert.Equal(" <" + cLocalizationTable.PatchServerISOffline + ">", cMain.IsPatchServerOffline);
				// No manifest list is left in downloads after the failed request.
				Assert.False(File.Exists(rig.GameFile("downloads/Patches.xml")));
			}
		}

		[Fact]
		public void RepairRescansRestoresDamagedFilesAndDropsUnlistedPackages()
		{
			using (PatchRig rig = new PatchRig())
			{
				Assert.Equal("", rig.Update());
				// The new text has the same length as the original, and the write time is copied
				// from an untouched file. Only a rescan of file contents can find the change.
				File.WriteAllText(rig.GameFile("Binaries/readme.txt"), "SAMPLE README");
				File.SetLastWriteTimeUtc(rig.GameFile("Binaries/readme.txt"), File.GetLastWriteTimeUtc(rig.GameFile("Binaries/Win64/STFU.dat")));
				// Old.upk is not listed in the manifest, so repair deletes it.
				Directory.CreateDirectory(rig.GameFile("Engine/Content"));
				File.WriteAllText(rig.GameFile("Engine/Content/Old.upk"), "old package");

				// "repair" goes to both passes, and the client pass returns it.
				Assert.Equal("repair", rig.Update("repair"));
				Assert.Equal("sample readme", File.ReadAllText(rig.GameFile("Binaries/readme.txt")));
				Assert.False(File.Exists(rig.GameFile("Engine/Content/Old.upk")));
			}
		}

		[Fact]
		public void NewerCrashDumpRequestsOneRepair()
		{
			using (PatchRig rig = new PatchRig())
			{
				GameInstallationRegistry.Init();
				GameInstallationRegistry.SetRegistryLanguage("English", "English");
				// The repair date is a day back and the crash dump a minute back. The dump is
				// newer, so the first pass returns request_repair; the next returns empty, so only
				// one repair is requested.
				GameInstallationRegistry.SetRegistryValue("Repair Date", DateTime.Now.AddDays(-1).ToString("o"));
				Directory.CreateDirectory(rig.GameFile("Saved/Logs"));
				File.WriteAllText(rig.GameFile("Saved/Logs/Crash-" + DateTime.Now.AddMinutes(-1).ToString("yyyy.MM.dd-HH.mm.ss") + ".dmp"), "dump");
				Assert.Equal("request_repair", rig.Update());
				Assert.Equal("", rig.Update());
			}
		}

		[Fact]
		public void BackgroundPatchWaitsForItsSignalAndFeedsTheNextClientVersion()
		{
			using (PatchRig rig = new PatchRig())
			{
				rig.Write("Binaries/readme.txt", "readme 2");
				PatchServer.Program.Build(rig.Source, rig.Server, "Background", "1.0.0.2", new[] { "Binaries", "STFUGame", "Engine" });
				Assert.Equal("", rig.Update());

				string result = null;
				// The background pass blocks until m_StartBackgroundDownload is set, so it runs on
				// its own thread. This thread polls for an "available" message up to 200 × 50 ms =
				// 10 s.
				Thread pass = new Thread(() => result = rig.Pass(rig.Patcher.BackgroundUpdate, etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED));
				pass.Start();
				for (int i = 0; i < 200 && !rig.Said("available"); ++i)
					Thread.Sleep(50);
				// Setting the event lets the waiting background pass download and complete.
				rig.Patcher.m_StartBackgroundDownload.Set();
				pass.Join();
				Assert.Equal("downloaded", result);
				Assert.True(File.Exists(rig.GameFile("downloads/Background1.0.0.2/Downloaded")));

				PatchServer.Program.Build(rig.Source, rig.Server, "Client", "1.0.0.2", new[] { "Binaries", "STFUGame", "Engine" });
				File.Delete(Path.Combine(rig.Server, "Client1.0.0.2", "Binaries", "readme.txt.zip"));
				Assert.Equal("", rig.Update());
				Assert.Equal("readme 2", File.ReadAllText(rig.GameFile("Binaries/readme.txt")));
			}
		}

		[Fact]
		public void NewerLauncherIsDownloadedForARestart()
		{
			using (PatchRig rig = new PatchRig())
			{
				rig.Write("Launcher/launcher.txt", "launcher 2");
				PatchServer.Program.Build(rig.Source, rig.Server, "Launcher", "1.0.0.2", new[] { "Launcher" });
				Assert.Equal("restart_start", rig.Pass(rig.Patcher.PatcherUpdate, etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED));
				Assert.Equal("launcher 2", File.ReadAllText(rig.GameFile("downloads/Launcher1.0.0.2/Launcher/launcher.txt")));
				Assert.Equal("launcher file", File.ReadAllText(rig.GameFile("Launcher/launcher.txt")));
			}
		}

		internal static string LogText()
		{
			// The log is flushed, then read with FileShare.ReadWrite because the launcher keeps it
			// open for writing.
			cLog.Flush();
			using (FileStream fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cLog.Filename), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader reader = new StreamReader(fs))
			{
				return reader.ReadToEnd();
			}
		}

		[Fact]
		public void PatchtestChecksEveryFileOfTheManifestOnTheServer()
		{
			using (PatchRig rig = new PatchRig())
			{
				// Only text logged after this length is checked, since the log file holds earlier
				// tests' output too.
				int start = LogText().Length;
				Program.Main(new[] { "-patchtest", rig.BaseUrl + "/Client1.0.0.1.xml.zip", "GET" });
				string log = LogText().Substring(start);
				Assert.Contains("recognized Client patch", log);
				Assert.Contains("END: SUCCESS", log);
			}
		}

		[Fact]
		public void PatchtestListsAMissingFileAsFailed()
		{
			using (PatchRig rig = new PatchRig())
			{
				// With one package gone, the log must list that file as FAILED with its backslash
				// path and end in ERROR.
				File.Delete(Path.Combine(rig.Server, "Client1.0.0.1", "Binaries", "readme.txt.zip"));
				int start = LogText().Length;
				Program.Main(new[] { "-patchtest", rig.BaseUrl + "/Client1.0.0.1.xml.zip" });
				string log = LogText().Substring(start);
				Assert.Contains("FAILED  StatusDownload: Binaries\\readme.txt", log);
				Assert.Contains("END: ERROR", log);
			}
		}
	}
}
