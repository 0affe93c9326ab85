/*
 * Starts the launcher and keeps one launcher running per install directory, using a named mutex
 * built from that directory's path. Main reads the command line, finishes any self-update restart
 * handshake, then waits for and takes the mutex. After that it either hands off to a freshly
 * updated copy, exits because the game executable is already running, or checks administrator
 * rights and opens the cMain window. The launcher status string and the mutex handle are static
 * state shared by these steps, so the order of calls in Main matters. Two handlers log and dump
 * unhandled exceptions before the process exits.
 */
namespace Hosting
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    [ComVisible(false)]
    public class Program
    {
        /// <summary>
        /// Win32 ShowWindow command values for ShowWindowAsync; of these, only SW_RESTORE is used
        /// in this class.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        /// <summary>
        /// Holds whichever handle was last opened by IsExistMutex or created by SetMutex;
        /// ReleaseMutex acts on that handle.
        /// </summary>
        private static Mutex m_gMutex = null;
        /// <summary>
        /// Stays empty unless ParseCommandLine sees a restart argument; then it holds
        /// "restart_start" or "restart_done" without the leading dash.
        /// </summary>
        private static string m_sLauncherStatus = "";
        /// <summary>
        /// Ten seconds: how long Main waits for another launcher in the same directory to release
        /// the mutex before giving up.
        /// </summary>
        private static int nWaitMutexUntilReleaseMilliSeconds = 10000;

        /// <summary>
        /// Filled by ParseArcParameters in Main and passed on again when the launcher restarts
        /// itself; empty if no user argument was given.
        /// </summary>
        private static string s_sArcUsername = string.Empty;

        public static string LauncherStatus
        {
            get { return m_sLauncherStatus; }
            set { m_sLauncherStatus = value; }
        }

        /// <summary>
        /// True in both halves of the self-update restart: the old process that installs the
        /// update, and the new process it starts.
        /// </summary>
        public static bool IsRestartingStatus()
        {
            switch (LauncherStatus)
            {
                case "restart_start":
                case "restart_done":
                    return true;
            }
            return false;
        }

        public static string ArcUsername => s_sArcUsername;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        /// <summary>
        /// Releasing needs the calling thread to own the mutex; if it does not, the exception is
        /// logged and nothing else happens.
        /// </summary>
        public static void ReleaseMutex()
        {
            try
            {
                if (m_gMutex != null)
                    m_gMutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Returns true when no mutex of that name exists, when it was acquired within
        /// nMilliSeconds, or after a logged error; it returns false only if the wait times out.
        /// </summary>
        internal static bool WaitMutexUntilRelease(string sName, int nMilliSeconds)
        {
            try
            {
                if (IsExistMutex(sName))
                {
                    // A successful wait makes this thread the owner, so it must later be released
                    // through ReleaseMutex.
                    if (false == m_gMutex.WaitOne(nMilliSeconds, false))
                        return false;
                }
            }
            catch (AbandonedMutexException)
            {
                /*ignore...*/
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            // An abandoned mutex means its last owner exited without releasing it; .NET still
            // gives ownership to the waiter, so this counts as success.
            return true;
        }

        /// <summary>
        /// Waits for the process with id nPID to end and kills it after each timed-out wait. It
        /// stops after nTryCountUntil kills even if the process is still alive. If no process is
        /// found, it returns at once.
        /// </summary>
        internal static void WaitUntilTerminatedProcess(int nPID, int nWaitForExitMilliSeconds, int nTryCountUntil)
        {
            try
            {
                int nCount = 0;

                Process p = cGlobals.EnumThreadsForPid(nPID);
                if (p != null)
                {
                    while (false == p.HasExited)
                    {
                        // When the wait succeeds, HasExited is true and the loop ends on its next
                        // check.
                        if (true == p.WaitForExit(nWaitForExitMilliSeconds))
                        {
                            /*No problem...*/
                        }
                        else
                        {
                            p.Kill();
                            ++nCount;
                            cLog.Write("[" + nCount.ToString() + "]Kill Process:" + p.Id.ToString()); //STFULauncher 또는 ArcGame의 문제    

                            // With Main's values (2000 ms, 15 tries), a stuck process is waited on
                            // for about 30 seconds in all before the loop gives up.
                            if (nTryCountUntil <= nCount)
                            {
                                break;//완전 종료 실패(User할 수 있는게 없다.) - 뭔가 OS차원의 문제로 file명만 다른것을 생성해서 돌릴려고 하면 그렇게 되는 경우가 있다.
                            }
                        }
                    }
                }
            }
            catch (Win32Exception e)
            {
                cLog.Write(e.Message);
            }
            catch (NotSupportedException e)
            {
                cLog.Warning(e.Message);
            }
            catch (InvalidOperationException e)
            {
                cLog.Write(e.Message);
            }
            catch (SystemException e)
            {
                cLog.Write(e.Message);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// command line arg는 ascii가 기본이다.
        /// .net 에서는 예를 들어 다국어로 된 입력은 string으로 전달 되는것이 문제다.
        /// </summary>
        public static bool ParsingPID(string[] args, ref int nPID)
        {
            string sArg = "";

            try
            {
                // Only the first "-PID:" argument counts. For example, "-PID:4321" leaves sArg as
                // "4321".
                foreach (string item in args)
                {
                    // Only the dashed "-PID:" form is recognised here; the restart code
                    // passes "PID:", and cGlobals.StartProcess adds the dash.
                    if (item.StartsWith("-PID:"))
                    {
                        sArg = item.Replace("-PID:", "");
                        break;
                    }
                }

                // An absent or empty PID argument returns false and leaves nPID unchanged.
                if (0 < sArg.Length)
                {
                    nPID = cConvertType.Value<int>(sArg);
                    return true;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Accepts "user:" or "-user:" and takes only the first match. Splitting into at most two
        /// parts keeps any later colons in the name, so "user:a:b" gives "a:b".
        /// </summary>
        private static bool ParseArcParameters(string[] args, out string sArcUser)
        {
            var foundArcUser = false;
            sArcUser = string.Empty;

            foreach (var item in args)
            {
                if (item.StartsWith("user:") || item.StartsWith("-user:"))
                {
                    sArcUser = item.Split(new[] { ':' }, 2)[1];
                    foundArcUser = true;
                    break;
                }
            }

            return foundArcUser;
        }

        /// <summary>
        /// Only in a restart state: the new launcher waits until the old launcher, whose PID it
        /// received, has ended or been killed, so the two never run together.
        /// </summary>
        private static void KillSpawnProcessByPID(string[] args)
        {
            switch (m_sLauncherStatus)
            {
                case "restart_start":
                case "restart_done":
                    {
                        int nPID = -1;
                        if (ParsingPID(args, ref nPID))
                        {
                            //child 프로세스 종료까지 이 프로세슬는 대기상태로 있는다.(따라서 child 프로세스는 ARUpdate.exe를 실행할수 없다.)
                            //여기서만 기다릴수있는 program은 traffic light 또는 Game Restart Launcher이다.
                            WaitUntilTerminatedProcess(nPID, 2000, 15);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 주 응용 프로그램의 진입점입니다.
        /// </summary>

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Registered before anything else, so an exception on any thread during startup is
                // still logged and dumped.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                cGlobals.SetThreadCultureInfo("en-US");

                // Later relative paths resolve against the launcher's own folder, not the folder
                // it was started from.
                Directory.SetCurrentDirectory(cGlobals.APPLICATION_DIRECTORY);

                cLog.Write(string.Format("Arguments: {0}", string.Join(" ", args)));
                cLog.Write("AppData Path: " + cGlobals.LOCALAPPDATA_PATH);

                // A false result (test or patchtest modes, or a parsing error) skips all launcher
                // startup, and Main simply returns.
                if (ParseCommandLine(args) == false)
                {
                }
                else
                {
                    ParseArcParameters(args, out s_sArcUsername);

                    /*LauncherMain.exe가 실행되지 않도록 하기 위한 보험용 실행코드*/
                    KillSpawnProcessByPID(args);

                    // Backslashes are replaced because a backslash in a mutex name is read as a
                    // Global\ or Local\ namespace prefix. Lowercasing makes different casings of
                    // one path share a mutex; for example, "C:\Game\Launcher" becomes
                    // "c:/game/launcher".
                    string sCurPath = cGlobals.APPLICATION_DIRECTORY.Replace('\\', '/').ToLower();
                    // The order matters here: wait for any other launcher in this directory, take
                    // the mutex, and only then do restart or startup work. Every later exit path
                    // calls ReleaseMutex.
                    if (WaitMutexUntilRelease(sCurPath, nWaitMutexUntilReleaseMilliSeconds) == false)
                    {
                        cLog.Warning("Timed out waiting for Launcher mutex");
                    }
                    else if (SetMutex(sCurPath) == false)
                    {
                        cLog.Warning("Exit: Mutex failed: look at the 'launcher.log'");
                    }
                    else if (true == ProcessingRestartStart(args))
                    {
                        // The updated launcher has been started; this process releases the mutex
                        // so the new one can take it after waiting.
                        ReleaseMutex();
                    }
                    else
                    {
                        // The game executable path is stored relative to the launcher's parent
                        // directory.
                        var atlasPath = cGlobals.GetParentDir() + Path.DirectorySeparatorChar +
                                        cClientSettings.sExecutablePath;
                        // With a count of 1, one running process whose image path matches
                        // atlasPath is enough to stop the launcher, so the game is not patched
                        // while it runs.
                        if (true == PreventProcessFocusYours(Path.GetFileNameWithoutExtension(cClientSettings.sExecutablePath), 1, atlasPath))
                        {
                            cLog.Warning("Exit: Prevent Launcher patch when '" +
                                         Path.GetFileName(cClientSettings.sExecutablePath) + "' running.");
                            ReleaseMutex();
                        }
                        else
                        {
                            //Windows 관리자 권한 유저인지 확인 
                            WindowsBuiltInRole windowsBuiltInRole = 0;
                            // If no built-in role can be found, the administrator check is skipped
                            // and startup continues.
                            if (true == GetWindowAccountPrivilege(ref windowsBuiltInRole))
                            {
                                if (WindowsBuiltInRole.Administrator != windowsBuiltInRole)
                                {
                                    var strMessage =
                                        cLocalizationTable.ToRunGameYouMustBeLoggedInWithAdministratorRightsWeApologizeForAnyInconvenience;
                                    cMessageBoxEx.Show(strMessage, cMessageBoxEx.etID_BUTTON_TYPE.OK,
                                        MessageBoxIcon.Hand);
                                    cLog.Warning(strMessage);

                                    ReleaseMutex();
                                    return;
                                }
                            }

                            GameInstallationRegistry.Init();

                            // Hooked before Application.Run, so exceptions on the UI thread go to
                            // the dump-and-exit handler.
                            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                            Application.EnableVisualStyles();
                            // This must be called before any window is created, which is why it
                            // comes before cMain is constructed.
                            Application.SetCompatibleTextRenderingDefault(false);
                            Application.Run(new cMain());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// A terminating exception is dumped, logged and ends the process with exit code 2. A
        /// non-terminating one is only logged as a warning. The outer catch keeps the handler
        /// itself from throwing.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.IsTerminating)
                {
                    // Suppresses the OS critical-error and fault dialogs while the dump is
                    // written.
                    ErrorModes.AddThreadErrorModes(ErrorModes.Modes.FailCriticalErrors | ErrorModes.Modes.NoGPFFaultErrorBox);
                    string szLogPath = CrashHandler.CreateMiniDump();

                    if (e.ExceptionObject is Exception)
                    {
                        Exception err = (Exception)e.ExceptionObject;

                        cLog.Error("Unhandled Exception: " + err.ToString(), szLogPath);
                    }
                    else if (e.ExceptionObject != null)
                        cLog.Error("Unhandled Exception: " + e.ExceptionObject.ToString(), szLogPath);
                    else
                        cLog.Error("Unknown unhandled exception", szLogPath);

                    System.Environment.Exit(2);
                }
                else
                {
                    if (e.ExceptionObject is Exception)
                    {
                        Exception err = (Exception)e.ExceptionObject;

                        cLog.Warning("Continuable unhandled Exception: " + err.ToString());
                    }
                    else if (e.ExceptionObject != null)
                        cLog.Warning("Continuable unhandled Exception: " + e.ExceptionObject.ToString());
                    else
                        cLog.Warning("Continuable unknown unhandled exception");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks for initial ownership. A mutex that already exists does not make the constructor
        /// fail, so false comes only from an exception.
        /// </summary>
        public static bool SetMutex(string strCurPath)
        {
            try
            {
                m_gMutex = new Mutex(true, strCurPath);
                return true;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        public static bool IsExistMutex(string strCurPath)
        {
            try
            {
                // On success the opened handle replaces m_gMutex, and WaitMutexUntilRelease waits
                // on it.
                m_gMutex = Mutex.OpenExisting(strCurPath);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                // It exists but we don't have access to it
                // This is fine, it means the mutex exists so
                // our attempt to open it should succeed
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the AppDomain handler, any UI-thread exception is fatal here: it writes a dump,
        /// closes the log and exits with code 1.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ErrorModes.AddThreadErrorModes(ErrorModes.Modes.FailCriticalErrors | ErrorModes.Modes.NoGPFFaultErrorBox);
            string szLogPath = CrashHandler.CreateMiniDump();

            cLog.Error(e.Exception.ToString(), szLogPath);
            cLog.Close();

            System.Environment.Exit(1);
        }

        /// <summary>
        /// First half of the self-update restart. It copies the downloaded launcher files over the
        /// installed ones and starts the launcher again with "restart_done" and this PID. It
        /// returns true so Main releases the mutex and exits. It returns false when there is no
        /// update or on error, and startup then goes on normally.
        /// </summary>
        private static bool ProcessingRestartStart(string[] args)
        {
            try
            {
                if ("restart_start" == m_sLauncherStatus)
                {
                    var cMain = new cMain();
                    // The cMain instance is used only for its patcher and status callback here;
                    // the form is never shown.
                    cMain.Patcher.Init(cMain.StatusMessageHandler, cGlobals.GetParentDir());
                    cMain.Patcher.InitializeThread(out cMain.Patcher.m_dlPatcher, "Launcher",
                        "Launcher", "LauncherFiles.xml",
                        cGlobals.aPatcherDirectories, false);

                    var dlPatcher = cMain.Patcher.m_dlPatcher;
                    // With no launcher patch available, the restart is abandoned and this process
                    // carries on as a normal launcher.
                    if (false == dlPatcher.PatchAvailable())
                    {
                        cLog.Warning("file not foundPatches.xml");
                        return false;
                    }

                    var strTargetPath = Path.Combine(cGlobals.GetParentDir(), "Launcher");
                    DirectoryInfo source =
                        new DirectoryInfo(Path.Combine(dlPatcher.GetDownloadDirname(), "Launcher"));
                    DirectoryInfo target = new DirectoryInfo(strTargetPath);

                    // The download folder is deleted only after the copy has finished, so a failed
                    // copy leaves the downloaded files for a later attempt.
                    cGlobals.CopyAll(source, target);
                    cGlobals.DeleteDirectory(dlPatcher.GetDownloadDirname()); //downloads/Launcher을 지운다.


                    var argList = new List<string>
                    {
                        "restart_done",
                        "PID:" + Process.GetCurrentProcess().Id.ToString()
                    };

                    // Forwards the user argument so the restarted launcher gets the same user as
                    // this one.
                    if (!string.IsNullOrEmpty(ArcUsername))
                    {
                        argList.Add($"user:{ArcUsername}");
                    }

                    cGlobals.StartProcess(cGlobals.LAUNCHER_FILE_NAME, argList.ToArray());
                    return true;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Only args[0] is checked. No arguments, the restart arguments, "-nolauncherupdate" and
        /// any unknown first argument return true. The patchtest and test modes return false, so
        /// Main stops after them.
        /// </summary>
        private static bool ParseCommandLine(string[] args)
        {
            if (1 <= args.Length)
            {
                try
                {
                    String sCmd = args[0].ToLower();
                    switch (sCmd)
                    {
                        case "-restart_start":
                        case "-restart_done":
                            // Removing the dash stores the same form IsRestartingStatus and
                            // ProcessingRestartStart compare against; for example, "-RESTART_DONE"
                            // becomes "restart_done".
                            m_sLauncherStatus = args[0].ToLower().Replace("-", "");
                            cLog.Write("RESTART STATUS:" + m_sLauncherStatus);
                            return true;

                        case "-patchtest":
                            cPatchtest.Run(args);
                            break;
                        case "-t":
                        case "-test":
                            break;
                        case "-nolauncherupdate":
                            cGlobals.bDebugSkipLauncherUpdate = true;
                            cLog.Write("DEBUG: Skipping launcher update");
                            return true;
                        default:
                            return true;
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
                // Reached by the patchtest and test cases breaking out of the switch, or by an
                // exception.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls to this method are removed by the compiler unless the DEBUG symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void RunTestCode(string[] args)
        {
            try
            {
                /* ex
                -t ..\downloads
                -t ..\downloadsBig
                -t http://10.0.0.10/ArcUpdate
                -t 04.16.2013.18.34.56.987close
                -t 04.16.2013.18.34.56.987launcher
                */

                string sCmd = args[0].ToLower();
                switch (sCmd)
                {
                    case "-t":
                    case "-test":
                        if (1 < args.Length)
                        {
                            String sParam = args[1];
                            String sParamToLower = sParam.ToLower();
                            String sParamLower = sParam.Replace("test", "Test");
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            finally
            {
            }
        }

        /// <summary>
        /// A minimized window is restored first, because bringing it to the foreground alone would
        /// leave it minimized.
        /// </summary>
        private static void FocusProcess(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Returns true and focuses the window when a process named sName has a main module path
        /// equal to sImagePath, ignoring case. A process with the same name from another folder
        /// does not count. Any exception also returns true, which makes Main exit.
        /// </summary>
        private static bool PreventProcessFocusYours(string sName, int nCount, string sImagePath)
        {
            try
            {
                var processArray = Process.GetProcessesByName(sName);
                // This guard keeps the do-while from indexing an empty array when nCount is at
                // least 1.
                if (nCount <= processArray.Length)
                {
                    var nLoop = 0;
                    do
                    {
                        var mainProcessModule = processArray[nLoop].MainModule;
                        if (0 == String.Compare(sImagePath, mainProcessModule.FileName, true))
                        {
                            FocusProcess(processArray[nLoop].MainWindowHandle);
                            return true;
                        }

                        ++nLoop;
                    } while (nLoop < processArray.Length);
                }
            }
            catch (Exception e)
            {
                cLog.Error(e.ToString());
                return true; //Fail process find name
            }

            return false;
        }

        /// <summary>
        /// WindowsIdentity : http://msdn.microsoft.com/ko-kr/library/system.security.principal.windowsidentity(v=vs.100).aspx
        /// IsInRole : http://msdn.microsoft.com/ko-kr/library/system.security.principal.windowsprincipal.isinrole(v=vs.110).aspx
        /// advapi32.dll : http://msdn.microsoft.com/en-us/library/windows/desktop/aa375202(v=vs.85).aspx 
        /// advapi32.lib : http://www.microsoft.com/en-in/download/details.aspx?id=17657
        /// 처음에는 LogonUser를 이용하려고 하였으나, 계정이 잠기는 경우가 빈번하게 발생하여
        /// 보다 안정적인 .Net Identity Class를 이용하여 Windows 계정의 Administrator 소속 여부를 파악한다.
        /// </summary>
        private static bool GetWindowAccountPrivilege(ref WindowsBuiltInRole wRole)
        {
            // Windows Identity를 얻어온다.
            WindowsIdentity userIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal userPrincipal = new WindowsPrincipal(userIdentity);

            // WindowsBuiltInRole의 값들을 얻어온다. (WD Error Code 관련)
            IEnumerator rolelist = Enum.GetValues(typeof(WindowsBuiltInRole)).GetEnumerator();
            // Enum.GetValues returns values in ascending order, and Administrator has the smallest
            // value in WindowsBuiltInRole. So an administrator is reported as Administrator even
            // when also in other groups, and otherwise the first other matching role is returned.
            while (rolelist.MoveNext())
            {
                try
                {
                    // 현재 Indexer Role을 지정하여 비교한다.
                    if (userPrincipal.IsInRole((WindowsBuiltInRole)rolelist.Current))
                    {
                        wRole = (WindowsBuiltInRole)rolelist.Current;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            // False means no built-in role matched, and Main then skips the administrator check.
            return false;
        }
    }
}
