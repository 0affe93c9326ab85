/*
 * Runs the launcher's main window, which drives three update stages in order: the launcher's own
 * update, the client update and the background update. Each stage runs on a worker thread and
 * reports back through status codes. StatusMessageHandler marshals each code onto the UI thread,
 * where GUIMessageHandler updates the progress counters, the status and time labels, or chains the
 * next stage. A launcher-update result of "restart_start" copies the launcher to a temp file,
 * starts that copy and closes this process. The window is skinned from per-language bitmaps with
 * an English fallback, hosts a WebView2 notes page, and shows language and region pop-ups above
 * their buttons. Start launches the game client, then either closes the launcher or, while a
 * background patch is pending, pauses and resumes it when the client exits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Management;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
namespace Hosting
{
	/// <summary>
	/// Skinned form that owns the patcher, its worker threads, the progress counters and the
	/// pop-ups; most of its state is only touched on the UI thread after marshalling.
	/// </summary>
	[ComVisible(false)]
	public class cMain : Form
	{
		/// <summary>
		/// Two ints in x, y order, so it can stand in for the point fields of MINMAXINFO when that
		/// struct is marshalled from a WM_GETMINMAXINFO LParam.
		/// </summary>
		public struct POINTAPI
		{
			public int x;
			public int y;
			public override string ToString()
			{
				return string.Format("x:{0} y:{1}", x, y);
			}
		}
		/// <summary>
		/// Runs the update stages; StartPatch hands its PatcherUpdate, ClientUpdate and
		/// BackgroundUpdate methods to worker threads, and it reports through the handler given to
		/// Init in FormLoad.
		/// </summary>
		private cPatcher m_Patcher;
		/// <summary>
		/// Every thread started by StartPatch; FormClose joins each one with a timeout and aborts
		/// the ones that do not finish.
		/// </summary>
		private List<Thread> m_lThreads;
		/// <summary>
		/// GUIMessageHandler wrapped once as a delegate, so Invoke and BeginInvoke can reuse it for
		/// every marshalled status code.
		/// </summary>
		private InterfaceDelegate m_GUIMessageHandler;
		/// <summary>
		/// Stays null until LanguageFormCreate runs, which happens only on a normal start, so every
		/// use checks for null first.
		/// </summary>
		private PopupForm m_LanguageForm;
		/// <summary>
		/// Stays null when region selection is disabled or on the restart path; OptionsButtonClear
		/// and ClickedRegionButton check for null.
		/// </summary>
		private PopupForm m_RegionForm;
		/// <summary>
		/// Per-file counter; PERCENT updates on it also feed the overall counter the difference
		/// they add.
		/// </summary>
		private cProgress m_CurrentProgress;
		/// <summary>
		/// Whole-stage counter that drives the lower bar and the ETA line unless m_bShowJobs
		/// selects the jobs counter.
		/// </summary>
		private cProgress m_OverallProgress;
		private cProgress m_JobsProgress;
		/// <summary>
		/// True only when LoadSkin found both the empty and the full bitmap; it decides whether
		/// values go to the skinned bar or to the standard ProgressBar.
		/// </summary>
		private bool m_bSkinPBCurrent;
		private bool m_bSkinPBOverall;
		/// <summary>
		/// Reset at each ETA_START; UpdateETA measures the elapsed time from it.
		/// </summary>
		private DateTime m_ETAStart;
		/// <summary>
		/// While false, the counters keep changing but UpdateCurrentProgress and
		/// UpdateOverallProgress leave the bars as they are.
		/// </summary>
		private bool m_bShowProgress;
		/// <summary>
		/// Set by an ETA_SHOW message of "JOBS" in any case, and cleared by ETA_HIDE; it switches
		/// the lower bar, the percentage and the ETA text to job counts.
		/// </summary>
		private bool m_bShowJobs;
		/// <summary>
		/// The running game process; while it is non-null, Start clicks and most Start skin changes
		/// are ignored. ClientExited clears it.
		/// </summary>
		private Process m_client;
		private FacebookPopup facebookPopup;
		/// <summary>
		/// Size of the ring buffer of speed samples; with the default 100 ms timer interval, 100
		/// samples cover about ten seconds of ticks.
		/// </summary>
		private const int m_nlistSpeedMax = 100;
		/// <summary>
		/// Starts at -1, so the first SetAveSpeed call advances it to slot 0.
		/// </summary>
		private int m_nIndexSpeed;
		private double[] m_arraySpeed;
		/// <summary>
		/// Becomes true the first time 70 positive samples exist and the peaks are trimmed; nothing
		/// resets it afterwards.
		/// </summary>
		private bool bIsStabilizedGetheredSpeedRate;
		/// <summary>
		/// Elapsed time since ETA_START, updated by UpdateETA and read again by ShowAveSpeedRate
		/// for the speed text.
		/// </summary>
		private TimeSpan m_tElapsed;
		/// <summary>
		/// Set when the constructor throws; FormLoad then skips the update stages and reports the
		/// launcher update as failed.
		/// </summary>
		private bool m_bIsErrorInitialize;
		private string m_InstallationType;
		/// <summary>
		/// Suffix appended to every "Done" status line; it is either empty or already wrapped as "
		/// &lt;text&gt;" by the setter below.
		/// </summary>
		private static string m_sIsPatchServerOffline;
		private bool bOptionsAreExpanded;
		/// <summary>
		/// Set only by the debug-only SetNoThread; when true, StartPatch runs each stage on the
		/// calling thread instead of starting a new one.
		/// </summary>
		private bool m_bIsNoThread;
		internal cPatcher Patcher
		{
			get
			{
				return this.m_Patcher;
			}
		}
		/// <summary>
		/// An empty value is stored as is, so the suffix disappears; any other value is wrapped so
		/// it can be appended straight after the status text. For example, "offline" is stored as "
		/// &lt;offline&gt;".
		/// </summary>
		public static string IsPatchServerOffline
		{
			get
			{
				return cMain.m_sIsPatchServerOffline;
			}
			set
			{
				if ("" == value)
				{
					cMain.m_sIsPatchServerOffline = value;
					return;
				}
				cMain.m_sIsPatchServerOffline = " <" + value + ">";
			}
		}
		/// <summary>
		/// Created in InitSettings; the code reads and writes the settings through
		/// cPatcherSettings' static members.
		/// </summary>
		private cPatcherSettings m_PatcherSettings;
		/// <summary>
		/// True from a mouse-down on the form background until the matching mouse-up;
		/// frmMain_MouseMove only moves the window while it is set.
		/// </summary>
		private bool m_bDrag;
		/// <summary>
		/// Client-area point where the drag began, kept so the grabbed point stays under the
		/// cursor.
		/// </summary>
		private Point m_StartPoint = new Point(0, 0);
		/// <summary>
		/// Loaded by LoadSkin and null when its file is missing; SkinControl then leaves the button
		/// looking as it did before.
		/// </summary>
		private Bitmap m_bmpErrorStartButton;
		private Bitmap m_bmpDisableRepairButton;
		private Bitmap m_bmpDisableRegionButton;
		/// <summary>
		/// Owns ETATimer and is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private Button btnMinimiseWindow;
		private Button btnCloseWindow;
		private Button btnStart;
		private PictureBox picUpdating;
		private ProgressBar pbCurrent;
		private cProgressBar pbSkinCurrent;
		private ProgressBar pbOverall;
		private cProgressBar pbSkinOverall;
		private WebView2 browser;
		private Label lblStatus;
		private Label lblETA;
		private System.Windows.Forms.Timer ETATimer;
		private Button btnTestbutton1;
		private Label lblTest;
		/// <summary>
		/// Each button's tooltip text is assigned in LoadSkin, so it follows language changes.
		/// </summary>
		private ToolTip ttbtnOptions = new ToolTip();
		private ToolTip ttbtnLanguage = new ToolTip();
		private ToolTip ttbtnRegion = new ToolTip();
		private ToolTip ttbtnRepair = new ToolTip();
		private Button btnRepair;
		private Button btnLanguage;
		private Button btnOptions;
		private Button btnRegion;
		/// <summary>
		/// The region button is hidden in both directions, while language and repair follow the
		/// toggle; the flag flips last, so afterwards it holds the new state.
		/// </summary>
		private void OptionButtonToggle()
		{
			this.btnRegion.Hide();
			if (this.bOptionsAreExpanded)
			{
				this.btnLanguage.Hide();
				this.btnRepair.Hide();
			}
			else
			{
				this.btnLanguage.Show();
				this.btnRepair.Show();
			}
			this.bOptionsAreExpanded = !this.bOptionsAreExpanded;
		}
		/// <summary>
		/// The order matters: settings and localisation load before the controls are built, the
		/// controls exist before they are touched, and the pop-ups are built only on a normal
		/// start. Any exception is logged and recorded in m_bIsErrorInitialize instead of escaping,
		/// so the form can still open and show the failure.
		/// </summary>
		public cMain()
		{
			// These assignments come before the try block, so the speed buffer and the popup
			// object exist even if initialisation fails part-way.
			this.m_bShowProgress = true;
			this.facebookPopup = new FacebookPopup();
			this.m_nIndexSpeed = -1;
			this.m_arraySpeed = new double[m_nlistSpeedMax];
			try
			{
				cDownloader.CommunicateWithGalleNex(etCommuncationCode.LAUNCHERSTART);
				// Must run before anything reads cPatcherSettings, because it loads the config
				// files, the patch and notes URLs, and the language tables.
				this.InitSettings();
				this.m_Patcher = new cPatcher();
				this.m_lThreads = new List<Thread>();
				this.m_GUIMessageHandler = new InterfaceDelegate(this.GUIMessageHandler);
				this.m_CurrentProgress = new cProgress();
				this.m_OverallProgress = new cProgress();
				this.m_JobsProgress = new cProgress();
				cStats.CreatePatcherStats();
				// Only after this do the controls exist; every line that touches a control has to
				// come later.
				this.InitializeComponent();
				this.lblETA.Text = "";
				this.lblStatus.Text = "";
				this.btnLanguage.Hide();
				this.btnRegion.Hide();
				this.btnRepair.Hide();
				// Subscribed before InitializeAsync starts, so the completion event cannot fire
				// before a handler is attached.
				this.browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
				// This is an async void method, so it returns at its first await and the
				// constructor carries on while WebView2 initialises.
				this.InitializeAsync();
				// "restart_start" is the launcher status of a process started by RestartStart;
				// that path skips saving layout and building the pop-ups.
				if ("restart_start" != Program.LauncherStatus)
				{
					// Captures the designer positions before LoadSkin moves the buttons to their
					// skin locations.
					this.SaveLocationGUI();
					this.m_InstallationType = GameInstallationRegistry.GetRegistryValue("Installation Type");
					// A default is written only when the registry value is missing, and an
					// existing value is never overwritten; the normal and restart paths write
					// different defaults.
					if (this.m_InstallationType == null)
					{
						GameInstallationRegistry.SetRegistryValue("Installation Type", "110101119");
					}
					this.LanguageFormCreate();
					this.RegionFormCreate();
				}
				else
				{
					this.m_InstallationType = GameInstallationRegistry.GetRegistryValue("Installation Type");
					if (this.m_InstallationType == null)
					{
						GameInstallationRegistry.SetRegistryValue("Installation Type", "111108100");
					}
				}
				WindowsFirewall.WhitelistGameAndVivoxService();
				// User painting with double buffering in WM_PAINT only, which keeps the skinned
				// window from flickering.
				this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				// Touches the window Handle, which forces the window handle to be created here in
				// the constructor.
				this.InitSysMenu();
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
				this.m_bIsErrorInitialize = true;
			}
		}
		/// <summary>
		/// The user data folder is created first because CreateAsync uses it as the WebView2 user
		/// data folder. A failure is logged, and only the notes page is lost.
		/// </summary>
		private async void InitializeAsync()
		{
			try
			{
				if (!Directory.Exists(cGlobals.LOCALAPPDATA_PATH))
				{
					Directory.CreateDirectory(cGlobals.LOCALAPPDATA_PATH);
				}
				// A null browser folder makes WebView2 use the installed runtime, and the
				// launcher's local data folder serves as the user data folder.
				var environment = await CoreWebView2Environment.CreateAsync(null, cGlobals.LOCALAPPDATA_PATH, null);
				await browser.EnsureCoreWebView2Async(environment);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Fires once EnsureCoreWebView2Async finishes. On failure it only shows a message box and
		/// the page stays blank. On success it hooks the new-window and context-menu events and
		/// then navigates; an empty NotesURL leaves the page blank.
		/// </summary>
		private void Browser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
		{
			if (!e.IsSuccess)
			{
				MessageBox.Show("Unable to display APB Reloaded Notes web page. This may be caused by problems with your Edige installation, please try updating or reinstalling Edge.", "Error displaying APB Reloaded Notes web page", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			this.browser.CoreWebView2.NewWindowRequested += this.browser_NewWindowRequested;
			this.browser.AllowExternalDrop = false;
			this.browser.CoreWebView2.ContextMenuRequested += this.browser_ContextMenuRequested;
			string notesURL = cPatcherSettings.NotesURL;
			if (!string.IsNullOrEmpty(notesURL))
			{
				this.browser.CoreWebView2.Navigate(notesURL);
			}
		}
		private void browser_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
		{
			// Marking the request as handled without adding items suppresses the default context
			// menu.
			e.Handled = true;
		}
		/// <summary>
		/// New-window requests never open inside WebView2. Absolute http and https links go to
		/// Help.ShowHelp to open outside the launcher, and every other request is dropped, because
		/// Handled is set either way.
		/// </summary>
		private void browser_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
		{
			try
			{
				Uri uri;
				if (Uri.TryCreate(e.Uri, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				{
					Help.ShowHelp(browser, uri.AbsoluteUri);
				}
				e.Handled = true;
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// The form is hidden while the patcher initialises, then shown. The bars get a maximum of
		/// 100 because they receive percentages. After an initialisation error it goes straight to
		/// a failed launcher update. Otherwise it removes leftover temp files and starts stage one.
		/// </summary>
		private void FormLoad(object sender, EventArgs e)
		{
			this.Hide();
			// The patcher gets StatusMessageHandler, not GUIMessageHandler, so its worker threads
			// report through the marshalling path.
			this.m_Patcher.Init(new InterfaceDelegate(this.StatusMessageHandler), cGlobals.GetParentDir());
			this.Text = "STFU Launcher";
			this.pbCurrent.Maximum = 100;
			this.pbSkinCurrent.Maximum = 100;
			this.pbOverall.Maximum = 100;
			this.pbSkinOverall.Maximum = 100;
			base.Show();
			if (this.m_bIsErrorInitialize)
			{
				this.lblStatus.Text = "";
				this.lblETA.Text = "";
				this.GUIMessageHandler(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, "error");
				return;
			}
			string launcherStatus = Program.LauncherStatus;
			// On "restart_start" the running executable is the temp copy that RestartStart
			// launched, so the temp files are left in place. Any other status removes them, and
			// "restart_done" also prunes empty directories under the parent folder.
			if (launcherStatus != "restart_start")
			{
				if (launcherStatus != "restart_done")
				{
					this.RemoveLauncherTempFile();
				}
				else
				{
					this.RemoveLauncherTempFile();
					cGlobals.RemoveEmptyDirectories(cGlobals.GetParentDir(), cGlobals.aIgnoreEmptyDirectoriesList);
				}
			}
			// Called directly, since this runs on the UI thread; it begins the launcher
			// self-update with an empty message.
			this.GUIMessageHandler(etStatusCode.STATUS_PATCHER_UPDATE_START, "");
		}
		/// <summary>
		/// Deletes the launcher and bug-report temp copies from the current directory. Any failure
		/// is logged rather than stopping start-up.
		/// </summary>
		internal void RemoveLauncherTempFile()
		{
			try
			{
				if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), cGlobals.LAUNCHER_TEMP_FILE_NAME)))
				{
					// The file name is used as a GetFiles search pattern, so every match is
					// deleted.
					FileInfo[] launcherFileInfo = this.GetLauncherFileInfo(Directory.GetCurrentDirectory(), cGlobals.LAUNCHER_TEMP_FILE_NAME);
					for (int i = 0; i < launcherFileInfo.Length; i++)
					{
						cGlobals.DeleteFile(launcherFileInfo[i].FullName, true);
					}
				}
				if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), cGlobals.BUG_REPORT_TEMP_FILE_NAME)))
				{
					FileInfo[] launcherFileInfo = this.GetLauncherFileInfo(Directory.GetCurrentDirectory(), cGlobals.BUG_REPORT_TEMP_FILE_NAME);
					for (int i = 0; i < launcherFileInfo.Length; i++)
					{
						cGlobals.DeleteFile(launcherFileInfo[i].FullName, true);
					}
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Because of Conditional("DEBUG"), calls to these methods are removed from builds without
		/// DEBUG defined, so the test button and label stay hidden and unwired.
		/// </summary>
		[Conditional("DEBUG")]
		private void InitializeComponentTestbutton1()
		{
			try
			{
				this.btnTestbutton1.Visible = true;
				this.btnTestbutton1.Click += new EventHandler(this.btnTest_Click);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		[Conditional("DEBUG")]
		private void InitializeComponentTestLabel()
		{
			try
			{
				this.lblTest.Visible = true;
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		[Conditional("DEBUG")]
		public void SetNoThread()
		{
			this.m_bIsNoThread = true;
		}
		/// <summary>
		/// Stores the designer location of each button on its skin resource entry; both option
		/// entries get btnOptions' location because one control shows both states.
		/// </summary>
		private void SaveLocationGUI()
		{
			try
			{
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).LocationGUI = this.btnCloseWindow.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).LocationGUI = this.btnMinimiseWindow.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse).LocationGUI = this.btnOptions.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded).LocationGUI = this.btnOptions.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).LocationGUI = this.btnLanguage.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).LocationGUI = this.btnRegion.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair).LocationGUI = this.btnRepair.Location;
				cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).LocationGUI = this.btnStart.Location;
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Stops the spinner with Start disabled and marks PATCHERROR, so FormClose sends no exit
		/// notice. It also turns off log reporting, prints the stats and logs the error text.
		/// </summary>
		private void StopPatchError(string strText)
		{
			this.StopUpdating(false);
			cGlobals.eLauncherProgressionState = etLauncherProgressionState.PATCHERROR;
			cPatcherSettings.m_bLogReportEnabled = false;
			cStats.Print();
			cLog.Error(strText);
		}
		/// <summary>
		/// Writes PATCH_SUCCESS into the stats of the current downloader; nothing is written when
		/// there is no current downloader. The handler writes "FALSE" first on each completion and
		/// overwrites it with "TRUE" on the success paths.
		/// </summary>
		private void StatsUpdatePatchSuccess(string sIsSuccess)
		{
			if (this.m_Patcher.CurrentDownloader != null)
			{
				cStats.IDictionary<cStats.etOverall, string>.Update(cStats.etOverall.PATCH_SUCCESS, sIsSuccess, ref cStats.GetStats(this.m_Patcher.CurrentDownloader.PatchDelimitName).m_dicOverall);
			}
		}
		/// <summary>
		/// In no-thread mode the stage runs synchronously. Otherwise a new thread runs it with the
		/// en-US culture, so number parsing and formatting on that thread do not depend on the
		/// user's locale. The thread is recorded for FormClose.
		/// </summary>
		private void StartPatch(string sMessage, ParameterizedThreadStart fnUpdate)
		{
			try
			{
				if (this.m_bIsNoThread)
				{
					fnUpdate(sMessage);
				}
				else
				{
					Thread thread = new Thread(fnUpdate);
					System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US", true);
					thread.CurrentCulture = culture;
					thread.CurrentUICulture = culture;
					thread.Start(sMessage);
					this.m_lThreads.Add(thread);
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// The state machine of the update stages, and it must run on the UI thread. Completion
		/// codes inspect sMessage and either chain the next stage or stop with an error. Progress
		/// codes parse sMessage as a number, and any parse failure lands in the catch at the end
		/// and is logged.
		/// </summary>
		private void GUIMessageHandler(etStatusCode eStatusCode, string sMessage)
		{
			try
			{
				// Only codes ordered before STATUS_UPDATE in the enum are logged, which keeps the
				// frequent progress and ETA codes out of the log.
				if (eStatusCode < etStatusCode.STATUS_UPDATE)
				{
					cLog.Write(eStatusCode.ToString() + " " + sMessage);
				}
				switch (eStatusCode)
				{
					// Shows the error, then closes; the close path ends the process.
					case etStatusCode.STATUS_FATAL_ERROR:
						{
							cMessageBoxEx.Show("STFU Launcher " + cLocalizationTable.CannotContinueDueToTheFollowingError + ":\n" + sMessage, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
							this.CloseApplication();
							break;
						}
					case etStatusCode.STATUS_PATCHER_UPDATE_START:
						{
							this.StartUpdating();
							this.StartPatch(sMessage, this.m_Patcher.PatcherUpdate);
							break;
						}
					// Launcher self-update results: "" continues to the client update, and
					// "repair" continues to it in repair mode. "restart_start" relaunches the temp
					// copy and closes this process. "error" or any other text stops with an error.
					case etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED:
						{
							this.StatsUpdatePatchSuccess("FALSE");
							if (sMessage != "restart_start")
							{
								if (sMessage != "repair")
								{
									if (sMessage != "")
									{
										if (sMessage == "error")
										{
											cLog.Warning("Launcher update failed");
											this.StopPatchError(this.lblStatus.Text);
										}
										else
										{
											cLog.Warning("Launcher update but unknown ERROR message:" + sMessage);
											this.StopPatchError(this.lblStatus.Text);
										}
									}
									else
									{
										this.StatsUpdatePatchSuccess("TRUE");
										this.GUIMessageHandler(etStatusCode.STATUS_CLIENT_UPDATE_START, "");
									}
								}
								else
								{
									this.StatsUpdatePatchSuccess("TRUE");
									this.GUIMessageHandler(etStatusCode.STATUS_CLIENT_UPDATE_START, "repair");
								}
							}
							else
							{
								this.StatsUpdatePatchSuccess("TRUE");
								// Log reporting is turned off before the restart, so closing this
								// process does not report it as a failure.
								cPatcherSettings.m_bLogReportEnabled = false;
								this.RestartStart();
								this.CloseApplication();
							}
							break;
						}
					case etStatusCode.STATUS_CLIENT_UPDATE_START:
						{
							// A 32-bit Intel process on an OS with major version below 6 is
							// refused and the launcher closes; any other system starts the client
							// update.
							if (cOSInfo.GetProcessArchitectureEnum() == eProcessorArchitecture.INTEL_32BIT && cOSInfo.OSMajorVersion < 6)
							{
								cMessageBoxEx.Show(cLocalizationTable.OperatingSystemUnsupported, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
								this.CloseApplication();
							}
							else
							{
								this.StartUpdating();
								this.StartPatch(sMessage, this.m_Patcher.ClientUpdate);
							}
							break;
						}
					// Client results: "reboot_now" closes, and "reboot_later" stops with Start
					// disabled. "error" stops with an error, while "repair" fills the bars,
					// enables Start and moves on to the background update. "request_repair" runs
					// the client update again in repair mode, "" fills the bars and moves on, and
					// any other text is only logged.
					case etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED:
						{
							this.StatsUpdatePatchSuccess("FALSE");
							if (sMessage != "reboot_now")
							{
								if (sMessage != "reboot_later")
								{
									if (sMessage != "error")
									{
										if (sMessage != "repair")
										{
											if (sMessage != "request_repair")
											{
												if (sMessage != "")
												{
													cStats.Print();
													cLog.Error("known message:" + sMessage);
												}
												else
												{
													this.DrawCompleteProgressBar();
													this.StatsUpdatePatchSuccess("TRUE");
													this.GUIMessageHandler(etStatusCode.STATUS_BACKGROUND_UPDATE_START, "");
												}
											}
											else
											{
												this.DrawCompleteProgressBar();
												this.StatsUpdatePatchSuccess("TRUE");
												this.StartUpdating();
												this.StartPatch("repair", this.m_Patcher.ClientUpdate);
											}
										}
										else
										{
											this.DrawCompleteProgressBar();
											// Start is re-enabled here, although the background
											// start that follows hides it again unless that stage
											// was already started.
											this.StopUpdating(true);
											this.StatsUpdatePatchSuccess("TRUE");
											cStats.Print();
											this.GUIMessageHandler(etStatusCode.STATUS_BACKGROUND_UPDATE_START, "");
										}
									}
									else
									{
										cLog.Warning("Client update failed");
										this.StopPatchError(this.lblStatus.Text);
									}
								}
								else
								{
									this.StopUpdating(false);
									this.StatsUpdatePatchSuccess("TRUE");
									cStats.Print();
								}
							}
							else
							{
								this.CloseApplication();
							}
							break;
						}
					// m_bIsBGPatchStarted makes the background stage start at most once per
					// process, however many completions request it.
					case etStatusCode.STATUS_BACKGROUND_UPDATE_START:
						{
							if (!this.m_Patcher.m_bIsBGPatchStarted)
							{
								this.StartUpdating();
								this.m_Patcher.m_bIsBGPatchStarted = true;
								this.StartPatch(sMessage, this.m_Patcher.BackgroundUpdate);
								cGlobals.eApplicationState = etApplicationState.RUNNING;
							}
							break;
						}
					// Background results: "exit" closes. Any other result enables Start first.
					// "available" records that a patch can be downloaded later, "downloaded" fills
					// the bars, "" just reports done, and anything else is logged as a failure.
					case etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED:
						{
							this.StatsUpdatePatchSuccess("FALSE");
							if (sMessage != "exit")
							{
								this.StopUpdating(true);
								if (sMessage == "available")
								{
									// Makes btnStart_Click pause and minimise instead of closing,
									// and ClientExited resume the download after the game exits.
									this.m_Patcher.IsBGDownloadAvailable = true;
									this.UpdateStatus(cLocalizationTable.Done + " <" + cLocalizationTable.BackgroundPatchAvailable + ">" + cMain.IsPatchServerOffline);
								}
								else if (sMessage == "downloaded")
								{
									this.DrawCompleteProgressBar();
									this.UpdateStatus(cLocalizationTable.Done + " <" + cLocalizationTable.BackgroundPatchDownloadComplete + ">" + cMain.IsPatchServerOffline);
									this.StatsUpdatePatchSuccess("TRUE");
									cStats.Print();
								}
								else if (sMessage == "")
								{
									this.UpdateStatus(cLocalizationTable.Done + cMain.IsPatchServerOffline);
									this.StatsUpdatePatchSuccess("TRUE");
									cStats.Print();
								}
								else
								{
									cStats.Print();
									cLog.Warning(this.lblStatus.Text);
									cLog.Warning("Background update failed");
								}
							}
							else
							{
								this.CloseApplication();
							}
							break;
						}
					case etStatusCode.STATUS_UPDATE:
						{
							this.UpdateStatus(sMessage);
							break;
						}
					case etStatusCode.TEST_LABEL_UPDATE:
						{
							this.UpdateTestLabel(sMessage);
							break;
						}
					case etStatusCode.ETA_START:
						{
							// Enables the timer, resets the start time, and computes the first
							// values now instead of waiting for the first tick.
							this.ETATimer.Enabled = true;
							this.m_ETAStart = DateTime.Now;
							this.UpdateETA();
							break;
						}
					case etStatusCode.ETA_STOP:
						{
							// One last update before the timer stops, so the label shows the final
							// values.
							this.UpdateETA();
							this.ETATimer.Enabled = false;
							break;
						}
					case etStatusCode.ETA_SHOW:
						{
							this.m_bShowJobs = (sMessage.ToUpper() == "JOBS");
							this.lblETA.Visible = true;
							break;
						}
					case etStatusCode.ETA_HIDE:
						{
							this.lblETA.Visible = false;
							this.m_bShowJobs = false;
							break;
						}
					case etStatusCode.PROGRESS_RESET:
						{
							this.ResetProgress();
							break;
						}
					case etStatusCode.PROGRESS_SHOW:
						{
							this.m_bShowProgress = true;
							break;
						}
					case etStatusCode.PROGRESS_HIDE:
						{
							// Pushes the final values to the bars before freezing them, so a
							// hidden bar does not stop short of its last value.
							this.UpdateCurrentProgress();
							this.UpdateOverallProgress();
							this.m_bShowProgress = false;
							break;
						}
					case etStatusCode.PROGRESS_CURRENT_SET_MAXIMUM:
						{
							this.m_CurrentProgress.Maximum = long.Parse(sMessage);
							break;
						}
					// Forwards the growth of the current counter to the overall counter. For
					// example, going from 400 to 600 adds 200. A drop, such as 900 to 300, means
					// the counter restarted for a new file, so the full 300 is added.
					case etStatusCode.PROGRESS_CURRENT_UPDATE_PERCENT:
						{
							long nOldValue = this.m_CurrentProgress.Value;
							this.m_CurrentProgress.UpdatePercent(int.Parse(sMessage));
							long nNewValue = this.m_CurrentProgress.Value;
							long nAdded;
							if (nNewValue >= nOldValue)
							{
								nAdded = nNewValue - nOldValue;
							}
							else
							{
								nAdded = nNewValue;
							}
							this.GUIMessageHandler(etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED, nAdded.ToString());
							break;
						}
					// Moves only the current bar, for callers that account for the overall total
					// on their own.
					case etStatusCode.PROGRESS_CURRENT_UPDATE_PERCENT_BUT_NOT_UPDATE_OVERALL:
						{
							this.m_CurrentProgress.UpdatePercent(int.Parse(sMessage));
							break;
						}
					// The same amount is added to the current counter and to the overall counter.
					case etStatusCode.PROGRESS_CURRENT_UPDATE_ACCUMULATED:
						{
							this.m_CurrentProgress.UpdateAccumulated(long.Parse(sMessage));
							this.GUIMessageHandler(etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED, sMessage);
							break;
						}
					case etStatusCode.PROGRESS_OVERALL_SET_MAXIMUM:
						{
							this.m_OverallProgress.Maximum = long.Parse(sMessage);
							break;
						}
					case etStatusCode.PROGRESS_OVERALL_UPDATE_PERCENT:
						{
							this.m_OverallProgress.UpdatePercent(int.Parse(sMessage));
							break;
						}
					case etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED:
						{
							this.m_OverallProgress.UpdateAccumulated(long.Parse(sMessage));
							break;
						}
					case etStatusCode.PROGRESS_JOBS_SET_MAXIMUM:
						{
							this.m_JobsProgress.Maximum = long.Parse(sMessage);
							break;
						}
					case etStatusCode.PROGRESS_JOBS_UPDATE:
						{
							this.m_JobsProgress.Update(long.Parse(sMessage));
							break;
						}
					case etStatusCode.PROGRESS_JOBS_UPDATE_PERCENT:
						{
							this.m_JobsProgress.UpdatePercent(int.Parse(sMessage));
							break;
						}
					case etStatusCode.PROGRESS_JOBS_UPDATE_ACCUMULATED:
						{
							this.m_JobsProgress.UpdateAccumulated(long.Parse(sMessage));
							break;
						}
					// PROGRESS_OVERALL_UPDATE has no handling of its own and is logged like any
					// unknown code.
					case etStatusCode.PROGRESS_OVERALL_UPDATE:
					default:
						{
							cLog.Error("known message:" + sMessage);
							break;
						}
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Off the UI thread, synchronous mode uses Invoke, which blocks the worker until the UI
		/// has handled the code; otherwise BeginInvoke queues it and returns at once. On the UI
		/// thread the handler is called directly.
		/// </summary>
		private void InvokeHelperGUIMessageHandler(bool bIsSynchronous, etStatusCode eStatusCode, string sMessage)
		{
			if (base.InvokeRequired)
			{
				if (bIsSynchronous)
				{
					base.Invoke(this.m_GUIMessageHandler, eStatusCode, sMessage);
					return;
				}
				base.BeginInvoke(this.m_GUIMessageHandler, eStatusCode, sMessage);
				return;
			}
			else
			{
				this.m_GUIMessageHandler(eStatusCode, sMessage);
			}
		}
		/// <summary>
		/// Entry point for worker threads. Codes are dropped once closing has begun, so nothing is
		/// marshalled to a form that is shutting down. Any exception while marshalling is turned
		/// into ApplicationExitException on the worker's side.
		/// </summary>
		internal void StatusMessageHandler(etStatusCode eStatusCode, string sMessage)
		{
			if (cGlobals.eApplicationState == etApplicationState.CLOSING)
			{
				return;
			}
			try
			{
				if (cUISettings.m_bSynchronous)
				{
					this.InvokeHelperGUIMessageHandler(true, eStatusCode, sMessage);
				}
				else
				{
					this.InvokeHelperGUIMessageHandler(false, eStatusCode, sMessage);
				}
			}
			catch (Exception)
			{
				throw new ApplicationExitException();
			}
		}
		/// <summary>
		/// Close raises FormClosing, and FormClose ends the whole process.
		/// </summary>
		private void CloseApplication()
		{
			base.Close();
		}
		/// <summary>
		/// The exit notice depends on progression: PATCHINGCOMPLETE sends LAUNCHEREXIT, launching
		/// the game or a patch error sends none, and any other state sends LAUNCHEREXITPATCHING.
		/// CLOSING is set before waiting on the threads, so status messages sent in the meantime
		/// are dropped.
		/// </summary>
		private void FormClose(object sender, FormClosingEventArgs e)
		{
			if (cGlobals.eLauncherProgressionState == etLauncherProgressionState.PATCHINGCOMPLETE)
			{
				cDownloader.CommunicateWithGalleNex(etCommuncationCode.LAUNCHEREXIT);
			}
			else if (cGlobals.eLauncherProgressionState != etLauncherProgressionState.LAUCHINGGAME && cGlobals.eLauncherProgressionState != etLauncherProgressionState.PATCHERROR)
			{
				cDownloader.CommunicateWithGalleNex(etCommuncationCode.LAUNCHEREXITPATCHING);
			}
			cGlobals.eApplicationState = etApplicationState.CLOSING;
			this.OptionsButtonClear();
			this.Visible = false;
			this.SaveConfig();
			try
			{
				// A finished thread is aborted at once. A running one gets THREAD_JOIN_TIME to end
				// and is aborted if it has not.
				this.m_lThreads.ForEach(delegate(Thread t)
				{
					if (!t.IsAlive)
					{
						cLog.Write("Terminating thread " + t.GetHashCode().ToString());
						t.Abort();
						return;
					}
					if (!t.Join(cGlobals.THREAD_JOIN_TIME))
					{
						cLog.Write("Terminating thread " + t.GetHashCode().ToString());
						t.Abort();
					}
				});
				cStats.Print();
				this.m_Patcher.Close();
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
			finally
			{
				cLog.Close();
				Program.ReleaseMutex();
			}
			// Ends the process even if aborted threads or other foreground threads are still
			// alive; the log and mutex are released first in the finally block.
			Environment.Exit(0);
		}
		/// <summary>
		/// Keeps at most the first 65535 characters. For example, a 70000-character message is cut
		/// to 65535. A message of exactly 65535 passes the check but loses nothing.
		/// </summary>
		private void UpdateStatus(string sMessage)
		{
			if (65535 <= sMessage.Length)
			{
				sMessage = sMessage.Remove(65535, sMessage.Length - 65535);
			}
			this.lblStatus.Text = sMessage;
		}
		private void UpdateTestLabel(string sMessage)
		{
			this.lblTest.Text = sMessage;
		}
		/// <summary>
		/// Resumes the paused background download: it sets the state back to RUNNING, shows the
		/// speed again, and sets the patcher's m_StartBackgroundDownload event.
		/// </summary>
		private void StartBackgroundDownload()
		{
			cGlobals.eApplicationState = etApplicationState.RUNNING;
			cGlobals.bIsNotDisplaySpeedRate = false;
			this.m_Patcher.m_StartBackgroundDownload.Set();
		}
		/// <summary>
		/// Copies the first file matching sSourceFileName, searched in the download's Launcher
		/// folder and then the current directory, over sDestFileName. It returns true on the first
		/// successful copy. It returns false when no file is found, when every attempt fails, or on
		/// any other error.
		/// </summary>
		internal bool CreateTempFile(string sSourceFileName, string sDestFileName)
		{
			try
			{
				FileInfo[] aNewLauncherFileInfo = this.GetAppreciateNewLauncherFileInfo(sSourceFileName);
				if (aNewLauncherFileInfo == null)
				{
					return false;
				}
				if (aNewLauncherFileInfo.Length == 0)
				{
					cLog.Warning("Skip: Can't find " + sSourceFileName);
					return false;
				}
				foreach (FileInfo fileInfo in aNewLauncherFileInfo)
				{
					// Attributes on the destination are cleared before any copy attempt.
					cGlobals.ClearAttribute(sDestFileName);
					int nTry = 0;
					// On an IOException the process holding the destination is killed and the copy
					// is tried again. The check 10 >= ++nTry allows 11 attempts in all: the first
					// plus ten retries.
					do
					{
						try
						{
							fileInfo.CopyTo(sDestFileName, true);
							return true;
						}
						catch (IOException)
						{
							cGlobals.FindAndKillProcess(sDestFileName, true);
						}
					}
					while (10 >= ++nTry);
				}
				return false;
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
			return false;
		}
		/// <summary>
		/// Copies the launcher and the bug reporter to their temp names and starts the temp
		/// launcher with the arguments "restart_start", "PID:&lt;id&gt;" and, when there is one,
		/// "user:&lt;name&gt;". The copy results are ignored; the method returns false only when
		/// something throws.
		/// </summary>
		private bool RestartStart()
		{
			try
			{
				cLog.Write("Restarting");
				this.CreateTempFile(cGlobals.APPLICATION_FILE_NAME, cGlobals.LAUNCHER_TEMP_FILE_NAME);
				this.CreateTempFile(cGlobals.BUG_REPORT_FILE_NAME, cGlobals.BUG_REPORT_TEMP_FILE_NAME);
				List<string> list = new List<string> { "restart_start" };
				list.Add("PID:" + Process.GetCurrentProcess().Id.ToString());
				if (!string.IsNullOrEmpty(Program.ArcUsername))
				{
					list.Add("user:" + Program.ArcUsername);
				}
				cGlobals.StartProcess(cGlobals.LAUNCHER_TEMP_FILE_NAME, list.ToArray());
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
				return false;
			}
			return true;
		}
		/// <summary>
		/// sLauncherFileName is a GetFiles search pattern, so it can match several files. The
		/// result is null when the search fails, for example on a missing directory.
		/// </summary>
		public FileInfo[] GetLauncherFileInfo(string sDir, string sLauncherFileName)
		{
			FileInfo[] aFileInfo = null;
			try
			{
				aFileInfo = new DirectoryInfo(sDir).GetFiles(sLauncherFileName);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
			return aFileInfo;
		}
		/// <summary>
		/// The current directory is searched only when the Launcher folder search succeeded and
		/// found nothing. A null result from a failed search is returned as is.
		/// </summary>
		public FileInfo[] GetAppreciateNewLauncherFileInfo(string sFileName)
		{
			FileInfo[] aFileInfo = null;
			try
			{
				aFileInfo = this.GetLauncherFileInfo(Path.Combine(this.m_Patcher.m_dlPatcher.GetDownloadDirname(), "Launcher"), sFileName);
				if (aFileInfo != null && aFileInfo.Length == 0)
				{
					aFileInfo = this.GetLauncherFileInfo(Directory.GetCurrentDirectory(), sFileName);
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
			return aFileInfo;
		}
		/// <summary>
		/// The updating image takes Start's place while a stage runs, and the repair button is
		/// disabled and shown with its disabled bitmap.
		/// </summary>
		private void StartUpdating()
		{
			this.picUpdating.Visible = true;
			this.btnStart.Visible = false;
			this.btnStart.Enabled = false;
			this.btnRepair.Enabled = false;
			this.btnRepairSkinControl(cButtons.etEvent.Default);
		}
		/// <summary>
		/// bResult decides whether Start becomes usable. Start gets its normal bitmap when enabled
		/// and the error bitmap when disabled, if that bitmap loaded.
		/// </summary>
		private void StopUpdating(bool bResult)
		{
			this.picUpdating.Visible = false;
			this.btnStart.Visible = true;
			this.btnStart.Enabled = bResult;
			this.btnRepair.Enabled = true;
			this.btnRepairSkinControl(cButtons.etEvent.Default);
			if (this.btnStart.Enabled)
			{
				this.SkinControl(this.btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				return;
			}
			if (this.m_bmpErrorStartButton != null)
			{
				this.SkinControl(this.btnStart, this.m_bmpErrorStartButton);
			}
		}
		/// <summary>
		/// Wraps an index into 0..99; for example, 100 becomes 0 and 137 becomes 37.
		/// </summary>
		private int GetAveSpeedCircularQueueIndex(int nIndex)
		{
			return nIndex % m_nlistSpeedMax;
		}
		/// <summary>
		/// Zeroes every slot. CalculateAveSpeed ignores zero slots, so this empties the history,
		/// while the stabilised flag keeps its value.
		/// </summary>
		private void ClearSpeedRates()
		{
			try
			{
				for (int i = 0; i < this.m_arraySpeed.Length; i++)
				{
					this.m_arraySpeed[i] = 0.0;
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// The index moves forward even when the sample is NaN or infinite, which happens with zero
		/// elapsed seconds (0/0 or n/0). The skipped slot keeps its older value.
		/// </summary>
		private void SetAveSpeed(double fSpeed)
		{
			this.m_nIndexSpeed = this.GetAveSpeedCircularQueueIndex(++this.m_nIndexSpeed);
			if (double.IsNaN(fSpeed))
			{
				return;
			}
			if (double.IsInfinity(fSpeed))
			{
				return;
			}
			this.m_arraySpeed[this.m_nIndexSpeed] = fSpeed;
		}
		/// <summary>
		/// Ascending sort puts the zero slots first and the positive samples from low to high. The
		/// index is reset, so the next sample overwrites slot 0.
		/// </summary>
		private void ArrangeSpeedRateHistory()
		{
			Array.Sort<double>(this.m_arraySpeed);
			this.m_nIndexSpeed = -1;
		}
		/// <summary>
		/// Zeroes the lowest and the highest quarter of the positive samples, capped at 16 at each
		/// end. CalculateAveSpeed calls it with at least 70 samples, so 70/4 = 17 is capped to 16,
		/// and 16 samples go from each end.
		/// </summary>
		private void RemovePeakSpeed(double fCountTotalIndex)
		{
			int nRemoveCount = 0;
			if (0.0 < fCountTotalIndex)
			{
				nRemoveCount = (int)(fCountTotalIndex / 4.0);
				if (16 < nRemoveCount)
				{
					nRemoveCount = 16;
				}
			}
			this.ArrangeSpeedRateHistory();
			int nFirstPositiveIndex = 0;
			for (int i = 0; i < this.m_arraySpeed.Length; i++)
			{
				if (0.0 < this.m_arraySpeed[i])
				{
					nFirstPositiveIndex = i;
					break;
				}
			}
			for (int i = 0; i < nRemoveCount; i++)
			{
				// The low end starts at the first positive slot after sorting; the high end counts
				// down from the last slot. The modulo keeps both indices in range.
				int nLowIndex = this.GetAveSpeedCircularQueueIndex(Math.Abs(nFirstPositiveIndex + i));
				int nHighIndex = this.GetAveSpeedCircularQueueIndex(Math.Abs(this.m_arraySpeed.Length - 1 - i));
				this.m_arraySpeed[nLowIndex] = 0.0;
				this.m_arraySpeed[nHighIndex] = 0.0;
			}
		}
		/// <summary>
		/// Returns the mean of the positive samples. Until 70 positive samples have been gathered
		/// it returns 0, so early and unsteady rates show no estimate. On first reaching 70 it
		/// trims the peaks once. For example, samples 100, 200 and 300 give 200.
		/// </summary>
		private double CalculateAveSpeed()
		{
			double fSum = 0.0;
			double fPositiveCount = 0.0;
			for (int i = 0; i < this.m_arraySpeed.Length; i++)
			{
				if (0.0 < this.m_arraySpeed[i])
				{
					fPositiveCount += 1.0;
				}
			}
			int nStabilizedCount = 70;
			if (!this.bIsStabilizedGetheredSpeedRate)
			{
				if (nStabilizedCount > fPositiveCount)
				{
					return 0.0;
				}
				this.RemovePeakSpeed(fPositiveCount);
				this.bIsStabilizedGetheredSpeedRate = true;
			}
			double fCount = 0.0;
			for (int i = 0; i < this.m_arraySpeed.Length; i++)
			{
				double fSpeed;
				if (0.0 < (fSpeed = this.m_arraySpeed[i]) && !double.IsNaN(fSpeed) && !double.IsInfinity(fSpeed))
				{
					fSum += fSpeed;
					if (0.0 < fSpeed)
					{
						fCount += 1.0;
					}
				}
			}
			if (0.0 >= fCount)
			{
				return 0.0;
			}
			return fSum / fCount;
		}
		/// <summary>
		/// Jobs mode reads the jobs counter, and every other case reads the overall counter; the
		/// next three helpers switch the same way.
		/// </summary>
		private long GetProgressValue()
		{
			if (this.m_bShowJobs)
			{
				return this.m_JobsProgress.Value;
			}
			return this.m_OverallProgress.Value;
		}
		private string GetProgressValueStringFormat(long nProgressValue)
		{
			if (this.m_bShowJobs)
			{
				return nProgressValue.ToString();
			}
			return cGlobals.FormatSizeValue(nProgressValue);
		}
		private long GetProgressMax()
		{
			if (this.m_bShowJobs)
			{
				return this.m_JobsProgress.Maximum;
			}
			return this.m_OverallProgress.Maximum;
		}
		private bool IsProgressNoValue100Percent()
		{
			if (this.m_bShowJobs)
			{
				return this.m_JobsProgress.m_bIs100PercentButNoValue;
			}
			return this.m_OverallProgress.m_bIs100PercentButNoValue;
		}
		/// <summary>
		/// Runs on each timer tick and on the ETA codes. It refreshes both bars and measures the
		/// elapsed time, which is held at zero if the clock moved backwards. It then adds a speed
		/// sample, progress so far divided by elapsed seconds, unless speed display is suppressed.
		/// Finally it derives the remaining time from the averaged speed and builds the ETA label.
		/// </summary>
		private void UpdateETA()
		{
			this.UpdateCurrentProgress();
			this.UpdateOverallProgress();
			if (0L <= DateTime.Now.Ticks - this.m_ETAStart.Ticks)
			{
				this.m_tElapsed = new TimeSpan(DateTime.Now.Ticks - this.m_ETAStart.Ticks);
			}
			else
			{
				this.m_tElapsed = default(TimeSpan);
			}
			long nRemaining = this.GetProgressMax() - this.GetProgressValue();
			TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0);
			if (!cGlobals.bIsNotDisplaySpeedRate)
			{
				this.SetAveSpeed(this.GetProgressValue() / this.m_tElapsed.TotalSeconds);
			}
			double aveSpeed = this.CalculateAveSpeed();
			if (0.0 < aveSpeed)
			{
				// Remaining seconds are the units left divided by units per second. For example,
				// 600 MB left at 2 MB/s gives 300 s.
				timeSpan = new TimeSpan(0, 0, (int)(nRemaining / aveSpeed));
			}
			string sElapsed = this.m_tElapsed.ToString();
			// A TimeSpan with a fractional part prints as "00:01:05.1234567"; everything from the
			// dot on is cut, which leaves "00:01:05".
			if (sElapsed.IndexOf('.') >= 0)
			{
				sElapsed = sElapsed.Substring(0, sElapsed.IndexOf('.'));
			}
			// The later checks override the earlier ones. For example, 300 s reads "5 Minutes", 90
			// s reads Floor(1.5) = "1 Minute", 30 s reads "< 1 Minute", 0 s reads Unknown, and
			// nothing remaining reads "0". The "#" format prints a value of 0 as empty.
			string sRemaining = timeSpan.TotalMinutes.ToString("#") + " " + cLocalizationTable.Minutes;
			if (timeSpan.Days > 0)
			{
				sRemaining = "> " + timeSpan.Days.ToString() + " " + cLocalizationTable.Days;
			}
			if (timeSpan.TotalSeconds < 120.0)
			{
				sRemaining = Math.Floor(timeSpan.TotalMinutes).ToString("#") + " " + cLocalizationTable.Minute;
			}
			if (timeSpan.TotalSeconds < 60.0)
			{
				sRemaining = "< 1 " + cLocalizationTable.Minute;
			}
			if (timeSpan.TotalSeconds <= 0.0)
			{
				sRemaining = cLocalizationTable.Unknown;
			}
			if (nRemaining == 0L)
			{
				sRemaining = "0";
			}
			string sProgress = "";
			// The value/maximum part appears only when a maximum is known and the counter is not
			// at 100% without a value.
			if (0L < this.GetProgressMax() && !this.IsProgressNoValue100Percent())
			{
				sProgress = string.Format(":{0}/{1} {2}   {3}",
					this.GetProgressValueStringFormat(this.GetProgressValue()),
					this.GetProgressValueStringFormat(this.GetProgressMax()),
					this.GetPercentageFormat(),
					this.ShowAveSpeedRate());
			}
			// The progress part starts with its own ':' so it reads as an extension of the
			// Complete label.
			this.lblETA.Text = string.Format("{0}:{1}   {2}:{3}   {4}{5}",
				cLocalizationTable.Time,
				sElapsed,
				cLocalizationTable.Remaining,
				sRemaining,
				cLocalizationTable.Complete,
				sProgress);
		}
		/// <summary>
		/// Speed is progress so far divided by elapsed seconds. The text is empty when elapsed time
		/// is zero, when nothing remains, while speed display is suppressed during a game run, or
		/// when the speed is not positive.
		/// </summary>
		private string ShowAveSpeedRate()
		{
			try
			{
				double fSpeed = this.GetProgressValue() / this.m_tElapsed.TotalSeconds;
				if (double.IsInfinity(fSpeed) || double.IsNaN(fSpeed))
				{
					return "";
				}
				if (this.GetProgressMax() - this.GetProgressValue() == 0L)
				{
					return "";
				}
				if (!cGlobals.bIsNotDisplaySpeedRate && 0.0 < fSpeed)
				{
					return cLocalizationTable.Speed + ":" + cGlobals.FormatSpeedValue(fSpeed);
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
			return "";
		}
		/// <summary>
		/// Both bar variants are zeroed, whichever one the skin is showing.
		/// </summary>
		private void ResetProgress()
		{
			this.m_CurrentProgress.Reset();
			this.m_OverallProgress.Reset();
			this.m_JobsProgress.Reset();
			this.pbSkinCurrent.Value = 0;
			this.pbCurrent.Value = 0;
			this.pbSkinOverall.Value = 0;
			this.pbOverall.Value = 0;
		}
		/// <summary>
		/// Only the bar variant chosen by LoadSkin receives the value.
		/// </summary>
		private void UpdateCurrentProgress()
		{
			if (!this.m_bShowProgress)
			{
				return;
			}
			if (this.m_bSkinPBCurrent)
			{
				this.pbSkinCurrent.Value = this.m_CurrentProgress.Percent();
				return;
			}
			this.pbCurrent.Value = this.m_CurrentProgress.Percent();
		}
		private void UpdateOverallProgress()
		{
			if (!this.m_bShowProgress)
			{
				return;
			}
			int percentageValue = this.GetPercentageValue();
			if (this.m_bSkinPBOverall)
			{
				this.pbSkinOverall.Value = percentageValue;
				return;
			}
			this.pbOverall.Value = percentageValue;
		}
		private int GetPercentageValue()
		{
			if (this.m_bShowJobs)
			{
				return this.m_JobsProgress.Percent();
			}
			return this.m_OverallProgress.Percent();
		}
		/// <summary>
		/// Empty while the overall counter is still 0, even in jobs mode; otherwise the active
		/// percentage is shown as, for example, "(42%)".
		/// </summary>
		private string GetPercentageFormat()
		{
			if (this.m_OverallProgress.Value == 0L)
			{
				return "";
			}
			return "(" + this.GetPercentageValue().ToString() + "%)";
		}
		/// <summary>
		/// Loads the config first, so the language set there selects which localisation file loads,
		/// with English as the fallback. Failures are logged and the defaults stay.
		/// </summary>
		private void InitSettings()
		{
			try
			{
				this.m_PatcherSettings = new cPatcherSettings();
				cMain.LoadConfig();
				cLocalizationTable.Initialize();
				cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// The dictionary maps XML section names to loaders. It is cleared before launcher.config
		/// is read, so the environment loader does not run a second time on that file.
		/// </summary>
		public static void LoadConfig()
		{
			try
			{
				Dictionary<string, cGlobals.sFunctor> dictionary = new Dictionary<string, cGlobals.sFunctor>(2);
				dictionary["EnvironmentSettings"] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(cPatcherSettings.LoadEnvironment));
				cGlobals.LoadXml("environment.config", ref dictionary);
				cMain.LoadConfig_BackCompatibility_PatchURL(ref dictionary);
				dictionary.Clear();
				dictionary["Settings"] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(cPatcherSettings.Load));
				dictionary["LanguageMappingTable"] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(cPatcherSettings.LoadLanguageMappingTable));
				cGlobals.LoadXml("launcher.config", ref dictionary);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// When environment.config gave no PatchURL, the Settings section of launcher.config is
		/// read with the environment loader. If that also gives nothing, built-in default URLs are
		/// set and logged.
		/// </summary>
		private static void LoadConfig_BackCompatibility_PatchURL(ref Dictionary<string, cGlobals.sFunctor> listXmlSubNames)
		{
			if ("" == cPatcherSettings.PatchURL)
			{
				listXmlSubNames.Clear();
				cLog.Write(string.Format("Can't find PatchURL {0}, but load from {1}", "environment.config", "launcher.config"));
				listXmlSubNames["Settings"] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(cPatcherSettings.LoadEnvironment));
				cGlobals.LoadXml("launcher.config", ref listXmlSubNames);
			}
			if ("" == cPatcherSettings.PatchURL)
			{
				if ("en-US" == cGlobals.SystemCultureInfo.Name)
				{
					cPatcherSettings.PatchURL = "http://stfu-patch.example/Patches.xml";
					cPatcherSettings.NotesURL = "https://stfu-notes.example/launchers/stfu";
					cLog.Write(string.Format("Failed to load from {0} but will use PatchURL:{1}, NotesURL:{2}", "launcher.config", cPatcherSettings.PatchURL, cPatcherSettings.NotesURL));
					return;
				}
				cPatcherSettings.PatchURL = "http://stfu-patch.example/Patches.xml";
				cPatcherSettings.NotesURL = "https://stfu-notes.example/launchers/stfu";
				cLog.Write(string.Format("Failed to load from {0} but will use PatchURL:{1}, NotesURL:{2}", "launcher.config", cPatcherSettings.PatchURL, cPatcherSettings.NotesURL));
			}
		}
		private void SaveConfig()
		{
		}
		/// <summary>
		/// Re-skins the whole window for the current language. It reloads the button bitmaps,
		/// shapes the window from its bitmap, moves and skins every button, applies the label
		/// fonts, and picks skinned or standard progress bars. It runs again on every language
		/// change through RuntimeLanguageChange.
		/// </summary>
		public void LoadSkin()
		{
			try
			{
				cLog.Write("Load skin " + cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + "Localization" + Path.DirectorySeparatorChar + cPatcherSettings.Language.ToString());
				foreach (cUISettings.etButtons eButton in Enum.GetValues(typeof(cUISettings.etButtons)))
				{
					// MAX is the enum's end marker and has no bitmaps of its own.
					if (eButton < cUISettings.etButtons.MAX)
					{
						cUISettings.cStaticResource.GetButton(eButton).LoadBitmaps();
					}
				}
				this.m_bmpErrorStartButton = cMain.LoadBitmap(cUISettings.m_sStartButtonError);
				this.m_bmpDisableRepairButton = cMain.LoadBitmap(cUISettings.m_sDisableRepairButton);
				this.m_bmpDisableRegionButton = cMain.LoadBitmap(cUISettings.m_sDisableRegionButton);
				Bitmap bmpWindow = cMain.LoadBitmap(cUISettings.m_sWindow);
				if (bmpWindow != null)
				{
					this.SkinControl(this, bmpWindow);
				}
				// A window at or above the top edge is centred vertically. For example, a
				// 1080-pixel screen and a 476-pixel window give a Top of 302; the same rule
				// applies to Left.
				if (0 >= base.Top)
				{
					this.Top = (Screen.PrimaryScreen.Bounds.Height - base.Height) / 2;
				}
				if (0 >= base.Left)
				{
					this.Left = (Screen.PrimaryScreen.Bounds.Width - base.Width) / 2;
				}
				this.btnCloseWindow.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).SuitableLocation;
				this.btnMinimiseWindow.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).SuitableLocation;
				this.btnOptions.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse).SuitableLocation;
				this.btnRepair.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair).SuitableLocation;
				this.btnLanguage.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).SuitableLocation;
				this.btnRegion.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).SuitableLocation;
				this.btnStart.Location = cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).SuitableLocation;
				this.SkinControl(this.btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Default));
				this.SkinControl(this.btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).GetBitmap(cButtons.etEvent.Default));
				if (this.bOptionsAreExpanded)
				{
					this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Default));
				}
				else
				{
					this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Default));
				}
				this.btnRepairSkinControl(cButtons.etEvent.Default);
				this.SkinControl(this.btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Default));
				this.SkinControl(this.btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).GetBitmap(cButtons.etEvent.Default));
				if (this.btnStart.Enabled)
				{
					this.SkinControl(this.btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
				}
				else if (this.m_bmpErrorStartButton != null)
				{
					this.SkinControl(this.btnStart, this.m_bmpErrorStartButton);
				}
				this.lblStatus.ForeColor = cUISettings.m_cStatusColor;
				FontStyle fontStyle = FontStyle.Regular;
				if (cUISettings.m_bStatusFontBold)
				{
					fontStyle |= FontStyle.Bold;
				}
				if (cUISettings.m_bStatusFontItalic)
				{
					fontStyle |= FontStyle.Italic;
				}
				this.lblStatus.Font = new Font(cUISettings.m_sStatusFont, cUISettings.m_nStatusFontSize, fontStyle);
				this.lblETA.ForeColor = cUISettings.m_cETAColor;
				fontStyle = FontStyle.Regular;
				if (cUISettings.m_bETAFontBold)
				{
					fontStyle |= FontStyle.Bold;
				}
				if (cUISettings.m_bETAFontItalic)
				{
					fontStyle |= FontStyle.Italic;
				}
				this.lblETA.Font = new Font(cUISettings.m_sETAFont, cUISettings.m_nETAFontSize, fontStyle);
				fontStyle = FontStyle.Regular;
				if (cUISettings.m_bPercentageFontBold)
				{
					fontStyle |= FontStyle.Bold;
				}
				if (cUISettings.m_bPercentageFontItalic)
				{
					fontStyle |= FontStyle.Italic;
				}
				// The updating image is sized to its picture and placed over Start, so it covers
				// the button while StartUpdating hides it.
				this.picUpdating.Image = this.LoadImage(cUISettings.m_sUpdatingImage);
				if (this.picUpdating.Image != null)
				{
					this.picUpdating.Width = this.picUpdating.Image.Width;
					this.picUpdating.Height = this.picUpdating.Image.Height;
					this.picUpdating.Location = this.btnStart.Location;
				}
				Bitmap bmpCurrentEmpty = cMain.LoadBitmap(cUISettings.m_sCurrentProgressEmpty);
				Bitmap bmpCurrentFull = cMain.LoadBitmap(cUISettings.m_sCurrentProgressFull);
				if (bmpCurrentEmpty != null && bmpCurrentFull != null)
				{
					this.pbSkinCurrent.Set(bmpCurrentEmpty, bmpCurrentFull);
					this.m_bSkinPBCurrent = true;
					this.pbSkinCurrent.Visible = true;
					this.pbCurrent.Visible = false;
				}
				else
				{
					this.pbSkinCurrent.Visible = false;
					this.pbCurrent.Visible = true;
				}
				Bitmap bmpOverallEmpty = cMain.LoadBitmap(cUISettings.m_sOverallProgressEmpty);
				Bitmap bmpOverallFull = cMain.LoadBitmap(cUISettings.m_sOverallProgressFull);
				if (bmpOverallEmpty != null && bmpOverallFull != null)
				{
					this.pbSkinOverall.Set(bmpOverallEmpty, bmpOverallFull);
					this.m_bSkinPBOverall = true;
					this.pbSkinOverall.Visible = true;
					this.pbOverall.Visible = false;
				}
				else
				{
					this.pbSkinOverall.Visible = false;
					this.pbOverall.Visible = true;
				}
				this.ttbtnOptions.SetToolTip(this.btnOptions, cLocalizationTable.ToolTipOption);
				this.ttbtnLanguage.SetToolTip(this.btnLanguage, cLocalizationTable.ToolTipLanguage);
				this.ttbtnRegion.SetToolTip(this.btnRegion, "Select Region");
				this.ttbtnRepair.SetToolTip(this.btnRepair, cLocalizationTable.ToolTipRepair);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Returns null instead of throwing, so callers only need a null check.
		/// </summary>
		private static Bitmap LoadBitmapFromFile(string sRelativePath)
		{
			Bitmap result;
			try
			{
				result = new Bitmap(sRelativePath);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
				result = null;
			}
			return result;
		}
		public static string GetRelativeLanguagePath()
		{
			return cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + "Localization" + Path.DirectorySeparatorChar + cPatcherSettings.Language.ToString();
		}
		/// <summary>
		/// Backslashes in skin settings become the platform separator. The file is looked up under
		/// Localization/&lt;language&gt;, then under Localization/English. It returns null, with a
		/// warning, when it is in neither.
		/// </summary>
		public static Bitmap LoadBitmap(string sFilename)
		{
			sFilename = sFilename.Replace('\\', Path.DirectorySeparatorChar);
			string sPath = cMain.GetRelativeLanguagePath() + Path.DirectorySeparatorChar + sFilename;
			if (File.Exists(sPath))
			{
				return cMain.LoadBitmapFromFile(sPath);
			}
			string sEnglishPath = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + "Localization" + Path.DirectorySeparatorChar + "English" + Path.DirectorySeparatorChar + sFilename;
			if (File.Exists(sEnglishPath))
			{
				return cMain.LoadBitmapFromFile(sEnglishPath);
			}
			cLog.Warning(sPath + " not found");
			return null;
		}
		/// <summary>
		/// Same as LoadBitmapFromFile but through Image.FromFile, which keeps the file open for as
		/// long as the image exists.
		/// </summary>
		private Image LoadImageFromFile(string sRelativePath)
		{
			Image result;
			try
			{
				result = Image.FromFile(sRelativePath);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
				result = null;
			}
			return result;
		}
		/// <summary>
		/// Same language-then-English lookup as LoadBitmap, returning an Image.
		/// </summary>
		private Image LoadImage(string sFilename)
		{
			sFilename = sFilename.Replace('\\', Path.DirectorySeparatorChar);
			string sPath = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + "Localization" + Path.DirectorySeparatorChar + cPatcherSettings.Language.ToString() + Path.DirectorySeparatorChar + sFilename;
			if (File.Exists(sPath))
			{
				return this.LoadImageFromFile(sPath);
			}
			string sEnglishPath = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + "Localization" + Path.DirectorySeparatorChar + "English" + Path.DirectorySeparatorChar + sFilename;
			if (File.Exists(sEnglishPath))
			{
				return this.LoadImageFromFile(sEnglishPath);
			}
			cLog.Warning(sPath + " not found");
			return null;
		}
		/// <summary>
		/// A null bitmap does nothing, so a missing skin file leaves the control's current shape
		/// and look.
		/// </summary>
		private void SkinControl(Control ctl, Bitmap bmp)
		{
			if (bmp != null)
			{
				cBitmapSkin.CreateControlRegion(ctl, bmp);
			}
		}
		private void MinimizeWindow()
		{
			base.WindowState = FormWindowState.Minimized;
		}
		/// <summary>
		/// The window style and class style are assigned outright rather than combined with the
		/// base values, so whatever the base class set there is replaced.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.Style = 34209792;
				createParams.ClassStyle = 8;
				return createParams;
			}
		}
		/// <summary>
		/// Keeps the grabbed point under the cursor. For example, grabbed at client (10, 5) with
		/// the cursor at screen (300, 200), the form moves to (290, 195).
		/// </summary>
		private void frmMain_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.m_bDrag)
			{
				Point ptScreen = base.PointToScreen(new Point(e.X, e.Y));
				base.Location = new Point(ptScreen.X - this.m_StartPoint.X, ptScreen.Y - this.m_StartPoint.Y);
			}
		}
		private void frmMain_MouseDown(object sender, MouseEventArgs e)
		{
			this.m_bDrag = true;
			this.m_StartPoint = new Point(e.X, e.Y);
		}
		private void frmMain_MouseUp(object sender, MouseEventArgs e)
		{
			this.m_bDrag = false;
		}
		/// <summary>
		/// The pop-ups are anchored to screen positions, so they are moved again whenever the main
		/// window moves.
		/// </summary>
		private void frmMain_Move(object sender, EventArgs e)
		{
			this.LanguageFormSetLocation();
			this.RegionFormSetLocation();
		}
		/// <summary>
		/// Places the pop-ups once the window is shown in its final position.
		/// </summary>
		private void cMain_Shown(object sender, EventArgs e)
		{
			this.frmMain_Move(sender, EventArgs.Empty);
		}
		/// <summary>
		/// Process.Exited runs on a thread-pool thread here because no SynchronizingObject is set,
		/// and this handler touches only fields and the patcher, not controls. A pending background
		/// patch resumes after the game exits.
		/// </summary>
		private void ClientExited(object sender, EventArgs e)
		{
			this.m_client = null;
			if (this.m_Patcher.IsBGDownloadAvailable)
			{
				this.StartBackgroundDownload();
			}
		}
		/// <summary>
		/// The timer interval is never set, so it ticks at the Windows Forms default of 100 ms, one
		/// speed sample per tick.
		/// </summary>
		private void ETATimer_Tick(object sender, EventArgs e)
		{
			this.UpdateETA();
		}
		private void btnMinimize_Click(object sender, EventArgs e)
		{
			this.MinimizeWindow();
		}
		/// <summary>
		/// Window button skins follow the mouse: On while pressed, Over while hovered or just
		/// released, Default after leaving.
		/// </summary>
		private void btnMinimizeWindow_MouseDown(object sender, MouseEventArgs e)
		{
			this.SkinControl(this.btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).GetBitmap(cButtons.etEvent.On));
		}
		private void btnMinimizeWindow_MouseUp(object sender, MouseEventArgs e)
		{
			this.SkinControl(this.btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).GetBitmap(cButtons.etEvent.Over));
		}
		private void btnMinimizeWindow_MouseEnter(object sender, EventArgs e)
		{
			this.SkinControl(this.btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).GetBitmap(cButtons.etEvent.Over));
		}
		private void btnMinimizeWindow_MouseLeave(object sender, EventArgs e)
		{
			this.SkinControl(this.btnMinimiseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.MinimiszeWindow).GetBitmap(cButtons.etEvent.Default));
		}
		private void btnClose_Click(object sender, EventArgs e)
		{
			this.CloseApplication();
		}
		private void btnCloseWindow_MouseDown(object sender, MouseEventArgs e)
		{
			this.SkinControl(this.btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.On));
		}
		private void btnCloseWindow_MouseUp(object sender, MouseEventArgs e)
		{
			this.SkinControl(this.btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Over));
		}
		private void btnCloseWindow_MouseEnter(object sender, EventArgs e)
		{
			this.SkinControl(this.btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Over));
		}
		private void btnCloseWindow_MouseLeave(object sender, EventArgs e)
		{
			this.SkinControl(this.btnCloseWindow, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.CloseWindow).GetBitmap(cButtons.etEvent.Default));
		}
		/// <summary>
		/// Ignored while a client runs. A missing region choice opens the region pop-up instead of
		/// launching. When a background patch is pending, the launcher pauses, clears the speed
		/// history and minimises. It then starts the game with the optional account argument. On
		/// success, repair is blocked and the launcher closes unless the background patch still
		/// needs it.
		/// </summary>
		private void btnStart_Click(object sender, EventArgs e)
		{
			// The popup is recorded as shown, unless writing that flag failed earlier in this
			// session.
			if (this.facebookPopup.RegistryWriteFailedThisSession == false && this.facebookPopup.HasBeenShownEver == false)
			{
				this.facebookPopup.HasBeenShownEver = true;
			}

			if (this.m_client != null)
			{
				return;
			}
			if (RegionSelection.ErrorUserSelectionRequired)
			{
				MessageBox.Show("\r\nYou must first choose a region to play on. Choose using the region pop-up menu below.\r\n\r\nTry to choose a region that is geographically close to you. Playing on a far away region could reduce your gameplay experience due to high latency.\r\n\r\nCharacters exist only in the region they are created in. If you intend to play with friends, co-ordinate your choice of region and APB 'world' within that region.", "Select a region first", MessageBoxButtons.OK, MessageBoxIcon.Question);
				// The options are expanded first, because the region button lives among the hidden
				// option buttons; ClickedOptionButton also hides any open pop-up before the region
				// pop-up is opened.
				if (!this.bOptionsAreExpanded)
				{
					this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Default));
					this.SkinControl(this.btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region, cButtons.etEvent.On));
					this.ClickedOptionButton();
				}
				if (!this.m_RegionForm.Visible)
				{
					this.ClickedRegionButton();
				}
				return;
			}
			// A failed region file copy is reported but does not stop the launch.
			if (RegionSelection.ErrorFileCopyFailed)
			{
				RegionSelection.ShowEnvironmentGameForRegionFileCopyError();
			}
			if (this.m_Patcher.IsBGDownloadAvailable)
			{
				cGlobals.eApplicationState = etApplicationState.PAUSED;
				this.ClearSpeedRates();
				cGlobals.bIsNotDisplaySpeedRate = true;
				this.MinimizeWindow();
			}
			// LAUCHINGGAME makes FormClose skip the exit notice once the game is starting.
			cGlobals.eLauncherProgressionState = etLauncherProgressionState.LAUCHINGGAME;
			cDownloader.CommunicateWithGalleNex(etCommuncationCode.GAMESTART);
			cClientSettings.LoadGameClientExecutePath();
			Process process = new Process();
			string sAccountName = string.Empty;
			if (!string.IsNullOrEmpty(Program.ArcUsername))
			{
				sAccountName = "-ArcAccountName=" + Program.ArcUsername;
			}
			process.StartInfo.FileName = this.m_Patcher.m_sRootDirname + Path.DirectorySeparatorChar + cClientSettings.sExecutablePath;
			// The account argument follows a space; with no account name the arguments end in a
			// trailing space.
			process.StartInfo.Arguments = cClientSettings.sParameters + " " + sAccountName;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = true;
			process.EnableRaisingEvents = true;
			process.Exited += new EventHandler(this.ClientExited);
			try
			{
				// The child inherits this process's environment because UseShellExecute is false,
				// so the environment is refreshed right before Start.
				cGlobals.RefreshEnvironmentVariable();
				if (process.Start())
				{
					this.m_client = process;
				}
				else
				{
					this.UpdateStatus(cLocalizationTable.FailedToStart + " " + process.StartInfo.FileName + ".");
					this.StopPatchError(cLocalizationTable.FailedToStart + " " + process.StartInfo.FileName + ".");
					return;
				}
			}
			catch (Win32Exception ex)
			{
				this.UpdateStatus(cLocalizationTable.FileNotFound + " " + process.StartInfo.FileName + ".");
				this.StopPatchError(process.StartInfo.FileName + ":" + ex.Message);
				return;
			}
			catch (Exception ex)
			{
				this.UpdateStatus(process.StartInfo.FileName + ":" + ex.Message);
				this.StopPatchError(process.StartInfo.FileName + ":" + ex.Message);
				return;
			}
			this.m_Patcher.m_bIsBlockRepairAfterClientLaunch = true;
			if (!this.m_Patcher.IsBGDownloadAvailable)
			{
				this.CloseApplication();
			}
		}
		/// <summary>
		/// Start's skin handlers do nothing while the game runs. Only MouseLeave skips that check,
		/// and it still requires Start to be enabled.
		/// </summary>
		private void btnStart_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.m_client != null)
			{
				return;
			}
			if (this.btnStart.Enabled)
			{
				this.SkinControl(this.btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.On));
			}
		}
		private void btnStart_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.m_client != null)
			{
				return;
			}
			if (this.btnStart.Enabled)
			{
				this.SkinControl(this.btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Over));
			}
		}
		private void btnStart_MouseEnter(object sender, EventArgs e)
		{
			if (this.m_client != null)
			{
				return;
			}
			if (this.btnStart.Enabled)
			{
				this.SkinControl(this.btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Over));
			}
		}
		private void btnStart_MouseLeave(object sender, EventArgs e)
		{
			if (this.btnStart.Enabled)
			{
				this.SkinControl(this.btnStart, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).GetBitmap(cButtons.etEvent.Default));
			}
		}
		private void btnRepair_MouseDown(object sender, MouseEventArgs e)
		{
			if (!this.m_Patcher.m_bIsBlockRepairAfterClientLaunch)
			{
				this.btnRepairSkinControl(cButtons.etEvent.On);
			}
		}
		/// <summary>
		/// A click counts only if the pointer is still over the button on release, so dragging off
		/// the button cancels it; the button's Click event is not used.
		/// </summary>
		private void btnRepair_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.IsIntersect(this.btnRepair))
			{
				this.ClickedRepairButton();
			}
			if (!this.m_Patcher.m_bIsBlockRepairAfterClientLaunch)
			{
				this.btnRepairSkinControl(cButtons.etEvent.Over);
			}
		}
		private void btnRepair_MouseEnter(object sender, EventArgs e)
		{
			if (!this.m_Patcher.m_bIsBlockRepairAfterClientLaunch)
			{
				this.btnRepairSkinControl(cButtons.etEvent.Over);
			}
		}
		private void btnRepair_MouseLeave(object sender, EventArgs e)
		{
			if (!this.m_Patcher.m_bIsBlockRepairAfterClientLaunch)
			{
				this.btnRepairSkinControl(cButtons.etEvent.Default);
			}
		}
		/// <summary>
		/// A disabled repair button always shows the disabled bitmap, whatever skin state was asked
		/// for.
		/// </summary>
		private void btnRepairSkinControl(cButtons.etEvent ev)
		{
			if (this.btnRepair.Enabled)
			{
				this.SkinControl(this.btnRepair, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair).GetBitmap(ev));
				return;
			}
			this.SkinControl(this.btnRepair, this.m_bmpDisableRepairButton);
		}
		private void btnLanguage_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.btnLanguage.Enabled)
			{
				this.SkinControl(this.btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.On));
			}
		}
		/// <summary>
		/// The language click is taken on release over the button, and the skin returns to Over
		/// afterwards.
		/// </summary>
		private void btnLanguage_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.IsIntersect(this.btnLanguage))
			{
				this.ClickedLanguageButton();
			}
			this.SkinControl(this.btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Over));
		}
		private void btnLanguage_MouseEnter(object sender, EventArgs e)
		{
			if (this.btnLanguage.Enabled)
			{
				this.SkinControl(this.btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Over));
			}
		}
		private void btnLanguage_MouseLeave(object sender, EventArgs e)
		{
			this.SkinControl(this.btnLanguage, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).GetBitmap(cButtons.etEvent.Default));
		}
		private void btnRegion_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.btnRegion.Enabled)
			{
				this.btnRegionSkinControl(cButtons.etEvent.On);
			}
		}
		/// <summary>
		/// Same release-over-button rule as the language button; btnRegionSkinControl shows the
		/// disabled bitmap when the button is disabled.
		/// </summary>
		private void btnRegion_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.IsIntersect(this.btnRegion))
			{
				this.ClickedRegionButton();
			}
			this.btnRegionSkinControl(cButtons.etEvent.Over);
		}
		private void btnRegion_MouseEnter(object sender, EventArgs e)
		{
			if (this.btnRegion.Enabled)
			{
				this.btnRegionSkinControl(cButtons.etEvent.Over);
			}
		}
		private void btnRegion_MouseLeave(object sender, EventArgs e)
		{
			this.btnRegionSkinControl(cButtons.etEvent.Default);
		}
		/// <summary>
		/// The disabled bitmap wins over any requested skin state while btnRegion is disabled.
		/// </summary>
		private void btnRegionSkinControl(cButtons.etEvent ev)
		{
			if (this.btnRegion.Enabled)
			{
				this.SkinControl(this.btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).GetBitmap(ev));
				return;
			}
			this.SkinControl(this.btnRegion, this.m_bmpDisableRegionButton);
		}
		/// <summary>
		/// The option button has separate bitmaps for the expanded and collapsed states, so every
		/// handler checks bOptionsAreExpanded before choosing one.
		/// </summary>
		private void btnOptions_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.btnOptions.Enabled)
			{
				if (this.bOptionsAreExpanded)
				{
					this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.On));
					return;
				}
				this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.On));
			}
		}
		private void btnOptions_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.IsIntersect(this.btnOptions))
			{
				this.ClickedOptionButton();
			}
			if (this.bOptionsAreExpanded)
			{
				this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Over));
				return;
			}
			this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Over));
		}
		private void btnOptions_MouseEnter(object sender, EventArgs e)
		{
			if (this.bOptionsAreExpanded)
			{
				this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Over));
				return;
			}
			this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Over));
		}
		private void btnOptions_MouseLeave(object sender, EventArgs e)
		{
			if (this.bOptionsAreExpanded)
			{
				this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionExpanded, cButtons.etEvent.Default));
				return;
			}
			this.SkinControl(this.btnOptions, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse, cButtons.etEvent.Default));
		}
		/// <summary>
		/// Converts the button's client location to screen coordinates and checks whether the
		/// cursor is inside its rectangle; this holds because the buttons are direct children of
		/// the form.
		/// </summary>
		internal bool IsIntersect(Button bt)
		{
			Point point = base.PointToScreen(bt.Location);
			Rectangle rect = new Rectangle(point, bt.Size);
			Point mousePosition = Control.MousePosition;
			return rect.Contains(mousePosition);
		}
		/// <summary>
		/// Moves focus to the notes browser; OnDeactivate calls it whenever the window loses
		/// activation.
		/// </summary>
		public void TakeFocusAwayFromPopupMenu()
		{
			try
			{
				this.browser.Focus();
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Runs the text now in the labels through ExchangeWords, so messages shown before a
		/// language change appear in the new language.
		/// </summary>
		private void TranslateWords()
		{
			try
			{
				this.lblTest.Text = cLocalization.ExchangeWords(this.lblTest.Text, true);
				this.lblStatus.Text = cLocalization.ExchangeWords(this.lblStatus.Text, true);
				this.lblETA.Text = cLocalization.ExchangeWords(this.lblETA.Text, true);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Hiding the pop-ups after the toggle means no pop-up stays open for a button that has
		/// just been hidden.
		/// </summary>
		private void ClickedOptionButton()
		{
			try
			{
				this.OptionButtonToggle();
				this.OptionsButtonClear();
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		private void OptionsButtonClear()
		{
			if (this.m_LanguageForm != null)
			{
				this.m_LanguageForm.Hide();
			}
			if (this.m_RegionForm != null)
			{
				this.m_RegionForm.Hide();
			}
		}
		/// <summary>
		/// Refused once the game has been launched. Otherwise it records the repair date and reruns
		/// stage one with "repair", which leads to the client update in repair mode.
		/// </summary>
		private void ClickedRepairButton()
		{
			if (!this.m_Patcher.m_bIsBlockRepairAfterClientLaunch)
			{
				this.m_Patcher.UpdateRegistryRepairDate();
				this.GUIMessageHandler(etStatusCode.STATUS_PATCHER_UPDATE_START, "repair");
			}
		}
		private void ClickedLanguageButton()
		{
			if (this.m_LanguageForm != null)
			{
				this.PopupToggle(this.m_LanguageForm);
				this.m_LanguageForm.ButtonsRearrangeContainer();
			}
		}
		private void ClickedRegionButton()
		{
			if (this.m_RegionForm != null)
			{
				this.PopupToggle(this.m_RegionForm);
				this.m_RegionForm.ButtonsRearrangeContainer();
			}
		}
		/// <summary>
		/// Picks random languages until one differs from the current one, so it needs at least two
		/// languages to finish.
		/// </summary>
		private void RuntimeLanguageRandomChange()
		{
			string sOldLanguage = cPatcherSettings.Language.ToString();
			do
			{
				cPatcherSettings.Language.Set(cLocalization.GetLanguageRandom("English"));
			}
			while (sOldLanguage == cPatcherSettings.Language.ToString());
			this.RuntimeLanguageChange(cPatcherSettings.Language.ToString());
		}
		/// <summary>
		/// Does nothing for the current language. Otherwise it loads the strings and UI settings,
		/// re-skins, translates the labels, reloads the notes page if WebView2 is ready, and saves
		/// the choice to the registry. An ArgumentException from Navigate, for example an empty or
		/// invalid URL, is logged.
		/// </summary>
		public void RuntimeLanguageChange(string sLanguage)
		{
			try
			{
				string sCurrentLanguage = cPatcherSettings.Language.ToString();
				if (sLanguage != sCurrentLanguage)
				{
					cLog.Write("Selected Language:" + sCurrentLanguage + " To " + sLanguage);
					cPatcherSettings.Language.Set(sLanguage);
					this.UpdateTestLabel(cPatcherSettings.Language.ToString());
					cLocalization.FileLoad("Localization", "English", cPatcherSettings.Language.ToString());
					cUISettings.Load("Localization", cPatcherSettings.Language.ToString());
					this.LoadSkin();
					this.TranslateWords();
					if (browser?.CoreWebView2 != null)
					{
						try
						{
							browser.CoreWebView2.Navigate(cPatcherSettings.NotesURL);
						}
						catch (ArgumentException ex)
						{
							cLog.Warning(ex.ToString());
						}
					}
					GameInstallationRegistry.SetRegistryLanguage("English", cPatcherSettings.Language.ToString());
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Sets the region, optionally ticks its pop-up button and saves it to the registry, clears
		/// the selection-required flag that blocks Start, and copies the region's game file into
		/// place.
		/// </summary>
		public void RuntimeRegionChange(Region region, bool registrySaveRequired, bool uiChangeRequired)
		{
			cLog.Write("RuntimeRegionChange");
			cPatcherSettings.CurrentRegion = region;
			if (uiChangeRequired)
			{
				this.m_RegionForm.ButtonsCheckOne(cPatcherSettings.CurrentRegion.ToString());
			}
			if (registrySaveRequired)
			{
				RegionSelection.RegistrySave(cPatcherSettings.CurrentRegion);
			}
			RegionSelection.ErrorUserSelectionRequired = false;
			RegionSelection.CopyEnvironmentGameForRegionInToPlace(cPatcherSettings.CurrentRegion);
		}
		private void btnTest_Click(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// These power and lock helpers exist only in DEBUG builds; calls to them are removed
		/// elsewhere.
		/// </summary>
		[Conditional("DEBUG")]
		private void HibernateMode()
		{
			if (!Application.SetSuspendState(PowerState.Hibernate, false, false))
			{
				MessageBox.Show("Could not hibernate the system.");
			}
		}
		[Conditional("DEBUG")]
		private void SleepMode()
		{
			if (!Application.SetSuspendState(PowerState.Suspend, false, false))
			{
				MessageBox.Show("Could not suspend the system.");
			}
		}
		[Conditional("DEBUG")]
		private void lockWinMode()
		{
			if (!cMain.LockWorkStation())
			{
				MessageBox.Show("Could not Lock the system.:" + Marshal.GetLastWin32Error().ToString());
			}
		}
		[Conditional("DEBUG")]
		private void DebugPrintPowerBroadCaseMessage(cMain.PBT_WPARAM wParam)
		{
			cLog.Write("ProcessPowerBroadcast:" + wParam.ToString());
		}
		/// <summary>
		/// Only logs resume events; WndProc still passes every power message on to the base class.
		/// </summary>
		private void ProcessPowerBroadcast(Message m)
		{
			cMain.PBT_WPARAM eWParam = cMain.PBT_WPARAM.NONE;
			try
			{
				eWParam = (cMain.PBT_WPARAM)m.WParam.ToInt32();
				if (eWParam == cMain.PBT_WPARAM.PBT_APMRESUMECRITICAL || eWParam == cMain.PBT_WPARAM.PBT_APMRESUMEAUTOMATIC)
				{
					cLog.Write("ProcessPowerBroadcast: RESUMEING");
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		[Conditional("DEBUG")]
		private void DebugPrintDeviceChangeMessage(cMain.DBT_WPARAM wParam)
		{
			cLog.Write("ProcessDeviceChangeMessage:" + wParam.ToString());
		}
		/// <summary>
		/// Only reads WParam; the message still reaches base.WndProc.
		/// </summary>
		private void DeviceChange(Message m)
		{
			try
			{
				m.WParam.ToInt32();
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Goes through the handler so the usual rules apply: show the bars, set every counter to
		/// 100%, then hide so the bars stay full. The 100% on the current counter also adds its
		/// growth to the overall counter.
		/// </summary>
		private void DrawCompleteProgressBar()
		{
			this.GUIMessageHandler(etStatusCode.PROGRESS_SHOW, "");
			this.GUIMessageHandler(etStatusCode.PROGRESS_CURRENT_UPDATE_PERCENT, "100");
			this.GUIMessageHandler(etStatusCode.PROGRESS_OVERALL_UPDATE_PERCENT, "100");
			this.GUIMessageHandler(etStatusCode.PROGRESS_JOBS_UPDATE_PERCENT, "100");
			this.GUIMessageHandler(etStatusCode.PROGRESS_HIDE, "");
			if (this.m_Patcher.IsBGDownloadAvailable)
			{
				this.UpdateStatus(cLocalizationTable.Done + "  <" + cLocalizationTable.BackgroundPatchAvailable + ">" + cMain.IsPatchServerOffline);
				return;
			}
			this.UpdateStatus(cLocalizationTable.Done + cMain.IsPatchServerOffline);
		}
		private void PopupToggle(PopupForm pop)
		{
			if (pop.Visible)
			{
				pop.Hide();
				return;
			}
			pop.Show();
		}
		/// <summary>
		/// Replaces any earlier pop-up. It takes the saved registry language when it exists and
		/// English otherwise, adds one button per available language, ticks the chosen one, applies
		/// it and places the pop-up.
		/// </summary>
		private void LanguageFormCreate()
		{
			try
			{
				this.LanguageFormDestroy();
				Action<string> doChange = this.OnLanguageChoice;
				string registryLanguage = GameInstallationRegistry.GetRegistryLanguage("English");
				string sLanguage;
				if (cLocalization.IsExistLanguase(registryLanguage))
				{
					sLanguage = registryLanguage;
				}
				else
				{
					sLanguage = "English";
				}
				this.m_LanguageForm = new PopupForm(this, this.btnLanguage, true, doChange);
				for (int i = 0; i < cLocalization.GetLanguageCount(); i++)
				{
					string language = cLocalization.GetLanguage(i);
					this.m_LanguageForm.ButtonsAddOne(language, true, null);
				}
				this.m_LanguageForm.ButtonsCheckOne(sLanguage);
				// RuntimeLanguageChange skips all work when this language is already the one
				// loaded by InitSettings.
				this.RuntimeLanguageChange(sLanguage);
				this.LanguageFormSetLocation();
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		public void LanguageFormDestroy()
		{
			if (this.m_LanguageForm != null)
			{
				this.m_LanguageForm.Close();
				this.m_LanguageForm = null;
			}
		}
		/// <summary>
		/// Centres the pop-up horizontally over its button, with its bottom edge at the button's
		/// top. For example, a form at x=100, a button at 131 with width 98 and a 150-wide pop-up
		/// give offset 26 and x=205, so the pop-up centre is 280, the button's centre on screen.
		/// </summary>
		private void LanguageFormSetLocation()
		{
			try
			{
				if (this.m_LanguageForm != null)
				{
					int nButtonCenterX = this.btnLanguage.Location.X + this.btnLanguage.Size.Width / 2;
					int nOffset = this.btnLanguage.Location.X + this.m_LanguageForm.Size.Width / 2 - nButtonCenterX;
					int x = base.Location.X + this.btnLanguage.Location.X - nOffset;
					this.m_LanguageForm.Location = new Point(x, base.Location.Y + this.btnLanguage.Location.Y - this.m_LanguageForm.Size.Height);
					this.m_LanguageForm.ButtonsRearrangeContainer();
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// With region selection disabled, the button is disabled and shows the disabled bitmap.
		/// Otherwise the pop-up gets one flag button per choice, with a blank 21x15 bitmap when no
		/// flag resource exists. The saved region is applied. With nothing saved and exactly one
		/// choice, that choice is applied without saving, which also clears the selection-required
		/// flag.
		/// </summary>
		private void RegionFormCreate()
		{
			try
			{
				if (cPatcherSettings.m_bRegionSelectionEnabled == false)
				{
					this.btnRegion.Enabled = false;
					this.btnRegionSkinControl(cButtons.etEvent.On);
				}
				else
				{
					this.RegionFormDestroy();
					Action<string> doChange = this.OnRegionChoice;
					this.m_RegionForm = new PopupForm(this, this.btnRegion, false, doChange);
					foreach (Region region in RegionSelection.PlayerChoices)
					{
						Image image = (Image)PatchConsoleClient.Flags.ResourceManager.GetObject("flag_" + region.ShortName.ToLower());
						this.m_RegionForm.ButtonsAddOne(region.ToString(), region.Name, false, (image == null) ? new Bitmap(21, 15) : image);
					}
					Region savedRegion = RegionSelection.RegistryLoad();
					RegionSelection.ErrorUserSelectionRequired = (savedRegion == null);
					if (!RegionSelection.ErrorUserSelectionRequired)
					{
						this.RuntimeRegionChange(savedRegion, false, true);
					}
					else if (RegionSelection.PlayerChoices.Count == 1)
					{
						this.RuntimeRegionChange(RegionSelection.PlayerChoices[0], false, true);
					}
					this.RegionFormSetLocation();
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		public void RegionFormDestroy()
		{
			if (this.m_RegionForm != null)
			{
				this.m_RegionForm.Close();
				this.m_RegionForm = null;
			}
		}
		private void RegionFormSetLocation()
		{
			try
			{
				if (this.m_RegionForm != null)
				{
					int nButtonCenterX = this.btnRegion.Location.X + this.btnRegion.Size.Width / 2;
					int nOffset = this.btnRegion.Location.X + this.m_RegionForm.Size.Width / 2 - nButtonCenterX;
					int x = base.Location.X + this.btnRegion.Location.X - nOffset;
					this.m_RegionForm.Location = new Point(x, base.Location.Y + this.btnRegion.Location.Y - this.m_RegionForm.Size.Height);
					this.m_RegionForm.ButtonsRearrangeContainer();
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Messages that are not swallowed still reach base.WndProc, and exceptions are logged
		/// rather than thrown.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			try
			{
				switch (m.Msg)
				{
					case (int)WindowMessages.WM_SIZE:
						{
							// SIZE_MAXIMIZED is undone immediately, so the fixed-size skinned
							// window never stays maximised.
							if (m.WParam.ToInt32() == (int)eWM_SIZE.SIZE_MAXIMIZED)
							{
								base.WindowState = FormWindowState.Normal;
							}
							break;
						}
					case (int)WindowMessages.WM_GETMINMAXINFO:
						{
							try
							{
								// Sets the maximum size to the current size, so a maximise cannot
								// enlarge the window; StructureToPtr writes the change back into
								// LParam.
								cMain.MINMAXINFO minmaxinfo = (cMain.MINMAXINFO)m.GetLParam(typeof(cMain.MINMAXINFO));
								minmaxinfo.ptMaxSize.x = base.Width;
								minmaxinfo.ptMaxSize.y = base.Height;
								Marshal.StructureToPtr(minmaxinfo, m.LParam, true);
							}
							catch (Exception ex)
							{
								cLog.Warning("WindowMessages.WM_GETMINMAXINFO:" + ex.ToString());
							}
							break;
						}
					case (int)WindowMessages.WM_SYSCOMMAND:
						{
							// Returning early swallows keyboard menu activation, so Alt or F10
							// never opens the system menu.
							if (m.WParam.ToInt32() == (int)eWM_SYSCOMMAND.SC_KEYMENU)
							{
								return;
							}
							break;
						}
					case (int)WindowMessages.WM_POWERBROADCAST:
						{
							this.ProcessPowerBroadcast(m);
							break;
						}
					case (int)WindowMessages.WM_DEVICECHANGE:
						{
							this.DeviceChange(m);
							break;
						}
				}
				base.WndProc(ref m);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// True when any bit of uValue is set in uFlags. For example, flags 0110 with value 0100
		/// give true.
		/// </summary>
		private bool HasBitFlag(uint uFlags, uint uValue)
		{
			try
			{
				if ((uFlags & uValue) != 0U)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
			return false;
		}
		/// <summary>
		/// Removes Move, Maximize and Size from the system menu. The flag argument lacks
		/// MF_BYPOSITION, so items are matched by command id.
		/// </summary>
		private void InitSysMenu()
		{
			try
			{
				IntPtr systemMenu = cMain.GetSystemMenu(base.Handle, 0);
				cMain.RemoveMenu(systemMenu, (int)eWM_SYSCOMMAND.SC_MOVE, (int)MenuItemEvent.MF_DISABLED);
				cMain.RemoveMenu(systemMenu, (int)eWM_SYSCOMMAND.SC_MAXIMIZE, (int)MenuItemEvent.MF_DISABLED);
				cMain.RemoveMenu(systemMenu, (int)eWM_SYSCOMMAND.SC_SIZE, (int)MenuItemEvent.MF_DISABLED);
			}
			catch (Exception ex)
			{
				cLog.Warning(ex.ToString());
			}
		}
		/// <summary>
		/// Focus goes to the notes browser before the base deactivation logic runs.
		/// </summary>
		protected override void OnDeactivate(EventArgs e)
		{
			this.TakeFocusAwayFromPopupMenu();
			base.OnDeactivate(e);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout: standard and skinned progress bars sit at the same spots, and LoadSkin
		/// shows one of each pair. The region button starts hidden. The timer and icon resources
		/// belong to components, and every mouse, move and form lifecycle handler above is wired
		/// here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(cMain));
			this.btnMinimiseWindow = new Button();
			this.btnCloseWindow = new Button();
			this.btnStart = new Button();
			this.picUpdating = new PictureBox();
			this.pbCurrent = new ProgressBar();
			this.pbOverall = new ProgressBar();
			this.browser = new WebView2();
			this.lblStatus = new Label();
			this.lblETA = new Label();
			this.ETATimer = new System.Windows.Forms.Timer(this.components);
			this.btnTestbutton1 = new Button();
			this.lblTest = new Label();
			this.btnRepair = new Button();
			this.btnLanguage = new Button();
			this.btnOptions = new Button();
			this.pbSkinCurrent = new cProgressBar();
			this.pbSkinOverall = new cProgressBar();
			this.btnRegion = new Button();
			((ISupportInitialize)this.picUpdating).BeginInit();
			((ISupportInitialize)this.browser).BeginInit();
			this.SuspendLayout();
			// btnMinimiseWindow
			this.btnMinimiseWindow.FlatAppearance.BorderSize = 0;
			this.btnMinimiseWindow.FlatStyle = FlatStyle.Flat;
			this.btnMinimiseWindow.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnMinimiseWindow.Location = new Point(478, 0);
			this.btnMinimiseWindow.Name = "btnMinimiseWindow";
			this.btnMinimiseWindow.Size = new Size(31, 25);
			this.btnMinimiseWindow.TabIndex = 11;
			this.btnMinimiseWindow.TabStop = false;
			this.btnMinimiseWindow.Text = "M";
			this.btnMinimiseWindow.UseVisualStyleBackColor = true;
			this.btnMinimiseWindow.Click += new EventHandler(this.btnMinimize_Click);
			this.btnMinimiseWindow.MouseDown += new MouseEventHandler(this.btnMinimizeWindow_MouseDown);
			this.btnMinimiseWindow.MouseEnter += new EventHandler(this.btnMinimizeWindow_MouseEnter);
			this.btnMinimiseWindow.MouseLeave += new EventHandler(this.btnMinimizeWindow_MouseLeave);
			this.btnMinimiseWindow.MouseUp += new MouseEventHandler(this.btnMinimizeWindow_MouseUp);
			// btnCloseWindow
			this.btnCloseWindow.FlatAppearance.BorderSize = 0;
			this.btnCloseWindow.FlatStyle = FlatStyle.Flat;
			this.btnCloseWindow.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnCloseWindow.Location = new Point(509, 0);
			this.btnCloseWindow.Name = "btnCloseWindow";
			this.btnCloseWindow.Size = new Size(31, 25);
			this.btnCloseWindow.TabIndex = 12;
			this.btnCloseWindow.TabStop = false;
			this.btnCloseWindow.Text = "X";
			this.btnCloseWindow.UseVisualStyleBackColor = true;
			this.btnCloseWindow.Click += new EventHandler(this.btnClose_Click);
			this.btnCloseWindow.MouseDown += new MouseEventHandler(this.btnCloseWindow_MouseDown);
			this.btnCloseWindow.MouseEnter += new EventHandler(this.btnCloseWindow_MouseEnter);
			this.btnCloseWindow.MouseLeave += new EventHandler(this.btnCloseWindow_MouseLeave);
			this.btnCloseWindow.MouseUp += new MouseEventHandler(this.btnCloseWindow_MouseUp);
			// btnStart
			this.btnStart.FlatAppearance.BorderSize = 0;
			this.btnStart.FlatStyle = FlatStyle.Flat;
			this.btnStart.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnStart.Location = new Point(407, 54);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new Size(114, 33);
			this.btnStart.TabIndex = 0;
			this.btnStart.Text = "S";
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new EventHandler(this.btnStart_Click);
			this.btnStart.MouseDown += new MouseEventHandler(this.btnStart_MouseDown);
			this.btnStart.MouseEnter += new EventHandler(this.btnStart_MouseEnter);
			this.btnStart.MouseLeave += new EventHandler(this.btnStart_MouseLeave);
			this.btnStart.MouseUp += new MouseEventHandler(this.btnStart_MouseUp);
			// picUpdating
			this.picUpdating.BackColor = Color.Transparent;
			this.picUpdating.Location = new Point(405, 66);
			this.picUpdating.Name = "picUpdating";
			this.picUpdating.Size = new Size(0, 0);
			this.picUpdating.TabIndex = 28;
			this.picUpdating.TabStop = false;
			// pbCurrent
			this.pbCurrent.BackColor = Color.Black;
			this.pbCurrent.ForeColor = Color.Black;
			this.pbCurrent.Location = new Point(12, 54);
			this.pbCurrent.Name = "pbCurrent";
			this.pbCurrent.Size = new Size(378, 13);
			this.pbCurrent.Style = ProgressBarStyle.Continuous;
			this.pbCurrent.TabIndex = 10;
			// pbOverall
			this.pbOverall.BackColor = Color.Black;
			this.pbOverall.ForeColor = Color.Transparent;
			this.pbOverall.Location = new Point(12, 70);
			this.pbOverall.Name = "pbOverall";
			this.pbOverall.Size = new Size(378, 17);
			this.pbOverall.Style = ProgressBarStyle.Continuous;
			this.pbOverall.TabIndex = 11;
			// browser
			this.browser.AllowExternalDrop = false;
			this.browser.CreationProperties = null;
			this.browser.DefaultBackgroundColor = Color.Transparent;
			this.browser.Location = new Point(-1, 162);
			this.browser.MinimumSize = new Size(20, 20);
			this.browser.Name = "browser";
			this.browser.Size = new Size(541, 288);
			this.browser.TabIndex = 1;
			this.browser.ZoomFactor = 1.0;
			// lblStatus
			this.lblStatus.AutoEllipsis = true;
			this.lblStatus.BackColor = Color.Transparent;
			this.lblStatus.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.lblStatus.ForeColor = SystemColors.ButtonHighlight;
			this.lblStatus.Location = new Point(22, 120);
			this.lblStatus.Margin = new Padding(0);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new Size(398, 12);
			this.lblStatus.TabIndex = 10;
			this.lblStatus.Text = "Status";
			// lblETA
			this.lblETA.AutoEllipsis = true;
			this.lblETA.AutoSize = true;
			this.lblETA.BackColor = Color.Transparent;
			this.lblETA.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.lblETA.ForeColor = SystemColors.ButtonHighlight;
			this.lblETA.Location = new Point(22, 104);
			this.lblETA.Margin = new Padding(0);
			this.lblETA.Name = "lblETA";
			this.lblETA.Size = new Size(19, 12);
			this.lblETA.TabIndex = 8;
			this.lblETA.Text = "Eta";
			// ETATimer
			this.ETATimer.Tick += new EventHandler(this.ETATimer_Tick);
			// btnTestbutton1
			this.btnTestbutton1.BackColor = Color.Gray;
			this.btnTestbutton1.FlatAppearance.BorderSize = 0;
			this.btnTestbutton1.FlatStyle = FlatStyle.Flat;
			this.btnTestbutton1.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnTestbutton1.Location = new Point(25, 25);
			this.btnTestbutton1.Name = "btnTestbutton1";
			this.btnTestbutton1.Size = new Size(17, 20);
			this.btnTestbutton1.TabIndex = 29;
			this.btnTestbutton1.Text = "TestButton1_Debug";
			this.btnTestbutton1.UseVisualStyleBackColor = false;
			this.btnTestbutton1.Visible = false;
			// lblTest
			this.lblTest.AutoSize = true;
			this.lblTest.BackColor = Color.Transparent;
			this.lblTest.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.lblTest.ForeColor = SystemColors.ButtonHighlight;
			this.lblTest.Location = new Point(48, 29);
			this.lblTest.Name = "lblTest";
			this.lblTest.Size = new Size(61, 14);
			this.lblTest.TabIndex = 30;
			this.lblTest.Text = "lblTest_Debug";
			this.lblTest.UseCompatibleTextRendering = true;
			this.lblTest.Visible = false;
			// btnRepair
			this.btnRepair.AutoSize = true;
			this.btnRepair.BackColor = Color.Gray;
			this.btnRepair.FlatAppearance.BorderSize = 0;
			this.btnRepair.FlatStyle = FlatStyle.Flat;
			this.btnRepair.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnRepair.ForeColor = Color.Transparent;
			this.btnRepair.Location = new Point(369, 456);
			this.btnRepair.Name = "btnRepair";
			this.btnRepair.Size = new Size(98, 26);
			this.btnRepair.TabIndex = 6;
			this.btnRepair.Text = "Repair";
			this.btnRepair.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnRepair.UseVisualStyleBackColor = false;
			this.btnRepair.MouseDown += new MouseEventHandler(this.btnRepair_MouseDown);
			this.btnRepair.MouseEnter += new EventHandler(this.btnRepair_MouseEnter);
			this.btnRepair.MouseLeave += new EventHandler(this.btnRepair_MouseLeave);
			this.btnRepair.MouseUp += new MouseEventHandler(this.btnRepair_MouseUp);
			// btnLanguage
			this.btnLanguage.AutoSize = true;
			this.btnLanguage.BackColor = Color.Gray;
			this.btnLanguage.FlatAppearance.BorderSize = 0;
			this.btnLanguage.FlatStyle = FlatStyle.Flat;
			this.btnLanguage.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnLanguage.ForeColor = Color.Transparent;
			this.btnLanguage.Location = new Point(131, 456);
			this.btnLanguage.Name = "btnLanguage";
			this.btnLanguage.Size = new Size(98, 26);
			this.btnLanguage.TabIndex = 7;
			this.btnLanguage.Text = "Language";
			this.btnLanguage.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnLanguage.UseVisualStyleBackColor = false;
			this.btnLanguage.MouseDown += new MouseEventHandler(this.btnLanguage_MouseDown);
			this.btnLanguage.MouseEnter += new EventHandler(this.btnLanguage_MouseEnter);
			this.btnLanguage.MouseLeave += new EventHandler(this.btnLanguage_MouseLeave);
			this.btnLanguage.MouseUp += new MouseEventHandler(this.btnLanguage_MouseUp);
			// btnOptions
			this.btnOptions.AutoSize = true;
			this.btnOptions.BackColor = Color.Gray;
			this.btnOptions.FlatAppearance.BorderSize = 0;
			this.btnOptions.FlatStyle = FlatStyle.Flat;
			this.btnOptions.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnOptions.ForeColor = Color.Transparent;
			this.btnOptions.Location = new Point(12, 456);
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Size = new Size(98, 26);
			this.btnOptions.TabIndex = 7;
			this.btnOptions.Text = "Option";
			this.btnOptions.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnOptions.UseVisualStyleBackColor = false;
			this.btnOptions.MouseDown += new MouseEventHandler(this.btnOptions_MouseDown);
			this.btnOptions.MouseEnter += new EventHandler(this.btnOptions_MouseEnter);
			this.btnOptions.MouseLeave += new EventHandler(this.btnOptions_MouseLeave);
			this.btnOptions.MouseUp += new MouseEventHandler(this.btnOptions_MouseUp);
			// pbSkinCurrent
			this.pbSkinCurrent.BackColor = Color.Black;
			this.pbSkinCurrent.ForeColor = Color.Transparent;
			this.pbSkinCurrent.Location = new Point(12, 54);
			this.pbSkinCurrent.Maximum = 0L;
			this.pbSkinCurrent.Name = "pbSkinCurrent";
			this.pbSkinCurrent.Size = new Size(378, 13);
			this.pbSkinCurrent.TabIndex = 4;
			this.pbSkinCurrent.TabStop = false;
			this.pbSkinCurrent.Value = 0L;
			// pbSkinOverall
			this.pbSkinOverall.BackColor = Color.Black;
			this.pbSkinOverall.ForeColor = Color.Transparent;
			this.pbSkinOverall.Location = new Point(12, 70);
			this.pbSkinOverall.Maximum = 0L;
			this.pbSkinOverall.Name = "pbSkinOverall";
			this.pbSkinOverall.Size = new Size(378, 17);
			this.pbSkinOverall.TabIndex = 5;
			this.pbSkinOverall.TabStop = false;
			this.pbSkinOverall.Value = 0L;
			// btnRegion
			this.btnRegion.AutoSize = true;
			this.btnRegion.BackColor = Color.Gray;
			this.btnRegion.FlatAppearance.BorderSize = 0;
			this.btnRegion.FlatStyle = FlatStyle.Flat;
			this.btnRegion.Font = new Font("Microsoft Sans Serif", 6.5f);
			this.btnRegion.ForeColor = Color.Transparent;
			this.btnRegion.Location = new Point(250, 456);
			this.btnRegion.Name = "btnRegion";
			this.btnRegion.Size = new Size(98, 26);
			this.btnRegion.TabIndex = 7;
			this.btnRegion.Text = "Region";
			this.btnRegion.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnRegion.UseVisualStyleBackColor = false;
			this.btnRegion.Visible = false;
			this.btnRegion.MouseDown += new MouseEventHandler(this.btnRegion_MouseDown);
			this.btnRegion.MouseEnter += new EventHandler(this.btnRegion_MouseEnter);
			this.btnRegion.MouseLeave += new EventHandler(this.btnRegion_MouseLeave);
			this.btnRegion.MouseUp += new MouseEventHandler(this.btnRegion_MouseUp);
			// cMain
			this.AcceptButton = this.btnStart;
			this.AutoScaleMode = AutoScaleMode.None;
			this.BackColor = Color.Silver;
			this.BackgroundImageLayout = ImageLayout.Tile;
			this.ClientSize = new Size(539, 476);
			this.Controls.Add(this.btnRepair);
			this.Controls.Add(this.btnRegion);
			this.Controls.Add(this.btnLanguage);
			this.Controls.Add(this.btnOptions);
			this.Controls.Add(this.lblTest);
			this.Controls.Add(this.btnTestbutton1);
			this.Controls.Add(this.btnMinimiseWindow);
			this.Controls.Add(this.btnCloseWindow);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.picUpdating);
			this.Controls.Add(this.pbCurrent);
			this.Controls.Add(this.pbSkinCurrent);
			this.Controls.Add(this.pbOverall);
			this.Controls.Add(this.pbSkinOverall);
			this.Controls.Add(this.browser);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lblETA);
			this.DoubleBuffered = true;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "cMain";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "STFU_Launcher";
			this.FormClosing += new FormClosingEventHandler(this.FormClose);
			this.Load += new EventHandler(this.FormLoad);
			this.Shown += new EventHandler(this.cMain_Shown);
			this.MouseDown += new MouseEventHandler(this.frmMain_MouseDown);
			this.MouseMove += new MouseEventHandler(this.frmMain_MouseMove);
			this.MouseUp += new MouseEventHandler(this.frmMain_MouseUp);
			this.Move += new EventHandler(this.frmMain_Move);
			((ISupportInitialize)this.picUpdating).EndInit();
			((ISupportInitialize)this.browser).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// Case-insensitive comparison, so re-choosing the current language in a different case
		/// does nothing.
		/// </summary>
		private void OnLanguageChoice(string choiceStr)
		{
			if (choiceStr.ToUpper() != cPatcherSettings.Language.ToString().ToUpper())
			{
				this.RuntimeLanguageChange(choiceStr);
			}
		}
		/// <summary>
		/// An unparsable choice is ignored. The registry is written only when there is more than
		/// one region to choose from, and the region button skin is reset to Default after any
		/// valid choice.
		/// </summary>
		private void OnRegionChoice(string choiceStr)
		{
			Region currentRegion = cPatcherSettings.CurrentRegion;
			Region chosenRegion = Hosting.Region.FromString(choiceStr);
			if (chosenRegion != null)
			{
				if (chosenRegion != currentRegion)
				{
					bool registrySaveRequired = RegionSelection.PlayerChoices.Count > 1;
					this.RuntimeRegionChange(chosenRegion, registrySaveRequired, false);
					if (RegionSelection.ErrorFileCopyFailed)
					{
						RegionSelection.ShowEnvironmentGameForRegionFileCopyError();
					}
				}
				this.SkinControl(this.btnRegion, cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).GetBitmap(cButtons.etEvent.Default));
			}
		}
		/// <summary>
		/// Windows user32 imports for workstation locking and for editing the window's system menu.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "LockWorkStation", SetLastError = true)]
		private static extern bool LockWorkStation();
		[DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
		private static extern IntPtr GetSystemMenu(IntPtr hwnd, int revert);
		[DllImport("user32.dll", EntryPoint = "GetMenuItemCount")]
		private static extern int GetMenuItemCount(IntPtr hmenu);
		[DllImport("user32.dll", EntryPoint = "RemoveMenu")]
		private static extern int RemoveMenu(IntPtr hmenu, int npos, int wflags);
		[DllImport("user32.dll", EntryPoint = "DrawMenuBar")]
		private static extern int DrawMenuBar(IntPtr hwnd);
		/// <summary>
		/// Win32 system-command ids, compared with WM_SYSCOMMAND's WParam and passed to RemoveMenu
		/// as command ids.
		/// </summary>
		public enum eWM_SYSCOMMAND
		{
			SC_SIZE = 61440,
			SC_MOVE = 61456,
			SC_MINIMIZE = 61472,
			SC_MAXIMIZE = 61488,
			SC_NEXTWINDOW = 61504,
			SC_PREVWINDOW = 61520,
			SC_CLOSE = 61536,
			SC_VSCROLL = 61552,
			SC_HSCROLL = 61568,
			SC_MOUSEMENU = 61584,
			SC_KEYMENU = 61696,
			SC_ARRANGE = 61712,
			SC_RESTORE = 61728,
			SC_TASKLIST = 61744,
			SC_SCREENSAVE = 61760,
			SC_HOTKEY = 61776,
			SC_DEFAULT = 61792,
			SC_MONITORPOWER = 61808,
			SC_CONTEXTHELP = 61824,
			SC_SEPARATOR = 61455,
			SCF_ISSECURE = 1
		}
		/// <summary>
		/// WM_SIZE WParam values numbered from 0, so SIZE_MAXIMIZED is 2.
		/// </summary>
		private enum eWM_SIZE
		{
			SIZE_RESTORED,
			SIZE_MINIMIZED,
			SIZE_MAXIMIZED,
			SIZE_MAXSHOW,
			SIZE_MAXHIDE
		}
		/// <summary>
		/// Win32 menu flag values used with the menu imports above.
		/// </summary>
		private enum MenuItemCommand
		{
			MF_BYCOMMAND,
			MF_BYPOSITION = 1024
		}
		private enum MenuItemEvent
		{
			MF_ENABLED,
			MF_GRAYED,
			MF_DISABLED
		}
		/// <summary>
		/// Win32 message ids that WndProc compares with Message.Msg.
		/// </summary>
		public enum WindowMessages
		{
			WM_MOVE = 3,
			WM_SIZE = 5,
			WM_GETMINMAXINFO = 36,
			WM_WINDOWPOSCHANGING = 70,
			WM_NCCALCSIZE = 131,
			WM_POWERBROADCAST = 536,
			WM_DEVICECHANGE = 537,
			WM_SYSCOMMAND = 274,
			WM_NCHITTEST = 132
		}
		/// <summary>
		/// Power-broadcast event codes; NONE is a sentinel for a WParam that could not be read.
		/// </summary>
		private enum PBT_WPARAM
		{
			NONE = -999,
			PBT_APMPOWERSTATUSCHANGE = 10,
			PBT_APMRESUMEAUTOMATIC = 18,
			PBT_APMRESUMESUSPEND = 7,
			PBT_APMSUSPEND = 4,
			PBT_POWERSETTINGCHANGE = 32787,
			PBT_APMBATTERYLOW = 9,
			PBT_APMOEMEVENT = 11,
			PBT_APMQUERYSUSPEND = 0,
			PBT_APMQUERYSUSPENDFAILED = 2,
			PBT_APMRESUMECRITICAL = 6,
			PBT_APMSTANDBY = 5,
			PBT_APMRESUMESTANDBY = 8
		}
		/// <summary>
		/// Unassigned members continue from the previous one, so DBT_DEVICEQUERYREMOVEFAILED is
		/// 32770 and DBT_DEVICEREMOVECOMPLETE is 32772.
		/// </summary>
		private enum DBT_WPARAM
		{
			NONE = -999,
			DBT_DEVICEARRIVAL = 32768,
			DBT_DEVICEQUERYREMOVE = 32769,
			DBT_DEVICEQUERYREMOVEFAILED,
			DBT_DEVICEREMOVEPENDING = 32771,
			DBT_DEVICEREMOVECOMPLETE,
			DBT_DEVICETYPESPECIFIC,
			DBT_CUSTOMEVENT,
			DBT_DEVTYP_OEM = 0,
			DBT_DEVTYP_DEVNODE = 1,
			DBT_DEVTYP_VOLUME = 2,
			DBT_DEVTYP_PORT = 3,
			DBT_DEVTYP_NET = 4,
			DBT_DEVTYP_DEVICEINTERFACE = 5,
			DBT_DEVTYP_HANDLE = 6
		}
		/// <summary>
		/// The field order must match the Win32 MINMAXINFO layout, because WndProc marshals it in
		/// and out of LParam.
		/// </summary>
		public struct MINMAXINFO
		{
			public cMain.POINTAPI ptReserved;
			public cMain.POINTAPI ptMaxSize;
			public cMain.POINTAPI ptMaxPosition;
			public cMain.POINTAPI ptMinTrackSize;
			public cMain.POINTAPI ptMaxTrackSize;
		}
	}
}
