/*
 * Shows a crash or feedback report window configured by command-line switches, then zips the
 * listed attachments and posts them with the report fields to a server as multipart form data. The
 * constructor sets up logging, builds the detail view, applies the registry language, parses the
 * switches (exiting if a required value is empty), and may start dxdiag and pull a callstack out
 * of the log given by -log. Clicking send copies the user's text into Answer and calls SendReport,
 * which waits for dxdiag output and then runs SendReportProgress, either directly in quiet mode or
 * on a worker thread behind a progress dialog. The worker and the UI thread share m_sResponse and
 * m_bResponseSuccess, which the UI thread reads only after Join. Steps are appended to a
 * timestamped log file unless logging is disabled.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;

using BugReport.Properties;
using Hosting;

namespace BugReport
{
	public class frmReport : Form
	{

		private string m_sURL = "";
		private string m_sType = "";
		private string m_sReporter = "";

		private string m_sTitle = "";
		private string m_sHeader = "";
		private string m_sSummary = "";
		private string m_sDescription = "";
		private string m_sLink = "";
		private string m_sLinkText = "";
		private string m_sQuestion = "";
		private string m_sAnswer = "";
		/// <summary>
		/// Full paths of the files to send; Zip packs all of them into the single "file" part of
		/// the request, and StartDxdiag removes the dxdiag entry again if dxdiag cannot be
		/// launched.
		/// </summary>
		private System.Collections.Generic.List<string> m_lAttachments = new System.Collections.Generic.List<string>();
		private string m_sDxdiagFileName = "";
		private string m_sLogFileName = "";
		/// <summary>
		/// m_bQuiet suppresses every message box and makes SendReport run on the calling thread
		/// with no progress dialog; m_bIsUserBuild hides the callstack panel and skips log
		/// scraping.
		/// </summary>
		private bool m_bQuiet, m_bIsUserBuild;
		private string m_sErrorCode = "";
		/// <summary>
		/// Written by the worker thread in SendReportProgress and read by SendReport only after
		/// t.Join(), so no locking is used; stays null if the request throws before the body is
		/// read.
		/// </summary>
		private string m_sResponse;
		/// <summary>
		/// Reset to false before the worker starts, so any exception in the worker leaves it false
		/// and SendReport treats the send as failed.
		/// </summary>
		private bool m_bResponseSuccess;
		private bool m_bLogEnabled = true;

		private string URL
		{
			get { return m_sURL; }
			set { m_sURL = value; }
		}
		private string Type
		{
			get { return m_sType; }
			set { m_sType = value; }
		}
		private string Reporter
		{
			get { return m_sReporter; }
			set { m_sReporter = value; }
		}
		public string Title
		{
			get { return m_sTitle; }
			set { m_sTitle = value; }
		}
		private string Header
		{
			get { return m_sHeader; }
			set { m_sHeader = value; }
		}
		private string Summary
		{
			get { return m_sSummary; }
			set { m_sSummary = value; }
		}
		private string Description
		{
			get { return m_sDescription; }
			set { m_sDescription = value; }
		}
		private string Link
		{
			get { return m_sLink; }
			set { m_sLink = value; }
		}
		private string LinkText
		{
			get { return m_sLinkText; }
			set { m_sLinkText = value; }
		}
		private string Question
		{
			get { return m_sQuestion; }
			set { m_sQuestion = value; }
		}
		private string Answer
		{
			get { return m_sAnswer; }
			set { m_sAnswer = value; }
		}
		private System.Collections.Generic.List<string> Attachments
		{
			get { return m_lAttachments; }
		}
		private string DxdiagFileName
		{
			get { return m_sDxdiagFileName; }
			set { m_sDxdiagFileName = value; }
		}
		private string LogFileName
		{
			get { return m_sLogFileName; }
			set { m_sLogFileName = value; }
		}
		internal bool Quiet
		{
			get { return m_bQuiet; }
			set { m_bQuiet = value; }
		}
		private string ErrorCode
		{
			get { return m_sErrorCode; }
			set { m_sErrorCode = value; }
		}

		private bool LogEnabled
		{
			get { return m_bLogEnabled; }
			set { m_bLogEnabled = value; }
		}

		private frmDetail frmDetailView;
		/// <summary>
		/// Set once by InitialiseLogging; Log appends to this path.
		/// </summary>
		private string appLogPath;
		/// <summary>
		/// Only assigned on the non-quiet path of SendReport, so in quiet mode it stays null and
		/// the progress updates in SendReportProgress are skipped.
		/// </summary>
		private frmProgress frmProgress;
		private bool IsUserBuild { get => m_bIsUserBuild; set => m_bIsUserBuild = value; }

		/// <summary>
		/// Calls to this method are compiled only into DEBUG builds, where they reveal the hidden
		/// language-test button.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void InitializeComponentTestbutton1()
		{
			Testbutton1.Visible = true;
		}

		/// <summary>
		/// Order matters here: frmDetailView must exist before the language is applied and before
		/// parsing, since both call into it, and the language is applied before the type-specific
		/// button texts below, so those English texts are not translated.
		/// </summary>
		public frmReport(string[] args)
		{
			InitializeComponent();
			// Logging is set up before the command line is read, so lines logged before
			// ParseCommandLine are written even when -disableapplog is given; that switch only
			// silences later Log calls.
			InitialiseLogging(); 
			Log("-----------------------------------------------------------------------------------------");
			Log("Crash Reporter starting...");

			frmDetailView = new frmDetail();
			GetSelectedLanguageFromWindowRegistry();

			if (! ParseCommandLine(args))
			{
				DisplayMessageBox(cLocalizationTable.MsgBoxInvalid_command_line_parameters, MessageBoxIcon.Hand);
				// Exits with code 1 before the window is shown; in quiet mode the message only
				// reaches the log.
				Environment.Exit(1);
			}

			// Any other type keeps the Feedback icon and button texts set in InitializeComponent.
			switch (Type.ToLower())
			{
				case "betafeedback":
					ReportIcon.Image = Resources.Feedback;
					cmdSend.Text = "Add Feedback";
					cmdNoSend.Text = "No Thanks";
					break;

				case "crash":
					ReportIcon.Image = Resources.Crash;
					break;
			}

			if (IsUserBuild)
			{
				// Collapsing Panel1 hides the callstack box, and the form is shrunk by that
				// panel's height so no empty space remains.
				int heightOffset = Split2.Panel1.Height;
				Split2.Panel1Collapsed = true;
				this.Height -= heightOffset;
			}

			if (!string.IsNullOrEmpty(DxdiagFileName))
			{
				StartDxdiag();
			}
			if (!string.IsNullOrEmpty(LogFileName))
			{
				RecoverCallstackFromLog();
			}
		}

		/// <summary>
		/// Fills the text fields with localized defaults first, so a switch only needs to be given
		/// to override one; returns false when any of the nine required values ends up empty.
		/// </summary>
		private bool ParseCommandLine(string[] args)
		{
			Log("Parsing command line: " + string.Join(", ", args));
			Reporter = cLocalizationTable.Reporter;
			Title = cLocalizationTable.Title;
			Header = cLocalizationTable.frmReport_lblTitle;
			Description = cLocalizationTable.frmReport_lblLowerDesc;
			Link = cLocalizationTable.frmReport_linkViewData;
			LinkText = cLocalizationTable.frmReport_label1;
			Question = cLocalizationTable.frmReport_label2;
			for (int i = 0; i < args.Length; i++)
			{
				// Each switch takes the next argument as its value, or "" at the end. The value
				// is not skipped, so it is also tested as a switch in the next pass.
				string sNextArg = (i + 1 < args.Length ? args[i + 1] : "");
				// Switch names are matched case-insensitively; unknown arguments, including switch
				// values, fall through every case and are ignored.
				switch (args[i].ToLower())
				{
					case "-url": URL = sNextArg; break;
					case "-type": Type = sNextArg; break;
					case "-reporter": Reporter = sNextArg; break;
					case "-title": Title = sNextArg; break;
					case "-header": Header = sNextArg; break;
					case "-summary": Summary = sNextArg; break;
					case "-description": Description = sNextArg; break;
					case "-link": Link = sNextArg; break;
					case "-linktext": LinkText = sNextArg; break;
					case "-question": Question = sNextArg; break;
					case "-answer": Answer = sNextArg; break;
					case "-file":
						if (!string.IsNullOrEmpty(sNextArg))
						{
							string fileName = new FileInfo(sNextArg).FullName;
							Attachments.Add(fileName);
							frmDetailView.AddInclude(fileName);
						}
						break;
					case "-dxdiag":
						// Takes no value: the report is always written as dxdiag.txt in the
						// current directory.
						DxdiagFileName = new FileInfo("dxdiag.txt").FullName;
						Attachments.Add(DxdiagFileName);
						frmDetailView.AddInclude(DxdiagFileName);
						break;
					case "-log":
						if (!string.IsNullOrEmpty(sNextArg))
						{
							LogFileName = new FileInfo(sNextArg).FullName;
							Attachments.Add(LogFileName);
							frmDetailView.AddInclude(LogFileName);
						}
						break;
					case "-quiet": Quiet = true; break;
					case "-errorcode": ErrorCode = sNextArg; break;
					case "-disableapplog": LogEnabled = false; break;
					case "-user": IsUserBuild = true; break;
					case "-test":
					case "-t":
						TestCommandLine(sNextArg);
						// The process ends straight after the test routine, so no report window
						// appears.
						Environment.Exit(1);
						break;
				}
			}

			// lblTitle loses its {Param: HEADER} placeholder here, so frmReport_Load has nothing
			// to replace and the error code is shown instead of the header.
			if (!string.IsNullOrEmpty(ErrorCode) && ! IsUserBuild)
			{
				lblTitle.Text = "ERROR CODE: " + ErrorCode;
			}

			Log("Printing parameters...");
			Log("URL:               " + URL);
			Log("Type:              " + Type);
			Log("Reporter:          " + Reporter);
			Log("Title:             " + Title);
			Log("Header:            " + Header);
			Log("Summary:           " + Summary);
			Log("Description:       " + Description);
			Log("Link:              " + Link);
			Log("LinkText:          " + LinkText);
			Log("Question:          " + Question);
			Log("Answer:            " + Answer);
			Log("Files:             " + string.Join(", ", Attachments.ToArray()));
			Log("DxDiag:            " + DxdiagFileName);
			Log("Log:               " + LogFileName);
			Log("Quiet:             " + Quiet.ToString());
			Log("ErrorCode:         " + ErrorCode);
			Log("User build:        " + IsUserBuild.ToString());
			Log("");

			// Summary and Answer are optional. For example "-type crash" alone passes as long as
			// URL is also given and the localized defaults are non-empty, while "-type" as the
			// last argument sets Type to "" and fails.
			return URL != "" && Type != "" && Reporter != "" && Title != "" && Header != "" && Description != "" && Link != "" && LinkText != "" && Question != "";
		}

		private static void TestCommandLine(string sArg)
		{
			try
			{
				// The console is closed in the finally block even when the work between throws.
				cWin32Dll.StartConsole();

				if (sArg != null)
				{
					sArg = sArg.ToLower();
					if (sArg.Length > 1)
					{
						sArg = sArg.Replace("test", "Test");
					}
				}
				else
					sArg = null;
			}
			finally
			{
				cWin32Dll.EndConsole(true);
			}
		}

		/// <summary>
		/// Each label's designer text holds a placeholder that is swapped for the parsed value;
		/// Replace leaves a label unchanged when its placeholder is already gone.
		/// </summary>
		private void frmReport_Load(object sender, System.EventArgs e)
		{
			this.Text = this.Text.Replace("{Param: TITLE}", Title);
			lblTitle.Text = lblTitle.Text.Replace("{Param: HEADER}", Header);
			lblLowerDesc.Text = lblLowerDesc.Text.Replace("{Param: DESCRIPTION}", Description);
			linkViewData.Text = linkViewData.Text.Replace("{Param: LINK}", Link);
			lblLinkText.Text = lblLinkText.Text.Replace("{Param: LINKTEXT}", LinkText);
			lblQuestion.Text = lblQuestion.Text.Replace("{Param: QUESTION}", Question);

			cmdSend.Focus();
		}

		/// <summary>
		/// All user-facing errors go through here so that they are logged and, in quiet mode, not
		/// shown.
		/// </summary>
		private void DisplayMessageBox(string sMessage, MessageBoxIcon icon)
		{
			Log("Message: " + sMessage);
			if (!Quiet)
				MessageBox.Show(sMessage, cLocalizationTable.Title, MessageBoxButtons.OK, icon);
		}

		/// <summary>
		/// Returns false only when setting up or running the send throws on this thread; a failed
		/// or rejected upload still returns true.
		/// </summary>
		public bool SendReport()
		{
			Log("Sending report...");
			if (!string.IsNullOrEmpty(DxdiagFileName))
				WaitForDxdiagFile();

            try
            {
                if ( Quiet )
				{
                    SendReportProgress();
				}
				else
				{
					m_bResponseSuccess = false;
					frmProgress = new frmProgress(25);
					frmProgress.Set( cLocalizationTable.SendReportProgress1 );
					Thread t = new Thread(new ParameterizedThreadStart(SendReportProgress));
					t.Name = "Update Progress bar"; 
					t.Start(frmProgress);
					// ShowDialog blocks the UI thread while the worker runs; the worker calls
					// Terminate in its finally block whatever happens, and Join then waits for it
					// to end before the shared response fields are read.
					frmProgress.ShowDialog();
					t.Join();
					// Order of the test matters: when m_bResponseSuccess is false m_sResponse may
					// be null, and the short-circuit keeps Contains from being called on it.
					if (! m_bResponseSuccess || ! m_sResponse.Contains("Success"))
					{
						if (! m_bResponseSuccess)
						{
							Log("Server returned an error code");
							// The server error text is shown only when the executable path
							// contains this branch folder; elsewhere the failure is only logged.
							if (Application.ExecutablePath.Contains("\\DST\\Branches"))
							{
								DisplayMessageBox("An error occurred while trying to communicate with the report server.\r\n" + m_sResponse, MessageBoxIcon.Hand);
							}
						}
						else
						{
							Log("Showing crash reference window...");
							// A successful status whose body lacks "Success" is treated as a
							// reference reply and handed to frmBugReference with the type and
							// summary.
							frmBugReference frm = new frmBugReference(Type, Summary, m_sResponse);
							frm.ShowDialog();
						}
					}
				}
			}
			catch (Exception ex)
			{
				DisplayMessageBox(ex.Message, MessageBoxIcon.Hand);
				return false;
			}
			return true;
		}

		public void SendReportProgress()
		{
			SendReportProgress(null);
		}
		/// <summary>
		/// obj is the progress form passed by the thread start and is not read; progress goes
		/// through the frmProgress field instead.
		/// </summary>
		public void SendReportProgress(Object obj)
		{
			try
			{
				// Tick count in hex makes the boundary differ between runs; the same string goes
				// into the Content-Type header below, so the two must stay in step.
				string sBoundary = "----------------------------" + System.DateTime.Now.Ticks.ToString("x");
				string sContentDisposition = "Content-Disposition: form-data; name=\"{0}\";\r\n\r\n";
				string sContentDispositionWithFile = "Content-Disposition: form-data; name=\"{0}\"; filename=\"ignored\"\r\n Content-Type: application/octet-stream\r\n\r\n";

				// Every part is preceded by CRLF, "--", the boundary and CRLF, followed by its
				// header and value.
				byte[] sBoundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + sBoundary + "\r\n");

				MemoryStream stream = new MemoryStream();
				stream.Write(sBoundaryBytes, 0, sBoundaryBytes.Length);
				string sParam = string.Format(sContentDisposition, "type") + Type;
				byte[] bParam = System.Text.Encoding.UTF8.GetBytes(sParam);
				stream.Write(bParam, 0, bParam.Length);

				stream.Write(sBoundaryBytes, 0, sBoundaryBytes.Length);
				sParam = string.Format(sContentDisposition, "reporter") + Reporter;
				bParam = System.Text.Encoding.UTF8.GetBytes(sParam);
				stream.Write(bParam, 0, bParam.Length);

				stream.Write(sBoundaryBytes, 0, sBoundaryBytes.Length);
				sParam = string.Format(sContentDisposition, "summary") + Summary;
				bParam = System.Text.Encoding.UTF8.GetBytes(sParam);
				stream.Write(bParam, 0, bParam.Length);

				stream.Write(sBoundaryBytes, 0, sBoundaryBytes.Length);
				// The "description" field carries the user's Answer text, not the Description
				// switch value.
				sParam = string.Format(sContentDisposition, "description") + Answer;
				bParam = System.Text.Encoding.UTF8.GetBytes(sParam);
				stream.Write(bParam, 0, bParam.Length);
				stream.Write(sBoundaryBytes, 0, sBoundaryBytes.Length);

				// The file part's body is the zip archive Zip writes straight after this header
				// into the same stream.
				string sFileHeader = string.Format(sContentDispositionWithFile, "file");
				byte[] bFileHeader = System.Text.Encoding.UTF8.GetBytes(sFileHeader);
				stream.Write(bFileHeader, 0, bFileHeader.Length);

				if (frmProgress != null) frmProgress.Set(cLocalizationTable.SendReportProgress2);

				// Level 1 trades compression for speed; 65535 bytes is the copy buffer size for
				// each read from an attachment.
				Zip(Attachments, stream, 1, 65535);

				stream.Write(sBoundaryBytes, 0, sBoundaryBytes.Length);

				if (frmProgress != null) frmProgress.Set(cLocalizationTable.SendReportProgress3);

				HttpWebRequest wr = (HttpWebRequest)HttpWebRequest.Create(URL);
				// The body is written in one piece without waiting for a 100-Continue reply.
				wr.ServicePoint.Expect100Continue = false;
				wr.Timeout = 60 * 1000; //seconds
				wr.Method = "POST";
				wr.ContentType = "multipart/form-data; boundary=" + sBoundary;
				wr.KeepAlive = true;
				// Content-Length must equal the bytes written below; both come from stream.Length,
				// and GetBuffer's first Length bytes are exactly the body.
				wr.ContentLength = stream.Length;

				Stream requestStream = wr.GetRequestStream();
				requestStream.Write(stream.GetBuffer(), 0, (int)stream.Length);

				Log("Sent report.");

				if (frmProgress != null) frmProgress.Set(cLocalizationTable.SendReportProgress4);

				// GetResponse throws for most error statuses, landing in the catch with
				// m_bResponseSuccess still false; only statuses below 400 reaching here count as
				// success.
				HttpWebResponse webResponse = (HttpWebResponse)wr.GetResponse();
				StreamReader responseStreamReader = new StreamReader(webResponse.GetResponseStream());
				m_sResponse = responseStreamReader.ReadToEnd();
				m_bResponseSuccess = webResponse.StatusCode < HttpStatusCode.BadRequest;

				responseStreamReader.Close();
				requestStream.Close();
				stream.Close();

				Log("Received response: " + m_sResponse ?? "");
			}
			catch (Exception ex)
			{
				Log(ex.ToString());
			}
			finally
			{
				// Runs on every path so the progress dialog is told to finish even after an
				// exception.
				if (frmProgress != null)
					frmProgress.Terminate();
			}
		}

		/// <summary>
		/// Files that cannot be opened or read are reported and skipped, and the remaining files
		/// still go into the archive.
		/// </summary>
		private void Zip(System.Collections.Generic.List<string> lFilenames, MemoryStream ms, int nCompressionLevel, int nBufferSize)
		{
			try
			{
				Log("Zipping: " + string.Join(", ", lFilenames.ToArray()));
				using (ZipOutputStream outputStream = new ZipOutputStream(ms))
				{
					outputStream.SetLevel(nCompressionLevel);

					byte[] chunkBuffer = new byte[nBufferSize];
					foreach (string filename in lFilenames)
					{
						try
						{
							System.IO.FileInfo fi = new System.IO.FileInfo(filename);

							// FileShare.ReadWrite lets it read files another process still has
							// open for writing, such as a live log.
							using (FileStream fileStream = new System.IO.FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							{
								// Only the file name is stored in the entry, so the archive has no
								// folder structure.
								ZipEntry oZipEntry = new ZipEntry(fi.Name);
								oZipEntry.DateTime = fi.LastWriteTimeUtc;
								outputStream.PutNextEntry(oZipEntry);

								int nRead;
								do
								{
									// The final Read returns 0 and writes nothing, which ends the
									// loop.
									nRead = fileStream.Read(chunkBuffer, 0, chunkBuffer.Length);
									outputStream.Write(chunkBuffer, 0, nRead);
								} while (nRead > 0);
							}
						}
						catch (Exception ex)
						{
							DisplayMessageBox(ex.ToString(), MessageBoxIcon.Hand);
						}
					}
					// Clearing IsStreamOwner keeps Close (and the using block) from closing ms,
					// which SendReportProgress keeps writing to after the archive.
					outputStream.IsStreamOwner = false;
					outputStream.Finish();
					outputStream.Close();
				}
			}
			catch (Exception ex)
			{
				DisplayMessageBox(ex.ToString(), MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Deletes any earlier report first so the wait in WaitForDxdiagFile cannot pick up an old
		/// file; attributes are reset to Normal so a read-only file can still be deleted.
		/// </summary>
		private void StartDxdiag()
		{
			Log("Starting dxdiag...");
			try
			{
				if (File.Exists(DxdiagFileName))
				{
					File.SetAttributes(DxdiagFileName, FileAttributes.Normal);
					File.Delete(DxdiagFileName);
				}
			}
			catch (Exception)
			{
				DisplayMessageBox(cLocalizationTable.MsgBoxUnable_to_delete + DxdiagFileName + ".", MessageBoxIcon.Exclamation);
			}

			try
			{
				// dxdiag's /t option writes a text report to the quoted path; the call returns
				// without waiting for dxdiag to finish.
				System.Diagnostics.Process.Start( "dxdiag.exe", "/t \"" + DxdiagFileName + "\"");
			}
			catch (Exception)
			{
				DisplayMessageBox("Unable to run dxdiag.exe.", MessageBoxIcon.Exclamation);
				Attachments.Remove(DxdiagFileName);
				// Clearing the name makes SendReport skip the dxdiag wait.
				DxdiagFileName = null;
			}
		}

		/// <summary>
		/// Polls once a second up to 60 times, about a minute in total; returns true as soon as the
		/// file exists and was written in the last 600 seconds.
		/// </summary>
		private bool WaitForDxdiagFile()
		{
			try
			{
				//wait for the dxdiag to exist.
				Log("Waiting for dxdiag...");
		
				for (int i = 0; i < 60; i++)
				{
					FileInfo fileInfo = new FileInfo(DxdiagFileName);

					if (fileInfo.Exists)
					{
						//make sure the file is new
						DateTime now = System.DateTime.Now;
						TimeSpan len = now - fileInfo.LastWriteTime;
						
						//the dump was modified in the last 10 minutes, so I think its a valid one.
						if (len.TotalSeconds < 600)
						{
							return true;
						}
					}
					System.Threading.Thread.Sleep(1000);
				}
				
				DisplayMessageBox(cLocalizationTable.MsgBoxUnable_to_create + DxdiagFileName + ".", MessageBoxIcon.Exclamation);

			}
			catch (Exception ex)
			{
				Log (ex.ToString());
			}
			return false;
		}

		private void RecoverCallstackFromLog()
		{
			// Stopped at entry so a timer retry does not fire again while a read is in progress;
			// it is re-armed only on an IOException below.
			if (ReadLogTimer.Enabled)
			{
				ReadLogTimer.Stop();
			}
			if (IsUserBuild)
			{
				return;
			}

			Log("Recovering callstack from log...");
			try
			{
				// ReadWrite sharing allows reading a log the writing process still holds open.
				using (FileStream logFile = File.Open(LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (StreamReader log = new StreamReader(logFile))
					{
						log.BaseStream.Seek(0, SeekOrigin.End);
						// Reads only the last 64 KB: for a 200,000-byte log reading starts at
						// 134,464, and for a 10,000-byte log Math.Max clamps the start to 0.
						long position = log.BaseStream.Position - 64 * 1024; //last x bytes or last expectedpos - max error bytes expected
						log.BaseStream.Seek(Math.Max(position, 0), SeekOrigin.Begin);
						// Needed after seeking the base stream, otherwise the reader would hand
						// back text it buffered from the old position.
						log.DiscardBufferedData();
						txtError.Enabled = true;
						string sLine = log.ReadLine();
						while (sLine != null)
						{
							if (sLine.Contains("=== Critical error: ==="))
							{
								// Everything after the marker line is taken as the callstack;
								// ReadToEnd consumes the rest, so the next ReadLine returns null
								// and the loop ends.
								string sCallStack = log.ReadToEnd();
								sCallStack = sCallStack.Replace("\n", "\r\n");
								frmDetailView.SetCallstack(sCallStack);
								txtError.Text = sCallStack;
							}
							sLine = log.ReadLine();
						}
					}
				}
			}
			catch (IOException)
			{
				Log("Failed recovering callstack.");
				// Only IO errors are retried, by letting ReadLogTimer call this method again; in
				// quiet mode there is no retry.
				ReadLogTimer.Enabled = ! Quiet;
			}
		}

		/// <summary>
		/// The form is hidden before sending so only the progress dialog remains, and the
		/// application exits afterwards whether or not the report was sent.
		/// </summary>
		private void cmdSend_Click(object sender, EventArgs e)
		{
			Answer = txtCustomReport.Text;
			bool sentReport = true;
			if (Application.ExecutablePath.Contains("\\DST\\Branches"))
			{
				sentReport = (DialogResult.Yes == MessageBox.Show("It looks like you're in a developer branch. Are you sure you want to submit this report?", "APB Error Report", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation));
			}
			this.Hide();
			if (sentReport)
			{
				SendReport();
			}
			else
			{
				//confirmation window was canceled
				Log("In developer branch: User has chosen not to send this bug report.");
			}
			Application.Exit();
		}

		private void cmdNoSend_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void linkViewData_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Guards against showing the detail dialog a second time while it is already open.
			if (!frmDetailView.Visible)
				frmDetailView.ShowDialog();
		}

		/// <summary>
		/// Runs from the constructor, before frmReport_Load, so the texts passed through
		/// ExchangeWords still hold their placeholders where not yet replaced.
		/// </summary>
		private void TranslateWords()
		{
			Log("Translating words...");
			lblTitle.Text = cLocalization.ExchangeWords(lblTitle.Text);
			lblQuestion.Text = cLocalization.ExchangeWords(lblQuestion.Text);
			linkViewData.Text = cLocalization.ExchangeWords(linkViewData.Text);
			lblLinkText.Text = cLocalization.ExchangeWords(lblLinkText.Text);
			lblLowerDesc.Text = cLocalization.ExchangeWords(lblLowerDesc.Text);
			cmdNoSend.Text = cLocalization.ExchangeWords(cmdNoSend.Text);
			cmdSend.Text = cLocalization.ExchangeWords(cmdSend.Text);
			this.Text = cLocalization.ExchangeWords(this.Text);
		}

		/// <summary>
		/// The localization tables are loaded before the detail view and this form are translated,
		/// since both translations read from them.
		/// </summary>
		private void ChangeToSelectedLanguage(string sLanguage)
		{
			Log("Setting language to: " + sLanguage);
			cLocalization.InitLanguage("Localization");
			cLocalizationHelper.Language = sLanguage;
			cLog.Write("Selected Language:" + cLocalizationHelper.Language);
			cLocalization.FileLoad("Localization", "English", cLocalizationHelper.Language);
			frmDetailView.TranslateWords();
			TranslateWords();
		}

		private void Testbutton1_Click(object sender, System.EventArgs e)
		{
			ChangeToSelectedLanguage(cLocalization.GetLanguageRandom("English"));
		}

		private void GetSelectedLanguageFromWindowRegistry()
		{
			ChangeToSelectedLanguage(GameInstallationRegistry.GetRegistryLanguage("English"));
		}

		private void InitialiseLogging()
		{
			if (!LogEnabled)
			{
				return;
			}
			// The log goes to ..\Saved\Logs\CrashReport.log relative to the current directory when
			// that folder exists, otherwise to CrashReport.log in the current directory.
			string logFile = "CrashReport.log";
			appLogPath = Path.Combine("..", "Saved");
			appLogPath = Path.Combine(appLogPath, "Logs");
			if (Directory.Exists(Path.GetFullPath(appLogPath)))
			{
				appLogPath = Path.Combine(appLogPath, logFile);
			}
			else
			{
				appLogPath = logFile; 
			}
		}

		/// <summary>
		/// Opens, appends one "yyyy-MM-dd HH:mm:ss&lt;TAB&gt;message" line and closes the file on
		/// each call; any failure is swallowed so logging never interrupts reporting.
		/// </summary>
		public void Log(string message)
		{
			if (!LogEnabled)
			{
				return;
			}

			try
			{
				if (!System.IO.File.Exists(appLogPath))
				{
					File.Create(appLogPath).Close();
				}
				StreamWriter streamWriter = System.IO.File.AppendText(appLogPath);
				streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + message);
				streamWriter.Flush();
				streamWriter.Close();
			}
			catch(Exception)
			{
				return; 
			}

		}

		/// <summary>
		/// Retry path for RecoverCallstackFromLog after the log could not be read.
		/// </summary>
		private void ReadLogTimer_Tick(object sender, System.EventArgs e)
		{
			RecoverCallstackFromLog();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Placeholder texts such as {Param: HEADER} set here are filled in by frmReport_Load;
		/// ReadLogTimer is created disabled and is enabled only after a failed log read.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReport));
			this.Split1 = new System.Windows.Forms.SplitContainer();
			this.ReportIcon = new System.Windows.Forms.PictureBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.Split2 = new System.Windows.Forms.SplitContainer();
			this.txtError = new System.Windows.Forms.TextBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.linkViewData = new System.Windows.Forms.LinkLabel();
			this.lblLowerDesc = new System.Windows.Forms.Label();
			this.lblQuestion = new System.Windows.Forms.Label();
			this.lblLinkText = new System.Windows.Forms.Label();
			this.cmdSend = new System.Windows.Forms.Button();
			this.Testbutton1 = new System.Windows.Forms.Button();
			this.cmdNoSend = new System.Windows.Forms.Button();
			this.txtCustomReport = new System.Windows.Forms.TextBox();
			this.ReadLogTimer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.Split1)).BeginInit();
			this.Split1.Panel1.SuspendLayout();
			this.Split1.Panel2.SuspendLayout();
			this.Split1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ReportIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Split2)).BeginInit();
			this.Split2.Panel1.SuspendLayout();
			this.Split2.Panel2.SuspendLayout();
			this.Split2.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Split1
			// 
			this.Split1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Split1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.Split1.IsSplitterFixed = true;
			this.Split1.Location = new System.Drawing.Point(0, 0);
			this.Split1.Name = "Split1";
			this.Split1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// Split1.Panel1
			// 
			this.Split1.Panel1.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
			this.Split1.Panel1.Controls.Add(this.ReportIcon);
			this.Split1.Panel1.Controls.Add(this.lblTitle);
			// 
			// Split1.Panel2
			// 
			this.Split1.Panel2.Controls.Add(this.Split2);
			this.Split1.Size = new System.Drawing.Size(572, 506);
			this.Split1.SplitterDistance = 74;
			this.Split1.SplitterWidth = 1;
			this.Split1.TabIndex = 0;
			this.Split1.TabStop = false;
			// 
			// ReportIcon
			// 
			this.ReportIcon.Image = global::BugReport.Properties.Resources.Feedback;
			this.ReportIcon.ImageLocation = "";
			this.ReportIcon.Location = new System.Drawing.Point(429, 12);
			this.ReportIcon.Name = "ReportIcon";
			this.ReportIcon.Size = new System.Drawing.Size(107, 47);
			this.ReportIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.ReportIcon.TabIndex = 2;
			this.ReportIcon.TabStop = false;
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTitle.Location = new System.Drawing.Point(12, 9);
			this.lblTitle.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(425, 50);
			this.lblTitle.TabIndex = 1;
			this.lblTitle.Text = "{Param: HEADER}";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Split2
			// 
			this.Split2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Split2.Location = new System.Drawing.Point(0, 0);
			this.Split2.Name = "Split2";
			this.Split2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// Split2.Panel1
			// 
			this.Split2.Panel1.Controls.Add(this.txtError);
			// 
			// Split2.Panel2
			// 
			this.Split2.Panel2.Controls.Add(this.tableLayoutPanel1);
			this.Split2.Panel2.Controls.Add(this.cmdSend);
			this.Split2.Panel2.Controls.Add(this.Testbutton1);
			this.Split2.Panel2.Controls.Add(this.cmdNoSend);
			this.Split2.Panel2.Controls.Add(this.txtCustomReport);
			this.Split2.Size = new System.Drawing.Size(572, 431);
			this.Split2.SplitterDistance = 186;
			this.Split2.TabIndex = 11;
			// 
			// txtError
			// 
			this.txtError.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtError.Enabled = false;
			this.txtError.Location = new System.Drawing.Point(0, 0);
			this.txtError.Multiline = true;
			this.txtError.Name = "txtError";
			this.txtError.ReadOnly = true;
			this.txtError.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtError.Size = new System.Drawing.Size(572, 186);
			this.txtError.TabIndex = 3;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.linkViewData, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.lblLowerDesc, 0, 0);
			// lblQuestion spans both columns from the first, where it is drawn (Mono's layout
			// refuses a span that runs past the last column).
			this.tableLayoutPanel1.Controls.Add(this.lblQuestion, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.lblLinkText, 1, 1);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(557, 86);
			this.tableLayoutPanel1.TabIndex = 10;
			// 
			// linkViewData
			// 
			this.linkViewData.AutoSize = true;
			this.linkViewData.Location = new System.Drawing.Point(0, 44);
			this.linkViewData.Margin = new System.Windows.Forms.Padding(0);
			this.linkViewData.Name = "linkViewData";
			this.linkViewData.Size = new System.Drawing.Size(75, 13);
			this.linkViewData.TabIndex = 4;
			this.linkViewData.TabStop = true;
			this.linkViewData.Text = "{Param: LINK}";
			this.linkViewData.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkViewData_LinkClicked);
			// 
			// lblLowerDesc
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.lblLowerDesc, 2);
			this.lblLowerDesc.Location = new System.Drawing.Point(0, 0);
			this.lblLowerDesc.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblLowerDesc.Name = "lblLowerDesc";
			this.lblLowerDesc.Size = new System.Drawing.Size(554, 44);
			this.lblLowerDesc.TabIndex = 10;
			this.lblLowerDesc.Text = "{Param: DESCRIPTION}";
			// 
			// lblQuestion
			// 
			this.lblQuestion.AutoEllipsis = true;
			this.lblQuestion.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.lblQuestion, 2);
			this.lblQuestion.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblQuestion.Location = new System.Drawing.Point(0, 73);
			this.lblQuestion.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(554, 13);
			this.lblQuestion.TabIndex = 11;
			this.lblQuestion.Text = "{Param: QUESTION}";
			// 
			// lblLinkText
			// 
			this.lblLinkText.AutoSize = true;
			this.lblLinkText.Location = new System.Drawing.Point(75, 44);
			this.lblLinkText.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			this.lblLinkText.Name = "lblLinkText";
			this.lblLinkText.Size = new System.Drawing.Size(103, 13);
			this.lblLinkText.TabIndex = 10;
			this.lblLinkText.Text = "{Param: LINKTEXT}";
			// 
			// cmdSend
			// 
			this.cmdSend.Location = new System.Drawing.Point(376, 209);
			this.cmdSend.Name = "cmdSend";
			this.cmdSend.Size = new System.Drawing.Size(89, 23);
			this.cmdSend.TabIndex = 1;
			this.cmdSend.Text = "&Send";
			this.cmdSend.UseVisualStyleBackColor = true;
			this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
			// 
			// Testbutton1
			// 
			this.Testbutton1.AutoSize = true;
			this.Testbutton1.BackColor = System.Drawing.Color.Transparent;
			this.Testbutton1.Location = new System.Drawing.Point(9, 209);
			this.Testbutton1.Name = "Testbutton1";
			this.Testbutton1.Size = new System.Drawing.Size(28, 25);
			this.Testbutton1.TabIndex = 6;
			this.Testbutton1.Text = "&T";
			this.Testbutton1.UseVisualStyleBackColor = false;
			this.Testbutton1.Visible = false;
			this.Testbutton1.Click += new System.EventHandler(this.Testbutton1_Click);
			// 
			// cmdNoSend
			// 
			this.cmdNoSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdNoSend.Location = new System.Drawing.Point(472, 209);
			this.cmdNoSend.Name = "cmdNoSend";
			this.cmdNoSend.Size = new System.Drawing.Size(89, 23);
			this.cmdNoSend.TabIndex = 2;
			this.cmdNoSend.Text = "&Don\'t Send";
			this.cmdNoSend.UseVisualStyleBackColor = true;
			this.cmdNoSend.Click += new System.EventHandler(this.cmdNoSend_Click);
			// 
			// txtCustomReport
			// 
			this.txtCustomReport.Location = new System.Drawing.Point(6, 92);
			this.txtCustomReport.Multiline = true;
			this.txtCustomReport.Name = "txtCustomReport";
			this.txtCustomReport.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtCustomReport.Size = new System.Drawing.Size(554, 101);
			this.txtCustomReport.TabIndex = 5;
			// 
			// ReadLogTimer
			// 
			this.ReadLogTimer.Tick += new System.EventHandler(this.ReadLogTimer_Tick);
			// 
			// frmReport
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdNoSend;
			this.ClientSize = new System.Drawing.Size(572, 506);
			this.Controls.Add(this.Split1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmReport";
			this.Text = "{Param: TITLE}";
			this.Load += new System.EventHandler(this.frmReport_Load);
			this.Split1.Panel1.ResumeLayout(false);
			this.Split1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Split1)).EndInit();
			this.Split1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ReportIcon)).EndInit();
			this.Split2.Panel1.ResumeLayout(false);
			this.Split2.Panel1.PerformLayout();
			this.Split2.Panel2.ResumeLayout(false);
			this.Split2.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Split2)).EndInit();
			this.Split2.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Owns ReadLogTimer, so Dispose releases the timer through it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.SplitContainer Split1;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Button cmdNoSend;
		private System.Windows.Forms.Button cmdSend;
		private System.Windows.Forms.Label lblLowerDesc;
		private System.Windows.Forms.Label lblLinkText;
		private System.Windows.Forms.LinkLabel linkViewData;
		private System.Windows.Forms.Label lblQuestion;
		private System.Windows.Forms.TextBox txtCustomReport;
		private System.Windows.Forms.Button Testbutton1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TextBox txtError;
		private System.Windows.Forms.SplitContainer Split2;
		private System.Windows.Forms.Timer ReadLogTimer;
		private System.Windows.Forms.PictureBox ReportIcon;
	}
}
