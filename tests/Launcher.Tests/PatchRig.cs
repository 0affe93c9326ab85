/*
 * Builds a temporary patch environment. A source tree of sample files is turned into Launcher and
 * Client packages by PatchServer.Program.Build, the game folder starts as a copy of the source,
 * and a background thread serves the packages on a loopback port. The constructor then resets the
 * static launcher settings a pass reads and calls Patcher.Init with a handler that records every
 * status message in Messages under a lock. Tests run Update or Pass and inspect Said and the game
 * files. Dispose closes the patcher and removes Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Hosting;

namespace Launcher.Tests
{
	/// <summary>
	/// A game folder, a sample patch set and the stand-in patch server on a free port, with a
	/// cPatcher joined to them as cMain joins it.
	/// </summary>
	internal sealed class PatchRig : IDisposable
	{
		/// <summary>
		/// Each rig gets its own folder under the temp path, named with a fresh GUID, so rigs never
		/// share files.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "stfu-" + Guid.NewGuid().ToString("N"));
		public string Game { get { return Path.Combine(Root, "game"); } }
		public string Source { get { return Path.Combine(Root, "source"); } }
		public string Server { get { return Path.Combine(Root, "server"); } }
		public readonly string BaseUrl;
		public readonly List<KeyValuePair<etStatusCode, string>> Messages = new List<KeyValuePair<etStatusCode, string>>();
		public readonly cPatcher Patcher = new cPatcher();

		public PatchRig()
		{
			Write("Launcher/launcher.txt", "launcher file");
			Write("Binaries/readme.txt", "sample readme");
			Write("Binaries/Win64/STFU.dat", "sample game binary");
			Write("STFUGame/Config/DefaultGame.ini", "[Game]");
			Write("Engine/Config/BaseEngine.ini", "[Engine]");
			// These two files are published like the others; tests give them local contents to
			// check that the client pass leaves them alone.
			Write("Binaries/dxdiag.txt", "server copy");
			Write("STFUGame/Config/Account/Account.ini", "server copy");
			PatchServer.Program.Build(Source, Server, "Launcher", "1.0.0.1", new[] { "Launcher" });
			PatchServer.Program.Build(Source, Server, "Client", "1.0.0.1", new[] { "Binaries", "STFUGame", "Engine" });
			// The NA environment file and the Armas files live on the server outside any package;
			// the client pass places them in the game folder.
			Directory.CreateDirectory(Path.Combine(Server, "Environment", "NA"));
			File.WriteAllText(Path.Combine(Server, "Environment", "NA", "EnvironmentGame.ini"), "[Environment]");
			Directory.CreateDirectory(Path.Combine(Server, "Armas"));
			foreach (string armas in cGlobals.aArmasFiles)
				File.WriteAllText(Path.Combine(Server, "Armas", armas), armas);
			// The game folder matches the source exactly, so a pass with no other changes has
			// nothing to patch.
			Copy(Source, Game);

			// Port 0 lets the OS pick a free port; the listener is stopped at once so the server
			// thread can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			new Thread(() => PatchServer.Program.Serve(Server, port)) { IsBackground = true }.Start();
			BaseUrl = "http://127.0.0.1:" + port;
			// The pause gives the server thread time to start listening before the first request.
			Thread.Sleep(200);

			// The game's installation entry, as the launcher's start and its language make it.
			GameInstallationRegistry.Init();
			GameInstallationRegistry.SetRegistryLanguage("English", "English");
			// These statics may have been changed by earlier tests, so every rig points the
			// patcher at its own server and sets them again.
			cPatcherSettings.PatchURL = BaseUrl + "/Patches.xml";
			cPatcherSettings.CurrentRegion = RegionSelection.PlayerChoices[0];
			cGlobals.eApplicationState = etApplicationState.RUNNING;
			cGlobals.bDebugSkipLauncherUpdate = false;
			cGlobals.bIsRestartLauncher = false;
			cStats.CreatePatcherStats();
			// The handler may run on other threads, hence the lock; Pass and Said lock the same
			// list.
			Patcher.Init((code, message) => { lock (Messages) Messages.Add(new KeyValuePair<etStatusCode, string>(code, message)); }, Game);
		}

		public void Write(string relative, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Source, relative)));
			File.WriteAllText(Path.Combine(Source, relative), text);
		}

		public string GameFile(string relative)
		{
			return Path.Combine(Game, relative);
		}

		public static void Copy(string from, string to)
		{
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				// from.Length + 1 drops the source folder and its separator. For example,
				// Root/source/Binaries/a.txt maps to Binaries/a.txt under to.
				string target = Path.Combine(to, file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
		}

		/// <summary>
		/// The launcher pass and then the client pass, as the main window chains them; the
		/// client pass's completion message.
		/// </summary>
		public string Update(string arg = null)
		{
			// The launcher pass must complete with the argument it was given, or an empty string
			// for null. For example, Update("repair") needs "repair" back. Only then does the
			// client pass run.
			Assert(arg ?? "", Pass(Patcher.PatcherUpdate, etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, arg));
			return Pass(Patcher.ClientUpdate, etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED, arg);
		}

		public string Pass(Action<object> pass, etStatusCode completed, object arg = null)
		{
			// Clearing first means Last sees only this pass's messages. Last throws if no
			// completion message with that code arrived.
			lock (Messages) Messages.Clear();
			// The pass is called on this thread, so its completion message is expected to be in
			// the list when it returns.
			pass(arg);
			lock (Messages) return Messages.Last(m => m.Key == completed).Value;
		}

		public bool Said(string text)
		{
			// Substring match over every message since the last Pass cleared the list.
			lock (Messages) return Messages.Any(m => m.Value.Contains(text));
		}

		private static void Assert(string expected, string actual)
		{
			Xunit.Assert.Equal(expected, actual);
		}

		public void Dispose()
		{
			Patcher.Close();
			// An IOException while deleting is ignored, so files still held open stay behind.
			try { Directory.Delete(Root, true); } catch (IOException) { }
		}
	}
}
