/*
 * Runs three update jobs for the launcher, the client and a background download. Each job builds a
 * cDownloader through InitializeThread, validates the manifest with CheckPatch and then downloads
 * the listed files with DoesPatched. Progress and a final status string go out through the
 * UpdateStatus delegate, so Init must run before any job. Every job starts its status as "repair"
 * or "" and reports completion from a finally block after cleaning up its downloader and restoring
 * the thread execution state. The background job blocks on m_StartBackgroundDownload until another
 * thread sets it. Close releases all downloaders.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TPIManager;

namespace Hosting
{
    class cPatcher
    {
        /// <summary>
        /// Downloader for the launcher run; assigned by PatcherUpdate, cleaned up in its finally
        /// block, and closed and cleared by Close.
        /// </summary>
        internal cDownloader m_dlPatcher = null;
        /// <summary>
        /// Downloader for the client run; CheckAutoRepair also reads its root directory, so it must
        /// have been created by ClientUpdate first.
        /// </summary>
        internal cDownloader m_dlClient = null;
        /// <summary>
        /// Downloader for the background run; its manifest is deleted at the end of every
        /// BackgroundUpdate, whatever the outcome.
        /// </summary>
        internal cDownloader m_dlBackground = null;

        /// <summary>
        /// Root directory handed to every downloader and used to build the shader cache, TPI and
        /// marker-file paths.
        /// </summary>
        public string m_sRootDirname;

        /// <summary>
        /// Most recently created downloader of any of the three kinds, replaced by each
        /// InitializeThread call and cleared by Close.
        /// </summary>
        private cDownloader m_dlCurrentDownloader = null;

        /// <summary>
        /// Volatile because update threads and the caller read and write it; the only change shown
        /// here is the reset to false at the end of a background run that had m_bIsBGPatchStarted
        /// set.
        /// </summary>
        volatile bool m_bBackgroundDownloadAvailable = false;
        public bool IsBGDownloadAvailable
        {
            get { return m_bBackgroundDownloadAvailable; }
            set { m_bBackgroundDownloadAvailable = value; }
        }
        public cDownloader CurrentDownloader
        {
            get { return m_dlCurrentDownloader; }
        }

        /// <summary>
        /// Every status, progress and completion message flows through this delegate; it is null
        /// until Init runs, and each update method calls it unconditionally.
        /// </summary>
        public InterfaceDelegate UpdateStatus = null;
        /// <summary>
        /// Created fresh by BackgroundUpdate just before it reports "available"; the background
        /// thread then blocks on it until someone else calls Set.
        /// </summary>
        public ManualResetEvent m_StartBackgroundDownload = null;
        
        /// <summary>
        /// Reset together with the other background flags only when a background run ends with
        /// m_bIsBGPatchStarted set.
        /// </summary>
        public volatile bool m_bIsBlockRepairAfterClientLaunch = false;
        public volatile bool m_bIsBGPatchStarted = false;
        /// <summary>
        /// Must be called before PatcherUpdate, ClientUpdate or BackgroundUpdate, because they
        /// invoke UpdateStatus and pass m_sRootDirname into every downloader.
        /// </summary>
        public void Init(InterfaceDelegate _UpdateStatus, string sRootDirname)
        {
            UpdateStatus = _UpdateStatus;
            m_sRootDirname = sRootDirname;
        }

        /// <summary>
        /// Closes and clears each downloader that exists; the null checks mean a second call does
        /// nothing further.
        /// </summary>
        public void Close()
        {
            if (m_dlPatcher != null)
            {
                m_dlPatcher.Close();
                m_dlPatcher = null;
            }

            if (m_dlClient != null)
            {
                m_dlClient.Close();
                m_dlClient = null;
            }

            if (m_dlBackground != null)
            {
                m_dlBackground.Close();
                m_dlBackground = null;
            }

            m_dlCurrentDownloader = null;
        }

        /// <summary>
        /// Forces the en-US culture on the calling thread before building the downloader, so the
        /// formatting and parsing done on that thread do not depend on the user's locale. The new
        /// downloader is returned through the out parameter and also becomes CurrentDownloader.
        /// </summary>
        internal void InitializeThread(out cDownloader m_downLoad, string sName, string sDelimitName, string sLocalXmlFile, string[] aDirectories, bool bBackgroundMode )
        {
            cGlobals.SetThreadCultureInfo("en-US");

            m_downLoad = new cDownloader(sName, sDelimitName, sLocalXmlFile, aDirectories, m_sRootDirname, UpdateStatus, bBackgroundMode);
            m_dlCurrentDownloader = m_downLoad;
        }

        /// <summary>
        /// The args must be null or a string: null gives no repair, and only the exact string
        /// "repair" turns repair on. In repair mode the initial status is "repair", and that value
        /// survives to the completion report unless a later step overwrites it.
        /// </summary>
        private void SetStatus(object args,out bool bRepair, out string sStatus)
        {
            bRepair = ("repair" == (string)args);

            sStatus = "";
            if (bRepair)
            {        // repair
                sStatus = "repair";
            }
        }

        /// <summary>
        /// The "{0,-16} {1}" format pads an empty first column to 16 spaces plus a separator, so
        /// these messages line up with the "Installing" lines written by
        /// manager_InstallationStarted. Other eType values produce no message.
        /// </summary>
        private void UpdateStatus_ManifestDownloadFailed(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestDownloadFailed));
                        break;
                    }

                case eType.Client:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestDownloadFailed));
                        break;
                    }

                case eType.Background:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundLocalManifestLoadFailed));
                        break;
                    }
            }
        }
        /// <summary>
        /// Same layout and per-type dispatch as the download-failure helper, used when a manifest
        /// fails its signature check.
        /// </summary>
        private  void UpdateStatus_ManifestSignatureIsInvalid(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestSignatureIsInvalid));
                        break;
                    }

                case eType.Client:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestSignatureIsInvalid));
                        break;
                    }

                case eType.Background:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundManifestSignatureIsInvalid));
                        break;
                    }
            }
        }
        /// <summary>
        /// Reports a manifest whose version check failed, choosing the launcher, client or
        /// background text by eType.
        /// </summary>
        private void UpdateStatus_ManifestVersionIsInvalid(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestVersionIsInvalid));
                        break;
                    }

                case eType.Client:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestVersionIsInvalid));
                        break;
                    }

                case eType.Background:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundManifestVersionIsInvalid));
                        break;
                    }
            }
        }
        /// <summary>
        /// Reports a manifest that GeneratePatchFileList could not turn into a file list;
        /// DoesPatched calls it when the count comes back negative.
        /// </summary>
        private void UpdateStatus_ManifestIsInvalid(eType _type)
        {
            switch (_type)
            {
                case eType.Patcher:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.LauncherManifestIsInvalid));

                        break;
                    }

                case eType.Client:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.ClientManifestIsInvalid));
                        break;
                    }

                case eType.Background:
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundManifestIsInvalid));
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Selects the message set in the UpdateStatus_* helpers and the download flags in
        /// DoesPatched.
        /// </summary>
        internal enum eType
        {
            Patcher,
            Client,
            Background
        }

        /// <summary>
        /// Checks run in a fixed order: patch availability, then manifest download, then signature,
        /// then version. A false result with sStatus unchanged means no patch was available; every
        /// other false sets "error". A manifest that fails the signature or version check is
        /// deleted before returning, so it is not left on disk for later steps, while a failed
        /// download leaves nothing to delete.
        /// </summary>
        internal bool CheckPatch(ref cDownloader dn, bool bRepair, ref string sStatus, eType _type)
        {
            if (false == dn.PatchAvailable())
            {
                return false;
            }

            // 매니페스트 다운로드
            if (!dn.DownloadManifest(true))
            {
                UpdateStatus_ManifestDownloadFailed(_type);
                sStatus = "error";
                return false;
            }

            // 매니페스트 서명 체크
            if (!dn.CheckDigitalSignature())
            {
                dn.DeleteManifest();
                UpdateStatus_ManifestSignatureIsInvalid(_type);
                sStatus = "error";
                return false;
            }

            // 매니페스트 데이터 체크
            if ( !dn.CheckManifestVersion() )
            {
                dn.DeleteManifest();
                UpdateStatus_ManifestVersionIsInvalid(_type);
                sStatus = "error";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes one log line per file queued for download, for example "[  0] " followed by the
        /// CRC padded to 11 characters, the size padded to 12 and the filename. Hashtable
        /// enumeration order is unspecified, so the indices only count lines. Any exception is
        /// logged as a warning, so the listing can never stop a patch.
        /// </summary>
        internal void PrintDownloadFiles(cDownloader dn)
        {
            try
            {
                Hashtable ht = dn.DownloadFileHash.Get(false);
                cLog.Write("Download patch file list start");
                {
                    int count = 0;
                    cLog.Write("[idx] [CRC]       [DownSize]   [Path]");
                    foreach (DictionaryEntry entry in ht)
                    {
                        cXmlElementPatching ed = (cXmlElementPatching)entry.Value;
                        cLog.Write(string.Format("[{0,3}] {1,-11} {2,-12} {3,-50}", count++, ed.m_sCRC, ed.m_sDownloadSize, ed.m_sFilename));
                    }
                }
                cLog.Write("Download patch file list end");
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        /// <summary>
        /// Builds the file list, checks free space and downloads. It returns true when there was
        /// nothing to download (count 0) or when the download succeeded. For the launcher it clears
        /// cGlobals.bIsRestartLauncher first and sets it only after a successful download, and
        /// PatcherUpdate reads that flag to choose between cleanup and a restart.
        /// </summary>
        private bool DoesPatched(ref cDownloader dn, ref string sStatus, eType _type)
        {
            if (eType.Patcher == _type)
            {
                cGlobals.bIsRestartLauncher = false;
            }

            int count;
            // 다운로드 할 파일 리스팅
            count = dn.GeneratePatchFileList();
            
            // 매니페스트 파일 깨짐. 삭제 요청.            
            if (count < 0)
            {
                dn.DeleteManifest();
                UpdateStatus_ManifestIsInvalid(_type);
                sStatus = "error";
                return false;
            }

            // 현재 폴더의 용량에 업데이트 해야되는 파일용량 합이 남는지 체크
            if ( false == dn.HasFreeDiskSpace())
            {
                // The disk-space check runs even when count is zero; no message is sent here, only
                // the "error" status.
                sStatus = "error";
                return false;
            }

            // 패치 다운로드
            if (count > 0)
            {
                UpdateStatus(etStatusCode.ETA_SHOW, "");
                UpdateStatus(etStatusCode.ETA_START, "");
                UpdateStatus(etStatusCode.PROGRESS_RESET, "");
                UpdateStatus(etStatusCode.PROGRESS_SHOW, "");

                // 디버그
                PrintDownloadFiles(dn);

                // Each job passes its own pair of flags to DownloadPatchFiles: launcher (true,
                // false), client (true, true), background (false, false).
                switch (_type)
                {
                    case eType.Patcher:
                        {
                            if (false == dn.DownloadPatchFiles(true, false ))
                            {
                                sStatus = "error";
                                return false;
                            }

                            cGlobals.bIsRestartLauncher = true;
                            break;
                        }
                    case eType.Client:
                        {
                            if (false == dn.DownloadPatchFiles(true, true))
                            {
                                sStatus = "error";
                                return false;
                            }
                            break;
                        }
                    case eType.Background:
                        {
                            if (false == dn.DownloadPatchFiles(false, false))
                            {
                                sStatus = "error";
                                return false;
                            }
                            break;
                        }
                }
            }

            return true;
        }

        /// <summary>
        /// The "o" round-trip format keeps the date's kind and full precision, and CheckAutoRepair
        /// parses it back with DateTimeStyles.RoundtripKind.
        /// </summary>
        public bool UpdateRegistryRepairDate()
        {
            DateTime now = DateTime.Now;
            string str_repair_date = now.ToString("o");
            return GameInstallationRegistry.SetRegistryValue("Repair Date", str_repair_date);
        }

        /// <summary>
        /// Returns "request_repair" when the newest trigger in the client's Saved/Logs folder is
        /// later than the last repair date in the registry, and returns "" otherwise or on any
        /// exception. A trigger is either a crash dump whose name carries a yyyy.MM.dd-HH.mm.ss
        /// stamp or the last write time of a file named repair_request. The repair date is written
        /// before the request is returned, so the same trigger cannot fire twice. If that write
        /// fails, no repair is requested.
        /// </summary>
        private string CheckAutoRepair()
        {
            string ret = "";
            try
            {
                // The backslash is swapped for the platform separator so the relative path also
                // combines correctly where the separator differs.
                string logs_path = Path.Combine(m_dlClient.m_sRootDirname, "Saved\\Logs".Replace('\\', Path.DirectorySeparatorChar));

                DateTime date_repair_trigger = DateTime.MinValue;

                if (Directory.Exists(logs_path))
                {
                    string[] crash_dumps = Directory.GetFiles(logs_path, "*.dmp", SearchOption.TopDirectoryOnly);
                    // Sorting only fixes the scan order; the loop keeps the maximum stamp, so the
                    // order does not change the result.
                    Array.Sort(crash_dumps);
                    Regex MyRegex = new Regex(@"\d{4}.\d{2}.\d{2}-\d{2}.\d{2}.\d{2}");
                    foreach (string dump in crash_dumps)
                    {
                        Match m = MyRegex.Match(dump);
                        if (m.Success)
                        {
                            // A name whose stamp matches the pattern but is not a valid date
                            // throws here, and the outer catch then cancels the whole check with
                            // "".
                            DateTime d_date = DateTime.ParseExact(m.Value, "yyyy.MM.dd-HH.mm.ss", CultureInfo.CurrentCulture);
                            if (d_date > date_repair_trigger)
                            {
                                date_repair_trigger = d_date;
                            }
                        }
                    }

                    foreach (string request in Directory.GetFiles(logs_path, "repair_request", SearchOption.TopDirectoryOnly))
                    {
                        DateTime r_date = File.GetLastWriteTime(request);
                        if (r_date > date_repair_trigger)
                        {
                            date_repair_trigger = r_date;
                        }
                    }
                }

                // MinValue means no trigger was found, and a trigger dated in the future is
                // ignored.
                if (date_repair_trigger != DateTime.MinValue && date_repair_trigger < DateTime.Now)
                {
                    // Check last repair trigger
                    DateTime last_repair_date = DateTime.MinValue;
                    string reg_last_repair_date = GameInstallationRegistry.GetRegistryValue("Repair Date");
                    // When parsing fails, TryParse leaves last_repair_date at MinValue, so an
                    // unreadable registry value counts as never repaired and any trigger wins. An
                    // empty value is also treated as never repaired, but without the warning.
                    if (!String.IsNullOrEmpty(reg_last_repair_date) && !DateTime.TryParse(reg_last_repair_date, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out last_repair_date))
                    {
                        cLog.Warning("Registry returned last repair date of " + reg_last_repair_date);
                    }

                    if (date_repair_trigger > last_repair_date)
                    {
                        // Update repair date
                        if (UpdateRegistryRepairDate())
                        {
                            // Request repair
                            ret = "request_repair";
                        }
                        else
                        {
                            cLog.Warning("Error writing registry repair date. Skipping auto repair.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cLog.Warning("Exception processing auto repair.");
                cLog.Warning(ex.ToString());
            }

            return ret;
        }
        
        // 런처가 패치를 실행합니다.
        public void PatcherUpdate( object args )
        {
            // The debug skip reports completion with an empty status and bypasses the finally
            // block below, so the execution state and cleanup steps never run.
            if (cGlobals.bDebugSkipLauncherUpdate)
            {
                UpdateStatus(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, "");
                return;
            }
            bool bRepair;
            string sStatus;
            SetStatus(args, out bRepair, out sStatus);

            try
            {
                // The execution state is raised for the duration of the job, and the finally block
                // puts back ES_CONTINUOUS on every exit path.
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CUSTOM_WITHOUT_DISPLAY);

                // 런처패치 시작
                InitializeThread(out m_dlPatcher, "Launcher", "Launcher", "LauncherFiles.xml", cGlobals.aPatcherDirectories, false);

                cMain.IsPatchServerOffline = "";
                // When the version file cannot be fetched, the offline text is stored for the UI
                // and the method returns. The finally block then reports completion with the
                // unchanged status.
                if (!m_dlPatcher.DownloadVersionFile())
                {
                    cMain.IsPatchServerOffline = cLocalizationTable.PatchServerISOffline;
                    return;
                }

                UpdateStatus(etStatusCode.ETA_SHOW, "");
                UpdateStatus(etStatusCode.ETA_START, "");
                UpdateStatus(etStatusCode.PROGRESS_RESET, "");
                UpdateStatus(etStatusCode.PROGRESS_SHOW, "");

                UpdateStatus(etStatusCode.ETA_SHOW, "JOBS");

                if (!m_dlPatcher.ScanLocalFiles())
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.LauncherScanFailed));
                    sStatus = "error";
                    return;
                }

                UpdateStatus(etStatusCode.ETA_STOP, "");

                UpdateStatus(etStatusCode.PROGRESS_HIDE, "");

                UpdateStatus(etStatusCode.STATUS_UPDATE, "");
                UpdateStatus(etStatusCode.ETA_START, "");

                // The repair flag is passed in, but none of the checks shown depend on it.
                if ( !CheckPatch(ref m_dlPatcher, bRepair, ref sStatus, eType.Patcher))
                {
                    return;
                }

                if (!DoesPatched(ref m_dlPatcher, ref sStatus, eType.Patcher))
                {
                    return;
                }

                // Old files and manifests are deleted only when no launcher files were downloaded.
                // After a download, the launcher restarts instead.
                if ( false == cGlobals.bIsRestartLauncher )
                {
                    m_dlPatcher.DeleteOldFiles();
                    m_dlPatcher.DeleteOldManifests();
                    // Directories are pruned only when DeleteOldFilesByManifest reports success,
                    // and the pruning starts from cGlobals.GetParentDir() rather than the launcher
                    // root.
                    if (m_dlPatcher.DeleteOldFilesByManifest(m_dlPatcher.m_sRootDirname + Path.DirectorySeparatorChar + "LauncherFiles.xml"))
                    {
                        // 삭제된 폴더 재귀 탐색하여
                        // 하위컨텐츠까지 모두 삭제함.
                        cGlobals.RemoveEmptyDirectories(cGlobals.GetParentDir(), cGlobals.aIgnoreEmptyDirectoriesList);
                    }
                }
                UpdateStatus(etStatusCode.ETA_STOP, "");

                // 상태바 초기화
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");
            }
            catch (ApplicationExitException ex)
            {
                // 예외 스택은 처리할 필요 없음.
                cLog.Write(ex.Message);
                return;
            }
            catch (ThreadAbortException)
            {
                // Returning from the ThreadAbortException handler still runs the finally block, so
                // the job reports its completion status even when aborted.
                return;
            }
            catch (Exception ex)
            {
                cGlobals.ErrorException(ex, "PatcherUpdate", cLog.Error);
                sStatus = "error";
            }
            finally
            {
                // Empty directories under the root are pruned only in repair mode, and they are
                // pruned even when the launcher job failed.
                if ("repair" == sStatus)
                {
                    // 다른 프로그램에서 사용도중인 폴더가 있을 수 있으므로
                    // Client 가 아닌 Launcher 에서 폴더를 지워준다.
                    cGlobals.RemoveEmptyDirectories(m_sRootDirname, cGlobals.aIgnoreEmptyDirectoriesList);
                }
                if ( m_dlPatcher != null )
                {
                    m_dlPatcher.Cleanup();
                }

                //상태바 초기화
                UpdateStatus(etStatusCode.ETA_STOP, "");

                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CONTINUOUS);

                // A pending launcher restart overrides sStatus, so "restart_start" is sent even if
                // a later step failed.
                if ( cGlobals.bIsRestartLauncher )
                {
                    UpdateStatus(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, "restart_start");
                }
                else
                {
                    UpdateStatus(etStatusCode.STATUS_PATCHER_UPDATE_COMPLETED, sStatus);
                }
            }
        }

        /// <summary>
        /// Patches the client files, runs the third-party installers, and then performs the
        /// firewall and cleanup steps. The status reported at the end is "error", "reboot_now",
        /// "reboot_later", "repair", "request_repair" or "".
        /// </summary>
        public void ClientUpdate( object args )
        {
            bool bRepair;
            string sStatus;
            SetStatus(args, out bRepair, out sStatus);

            try
            {                
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CUSTOM_WITHOUT_DISPLAY);

                // 클라이언트패치 시작
                InitializeThread(out m_dlClient, "Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories, false);

                UpdateStatus(etStatusCode.ETA_SHOW, "JOBS");
                UpdateStatus(etStatusCode.ETA_START, "");
                UpdateStatus(etStatusCode.PROGRESS_RESET, "");

                // Each pair below is handled by TreatUnrealCacheFile, which converts the
                // backslashes. The old .upk is renamed to .upkf, or deleted if .upkf already
                // exists.
                TreatUnrealCacheFile(m_sRootDirname + Path.DirectorySeparatorChar + "APBGame\\Content\\LocalShaderCache-PC-D3D-SM2.upk", m_sRootDirname + Path.DirectorySeparatorChar + "APBGame\\Content\\LocalShaderCache-PC-D3D-SM2.upkf");
                TreatUnrealCacheFile(m_sRootDirname + Path.DirectorySeparatorChar + "APBGame\\Content\\LocalShaderCache-PC-D3D-SM3.upk", m_sRootDirname + Path.DirectorySeparatorChar + "APBGame\\Content\\LocalShaderCache-PC-D3D-SM3.upkf");

                if (bRepair)
                {                    
                    cLog.Write("Repair triggered");
                    // Deleting the local manifest before loading guarantees that a repair rescans
                    // the files instead of trusting recorded state.
                    m_dlClient.DeleteLocalManifest();
                }

                // A full local scan runs when no local manifest loads or when repairing; otherwise
                // the recorded manifest is trusted.
                if (!m_dlClient.LoadLocalManifest(true) || bRepair)
                {
                    UpdateStatus(etStatusCode.PROGRESS_RESET, "");
                    if (!m_dlClient.ScanLocalFiles())
                    {
                        UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.ClientScanFailed));
                        sStatus = "error";
                        return;
                    }

                    UpdateStatus(etStatusCode.PROGRESS_RESET, "");

                    UpdateStatus(etStatusCode.ETA_STOP, "");

                    UpdateStatus(etStatusCode.PROGRESS_HIDE, "");

                    UpdateStatus(etStatusCode.STATUS_UPDATE, "");
                    UpdateStatus(etStatusCode.ETA_START, "");

                }

                // This scan always runs, even after a full scan.
                if ( !m_dlClient.Forcing_ScanLocalSpecificFiles())
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.ClientScanFailed));
                    sStatus = "error";
                    return;
                }

                if (!m_dlClient.DownloadEnvironmentFiles())
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.DownloadFailed));
                    sStatus = "error";
                    return;
                }

                if (!m_dlClient.DownloadArmasFiles())
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.DownloadFailed));
                    sStatus = "error";
                    return;
                }

                bool bIsPatchFileInstallationSuccess = false;                
                // DoesPatched runs only if CheckPatch succeeded, because && short-circuits. The
                // result is kept rather than returned, so the third-party installers below run
                // even when patching failed or no patch was available.
                if (CheckPatch(ref m_dlClient, bRepair, ref sStatus, eType.Client) && DoesPatched(ref m_dlClient, ref sStatus, eType.Client))
                {
                    bIsPatchFileInstallationSuccess = true;
                }

                // third party manager
                try
                {
                    cGlobals.RefreshEnvironmentVariable();

                    // The installer manager works from the TPI folder under the root. Its events
                    // only log and update the status line; reboot needs are recorded through
                    // cReboot.
                    ThirdParyInstallerManager manager = new ThirdParyInstallerManager(m_sRootDirname + Path.DirectorySeparatorChar + "TPI");

                    manager.InstallationStarted += manager_InstallationStarted;
                    manager.InstallationFinished += manager_InstallationFinished;
                    manager.InstallationError += manager_InstallationError;

                    manager.DeploymentStarted += manager_DeploymentStarted;
                    manager.DeploymentFinished += manager_DeploymentFinished;
                    manager.DeploymentError += manager_DeploymentError;
                    manager.InstallationSkipped += manager_InstallationSkipped;

                    manager.Run();

                    // When a reboot is pending, the job returns with "reboot_now" or
                    // "reboot_later", skipping the firewall, cleanup and auto-repair steps. The
                    // finally block still marks patching complete, because the status is not
                    // "error".
                    if (cReboot.HasReboot() == true)
                    {
                        string strMsg = cLocalizationTable.ARebootIsRequiredInOrderToContinue;
                        string strMsg2 = cLocalizationTable.ARebootIsRequiredInOrderToContinue + cLocalizationTable.PleaseRerunTheLauncherAfterRebooting;
                        UpdateStatus(etStatusCode.STATUS_UPDATE, strMsg);
                        // The second button is the default, and any answer other than reboot-now
                        // is treated as reboot-later.
                        cMessageBoxEx.etID_BUTTON etID = cMessageBoxEx.Show(strMsg2, cMessageBoxEx.etID_BUTTON_TYPE.REBOOT_Now_Later, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                        switch (etID)
                        {
                            case cMessageBoxEx.etID_BUTTON.REBOOT_NOW:
                                {
                                    sStatus = "reboot_now";
                                    break;
                                }
                            case cMessageBoxEx.etID_BUTTON.REBOOT_LATER:
                            default:
                                {
                                    sStatus = "reboot_later";
                                    break;
                                }
                        }

                        return;
                    }
                }
                catch (Exception e)
                {
                    // Installer failures are only logged, so they never change the client status.
                    cLog.Warning(e.ToString());
                }
                

                // When CheckPatch reported no available patch, the flag is also false, so this
                // exit also skips the firewall, cleanup and auto-repair steps.
                if (!bIsPatchFileInstallationSuccess)
                {
                    return;
                }

                // 방화벽 등록
                WindowsFirewall.WhitelistGameAndVivoxService();

                m_dlClient.DeleteOldFiles();
                if (bRepair)
                {
                    // Old packages are deleted only during a repair.
                    m_dlClient.DeleteOldPackages();
                }
                m_dlClient.DeleteOldManifests();

                // 상태바 종료
                UpdateStatus(etStatusCode.ETA_STOP, "");
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");

                // On a normal run, the auto-repair check replaces the status with "request_repair"
                // or "".
                if ( false == bRepair )
                {
                    // 주기적으로 강제 Repair 수행하는 부분입니다. - BEGIN
                    sStatus = CheckAutoRepair();
                    // 주기적으로 강제 Repair 수행하는 부분입니다. - END
                }

                if (bRepair)
                {
                    // repair 를 누른 사용자는 런처에서 시작 버튼이 활성화 되게끔
                    // 상태변수 변경
                    sStatus = "repair";
                }
            }
            catch (ApplicationExitException ex)
            {
                // 예외 스택은 처리할 필요 없음.
                cLog.Write(ex.Message);
                return;
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                cGlobals.ErrorException(ex, "ClientUpdate", cLog.Error);
                sStatus = "error";
            }
            finally
            {
                if (m_dlClient != null)
                {
                    m_dlClient.Cleanup();
                }

                UpdateStatus(etStatusCode.ETA_STOP, "");

                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CONTINUOUS);

                // Any status other than "error" marks the launcher as finished patching, including
                // "", the reboot statuses and "request_repair".
                if ("error" != sStatus)
                {
                    cGlobals.eLauncherProgressionState = etLauncherProgressionState.PATCHINGCOMPLETE;
                }
                UpdateStatus(etStatusCode.STATUS_CLIENT_UPDATE_COMPLETED, sStatus);
            }
        }

        /// <summary>
        /// Validates the background manifest and returns early if its download directory already
        /// holds a "Downloaded" marker. Otherwise it reports "available" and waits on
        /// m_StartBackgroundDownload before loading the local manifest, downloading the files and
        /// writing the marker. A waiting run therefore sends two STATUS_BACKGROUND_UPDATE_COMPLETED
        /// reports: "available" first, then the final status.
        /// </summary>
        public void BackgroundUpdate( object args )
        {
            bool bRepair;
            string sStatus;
            SetStatus(args, out bRepair, out sStatus);

            try
            {
                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CUSTOM_WITHOUT_DISPLAY);

                // 백그라운드 패치 시작
                // 로컬 매니페스트가 있어도 체크를 할 필요는 없지만 초기화하는 과정에서 로컬 매니페스트를 체크함.
                // 따라서 필요없는 체크를 하지 못하도록 설정.
                InitializeThread(out m_dlBackground, "Client", "Background", "ClientFiles.xml", null, true);

                // When no patch is available, the job returns and reports the unchanged initial
                // status.
                if (!CheckPatch(ref m_dlBackground, bRepair, ref sStatus, eType.Background))
                {
                    return;
                }
                                
                // 백그라운드 다운로드 판단하여 시작 신호 기다림.
                if (File.Exists(m_dlBackground.GetDownloadDirname() + Path.DirectorySeparatorChar + "Downloaded"))
                {
                    cLog.Write("Background patch already downloaded");
                    return;
                }

                // The event is created before "available" is reported, so a receiver that reacts
                // by calling Set finds a non-null event and the wait below ends.
                m_StartBackgroundDownload = new ManualResetEvent(false);
                cLog.Write("Background patch available");
                sStatus = "available";
                UpdateStatus(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED, sStatus);
                
                m_StartBackgroundDownload.WaitOne();

                // The false argument differs from the client job's LoadLocalManifest(true) call.
                if (!m_dlBackground.LoadLocalManifest(false))
                {
                    UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", "", cLocalizationTable.BackgroundLocalManifestLoadFailed));
                    sStatus = "error";
                    return;
                }

                if (!DoesPatched(ref m_dlBackground, ref sStatus, eType.Background))
                {
                    return;
                }
                if ( false == Directory.Exists( m_dlBackground.GetDownloadDirname() ) )
                {
                    Directory.CreateDirectory(m_dlBackground.GetDownloadDirname());
                }
                // The marker is created last, only after every file was downloaded. Disposing the
                // returned stream at once closes the new file, so it is not left open.
                File.Create(m_dlBackground.GetDownloadDirname() + Path.DirectorySeparatorChar + "Downloaded").Dispose();
                UpdateStatus(etStatusCode.ETA_STOP, "");
                UpdateStatus(etStatusCode.STATUS_UPDATE, "");
                sStatus = "downloaded";
            }
            catch (ApplicationExitException ex)
            {
                // 예외 스택은 처리할 필요 없음.
                cLog.Write(ex.Message);
                return;
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                cGlobals.ErrorException(ex, "BackgroundUpdate", cLog.Error);
                sStatus = "error";
            }
            finally
            {
                if (m_dlBackground != null)
                {
                    m_dlBackground.Cleanup();
                }

                //상태바 초기화
                UpdateStatus(etStatusCode.ETA_STOP, "");
                // The background manifest is deleted on every exit, including success and the
                // already-downloaded case.
                if (m_dlBackground != null)
                {
                    m_dlBackground.DeleteManifest();
                }
                
                // The background flags are reset only when the run had been marked as started.
                if (m_bIsBGPatchStarted)
                {
                    IsBGDownloadAvailable = false;
                    m_bIsBlockRepairAfterClientLaunch = false;
                    m_bIsBGPatchStarted = false;
                }
                

                cGlobals.SetThreadExecutionState(cGlobals.EXECUTION_STATE.ES_CONTINUOUS);

                UpdateStatus(etStatusCode.STATUS_BACKGROUND_UPDATE_COMPLETED, sStatus);
            }
        }

        /// <summary>
        /// Migrates a cache file from its old name to a new one. When only the old file exists, it
        /// is moved. When both exist, the old one has its attributes cleared and is deleted. When
        /// the old file is absent, nothing happens. Errors are logged as warnings, so client
        /// patching continues.
        /// </summary>
        private void TreatUnrealCacheFile(string sFrom, string sTO)
        {
            try
            {
                sFrom = sFrom.Replace('\\', Path.DirectorySeparatorChar);
                sTO = sTO.Replace('\\', Path.DirectorySeparatorChar);
                bool bExistFrom = false;
                if (File.Exists(sFrom))
                {
                    bExistFrom = true;
                }

                bool bExistTO = false;
                if (File.Exists(sTO))
                {
                    bExistTO = true;
                }

                if (bExistFrom == true)
                {
                    if (bExistTO == true)
                    {      
                        cGlobals.ClearAttribute(sFrom);
                        File.Delete(sFrom);
                        cLog.Write("[Unreal cache file]:(exist old,new both) Delete file " + sFrom);
                    }
                    else
                    {
                        cGlobals.MoveFile(sFrom, sTO, true);
                        cLog.Write("[Unreal cache file]:(exist only old) Move file " + sFrom + " to " + sTO);
                    }
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        /// <summary>
        /// These deployment handlers only write to the log.
        /// </summary>
        void manager_DeploymentStarted(object sender, DeploymentStartedEventArgs e)
        {
            cLog.Write("Checking 3rd party libraries.");
        }

        void manager_DeploymentFinished(object sender, DeploymentFinishedEventArgs e)
        {
            cLog.Write("third party library checks complete.");
        }

        void manager_DeploymentError(object sender, DeploymentErrorEventArgs e)
        {
            cLog.Warning("third party libraries error " + e.Exception.Message + ".");
        }

        /// <summary>
        /// The installer name fills the padded left column of the same "{0,-16} {1}" layout used by
        /// the failure messages.
        /// </summary>
        void manager_InstallationStarted(object sender, TPI.InstallationStartedEventArgs e)
        {
            cLog.Write(e.InstallerName + " install started.");
            UpdateStatus(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", cLocalizationTable.Installing, e.InstallerName + "."));
        }

        /// <summary>
        /// Restart is checked before Success, so an installer that needs a restart is recorded
        /// through cReboot.SetInfo whatever its success flag says. cReboot is the same class
        /// ClientUpdate queries with HasReboot after Run. A result with neither flag set is logged
        /// with its return code. The status line is cleared in all three cases.
        /// </summary>
        void manager_InstallationFinished(object sender, TPI.InstallationFinishedEventArgs e)
        {
            if (e.InstallationResult.Restart == true)
            {
                cLog.Write(e.InstallerName + ":" + e.InstallerVersion + " install complete but need to restart.");                
                cReboot.SetInfo(e.InstallerName, e.InstallerVersion);
            }
            else if (e.InstallationResult.Success == true)
            {
                cLog.Write(e.InstallerName + ":" + e.InstallerVersion + " install complete.");
            }
            else
            {
                cLog.Warning(e.InstallerName + ":" + e.InstallerVersion + " install complete. but failed ErrorCode:" + e.InstallationResult.ReturningCode.ToString());
            }

            UpdateStatus(etStatusCode.STATUS_UPDATE, "");
        }

        void manager_InstallationError(object sender, TPI.InstallationErrorEventArgs e)
        {
            cLog.Warning(e.InstallerName + ":" + e.InstallerVersion + " install error " + e.Exception.Message + ".");
        }

        /// <summary>
        /// Only the exact reason "pending reboot" records a reboot; every skip, including that one,
        /// is logged with its reason.
        /// </summary>
        void manager_InstallationSkipped(object sender, InstallationSkippedEventArgs e)
        {
            if ("pending reboot" == e.Reason)
            {
                cReboot.SetInfo(e.InstallerName, e.InstallerVersion);
            }

            cLog.Write(e.InstallerName + ":" + e.InstallerVersion + " " + e.Reason + ".");
        }
    }
}
