/*
 * Builds frmReport from command-line arrays and calls its private handlers by reflection, then
 * checks what PatchRig's server stored under reports/<n>/: a fields.txt of name=value lines and
 * the uploaded zip, saved as "ignored". A modal window a handler opens is answered by registering
 * WhenShown before the click, and OnOwnThread runs each such click on a fresh STA thread and waits
 * for it. Tests that change static launcher settings, the current directory or the registry
 * language restore them in finally blocks.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BugReport;
using Hosting;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Launcher.Tests
{
	/// <summary>
	/// BugReport's form driven without showing it, against the stand-in's /report, and the
	/// launcher's cLog starting BugReport.
	/// </summary>
	public class BugReportTests
	{
		private static T Field<T>(object o, string name)
		{
			return LauncherFormTests.Field<T>(o, name);
		}

		/// <summary>
		/// Runs what shows modal windows on a thread of its own: Mono posts the quit of an earlier
		/// Application.Exit (BugReport's Send) to the thread that first opened a window, where it
		/// would end the next modal loop at once.
		/// </summary>
		internal static void OnOwnThread(Action action)
		{
			// An exception from the action is caught on the worker thread and checked after Join,
			// so it fails the test through Assert.Null instead of going unhandled on another
			// thread.
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try { action(); }
				catch (Exception e) { error = e; }
			});
			// Windows Forms needs an STA thread for modal dialogs; Join blocks the test until the
			// action, including any modal loop it opened, has returned.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			Assert.Null(error);
		}

		private static void Click(frmReport report, string handler, EventArgs args = null)
		{
			// The handler is invoked by name with a null sender and EventArgs.Empty unless args
			// are given; reflection wraps whatever it throws in a TargetInvocationException, which
			// OnOwnThread reports.
			OnOwnThread(() => typeof(frmReport).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, new object[] { null, args ?? EventArgs.Empty }));
		}

		/// <summary>
		/// Once a modal window of type T (and with the title given) is up, reads it and closes it
		/// unless the read answered it.
		/// </summary>
		internal static void WhenShown<T>(Action<T> read, string title = null) where T : Form
		{
			EventHandler idle = null;
			idle = (sender, e) =>
			{
				// Application.Idle fires whenever a message loop has emptied its queue, so a modal
				// dialog's own loop raises it once the dialog is up; the first visible form of
				// type T with the title, if one was given, is taken.
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (title == null || f.Text == title));
				if (form == null)
					return;
				// Unhooking first keeps the handler to a single window: later Idle events from any
				// loop find nothing to do.
				Application.Idle -= idle;
				// Idle may come from another thread's loop: the window is handled on its own.
				form.BeginInvoke((MethodInvoker)delegate
				{
					read(form);
					// If read set a DialogResult, the modal loop is already ending; otherwise
					// Close ends ShowDialog, which then returns DialogResult.Cancel.
					if (form.DialogResult == DialogResult.None)
						form.Close();
				});
			};
			Application.Idle += idle;
		}

		private static string Report(PatchRig rig, int number)
		{
			string fields = Path.Combine(rig.Server, "reports", number.ToString(), "fields.txt");
			// Waits up to 300 × 100 ms = 30 s for a non-empty fields.txt, then another 500 ms
			// before reading; if the file never appears, ReadAllText throws and the test fails.
			for (int i = 0; i < 300 && !(File.Exists(fields) && 0 < new FileInfo(fields).Length); ++i)
				Thread.Sleep(100);
			Thread.Sleep(500);
			return File.ReadAllText(fields);
		}

		private static string[] Zipped(PatchRig rig, int number)
		{
			// Entry names come back in archive order, so tests compare them in the order the files
			// were given.
			using (ZipFile zip = new ZipFile(Path.Combine(rig.Server, "reports", number.ToString(), "ignored")))
				return zip.Cast<ZipEntry>().Select(entry => entry.Name).ToArray();
		}

		[Fact]
		public void SendPostsTheTypedAnswerAndOneZipOfTheFilesThroughFourSteps()
		{
			using (PatchRig rig = new PatchRig())
			{
				frmReport report = new frmReport(new[] { "-url", rig.BaseUrl + "/report", "-type", "crash", "-title", "T", "-summary", "S",
					"-file", rig.GameFile("Binaries/readme.txt"), "-file", rig.GameFile("STFUGame/Config/DefaultGame.ini") });
				// The crash icon's first pixel is red (200, 40, 40); the feedback test checks blue
				// (40, 90, 200) for betafeedback.
				Assert.Equal(Color.FromArgb(200, 40, 40).ToArgb(), ((Bitmap)Field<PictureBox>(report, "ReportIcon").Image).GetPixel(0, 0).ToArgb());
				Field<TextBox>(report, "txtCustomReport").Text = "typed answer";

				Click(report, "cmdSend_Click");

				// Nothing waits here, so these checks rely on Send having finished its upload by
				// the time the handler returns.
				Assert.Equal(100, Field<ProgressBar>(Field<frmProgress>(report, "frmProgress"), "progressBar").Value);
				// No -reporter was given, so the reporter field holds cLocalizationTable.Reporter;
				// the title T is not among the fields.
				Assert.Equal(new[] { "type=crash", "reporter=" + cLocalizationTable.Reporter, "summary=S", "description=typed answer" }, File.ReadAllLines(Path.Combine(rig.Server, "reports", "1", "fields.txt")));
				// Only bare file names reach the zip, without Binaries/ or STFUGame/Config/.
				Assert.Equal(new[] { "readme.txt", "DefaultGame.ini" }, Zipped(rig, 1));
			}
		}

		[Fact]
		public void FeedbackHasItsOwnIconAndButtonsAndARefusedTypeShowsTheServersAnswer()
		{
			using (PatchRig rig = new PatchRig())
			{
				frmReport feedback = new frmReport(new[] { "-url", rig.BaseUrl + "/report", "-type", "betafeedback" });
				Assert.Equal(Color.FromArgb(40, 90, 200).ToArgb(), ((Bitmap)Field<PictureBox>(feedback, "ReportIcon").Image).GetPixel(0, 0).ToArgb());
				Assert.Equal(new[] { "Add Feedback", "No Thanks" }, new[] { Field<Button>(feedback, "cmdSend").Text, Field<Button>(feedback, "cmdNoSend").Text });

				frmReport refused = new frmReport(new[] { "-url", rig.BaseUrl + "/report", "-type", "wish", "-summary", "S" });
				string shown = null;
				// Registered before the click: the reference window is modal, so Click does not
				// return until it closes.
				WhenShown<frmBugReference>(form => shown = Field<TextBox>(form, "txtResponse").Text);
				Click(refused, "cmdSend_Click");
				Assert.Contains("wish", shown);
				// The server turns down the type wish, names it in its answer, and stores nothing,
				// so no reports folder appears.
				Assert.False(Directory.Exists(Path.Combine(rig.Server, "reports")));
			}
		}

		[Fact]
		public void TheCallstackAfterTheLogsCriticalErrorShowsInTheFormAndTheDetailsUnlessUserBuild()
		{
			string log = Path.GetTempFileName();
			File.WriteAllText(log, "start\n=== Critical error: ===\nat Game.Crash()\n");
			// Nothing is sent in this test; the form is only built and its details opened.
			string[] args = { "-url", "http://127.0.0.1:1/report", "-type", "crash", "-log", log, "-errorcode", "E7" };
			try
			{
				frmReport report = new frmReport(args);
				// Only the lines after the "=== Critical error: ===" marker are kept, each ended
				// with CRLF.
				Assert.Equal("at Game.Crash()\r\n", Field<TextBox>(report, "txtError").Text);
				Assert.Equal("ERROR CODE: E7", Field<Label>(report, "lblTitle").Text);
				string[] listed = null;
				string callstack = null;
				WhenShown<frmDetail>(form =>
				{
					listed = Field<ListBox>(form, "lstFiles").Items.Cast<string>().ToArray();
					callstack = Field<TextBox>(form, "txtCallstack").Text;
				});
				Click(report, "linkViewData_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
				// The -log file is the one file listed for sending, and its callstack matches the
				// form's.
				Assert.Equal(new[] { log }, listed);
				Assert.Equal("at Game.Crash()\r\n", callstack);

				frmReport user = new frmReport(args.Concat(new[] { "-user" }).ToArray());
				// -user collapses Split2's first panel to hide the error, leaves txtError empty
				// and keeps the error code out of the title.
				Assert.True(Field<SplitContainer>(user, "Split2").Panel1Collapsed);
				Assert.Equal("", Field<TextBox>(user, "txtError").Text);
				Assert.NotEqual("ERROR CODE: E7", Field<Label>(user, "lblTitle").Text);
			}
			finally
			{
				File.Delete(log);
			}
		}

		[Fact]
		public void QuietSendsAtOnceAndDropsTheDxdiagThatCannotRun()
		{
			using (PatchRig rig = new PatchRig())
			{
				// Main is private and static in BugReport.Program; -quiet sends without any
				// window, and the -dxdiag output cannot be produced here, so only readme.txt
				// reaches the zip.
				typeof(frmReport).Assembly.GetType("BugReport.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, new object[] { new[] { "-url", rig.BaseUrl + "/report", "-type", "log", "-quiet", "-dxdiag", "-file", rig.GameFile("Binaries/readme.txt") } });
				Assert.StartsWith("type=log", Report(rig, 1));
				Assert.Equal(new[] { "readme.txt" }, Zipped(rig, 1));
			}
		}

		[Fact]
		public void TheLanguageChosenInTheLauncherIsUsed()
		{
			GameInstallationRegistry.Init();
			try
			{
				GameInstallationRegistry.SetRegistryLanguage("English", "Russian");
				frmReport report = new frmReport(new[] { "-url", "http://127.0.0.1:1/report", "-type", "crash" });
				// The form is never shown, so its Load handler is invoked directly and picks up
				// the language just written to the registry.
				typeof(frmReport).GetMethod("frmReport_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(report, new object[] { null, EventArgs.Empty });
				Assert.Equal("Отчёт об ошибке STFU", report.Text);
				Assert.Equal("Что вы делали, когда возникла проблема?", Field<Label>(report, "lblQuestion").Text);
			}
			finally
			{
				// Both the registry and the loaded localization tables go back to English so that
				// later tests see English texts.
				GameInstallationRegistry.SetRegistryLanguage("English", "English");
				cLocalization.FileLoad("Localization", "English", "English");
			}
		}

		[Fact]
		public void ACommandLineWithoutUrlExitsWithCodeOne()
		{
			// BugReport.exe beside the test assembly runs as a real process from the temp folder,
			// so the exit code is its own Main's.
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BugReport.exe"), "-type crash -quiet");
			start.UseShellExecute = false;
			start.WorkingDirectory = Path.GetTempPath();
			using (Process process = Process.Start(start))
			{
				// WaitForExit gives false after 60 s, which fails the test instead of hanging it.
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(1, process.ExitCode);
			}
		}

		private static void Reset(Type type, string flag)
		{
			// Clears a private static bool by name so that a report started earlier in the same
			// test run cannot block the next test's report.
			type.GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		[Fact]
		public void AnErrorStartsBugReportWithTheLogOncePerRun()
		{
			string folder = Path.Combine(Path.GetTempPath(), "stfu-" + Guid.NewGuid().ToString("N"));
			string commandLine = Path.Combine(folder, "commandline.txt");
			string cwd = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(folder);
			// The stand-in game records how the launcher starts BugReport from its folder.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "STFU.exe"), Path.Combine(folder, cGlobals.BUG_REPORT_FILE_NAME));
			Reset(typeof(cLog), "bIsSentErrorReport");
			cPatcherSettings.m_sCrashReportURL = "http://127.0.0.1:1/report";
			cPatcherSettings.m_sCrashReportReporter = "tester";
			try
			{
				Directory.SetCurrentDirectory(folder);
				cLog.Error("first failure");
				Assert.Matches("^-url http://127.0.0.1:1/report -type error -reporter tester -summary \\[ZALTALIA Launcher\\] first failure: .+ -file launcher.log$", RestartTests.Started(commandLine));

				// The second error must leave no commandline.txt within two seconds: once
				// bIsSentErrorReport is set, no further BugReport starts in this run.
				cLog.Error("second failure");
				Thread.Sleep(2000);
				Assert.False(File.Exists(commandLine));
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
				cPatcherSettings.m_sCrashReportURL = "";
				cPatcherSettings.m_sCrashReportReporter = "";
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void PatchedFilesEndInAQuietLogReportThatReachesTheServer()
		{
			using (PatchRig rig = new PatchRig())
			{
				string cwd = Directory.GetCurrentDirectory();
				File.Delete(rig.GameFile("Binaries/readme.txt"));
				// readme.txt was removed first so that the update has a file to patch; an empty
				// answer from rig.Update is taken as success.
				Assert.Equal("", rig.Update());
				// Both once-per-run flags are cleared, cLog's and cStats', since either could stop
				// the log report.
				Reset(typeof(cLog), "bIsSentLogReport");
				Reset(typeof(cStats), "m_bHasSentLogReport");
				cPatcherSettings.m_bLogReportEnabled = true;
				cPatcherSettings.m_sLogReportURL = rig.BaseUrl + "/report";
				cPatcherSettings.m_sLogReportReporter = "tester";
				try
				{
					// The current directory becomes the test output folder, where BugReport.exe
					// sits as ACommandLineWithoutUrlExitsWithCodeOne also relies on.
					Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
					cStats.Print();
					// Carriage returns are removed, so the fields match whichever line ending the
					// report was written with.
					Assert.StartsWith("type=log\nreporter=tester\nsummary=[ZALTALIA Launcher] Launcher log report", Report(rig, 1).Replace("\r", ""));
					Assert.Equal(new[] { "launcher.log" }, Zipped(rig, 1));
				}
				finally
				{
					Directory.SetCurrentDirectory(cwd);
					cPatcherSettings.m_bLogReportEnabled = false;
					cPatcherSettings.m_sLogReportURL = "";
					cPatcherSettings.m_sLogReportReporter = "";
					// Under Mono, BugReport's own log moved this one aside: log here again.
					cLog.Close();
					cLog.Append(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cLog.Filename));
				}
			}
		}
	}
}
