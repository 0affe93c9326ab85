using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Hosting;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// The self-update restart: the launcher's temp copy and the restarted launcher, each
	/// started by bare name from the current folder, where the stand-in game stands in for
	/// them and records how it was started.
	/// </summary>
	public class RestartTests
	{
		[Fact]
		public void RestartCopiesKeepThePIDAndTheUserAndTheDownloadReplacesTheInstall()
		{
			using (PatchRig rig = new PatchRig())
			{
				string game = cGlobals.GetParentDir();
				string folder = Path.Combine(rig.Root, "current");
				string commandLine = Path.Combine(folder, "commandline.txt");
				string cwd = Directory.GetCurrentDirectory();
				string pid = "-PID:" + Process.GetCurrentProcess().Id;
				FieldInfo user = typeof(Program).GetField("s_sArcUsername", BindingFlags.NonPublic | BindingFlags.Static);
				Directory.CreateDirectory(folder);
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "STFU.exe"), Path.Combine(folder, cGlobals.LAUNCHER_FILE_NAME));
				rig.Write("Launcher/launcher.txt", "launcher 2");
				PatchServer.Program.Build(rig.Source, rig.Server, "Launcher", "1.0.0.2", new[] { "Launcher" });
				try
				{
					Directory.SetCurrentDirectory(folder);
					user.SetValue(null, "tester");
					using (cMain main = new cMain())
					{
						main.Patcher.Init((code, message) => { }, game);
						main.Patcher.PatcherUpdate(null);
						Assert.True((bool)typeof(cMain).GetMethod("RestartStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null));
					}
					Assert.True(File.Exists(Path.Combine(folder, cGlobals.LAUNCHER_TEMP_FILE_NAME)));
					Assert.Equal("-restart_start " + pid + " -user:tester", Started(commandLine));

					Program.LauncherStatus = "restart_start";
					Assert.True((bool)typeof(Program).GetMethod("ProcessingRestartStart", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "-restart_start", pid, "-user:tester" } }));
					Assert.Equal("launcher 2", File.ReadAllText(Path.Combine(game, "Launcher", "launcher.txt")));
					Assert.False(Directory.Exists(Path.Combine(game, "downloads", "Launcher1.0.0.2")));
					Assert.Equal("-restart_done " + pid + " -user:tester", Started(commandLine));
				}
				finally
				{
					Program.LauncherStatus = "";
					user.SetValue(null, "");
					Directory.SetCurrentDirectory(cwd);
					// Starting a copy closes the log for it, as the launcher exits next.
					cLog.Append(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cLog.Filename));
					File.Delete(Path.Combine(game, "Launcher", "launcher.txt"));
				}
			}
		}

		/// <summary>
		/// The command line the stand-in game recorded once it started; the record is removed.
		/// </summary>
		internal static string Started(string commandLine)
		{
			for (int i = 0; i < 100 && !File.Exists(commandLine); ++i)
				Thread.Sleep(100);
			Thread.Sleep(200);
			string text = File.ReadAllText(commandLine).Trim();
			File.Delete(commandLine);
			return text;
		}
	}
}
