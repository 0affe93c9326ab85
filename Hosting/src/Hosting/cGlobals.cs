/*
 * Shared constants, process-wide flags and static helpers used across the program: file-name
 * rules, lists of directories and path patterns, and file-system, process, MD5, XML and formatting
 * utilities. Helpers catch their own exceptions and log them through cLog, reporting failure as
 * false, null, zero or an empty string instead of throwing. RemoveEmptyDirectories builds on
 * RecursiveDirectoryUnique and DeleteEmptyDirectory. The MD5 methods chain GetMD5ByteHash into
 * ConvertHexFromHash. LoadXml drives caller-supplied sFunctor callbacks through one forward pass
 * of a reader. StartProcess closes the log before launching and leaves it closed when it returns.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using System.Net;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Xml;

namespace Hosting
{
    /// <summary>
    /// Holds only static members, so every caller in the process shares the same flags, lists and
    /// culture snapshot.
    /// </summary>
    class cGlobals
    {
        internal delegate void DebugFunctor();
        /// <summary>
        /// Pairs a per-element callback with a flag that LoadXml sets once that element name has
        /// been seen in the file.
        /// </summary>
        internal struct sFunctor
        {
            internal cGlobals.InterfaceXmlDelegate xmlDelegate;
            internal bool bIsSuccess;
            /// <summary>
            /// Starts with bIsSuccess false, so LoadXml can warn about any element that never turns
            /// up.
            /// </summary>
            internal sFunctor(InterfaceXmlDelegate _xmlDelegate):
                this(_xmlDelegate, false)
            {
            }
            internal sFunctor(InterfaceXmlDelegate _xmlDelegate, bool _bIsSuccess)
            {
                this.xmlDelegate = _xmlDelegate;
                this.bIsSuccess = _bIsSuccess;
            }
        }
        public const int THREAD_JOIN_TIME = 1000;
        //speed limit for background thread
        public const int THREAD_WAIT_TIME = 200;
        public const int BACKGROUND_PAUSE_SLEEP_TIME = 1000;

//only for file download
        public static volatile etLauncherProgressionState eLauncherProgressionState = etLauncherProgressionState.STARTED;
        /// <summary>
        /// Volatile, so a thread reading it sees the latest write made by another thread without
        /// taking a lock.
        /// </summary>
        public static volatile etApplicationState eApplicationState = etApplicationState.RUNNING;

        public static bool bDebugSkipLauncherUpdate = false; // 무조건 런처가 최신임을 받아들이겠습니다

        /// <summary>
        /// BaseDirectory ends with a separator, so GetDirectoryName returns the folder itself, e.g.
        /// C:\Game\Launcher\ becomes C:\Game\Launcher.
        /// </summary>
        public static readonly string APPLICATION_DIRECTORY = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string APPLICATION_FILE_NAME = Path.GetFileName(Assembly.GetExecutingAssembly().Location.ToString());
        /// <summary>
        /// Rebuilt from the directory and the file name, so it has no trailing separator.
        /// </summary>
        public static readonly string APPLICATION_PATH = APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + APPLICATION_FILE_NAME;
        /// <summary>
        /// Not readonly; it starts equal to APPLICATION_PATH and can be reassigned at run time.
        /// </summary>
        public static string APPLICATION_NETWORK_PATH = APPLICATION_PATH;

        private const string TEMP_FILE_NAME = "_Temp";
        /// <summary>
        /// Any _Temp already in the base name is removed before the suffix is appended once, so
        /// both copies give the same name: Launcher.exe and Launcher_Temp.exe both yield
        /// Launcher_Temp.exe.
        /// </summary>
        public static readonly string LAUNCHER_TEMP_FILE_NAME = Path.GetFileNameWithoutExtension(APPLICATION_FILE_NAME).Replace(TEMP_FILE_NAME, "") + TEMP_FILE_NAME + Path.GetExtension(APPLICATION_FILE_NAME);
        /// <summary>
        /// Removes every occurrence of the suffix, so running as either Launcher.exe or
        /// Launcher_Temp.exe gives Launcher.exe.
        /// </summary>
        public static readonly string LAUNCHER_FILE_NAME = LAUNCHER_TEMP_FILE_NAME.Replace(TEMP_FILE_NAME, "");
        public static readonly string BUG_REPORT_FILE_NAME = "BugReport.exe";
        /// <summary>
        /// Same rule as the launcher name, giving BugReport_Temp.exe.
        /// </summary>
        public static readonly string BUG_REPORT_TEMP_FILE_NAME = Path.GetFileNameWithoutExtension(BUG_REPORT_FILE_NAME).Replace(TEMP_FILE_NAME, "") + TEMP_FILE_NAME + Path.GetExtension(BUG_REPORT_FILE_NAME);

        /// <summary>
        /// Per-user folder under the local application data root, with two fixed subfolder names
        /// appended.
        /// </summary>
        public static readonly string LOCALAPPDATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalleNex", "STFU Launcher");

        /// <summary>
        /// All three buffers are 64 KiB.
        /// </summary>
        public const int NET_BUFFER_SIZE = 65536; //  64 * 1024
        public const int CRC_BUFFER_SIZE = 65536; //  64 * 1024
        public const int ZIP_BUFFER_SIZE = 65536; //  64 * 1024

        /// <summary>
        /// Same value as int.MaxValue.
        /// </summary>
        public const int INT_MAX = 2147483647;

        public const string REBOOT_NOW = "reboot_now";
        public const string REBOOT_LATER = "reboot_later";
        public const string ERROR = "error";
        public const string REPAIR = "repair";
        public const string REQUEST_REPAIR = "request_repair";
        public const string RESTART_START = "restart_start";
        public const string RESTART_DONE = "restart_done";
        public const string EXIT = "exit";

        public const string AVAILABLE = "available";
        public const string DOWNLOADED = "downloaded";

        /// <summary>
        /// Four positional placeholders joined by dots, e.g. arguments 1, 2, 3, 4 format as
        /// 1.2.3.4.
        /// </summary>
        public const string VERSION_FORMAT = "{0}.{1}.{2}.{3}";

        public const string APPLICATION_NAME = "STFU Launcher";
        /// <summary>
        /// The HTTP user agent is the application name itself.
        /// </summary>
        public const string HTTP_USER_AGENT = APPLICATION_NAME;
        public const string LOG_FILE = "launcher.log";
        public const string LOG_FILE_BACKUP = "launcher.log.1";
        public const string UI_SETTINGS = "ui.config";
        public const string PATCHER_SETTINGS = "launcher.config";
        public const string PATCHER_ENVIRONMENT_SETTINGS = "environment.config";

        /// <summary>
        /// Relative to the game root, with backslash separators kept as written.
        /// </summary>
        public const string CLIENT_ENVIRONMENT = @"STFUGame\Config\EnvironmentGame.ini";
        public const string CLIENT_ARMAS = @"STFUGame\Content\Armas\";
        public const string REMOTE_ARMAS = "Armas";

        public const string FAST_RESUME_FILE = "fastresume.data";
        public const string TPI_DIRECTORY = "TPI";
        public const string VIVOX_SERVICE_PATH = @"Binaries\VivoxVoiceService.exe";

        public const string sPatchesXml = "Patches.xml";
        public const string sPatcherName = "Launcher";
        /// <summary>
        /// The delimit name equals the plain name here, unlike the background entry below.
        /// </summary>
        public const string sPatcherDelimitName = sPatcherName;
        public const string sPatcherLocalXml = "LauncherFiles.xml";
        public static string[] aPatcherDirectories = new string[]{sPatcherName};

        public const string sClientName = "Client";
        public const string sClientDelimitName = sClientName;
        public const string sClientLocalXml = "ClientFiles.xml";

        /// <summary>
        /// The background set reuses the client's name and local file list and differs only in its
        /// delimit name.
        /// </summary>
        public const string sBackgroundName = "Client";
        public const string sBackgroundDelimitName = "Background";
        public const string sBackgroundLocalXml = sClientLocalXml;
        /// <summary>
        /// A const array can only be null, so this always holds null.
        /// </summary>
        public const string[] aBackgroundDirectories = null;
        public const string sBackgroundComplete = "Downloaded";

        /// <summary>
        /// Top-level directories of the client, relative to the game root.
        /// </summary>
        public static string[] aClientDirectories = { "STFUGame", "Binaries", "Engine", TPI_DIRECTORY };
        public static string[] aArmasFiles = { "ArmasLatest.dat", "ArmasLink.dat" };

        /// <summary>
        /// Each pattern is tried against a path by IgnoreList, and the first match wins. The _Temp
        /// executable entry has no anchors, so it can match anywhere within a path, e.g.
        /// Launcher\Setup_Temp.exe.
        /// </summary>
        public static Regex[] aIgnoreList =
        {
            // relative path from game/launcher
            new Regex(@"^STFUGame\\AssetCache\\.*$"),
            new Regex(@"^STFUGame\\Config\\Account\\.*$"),
            new Regex(@"^STFUGame\\Config\\EnvironmentGame\.ini$"),
            new Regex(@"^STFUGame\\Content\\ShaderCache\\LocalShaderCache-PC-D3D-SM2\.upk$"),
            new Regex(@"^STFUGame\\Content\\ShaderCache\\LocalShaderCache-PC-D3D-SM3\.upk$"),
            new Regex(@"^STFUGame\\Content\\ShaderCache\\LocalShaderCache-PC-D3D-SM2\.upkf$"),
            new Regex(@"^STFUGame\\Content\\ShaderCache\\LocalShaderCache-PC-D3D-SM3\.upkf$"),
            new Regex(@"^STFUGame\\ScreenShots\\.*$"),
            new Regex(@"^Saved\\Logs\\.*$"),
            new Regex(@"^Media\\Video\\.*$"),
            new Regex(@"^Media\\Screenshot\\.*$"),
            new Regex(@"^Launcher\\launcher\.log$"),
            new Regex(@"^Launcher\\launcher\.log.1$"),
            new Regex(@"(Launcher\\)(\w+_Temp).(exe)"),
            new Regex(@"^Binaries\\pb\\svlogs\\.*$"),
            new Regex(@"^Binaries\\pb\\pbags.dll$"),
            new Regex(@"^Binaries\\pb\\pbcl.db$"),
            new Regex(@"^Binaries\\pb\\pbcls.dll$"),
            new Regex(@"^Binaries\\pb\\pbns_c.dat$"),
            new Regex(@"^Binaries\\pb\\pbsv.dat$"),
            new Regex(@"^Binaries\\pb\\pbsv.db$"),
            new Regex(@"^Binaries\\dxdiag.txt$"),
            new Regex(@"^Binaries\\Last_Session.bin$"),
            new Regex(@"^Binaries\\MusicStudioMem.log$"),
            new Regex(@"^STFUGame\\Content\\Armas\\ArmasLatest.dat$"),
            new Regex(@"^STFUGame\\Content\\Armas\\ArmasLink.dat$"),
            new Regex(@"^STFUGame\\Config\\Clean\\.*$"),
        };

        public static string[] aForceScanningList =
        {
            @"STFUGame\\Config\\APBCompat.ini",
            @"STFUGame\\Config\\APBCompat_APBLoginLevel.ini",
            @"STFUGame\\Config\\APBCompat_FinancialDistrict.ini",
            @"STFUGame\\Config\\APBCompat_RWorldSocialDistrict.ini",
            @"STFUGame\\Config\\APBCompat_Studio.ini",
            @"STFUGame\\Config\\APBCompat_WaterfrontDistrict.ini",
            @"STFUGame\\Config\\DefaultEngine.ini",
            @"Engine\\Config\\BaseEngine.ini"
        };

        public static Regex[] aIgnoreEmptyDirectoriesList =
        {
            new Regex(@"^*STFUGame*$"),
            new Regex(@"^*Binaries*$"),
            new Regex(@"^*Debug*$"),
            new Regex(@"^*Engine*$"),
            new Regex(@"^*Release*$"),
            new Regex(@"^*TPI*"),
            new Regex(@"^*Media*$")
        };

        /// <summary>
        /// Directories relative to the game root that hold the package files.
        /// </summary>
        public static string[] aPackageDirectories =
        {
            @"Engine\Content",
            @"STFUGame\Baked",
            @"STFUGame\Content",
            @"STFUGame\CookedPC",
            @"STFUGame\CutdownPackages",
            @"STFUGame\Script",
            @"STFUGame\ScriptFinalRelease",
            @"STFUGame\__Trashcan"
        };

        /// <summary>
        /// Lowercase extensions that include the leading dot.
        /// </summary>
        public static string[] aPackageExtensions =
        {
            ".upk",
            ".u",
            ".apb",
            ".ag",
            ".sdd"
        };

        public static string[] aPackageIgnore =
        {
            // There's too many shader cache files. Will always have DownloadException OutOfSpace..
            "LocalShaderCache-PC-D3D-SM2.upk",
            "LocalShaderCache-PC-D3D-SM3.upk",
        };

        public const string ZIP_EXT = ".zip";
        public const string SIG_EXT = ".sig";

        /// <summary>
        /// The two temporary names differ only by one underscore.
        /// </summary>
        public const string TEMP_DOWNLOAD_FILE = "___.tmp";
        public const string TEMP_MANIFEST_FILE = "__.tmp";

        /// <summary>
        /// Defaults to false; it is a plain static field with no locking, unlike the volatile state
        /// fields above.
        /// </summary>
        public static bool bIsRestartLauncher = false;

        /// <summary>
        /// Captured once, when the type is first initialized, on whichever thread touches cGlobals
        /// first. Later calls to SetThreadCultureInfo do not change this snapshot.
        /// </summary>
        private static CultureInfo m_SystemCultureInfo = Thread.CurrentThread.CurrentCulture;
        public static CultureInfo SystemCultureInfo
        {
            get
            {
                return m_SystemCultureInfo;
            }
        }

        internal enum etRESULT_PACKAGE_CD_INSTALL
        {
            NONE,
            INSTALL_SUCCESS,
            INSTALL_FAILED,
        };

        /// <summary>
        /// Exposed read-only through PACKAGE_CD_INSTALL, and within this class it stays NONE.
        /// </summary>
        private static etRESULT_PACKAGE_CD_INSTALL m_PACKAGE_CD_INSTALL = etRESULT_PACKAGE_CD_INSTALL.NONE;
        internal static etRESULT_PACKAGE_CD_INSTALL PACKAGE_CD_INSTALL
        {
            get
            {
                return m_PACKAGE_CD_INSTALL;
            }
        }

        internal static bool bIsNotDisplaySpeedRate = false;

        /// <summary>
        /// Flag values combine with bitwise OR. ES_CUSTOM_WITHOUT_DISPLAY is 0x80000001, which
        /// keeps the system awake while allowing the display to turn off.
        /// </summary>
        [FlagsAttribute]
        public enum EXECUTION_STATE : uint
        {
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CUSTOM_WITHOUT_DISPLAY = ES_CONTINUOUS | ES_SYSTEM_REQUIRED,
        }
        /// <summary>
        /// Win32 call that returns the previous execution state, or zero on failure. With
        /// ES_CONTINUOUS set, the requested state stays in force until the next ES_CONTINUOUS call.
        /// </summary>
        [DllImport("KERNEL32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE state);

        #region // BUSINESS METHODS

        public static int BoolToInt(bool bVal)
        {
            return (bVal ? 1 : 0);
        }
        /// <summary>
        /// Reuses the size formatter and adds a per-second suffix, e.g. 1536.0 becomes "  1.50
        /// KB/s".
        /// </summary>
        public static string FormatSpeedValue(double fValue)
        {
            return FormatSizeValue(fValue) + "/s";
        }
        public static string FormatSizeValue(long nValue)
        {
            return FormatSizeValue((double)nValue);
        }
        /// <summary>
        /// Picks the unit from thresholds of 1024, 1 MiB and 1 GiB, then pads to width 6 with two
        /// decimals. For example, 512 gives "512.00 bytes" and 5368709120 gives "  5.00 GB".
        /// Negative values fall into the bytes branch.
        /// </summary>
        public static string FormatSizeValue(double fValue)
        {
            if (fValue < 1024.0)
            {
                return string.Format("{0,6:0.00} bytes", fValue);
            }
            else if (fValue < 0x100000) // 1024 * 1024
            {
                return string.Format("{0,6:0.00} KB", fValue / 1024.0);
            }
            else if (fValue < 0x40000000) // 1024 * 1024 * 1024
            {
                return string.Format("{0,6:0.00} MB", fValue / (1024.0 * 1024.0));
            }
            return string.Format("{0,6:0.00} GB", fValue / (1024.0 * 1024.0 * 1024.0));
        }
        /// <summary>
        /// The largest non-zero unit decides which lower units are shown, and seconds are always
        /// shown. For example, 65 seconds gives "01m:05s ", while 1 day 2 h 3 m 4 s gives "01d
        /// 02h:03m:04s ". When days are present, hours and minutes appear even if zero.
        /// </summary>
        public static string FormatTimeValue(TimeSpan tTimeSpan)
        {
            string sTimes = "";

            if (0 < tTimeSpan.Days)
            {
                sTimes += tTimeSpan.Days.ToString("00");
                sTimes += "d ";

                sTimes += tTimeSpan.Hours.ToString("00");
                sTimes += "h:";

                sTimes += tTimeSpan.Minutes.ToString("00");
                sTimes += "m:";
            }
            else if (0 < tTimeSpan.Hours)
            {
                sTimes += tTimeSpan.Hours.ToString("00");
                sTimes += "h:";

                sTimes += tTimeSpan.Minutes.ToString("00");
                sTimes += "m:";
            }
            else if (0 < tTimeSpan.Minutes)
            {
                sTimes += tTimeSpan.Minutes.ToString("00");
                sTimes += "m:";
            }

            sTimes += tTimeSpan.Seconds.ToString("00");
            sTimes += "s ";

            // Right-aligns within 12 characters; a longer string, such as the 16-character day
            // form, is left unchanged.
            sTimes = string.Format("{0, 12}", sTimes);

            return sTimes;
        }
        /// <summary>
        /// Depth-first walk that adds a directory's own files before recursing into its
        /// subdirectories. Paths come back as Directory.GetFiles returns them, so they are rooted
        /// the same way sDirname is. Exceptions such as access denied propagate to the caller.
        /// </summary>
        public static void GenerateFileList(string sDirname, ref List<string> lFiles)
        {
            string[] sFiles;
            sFiles = Directory.GetFiles(sDirname); // file search

            foreach (string sFile in sFiles)
            {
                lFiles.Add(sFile);
            }

            sFiles = Directory.GetDirectories(sDirname);

            foreach (string sSubDirname in sFiles)
            {
                GenerateFileList(sSubDirname, ref lFiles);
            }
        }

        /// <summary>
        /// The callback receives the full directory path, not a path relative to the root.
        /// </summary>
        internal delegate bool RecursiveDirectoryCondition(string sDir);
        /// <summary>
        /// Collects every directory below sRootDir that passes _Condition; the root itself is never
        /// tested. The dictionary keys remove duplicates. Returns null when the root is missing or
        /// nothing matched, otherwise a sorted array.
        /// </summary>
        public static string[] RecursiveDirectoryUnique(string sRootDir, RecursiveDirectoryCondition _Condition, Regex[] rArrayIgnore)
        {
            if (Directory.Exists(sRootDir))
            {
                Dictionary<string, string> Dic = new Dictionary<string, string>(50);
                RecursiveDirectoryUnique(Directory.GetDirectories(sRootDir), ref Dic, _Condition, rArrayIgnore);

                if (0 < Dic.Count)
                {
                    List<string> lList = new List<string>(Dic.Keys);
                    // A parent path sorts before its children because it is a prefix of theirs,
                    // e.g. C:\A before C:\A\B; RemoveEmptyDirectories relies on this order.
                    lList.Sort();

                    return lList.ToArray();
                }
            }
            else
            {
                cLog.Warning(sRootDir + " not found");
            }
            return null;
        }
        /// <summary>
        /// Post-order traversal: children are visited before the condition is tested on the parent.
        /// A directory matched by rArrayIgnore is skipped together with its whole subtree. Patterns
        /// are tested against the full path.
        /// </summary>
        public static void RecursiveDirectoryUnique(string[] sDirectories, ref Dictionary<string, string> dic, RecursiveDirectoryCondition _Condition, Regex[] rArrayIgnore)
        {
            foreach (string sDirName in sDirectories)
            {
                if (IgnoreList(sDirName, rArrayIgnore))
                {
                    continue;
                }

                RecursiveDirectoryUnique(Directory.GetDirectories(sDirName), ref dic, _Condition, rArrayIgnore);
                if (null != _Condition && _Condition(sDirName))
                {
                    dic[sDirName] = sDirName;
                }
            }
        }
        /// <summary>
        /// Counts only files directly inside sDir. A directory holding nothing but empty
        /// subdirectories therefore qualifies, and it gets deleted after its children.
        /// </summary>
        private static bool RecursiveEmptyDirectory(string sDir)
        {
            if (0 == Directory.GetFiles(sDir).Length)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Any exception while collecting directories is logged, and nothing is deleted in that
        /// case.
        /// </summary>
        internal static void RemoveEmptyDirectories(string sRootDir, Regex[] rArrayIgnore)
        {
            try
            {
                string[] aCollectedEmptyDirs = RecursiveDirectoryUnique(sRootDir, RecursiveEmptyDirectory, rArrayIgnore);
                if (null != aCollectedEmptyDirs)
                {
                    // Walking the sorted list from the end deletes the deepest directories first.
                    // For example, with C:\A and C:\A\B, B goes first so that A is empty when its
                    // turn comes.
                    for (int i = aCollectedEmptyDirs.Length - 1; 0 <= i; --i)
                    {
                        DeleteEmptyDirectory(aCollectedEmptyDirs[i]);
                    }
                }
            }
            catch (Exception e)
            {
                cLog.Write(e.ToString());
            }
        }

        private const int ERROR_HANDLE_DISK_FULL = 39;
        private const int ERROR_DISK_FULL = 112;
        private const int ERROR_DIR_NOT_EMPTY = 145;

        internal delegate void Write(string sMsg);
        /// <summary>
        /// Handles a failure by logging it through the supplied _Write sink. Only disk-full IO
        /// errors additionally show a message box to the user. Any failure while reporting is
        /// itself logged as a warning.
        /// </summary>
        internal static void ErrorException(Exception e, string sMsg, Write _Write)
        {
            try
            {
                // Read before any other call so that later calls do not overwrite the Win32 error
                // value.
                int errno = Marshal.GetLastWin32Error();
                _Write("GetLastWin32Error:" + errno);
                if (e is System.IO.IOException)
                {
                    // Disk full is recognized either by the English message text or by either of
                    // the two Win32 codes.
                    if ((-1 < e.Message.IndexOf("There is not enough space on the disk")) || (ERROR_DISK_FULL == errno) || (ERROR_HANDLE_DISK_FULL == errno))
                    {
                        cMessageBoxEx.Show(cLocalizationTable.ERROR + ": " + sMsg + System.Environment.NewLine + e.Message.ToString(), cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
                    }

                    // Every IOException is written with sMsg in front of it, whether or not the
                    // box was shown.
                    string message = sMsg + System.Environment.NewLine;
                    _Write(message + e.ToString());
                }
                else
                {
                    _Write(e.ToString());
                }
            }
            catch (Exception e2)
            {
                cLog.Warning(e2.ToString());
            }
        }

        /// <summary>
        /// The callback receives the reader positioned on the node whose name matched.
        /// </summary>
        internal delegate void InterfaceXmlDelegate(XmlReader reader);
        /// <summary>
        /// Reads the whole file in one forward pass and calls each key's callback whenever a node's
        /// name equals that key. Afterwards it warns about every key that was never seen. A missing
        /// file only logs a warning. An exception from the file or from a callback ends the pass,
        /// is logged, and is not rethrown.
        /// </summary>
        internal static void LoadXml(string sFileName, ref Dictionary<string, sFunctor> listXmlSubNames)
        {
            if (File.Exists(sFileName))
            {
                try
                {
                    StringBuilder ValueList = new StringBuilder();
                    int iCount = 0;
                    // The counter suppresses the separator after the last key, e.g. keys A, B, C
                    // log as "A, B, C".
                    foreach (string sSubName in listXmlSubNames.Keys)
                    {
                        ValueList.Append(sSubName);
                        ++iCount;
                        if (iCount < listXmlSubNames.Count)
                        {
                            ValueList.Append(", ");
                        }
                    }
                    // The file name is uppercased only in the log line; the file is opened with
                    // its given case.
                    cLog.Write(string.Format("Read [{0}]:{1}", ValueList.ToString(), sFileName.ToUpper()));

                    // Create the XmlReader object
                    using (FileStream istream = new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (XmlReader reader = System.Xml.XmlReader.Create(istream))
                        {
                            while (reader.Read())
                            {
                                // reader.Name also holds the element name on its end tag, so a key
                                // can match at the closing tag as well as at the opening one.
                                if (listXmlSubNames.ContainsKey(reader.Name))
                                {
                                    // sFunctor is a struct, so functor is a copy. Setting
                                    // bIsSuccess only sticks because the copy is written back
                                    // into the dictionary on the next lines.
                                    sFunctor functor = listXmlSubNames[reader.Name];
                                    functor.xmlDelegate(reader);
                                    functor.bIsSuccess = true;
                                    listXmlSubNames[reader.Name] = functor;
                                }
                            }

                            foreach (KeyValuePair<string, sFunctor> kvp in listXmlSubNames)
                            {
                                if (!kvp.Value.bIsSuccess)
                                {
                                    cLog.Warning("Can't Found " + kvp.Key + " field from Xml::" + sFileName);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            else
            {
                cLog.Warning(sFileName + " not found");
            }
        }
        /// <summary>
        /// Builds the argument string by prefixing a dash to each argument longer than one
        /// character, e.g. {"patch","x"} becomes "-patch x". The caller's array is modified in
        /// place. The log is closed before Start and is reopened only to record a failure. The
        /// finally block closes it again, so the log is always closed on return.
        /// </summary>
        public static void StartProcess(string sNameExecutableFile, string[] arrayArguments)
        {
            Process pAppProcess = null;
            try
            {
                pAppProcess = new Process();
                string sArguments = "";
                for (int i = 0; i < arrayArguments.Length; ++i)
                {
                    if (1 < arrayArguments[i].Length)
                    {
                        arrayArguments[i] = ("-" + arrayArguments[i]);
                    }
                    sArguments += (" " + arrayArguments[i]);
                }
                sArguments = sArguments.TrimStart(new char[] { ' ' }); // left
                sArguments = sArguments.TrimEnd(new char[] { ' ' }); // right

                pAppProcess.StartInfo.FileName = sNameExecutableFile;
                pAppProcess.StartInfo.Arguments = sArguments;
                // With shell execution, the file name is resolved by the shell, so it can be a
                // document or a bare program name.
                pAppProcess.StartInfo.UseShellExecute = true;
                pAppProcess.StartInfo.CreateNoWindow = false;
                pAppProcess.EnableRaisingEvents = true;

                cLog.Write("RESTART PROCESS CALL:" + sNameExecutableFile + " " + sArguments);
                cLog.Close();
                if (!pAppProcess.Start())
                {
                    cLog.Open(true);
                    cLog.Warning("Failed RESTART PROCESS CALL:" + pAppProcess.StartInfo.FileName);
                }
            }
            catch (System.ComponentModel.Win32Exception win32)
            {
                cLog.Open(true);
                cLog.Warning(pAppProcess.StartInfo.FileName + ":" + win32.Message);
            }
            catch (Exception e)
            {
                cLog.Open(true);
                cLog.Warning(pAppProcess.StartInfo.FileName + ":" + e.Message);
            }
            finally
            {
                cLog.Close();
            }
        }
        /// <summary>
        /// Returns an empty string when the application directory is a drive root and has no
        /// parent.
        /// </summary>
        public static string GetParentDir()
        {
            string sCurrentDir = "";
            DirectoryInfo di = Directory.GetParent(APPLICATION_DIRECTORY);
            if(null != di)
            {
                sCurrentDir = di.FullName;
            }
            return sCurrentDir;
        }


        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file returns false
        /// without logging. Attributes are reset first so that read-only files can still be
        /// removed.
        /// </summary>
        public static bool DeleteFile(string sPathname, bool bIsSilence)
        {
            try
            {
                if (File.Exists(sPathname))
                {
                    if (!bIsSilence)
                    {
                        cLog.Write("Deleting " + sPathname);
                    }
                    ClearAttribute(sPathname);
                    File.Delete(sPathname);
                    return true;
                }
            }
            catch (IOException e)
            {
                cLog.Warning(sPathname + " can't deleteFile:" + e);
            }
            catch (UnauthorizedAccessException e)
            {
                cLog.Warning(sPathname + " can't deleteFile:" + e);
                /* skip for retry */
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }
        public static bool DeleteFile(string sPathname)
        {
            return DeleteFile(sPathname, false);
        }
        /// <summary>
        /// When bOverWrite is false and the target exists, the source is deleted instead and the
        /// call still reports success, keeping the existing target. When it is true, the target is
        /// deleted silently before the move. An access-denied failure returns false without
        /// logging.
        /// </summary>
        public static bool MoveFile(string sFrom, string sTO, bool bOverWrite)
        {
            try
            {
                if (!bOverWrite)
                {
                    if (File.Exists(sTO))
                    {
                        DeleteFile(sFrom);
                        cLog.Write("SKIP: Already existed:" + sFrom + " To " + sTO);
                        return true;
                    }
                }
                else
                {
                    if(File.Exists(sTO))
                    {
                        DeleteFile(sTO, true);
                    }
                }

                File.Move(sFrom, sTO);
                return true;
            }
            catch (IOException e)
            {
                cLog.Warning(sFrom + " To " + sTO + " can't move file:" + e);
            }
            catch (UnauthorizedAccessException)
            {
                /* skip for retry */
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return false;
        }

        public static AssemblyName GetAssembly()
        {
            return Assembly.GetExecutingAssembly().GetName();
        }

        /// <summary>
        /// Reads the version resource of the running assembly's file and returns null on failure.
        /// </summary>
        public static FileVersionInfo GetAssemblyFileVersionInfo()
        {
            try
            {
                FileVersionInfo oAssembly = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                if (null != oAssembly)
                {
                    return oAssembly;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the literal text NULL, not a null reference, when the version cannot be read.
        /// </summary>
        public static string GetAssemblyFileVersion()
        {
            try
            {
                FileVersionInfo oAssembly = GetAssemblyFileVersionInfo();
                if (null != oAssembly)
                {
                    return oAssembly.FileVersion;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return "NULL";
        }
        public static string GetAssemblyFileDescription()
        {
            try
            {
                FileVersionInfo oAssembly = GetAssemblyFileVersionInfo();
                if (null != oAssembly)
                {
                    return oAssembly.FileDescription;
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return "NULL";
        }

        /// <summary>
        /// Resets attributes on every file in the tree before the recursive delete, so read-only
        /// files do not stop it. Returns false when the directory is missing or the delete failed.
        /// </summary>
        public static bool DeleteDirectory(string sPath)
        {
            if (Directory.Exists(sPath))
            {
                try
                {
                    ClearAttributesDir(sPath);
                    Directory.Delete(sPath, true);
                    cLog.Write("Delete sub directory" + sPath);
                    return true;
                }
                catch (Exception e)
                {
                    cLog.Warning(e.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// Non-recursive delete that succeeds only when the directory has no files or
        /// subdirectories. The not-empty case is recognized by the English message or by error 145,
        /// and it returns false without logging. Other failures are logged.
        /// </summary>
        public static bool DeleteEmptyDirectory(string sPath)
        {
            if (Directory.Exists(sPath))
            {
                try
                {
                    ClearAttributesDir(sPath);
                    Directory.Delete(sPath);
                    cLog.Write("Delete " + sPath);
                    return true;
                }
                catch (Exception e)
                {
                    if (e is System.IO.IOException)
                    {
                        Int32 errno = Marshal.GetLastWin32Error();
                        if (-1 < e.Message.IndexOf("The directory is not empty") || (ERROR_DIR_NOT_EMPTY == errno))
                        {
                            return false;
                        }
                    }
                    cLog.Warning(e.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// Recurses into subdirectories first and then resets the attributes of files only; the
        /// attributes of the directories themselves are left as they are.
        /// </summary>
        private static void ClearAttributesDir(string sCurrentDir)
        {
            if (Directory.Exists(sCurrentDir))
            {
                string[] aSubDirectories = Directory.GetDirectories(sCurrentDir);
                for (int i = 0; i < aSubDirectories.Length; ++i)
                {
                    ClearAttributesDir(aSubDirectories[i]);
                }
                string[] aFiles = Directory.GetFiles(sCurrentDir);
                for (int i = 0; i < aFiles.Length; ++i)
                {
                    ClearAttribute(aFiles[i]);
                }
            }
        }

        /// <summary>
        /// Changes only the calling thread's formatting and UI cultures. An unknown locale is
        /// logged and leaves the thread unchanged.
        /// </summary>
        public static void SetThreadCultureInfo(string sLocale)
        {
            try
            {
                CultureInfo Culture = new CultureInfo(sLocale, true);
                Thread.CurrentThread.CurrentCulture = Culture;
                Thread.CurrentThread.CurrentUICulture = Culture;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Creates the target before checking the source, so the target exists even when the source
        /// is missing. Each file is retried on IOException, and subdirectories are copied
        /// recursively, with failures logged per subdirectory.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (Directory.Exists(target.FullName) == false)
            {
                Directory.CreateDirectory(target.FullName);
            }

            if (!source.Exists)
            {
                cLog.Warning("Directory Not found:" + source.FullName);
                return;
            }

            // Copy each file into it's new directory.
            FileInfo[] fis = source.GetFiles();
            foreach (FileInfo fi in fis)
            {
                int iTryCopy = 0;
                // iTryCopy is 0 after a success, -1 after a non-IO failure, and otherwise counts
                // IO failures. This allows at most ten attempts, 500 ms apart. After the eighth
                // failure, processes named after the file are killed, leaving two more tries. A
                // file that fails all ten attempts is skipped with only log lines.
                do
                {
                    try
                    {
                        cLog.Write("Copying " + target.FullName + @"\" + fi.Name);
                        string sDestFileName = Path.Combine(target.ToString(), fi.Name);
                        // Clears a read-only attribute on an existing destination so that the
                        // overwrite can succeed.
                        ClearAttribute(sDestFileName);
                        fi.CopyTo(sDestFileName, true);
                        iTryCopy = 0;
                    }
                    catch (IOException e)
                    {
                        ++iTryCopy;
                        cLog.Warning(string.Format("Failed:{0,-10} {1}", iTryCopy, e.Message));
                        Thread.Sleep(500);
                        if (8 == iTryCopy)
                        {
                            FindAndKillProcess(fi.Name, true);
                        }
                    }
                    catch (Exception e)
                    {
                        cLog.Warning(string.Format("Exit from Unknown Failed:{0,-10} {1}", iTryCopy, e.Message));
                        iTryCopy = -1;
                    }
                } while (0 < iTryCopy && 10 > iTryCopy);
            }

            // Copy each subdirectory using recursion.
            DirectoryInfo[] sub_dirs = source.GetDirectories();
            foreach (DirectoryInfo ss in sub_dirs)
            {
                try
                {
                    DirectoryInfo sub_target = target.CreateSubdirectory(ss.Name);
                    CopyAll(ss, sub_target);
                }
                catch (Exception e)
                {
                    cLog.Warning(e.Message);
                }
            }
        }

        /// <summary>
        /// Resets a file to Normal, which clears read-only and hidden flags. It does nothing for a
        /// missing path or a directory, since File.Exists is false for both. Each reset is logged.
        /// </summary>
        public static void ClearAttribute(string sPath)
        {
            try
            {
                if (File.Exists(sPath))
                {
                    cLog.Write("Setting file attributes for " + sPath + " to normal");
                    File.SetAttributes(sPath, FileAttributes.Normal);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Overwrites the target; failures are logged and not thrown.
        /// </summary>
        public static void Copy(string sSource, string sTarget)
        {
            try
            {
                ClearAttribute(sTarget);
                File.Copy(sSource, sTarget, true);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
        /// <summary>
        /// Returns the process with that id, or null when none exists, because GetProcessById
        /// throws for an unknown id.
        /// </summary>
        public static Process EnumThreadsForPid(int nPID)
        {
            Process processRetVal = null;

            try
            {
                processRetVal = Process.GetProcessById(nPID);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return processRetVal;
        }

        /// <summary>
        /// Produces 32 lowercase hex characters. A hashing failure is caught inside GetMD5ByteHash,
        /// which returns null, and ConvertHexFromHash then yields an empty builder, so the result
        /// is an empty string.
        /// </summary>
        public static string GetMD5HashFromFile(string sFileName)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // The stream is opened for reading with the default sharing, which is read-only.
                // If hashing throws, the stream is not closed and the result is an empty string.
                FileStream file = new FileStream(sFileName, FileMode.Open, FileAccess.Read);
                byte[] retVal = GetMD5ByteHash(file);
                file.Close();

                sb = ConvertHexFromHash(retVal);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Accepts a FileStream or a string; any other type gets a null hash and so an empty
        /// result. Strings are hashed from their Encoding.Default bytes, so non-ASCII text can hash
        /// differently on systems with a different default code page.
        /// </summary>
        public static string GetMD5Hash(object input)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                byte[] hash = GetMD5ByteHash(input);
                sb = ConvertHexFromHash(hash);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Two lowercase hex digits per byte, e.g. 0x0A becomes "0a". A null array throws inside
        /// the loop and leaves the builder empty.
        /// </summary>
        private static StringBuilder ConvertHexFromHash(byte[] Hash)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (byte data in Hash)
                    sb.Append(data.ToString("x2"));
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return sb;
        }
        /// <summary>
        /// A stream is hashed from its current position to the end. Errors are logged and give
        /// null.
        /// </summary>
        private static byte[] GetMD5ByteHash(object input)
        {
            byte[] retVal = null;
            try
            {
                MD5 md5 = MD5.Create();

                if (input is System.IO.FileStream)
                {
                    retVal = md5.ComputeHash((FileStream)input);
                }
                else if (input is String)
                {
                    retVal = md5.ComputeHash(Encoding.Default.GetBytes((string)input));
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// The comparison ignores case, so an expected hash written in uppercase still matches the
        /// lowercase result.
        /// </summary>
        public static bool verifyMD5Hash(object input, string sHash)
        {
            string sVerifyHash = GetMD5Hash(input);
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            if (0 == comparer.Compare(sVerifyHash, sHash))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Calls to this method, including evaluation of their arguments, are removed from builds
        /// without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void DebugPrint(string sValue)
        {
            cLog.Write("DEBUG: " + sValue);
        }

        /// <summary>
        /// A null list means nothing is ignored. Patterns without anchors match any substring of
        /// sName.
        /// </summary>
        public static bool IgnoreList(string sName, Regex[] sArray)
        {
            if (null != sArray)
            {
                foreach (Regex regExp in sArray)
                {
                    if (regExp.IsMatch(sName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Refuses when sName occurs anywhere in this program's own file name. Otherwise it kills
        /// every other process whose name starts with sName minus its extension, e.g. Game.exe
        /// matches Game and GameServer. Each kill waits up to 2 s for exit. It returns true even
        /// when nothing matched. An exception, such as access denied, stops the loop and returns
        /// false.
        /// </summary>
        public static bool FindAndKillProcess(string sName, bool bIsAllProcess)
        {
            try
            {
                if(APPLICATION_FILE_NAME.Contains(sName))
                {
                    cLog.Warning("skip killing process: shouldn't kill itself:" + sName);
                    return false;
                }
                else
                {
                    Process current_process = Process.GetCurrentProcess();
                    Process[] processList = Process.GetProcesses();
                    for (int i = 0; i < processList.Length; ++i)
                    {
                        Process PR = processList[i];
                        if (PR.ProcessName.StartsWith(System.IO.Path.GetFileNameWithoutExtension(sName)) && (PR.Id != current_process.Id))
                        {
                            cLog.Warning("killing process:" + System.IO.Path.GetFileNameWithoutExtension(PR.ProcessName));
                            PR.Kill();
                            if (!PR.HasExited)
                            {
                                PR.WaitForExit(2000);
                            }
                            if (!bIsAllProcess)
                            {
                                return true;
                            }
                        }
                    }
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
        /// Null sorts first, then shorter strings before longer ones, and equal lengths fall back
        /// to culture-aware comparison. For example, "ab" comes before "abc", and "ab" against "ac"
        /// is decided by CompareTo.
        /// </summary>
        public static int CompareExchangeWordsByLength(string x, string y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            int lx = x.Length;
            int ly = y.Length;
            int r = lx.CompareTo(ly);
            if (r != 0)
            {
                return r;
            }
            return x.CompareTo(y);
        }
        /// <summary>
        /// Swapping the arguments reverses the order: longest first, with null last.
        /// </summary>
        public static int CompareExchangeWordsByLengthDesc(string x, string y)
        {
            return CompareExchangeWordsByLength(y, x);
        }
        /// <summary>
        /// Upper-cases the first character and lower-cases the rest using the current culture, e.g.
        /// "hELLO" becomes "Hello". Null or empty input gives an empty string.
        /// </summary>
        public static string Capitalize(string input)
        {
            try
            {
                if (String.IsNullOrEmpty(input))
                {
                    return string.Empty;
                }
                else
                {
                    return input.Substring(0, 1).ToUpper() + input.Substring(1).ToLower();
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }

            return input;
        }
        /// <summary>
        /// Queries each lookup service in order and takes the first response containing a dotted
        /// four-number pattern. Returns IPAddress.Any if none succeeds. A download error is written
        /// to the console and the next service is tried.
        /// </summary>
        public static IPAddress GetExternalIp()
        {
            IPAddress externalIp = IPAddress.Any;
            try
            {
                // Services to query in order.
                ArrayList al = new ArrayList(10);
                    al.Add("http://whatismyip.com/automation/n09230945.asp");
                    al.Add("http://www.whatismyip.org");
                    al.Add("http://whatismyip.com/tools/ip-address-lookup.asp");
                    al.Add("http://whatismyip.com/tools/ip-whois-lookup.asp");
                    al.Add("http://whatismyip.net");


                // IP address pattern.
                string ipRegex = @"\d+\.\d+\.\d+\.\d+";

                // Create a webclient and a UTF8 encoding object.
                WebClient webClient = new WebClient();
                UTF8Encoding utf8Encoding = new UTF8Encoding();
                string ipResponse = "";

                // Check each service choice for a valid IP response.
                foreach (String s in al)
                {
                    try
                    {
                        ipResponse = utf8Encoding.GetString(webClient.DownloadData(s));

                    }
                    catch (WebException webEx)
                    {
                        Console.Write(webEx.ToString());
                    }

                    // Use a regex to strip any html.
                    Match match = new Regex(ipRegex).Match(ipResponse);
                    if (match.Success)
                    {
                        externalIp = IPAddress.Parse(match.Value);
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return externalIp;
        }

        /// <summary>
        /// Returns 0 on any failure, such as a missing file, which cannot be told apart from an
        /// empty file.
        /// </summary>
        public static long GetFileSize(string sPath)
        {
            long nSize = 0;
            try
            {
                FileInfo fi = new FileInfo(sPath);
                nSize = fi.Length;
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
            return nSize;
        }
        /// <summary>
        /// Replaces this process's Path with the machine-level value, so user-level entries drop
        /// out. Only this process and the children it starts afterwards are affected.
        /// </summary>
        public static void RefreshEnvironmentVariable()
        {
            try
            {
                cLog.Write("Refresh System Environment Variable");

                string path = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine);
                cLog.Write("GET:Path = " + Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process));
                Environment.SetEnvironmentVariable("Path", path, EnvironmentVariableTarget.Process);
                cLog.LineSpace(1);
                cLog.Write("SET:Path = " + Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process));
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }
        /// <summary>
        /// Like DebugPrint, it exists only in DEBUG builds; an exception from func is logged
        /// instead of propagating.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void DebugFuntion(DebugFunctor func)
        {
            try
            {
                func();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }




        #endregion // BUSINESS METHODS

    }
}
