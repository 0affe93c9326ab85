/*
 * A debug-only command-line check that a published patch is complete. It downloads the given
 * manifest, lists the files it names and compares each file's size as reported by the HTTP server
 * with the size in the manifest. Run validates the arguments and stores the URL base, manifest
 * name and request method in static fields. GetDistinctPatchType then picks the patch kind from
 * the name, and CheckFilesFromManifest drives the downloader with that state. The result is
 * printed in green or red, and on failure the log opens in Notepad.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;


namespace Hosting
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class cPatchtest
	{
		public const String PATCH_TEST = "patchtest";

		static String m_sPatchURLBase = null;
		static String m_sPatchManifestFileName  = "";
		static System.Version m_verCurrent   = null;
		static String m_sHttpRequestMethod = "HEAD"; // on default, only request HEAD info
		/// <summary>
		/// Defaults to HEAD; Run switches it to GET only when the third argument asks for it.
		/// </summary>
		static internal String HttpRequestMethod    { get { return m_sHttpRequestMethod; } }

		static ePatchType m_ePatchType = ePatchType.NONE;
		private enum ePatchType
		{
			NONE = 0,
			Launcher = 1,
			Client = 2,
			Background = 3,
		}

		/// <summary>
		/// Calls to Run are removed from builds compiled without the DEBUG symbol.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Run( String[] args )
		{
			try
			{
				cWin32Dll.StartConsole();
				Usage();

				String args_message = "";
				foreach (var arg in args)
				{
					args_message += " " + arg;
				}

				// Needs 2 or 3 entries: args[1] is the manifest URL and optional args[2] the
				// method. args[0] is not read.
				if (( null == args ) || (2 > args.Length) || (3 < args.Length))
				{
					cLog.Warning("Wrong arguments, at least 2 or 3 arguments required: " + args_message);
					return;
				}

				cLog.Write("arguments: " + args_message);

				// setup patch http url and parameters
				if (!args[1].StartsWith("http://"))
				{
					cLog.Warning("Wrong http url: " + args[1]);
					return;
				}
				// Example: for a URL ending in /PATCHES/Client0.9.8.525874.xml.zip, the manifest
				// name is Client0.9.8.525874.xml.zip and the base is the URL up to /PATCHES.
				m_sPatchManifestFileName = Path.GetFileName(args[1]);
				m_sPatchURLBase = args[1].Replace("/" + m_sPatchManifestFileName, ""); // remove /file from the url

				if (3 == args.Length)
				{
					String sMethod = args[2];
					// The comparison is case-sensitive, so "get" is rejected.
					if ( "HEAD" == sMethod || "GET" == sMethod )
					{
						m_sHttpRequestMethod = args[2];
					}
					else
					{
						cLog.Warning("we only support 'HEAD' or 'GET' but not " + args[2]);
						return;
					}
				}

				// decide which patch
				if (false == GetDistinctPatchType())
					return;

				cLog.Write("recognized " + m_ePatchType.ToString() + " patch");
				// check patch manifest items
				if (CheckFilesFromManifest())
				{
					Console.ForegroundColor = ConsoleColor.Green;
					cLog.Write("END: SUCCESS");
					cLog.Flush();
					Console.ResetColor();
				}
				else
				{
					Console.ForegroundColor = ConsoleColor.Red;
					cLog.Write("END: ERROR");
					cLog.Flush();
					Console.ResetColor();
					/// open the log file
					Process.Start("notepad", cLog.Filename);
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			finally
			{
				// EndConsole runs in finally, including after the early returns on bad arguments.
				cWin32Dll.EndConsole();
			}
		}

		internal static void Usage()
		{
			cLog.Write("\r\n"
				+ "Patcher. (c) 2021 Example Studio Ltd.\r\n\r\n"
				+ "STFU Launcher.\r\n\r\n"
				+ "STFULauncher.exe -patchtest [manifest full URL] [GET|HEAD]\r\n"
				+ " After download manifest, test download from individual node of CDN\r\n"
				+ " you could find manifest URL from launcher.log search key word as 'Download manifest'\r\n\r\n"
				+ " example) \r\n"
				+ " STFULauncher.exe -patchtest http://patch-eu.beta.game-patches.example/Patches/Client0.9.8.525874.xml.zip\r\n"
				+ " STFULauncher.exe -patchtest http://cdn-node-014.cdn-provider.example/publisher/EU/GAME/BETA/PATCHES/Client0.9.8.525874.xml.zip GET\r\n"
				+ " STFULauncher.exe -patchtest http://cdn-node-017.cdn-provider.example/publisher/EU/GAME/BETA/PATCHES/Client0.9.8.525874.xml.zip HEAD\r\n");
		}

		/// <summary>
		/// Names are checked in the order Launcher, Client, Background, so a name containing both
		/// Launcher and Client counts as Launcher. Matching is case-sensitive.
		/// </summary>
		private static bool GetDistinctPatchType()
		{
			try
			{
				// check whether it's launcher or client or background
				if (m_sPatchManifestFileName.Contains("Launcher"))
				{
					m_ePatchType = ePatchType.Launcher;
					return true;
				}
				else if (m_sPatchManifestFileName.Contains("Client"))
				{
					m_ePatchType = ePatchType.Client;
					return true;
				}
				else if (m_sPatchManifestFileName.Contains("Background"))
				{
					m_ePatchType = ePatchType.Background;
					return true;
				}
				else
				{
					cLog.Warning("can't recognize patch type:" + m_sPatchManifestFileName + " (" + m_sPatchManifestFileName + ")");
					m_ePatchType = ePatchType.NONE;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.Message);
			}

			return false;
		}

		/// <summary>
		/// checking whether the patch has all the description item files on CDN
		/// </summary>
		/// <returns></returns>
		static bool CheckFilesFromManifest()
		{
			try
			{
				cMain main = new cMain();
				// Overrides the configured patch URL so the downloader uses the base given on the
				// command line.
				cPatcherSettings.PatchURL = m_sPatchURLBase; // override console information

				/// set parent directory as the current directory ,
				/// the client might install it's files on it's parent directory
				main.Patcher.Init(new InterfaceDelegate(main.StatusMessageHandler), cGlobals.GetParentDir());

				// Initialize downloader
				switch (m_ePatchType)
				{
					case ePatchType.Launcher:
						// Each kind picks its downloader slot, names and file list. Background
						// reuses the Client name and ClientFiles.xml and passes no directory list.
						main.Patcher.InitializeThread(out main.Patcher.m_dlPatcher, "Launcher", "Launcher", "LauncherFiles.xml",cGlobals.aPatcherDirectories, false);
						break;
					case ePatchType.Client:
						main.Patcher.InitializeThread(out main.Patcher.m_dlClient, "Client", "Client", "ClientFiles.xml", cGlobals.aClientDirectories, false);
						break;
					case ePatchType.Background:
						main.Patcher.InitializeThread(out main.Patcher.m_dlBackground, "Client", "Background", "ClientFiles.xml", null, true);
						break;

					default:
						cLog.Warning("can't recognize patch type:" + m_sPatchManifestFileName);
						return false;
				}
				cDownloader downloader = main.Patcher.CurrentDownloader;
				if (!m_sPatchManifestFileName.EndsWith(".zip"))
				{
					cLog.Warning("Manifest file doesn't end with .zip:" + m_sPatchManifestFileName);
					return false;
				}
				// The manifest must be zipped. The XML name is the zip name with ".zip" removed,
				// for example Client0.9.8.525874.xml.
				downloader.PatchXmlFile = m_sPatchManifestFileName.Replace(".zip", "");
				// get version information
				if (!downloader.GetVersion(m_sPatchManifestFileName, ref m_verCurrent))
				{
					cLog.Warning("can't recognize Version from " + m_sPatchManifestFileName);
					return false;
				}
				// The version parsed from the file name becomes the patch version, which the
				// per-build URL folder uses below.
				downloader.PatchVersion = m_verCurrent.ToString();

				// download the manifest file
				if (false == downloader.DownloadManifest(true))
				{
					// download the file failed
					cLog.Warning("download manifest failed:" + m_sPatchManifestFileName);
					return false;
				}

				/// parse the manifest to get the patch file list
				if (downloader.GeneratePatchFileList(true) < 0)
				{
					// A negative result means parsing failed; the downloaded manifest is deleted
					// before returning.
					downloader.DeleteManifest();
					cLog.Warning("GeneratePatchFileList failed:" + m_sPatchManifestFileName);
					return false;
				}

				// print download item paths
				main.Patcher.PrintDownloadFiles(downloader);

				// restruct download item file url
				string sBUILD_VERSION = downloader.PatchDelimitName + downloader.PatchVersion;
				// Each file URL is the base, then '/', PatchDelimitName plus version, the entry's
				// directory, its name and ".zip".
				string sPatchUrlSource = m_sPatchURLBase + '/' + sBUILD_VERSION;

				// Compare file size from HTTP server against the manifest
				float nPercent = 100.0f;
				if (0 < downloader.DownloadFileHash.Count)
				{
					// Each file adds 100/count to the progress; 400 files give 0.25 per file. With
					// an empty list the step stays 100.
					nPercent = 100.0f / downloader.DownloadFileHash.Count;
					cLog.Write(downloader.DownloadFileHash.Count + " files needs to check. please wait .....");
				}
				float nIterateCount = 0;

				foreach (System.Collections.DictionaryEntry dictEntry in downloader.DownloadFileHash.Get(false))
				{
					PrintConsoleProgress(ref nIterateCount, nPercent, sPatchUrlSource);
					cXmlElementPatching entry = (cXmlElementPatching)dictEntry.Value;
					String sPathFilename = Path.GetDirectoryName(entry.m_sFilename);
					String sRawFilename = Path.GetFileName(entry.m_sFilename);
					// Segments are joined with Path.DirectorySeparatorChar, a backslash on
					// Windows. A root-level entry gives an empty directory name and two adjacent
					// separators.
					String sHttpUrl = sPatchUrlSource + Path.DirectorySeparatorChar + sPathFilename + Path.DirectorySeparatorChar + sRawFilename + ".zip";

					UInt64 nFileSizeFromHTTP;
					if (false == downloader.RequestFileSizeFromHttp(sHttpUrl, out nFileSizeFromHTTP))
					{
						// fail to get http information
						downloader.DownloadFileHash.Set(dictEntry.Key.ToString(), false, cXmlElementPatching.etStatusPatching.StatusDownload);
						// Unreachable files are marked StatusDownload and size mismatches
						// StatusCheck. Both stay false and are listed by the Get(false) pass
						// below.
						cLog.Warning("Http Request failed:" + sHttpUrl);
						continue;
					}

					// compare file size
					if (entry.m_sDownloadSize != nFileSizeFromHTTP.ToString())
					{
						// Sizes are compared as strings, so "0100" in the manifest would not match
						// 100 from the server.
						downloader.DownloadFileHash.Set(dictEntry.Key.ToString(), false, cXmlElementPatching.etStatusPatching.StatusCheck);
						cLog.Warning(string.Format("[Expect:{0,-10}/{1,-10}] {2,-50} ", entry.m_sDownloadSize, nFileSizeFromHTTP, sHttpUrl));
					}
					else
					{
						// Only a matching size sets the entry to true, which keeps it out of the
						// remaining list below.
						downloader.DownloadFileHash.Set(dictEntry.Key.ToString(), true);
					}

				} // end for 

				// Tabs blank out the progress line, and the cursor reset lets later log output
				// start at column 0.
				Console.Write(string.Format("\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t"));
				Console.CursorLeft = 0;

				///  list up items whether it's downloadable still
				System.Collections.Hashtable htableRemains = downloader.DownloadFileHash.Get(false);
				// Any remaining entry fails the whole check; each one is logged with its status
				// and key.
				if (0 < htableRemains.Count)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder(htableRemains.Count * 40);
					foreach (System.Collections.DictionaryEntry dictEntry in htableRemains)
					{
						sb.AppendLine(string.Format("FAILED {0,15}: {1} ", ((cXmlElementPatching)dictEntry.Value).m_eStatus.ToString(), dictEntry.Key.ToString()));
					}
					cLog.Warning(htableRemains.Count + " failed check list \n" + sb.ToString());
					return false;
				}

				cLog.Write("all the file size is matched:" + downloader.DownloadFileHash.Count);
				return true;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}

			return false;
		}

		/// <summary>
		/// Adds the step and redraws only when the rounded value changes. With a step of 0.25, the
		/// values 0.25, 0.5 and 0.75 round to 0, 0 and 1 (Math.Round rounds 0.5 to even), so the
		/// third file triggers the first redraw.
		/// </summary>
		private static void PrintConsoleProgress( ref float nPercent, float nPercentRatio, String sPatchUrlSource )
		{
			float nPercentOld = nPercent;
			nPercent += nPercentRatio;
			if (Math.Round(nPercentOld) != Math.Round(nPercent))
			{
				Console.ForegroundColor = ConsoleColor.Green;
				Console.Write(string.Format("{0,3}% {1}", Math.Round(nPercent), sPatchUrlSource + "/"));
				// The cursor returns to column 0 so the next update overwrites this line.
				Console.CursorLeft = 0;
				Console.ResetColor();
			}
		}
	} // end class
}
