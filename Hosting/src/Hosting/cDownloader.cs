/*
 * Runs one patch pass against the server at cPatcherSettings.PatchURL. PatchAvailable reads this
 * pass's version from the downloaded version file and sets PatchVersion and PatchXmlFile, which
 * the manifest and download paths depend on, so it must run before them. The zipped manifest and
 * its signature are fetched and checked, local files are scanned or read back from the local
 * manifest, and GeneratePatchFileList compares the two into DownloadFileHash. DownloadPatchFiles
 * then fetches, checks and unpacks each listed file into a version folder and, when applying,
 * moves it under the root and rescans it. Every file fetch goes through DownloadFile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace Hosting
{
	/// <summary>
	/// The patch engine of one pass (launcher, client or background): version file, signed
	/// manifest, local scan, download list, download, check and apply. Relative names are
	/// root-relative with backslashes, as in the manifests; on disk they are joined with the
	/// system's separator.
	/// </summary>
	internal class cDownloader
	{
		/// <summary>
		/// The publisher's key that signs the manifests (RSA, PKCS#1 v1.5, SHA-256).
		/// </summary>
		private const string PUBLIC_KEY = "<RSAKeyValue><Modulus>ta+m4hphJcnVIPY5i7k/Skj4oJHenJ9KkQydpCkhqjkAhIxLUb3Vhsw03c+KCKxKDCByDtdgqasBTNXJh4EcNF7ZGLN6Q7TWqv1O140jPjkDcYykkpAkmo+Hk+1pMjtHsN6oDzu8i1vxQGq3SQ1OSFMg0KUFlXj2prrq07Ec1q7KPztEMm1DmQ9wvtdHrWtkt+G3PAQXC9Sr5LDMGgGsLUASy6x69AReK29mY/Fj1AdquFOCnCqz+g+iKuaUg/AoLiKRis1lVqDa3voXRUi3vMYw5pz8K2xrZJybqgK/GX7ce/ewN/MzOk+fKeeJ+jUv7zT6U/qzYT9qXokV0iFInQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary>
		/// The switches of one HTTP fetch.
		/// </summary>
		internal class cDownloadFileControl
		{
			/// <summary>
			/// Sends PROGRESS_CURRENT status messages for this fetch.
			/// </summary>
			public bool m_bReportProgress;
			/// <summary>
			/// Calls BackgroundYield after each buffer, which slows the transfer and follows pause
			/// and close.
			/// </summary>
			public bool m_bBackground;
			/// <summary>
			/// Allows up to cPatcherSettings.m_nHttpMaxAttempts attempts instead of one.
			/// </summary>
			public bool m_bRetry;

			public cDownloadFileControl(bool bReportProgress, bool bBackground, bool bRetry)
			{
				m_bReportProgress = bReportProgress;
				m_bBackground = bBackground;
				m_bRetry = bRetry;
			}
		}

		/// <summary>
		/// Root of the installation. ToRelative cuts exactly this many characters off full paths,
		/// so scanned paths must begin with it as written.
		/// </summary>
		public string m_sRootDirname;
		private string m_sName;
		/// <summary>
		/// Pass prefix: it is matched against the Patch Name in the version file, and it starts the
		/// manifest name, the version folder name and the stats key.
		/// </summary>
		private string m_sDelimitName;
		private string m_sLocalXmlFile;
		/// <summary>
		/// Root-relative folders that ScanLocalFiles walks; null counts as none.
		/// </summary>
		private string[] m_aDirectories;
		private InterfaceDelegate UpdateStatus;
		/// <summary>
		/// Files still to fetch, keyed by relative name. GeneratePatchFileList fills it, and
		/// FailFile, DownloadPatchFiles and PACKAGE_CD_Install mark its entries.
		/// </summary>
		private cPatchingHashFiles m_DownloadFileHash = new cPatchingHashFiles();
		/// <summary>
		/// Local manifest by relative name, ignoring case, so "Data\a.pak" and "data\A.pak" share
		/// one entry.
		/// </summary>
		private Dictionary<string, cXmlElement> m_dicLocal = new Dictionary<string, cXmlElement>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Parsed server manifest. It stays null until GeneratePatchFileList runs, and the cleanup
		/// methods that need it return early while it is null.
		/// </summary>
		private Dictionary<string, cXmlElement> m_dicManifest = null;

		public string PatchDelimitName { get { return m_sDelimitName; } }
		public string PatchVersion { get; set; }
		public string PatchXmlFile { get; set; }
		public cPatchingHashFiles DownloadFileHash { get { return m_DownloadFileHash; } }

		/// <summary>
		/// Only stores its arguments and does no file or network work. PatchVersion and
		/// PatchXmlFile stay null until PatchAvailable finds this pass.
		/// </summary>
		public cDownloader(string sName, string sDelimitName, string sLocalXmlFile, string[] aDirectories, string sRootDirname, InterfaceDelegate _UpdateStatus, bool bBackgroundMode)
		{
			m_sName = sName;
			m_sDelimitName = sDelimitName;
			m_sLocalXmlFile = sLocalXmlFile;
			m_aDirectories = aDirectories;
			m_sRootDirname = sRootDirname;
			UpdateStatus = _UpdateStatus;
		}

		#region paths
		private string DownloadsDirname { get { return Path.Combine(m_sRootDirname, "downloads"); } }
		private string VersionFile { get { return Path.Combine(DownloadsDirname, cGlobals.sPatchesXml); } }
		/// <summary>
		/// Needs PatchXmlFile; before PatchAvailable sets it, Path.Combine throws on the null.
		/// </summary>
		private string ManifestFile { get { return Path.Combine(DownloadsDirname, PatchXmlFile); } }
		private string LocalManifestFile { get { return Path.Combine(m_sRootDirname, m_sLocalXmlFile); } }

		/// <summary>
		/// PatchURL without its file name when that is Patches.xml; a bare base stays as it is.
		/// </summary>
		private static string BaseURL
		{
			get
			{
				// Example: "base/Patches.xml/" first loses its trailing slash, then the name and
				// the slash before it (name length plus one), leaving "base". The name match
				// ignores case.
				string sURL = cPatcherSettings.PatchURL.TrimEnd('/');
				if (sURL.EndsWith("/" + cGlobals.sPatchesXml, StringComparison.OrdinalIgnoreCase))
					sURL = sURL.Substring(0, sURL.Length - cGlobals.sPatchesXml.Length - 1);
				return sURL;
			}
		}

		private static string ToDisk(string sRelative)
		{
			// Only swaps separators; on Windows the name is unchanged.
			return sRelative.Replace('\\', Path.DirectorySeparatorChar);
		}

		private string RootPath(string sRelative)
		{
			return Path.Combine(m_sRootDirname, ToDisk(sRelative));
		}

		/// <summary>
		/// The root-relative name, with backslashes, of a file under the root.
		/// </summary>
		private string ToRelative(string sFile)
		{
			// Cuts by length without comparing. For example, root "C:\Game" and file
			// "C:\Game\Data\a.pak" give "Data\a.pak".
			return sFile.Substring(m_sRootDirname.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
		}

		public string GetDownloadDirname()
		{
			// Example: pass "Client" at version "1.2.3" uses downloads\Client1.2.3.
			return Path.Combine(DownloadsDirname, m_sDelimitName + PatchVersion);
		}
		#endregion

		private void Status(etStatusCode eCode, string sMessage)
		{
			// UpdateStatus may be null, and then the status is dropped.
			if (UpdateStatus != null)
				UpdateStatus(eCode, sMessage);
		}

		private void StatusText(string sLabel, string sText)
		{
			// The label is left-aligned and padded to 16 characters; a longer label is not cut.
			Status(etStatusCode.STATUS_UPDATE, String.Format("{0,-16} {1}", sLabel, sText));
		}

		/// <summary>
		/// Looked up by the pass prefix on each access.
		/// </summary>
		private cStats.cPatcherStats Stats { get { return cStats.GetStats(m_sDelimitName); } }

		/// <summary>
		/// Tells the publisher's platform the launcher's state through the shared registry value
		/// "Launcher Status".
		/// </summary>
		public static void CommunicateWithGalleNex(etCommuncationCode eCode)
		{
			cLog.Write("CommunicateWithGalleNex: " + eCode.ToString());
			// The registry receives the enum member's name as text.
			GameInstallationRegistry.SetSharedRegistryValue("Launcher Status", eCode.ToString());
		}

		#region version file and manifest
		public bool DownloadVersionFile()
		{
			// Deleting first means a failed fetch leaves no file, so PatchAvailable answers false
			// instead of reading an older version file.
			cGlobals.DeleteFile(VersionFile, true);
			long nDownloaded = 0;
			// No expected size, no progress and a single attempt.
			return DownloadFile(BaseURL + "/" + cGlobals.sPatchesXml, DownloadsDirname, cGlobals.sPatchesXml, 0, ref nDownloaded, new cDownloadFileControl(false, false, false));
		}

		public bool PatchAvailable()
		{
			if (!File.Exists(VersionFile))
			{
				cLog.Warning(VersionFile + " not found");
				return false;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(VersionFile);
				// The first Patch element whose Name equals the pass prefix, compared
				// case-sensitively, decides; if none matches, the answer is false.
				foreach (XmlElement patch in doc.GetElementsByTagName("Patch"))
				{
					if (patch.GetAttribute("Name") == m_sDelimitName)
					{
						PatchVersion = patch.GetAttribute("Version");
						// Example: "Client" and "1.2.3" give "Client1.2.3.xml".
						PatchXmlFile = m_sDelimitName + PatchVersion + ".xml";
						cLog.Write(m_sDelimitName + " patch version " + PatchVersion);
						return true;
					}
				}
			}
			catch (Exception e)
			{
				// Unreadable XML is logged and treated as no patch.
				cLog.Warning(e.ToString());
			}
			return false;
		}

		public bool GetVersion(string sFile, ref Version version)
		{
			// Letters, then a version of two to four numbers, then ".xml". The end is not
			// anchored, so "Client1.2.3.xml.zip" also gives 1.2.3. On false, version is left as it
			// was.
			Match m = Regex.Match(Path.GetFileName(sFile), @"^[A-Za-z]+(\d+(\.\d+){1,3})\.xml");
			if (!m.Success)
				return false;
			version = new Version(m.Groups[1].Value);
			return true;
		}

		public bool DownloadManifest(bool bRetry)
		{
			try
			{
				// The zip is PatchXmlFile plus ZIP_EXT, and the signature URL adds SIG_EXT to the
				// zip's URL.
				string sURL = BaseURL + "/" + PatchXmlFile + cGlobals.ZIP_EXT;
				cLog.Write("Download manifest " + sURL);
				long nDownloaded = 0;
				// The signature is fetched only after the zip has arrived; either fetch failing
				// answers false.
				if (!DownloadFile(sURL, DownloadsDirname, PatchXmlFile + cGlobals.ZIP_EXT, 0, ref nDownloaded, new cDownloadFileControl(false, false, bRetry))
					|| !DownloadFile(sURL + cGlobals.SIG_EXT, DownloadsDirname, PatchXmlFile + cGlobals.ZIP_EXT + cGlobals.SIG_EXT, 0, ref nDownloaded, new cDownloadFileControl(false, false, bRetry)))
				{
					return false;
				}
				// Extracts the entry named PatchXmlFile into the downloads folder. The signature
				// covers the zip, not this extracted file.
				return Unzip(ManifestFile + cGlobals.ZIP_EXT, PatchXmlFile, ManifestFile);
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		public bool CheckDigitalSignature()
		{
			try
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(PUBLIC_KEY);
					// Hashes the whole zip with SHA-256 and checks the signature file against the
					// built-in key. A missing file throws and ends in false.
					return rsa.VerifyData(File.ReadAllBytes(ManifestFile + cGlobals.ZIP_EXT), "SHA256", File.ReadAllBytes(ManifestFile + cGlobals.ZIP_EXT + cGlobals.SIG_EXT));
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		public bool CheckManifestVersion()
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(ManifestFile))
				{
					// MoveToContent lands on the root element, whose Name and Version must equal
					// the pass prefix and PatchVersion exactly.
					reader.MoveToContent();
					return reader.GetAttribute("Name") == m_sDelimitName && reader.GetAttribute("Version") == PatchVersion;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		public void DeleteManifest()
		{
			// Nothing is known to delete until PatchAvailable has named the manifest.
			if (PatchXmlFile == null)
				return;
			cGlobals.DeleteFile(ManifestFile, true);
			cGlobals.DeleteFile(ManifestFile + cGlobals.ZIP_EXT, true);
			cGlobals.DeleteFile(ManifestFile + cGlobals.ZIP_EXT + cGlobals.SIG_EXT, true);
		}

		public void DeleteOldManifests()
		{
			if (!Directory.Exists(DownloadsDirname))
				return;
			// Matches, for example, Client1.2.xml, Client1.2.xml.zip and Client1.2.xml.zip.sig.
			// Names starting with the current PatchXmlFile are kept.
			Regex rManifest = new Regex("^" + m_sDelimitName + @"\d+(\.\d+)*\.xml(\.zip(\.sig)?)?$");
			foreach (string sFile in Directory.GetFiles(DownloadsDirname))
			{
				string sName = Path.GetFileName(sFile);
				if (rManifest.IsMatch(sName) && !sName.StartsWith(PatchXmlFile))
					cGlobals.DeleteFile(sFile, true);
			}
		}
		#endregion

		#region local manifest
		private cXmlElement ScanFile(string sRelative)
		{
			FileInfo fi = new FileInfo(RootPath(sRelative));
			cXmlElement xe = new cXmlElement();
			xe.m_sFilename = sRelative;
			xe.m_sSize = fi.Length.ToString();
			// Uses the round-trip format, the same one LoadLocalManifest compares against, so both
			// must stay in step.
			xe.m_sTimestamp = fi.LastWriteTimeUtc.ToString("o");
			xe.m_sCRC = GetCRC(fi.FullName);
			return xe;
		}

		public bool ScanLocalFiles()
		{
			try
			{
				List<string> lFiles = new List<string>();
				// Missing folders are skipped.
				foreach (string sDir in m_aDirectories ?? new string[0])
				{
					if (Directory.Exists(RootPath(sDir)))
						cGlobals.GenerateFileList(RootPath(sDir), ref lFiles);
				}
				// The maximum counts ignored files too, because the counter advances before the
				// ignore test, so the bar still reaches its end.
				Status(etStatusCode.PROGRESS_JOBS_SET_MAXIMUM, lFiles.Count.ToString());
				// Cleared so that files removed since the last scan drop out of the rewritten
				// manifest.
				m_dicLocal.Clear();
				int nJob = 0;
				foreach (string sFile in lFiles)
				{
					string sRelative = ToRelative(sFile);
					Status(etStatusCode.PROGRESS_JOBS_UPDATE, (++nJob).ToString());
					if (cGlobals.IgnoreList(sRelative, cGlobals.aIgnoreList))
						continue;
					StatusText(cLocalizationTable.Scanning, sRelative);
					// Names that differ only in case land on one entry.
					m_dicLocal[sRelative] = ScanFile(sRelative);
				}
				return WriteLocalManifest();
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		private bool WriteLocalManifest()
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				// Create overwrites the old manifest. A failure in Create reaches the outer catch,
				// and the finally closes the writer when writing fails.
				XmlWriter writer = XmlWriter.Create(LocalManifestFile, settings);
				try
				{
					writer.WriteStartElement("Manifest");
					foreach (cXmlElement xe in m_dicLocal.Values)
					{
						writer.WriteStartElement("File");
						xe.WriteXmlElements(ref writer);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				finally
				{
					writer.Close();
				}
				return true;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		private static Dictionary<string, cXmlElement> ReadFileElements(string sFile)
		{
			Dictionary<string, cXmlElement> dic = new Dictionary<string, cXmlElement>(StringComparer.OrdinalIgnoreCase);
			using (XmlReader reader = XmlReader.Create(sFile))
			{
				while (reader.Read())
				{
					// Takes every File element at any depth; a later duplicate name, ignoring
					// case, replaces the earlier one.
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "File")
					{
						cXmlElement xe = new cXmlElement(reader);
						dic[xe.m_sFilename] = xe;
					}
				}
			}
			return dic;
		}

		/// <summary>
		/// With bCheck, a listed file that is gone or whose size or time changed answers false.
		/// </summary>
		public bool LoadLocalManifest(bool bCheck)
		{
			try
			{
				if (!File.Exists(LocalManifestFile))
				{
					cLog.Write(LocalManifestFile + " not found");
					return false;
				}
				// Replaces the whole map, including anything ScanLocalFiles put there.
				m_dicLocal = ReadFileElements(LocalManifestFile);
				if (bCheck)
				{
					foreach (cXmlElement xe in m_dicLocal.Values)
					{
						FileInfo fi = new FileInfo(RootPath(xe.m_sFilename));
						// Size and time are compared as the strings ScanFile wrote; the CRC is not
						// recomputed here.
						if (!fi.Exists || fi.Length.ToString() != xe.m_sSize || fi.LastWriteTimeUtc.ToString("o") != xe.m_sTimestamp)
						{
							cLog.Write("Local manifest is out of date: " + xe.m_sFilename);
							// m_dicLocal keeps the entries it read even when this answers false.
							return false;
						}
					}
				}
				return true;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		public void DeleteLocalManifest()
		{
			cGlobals.DeleteFile(LocalManifestFile, true);
			// With the map empty, GeneratePatchFileList lists every manifest file that is not on
			// the ignore list.
			m_dicLocal.Clear();
		}

		public bool Forcing_ScanLocalSpecificFiles()
		{
			try
			{
				foreach (string sForce in cGlobals.aForceScanningList)
				{
					// A doubled backslash in a list entry becomes a single one. Files that are
					// absent keep whatever entry they already had.
					string sRelative = sForce.Replace(@"\\", @"\");
					if (File.Exists(RootPath(sRelative)))
						m_dicLocal[sRelative] = ScanFile(sRelative);
				}
				// The whole manifest is rewritten, not just the forced entries.
				return WriteLocalManifest();
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}
		#endregion

		#region patch list
		/// <summary>
		/// Fills DownloadFileHash with the manifest's files that the local manifest lacks or holds
		/// with another size or CRC (every file with bAll); -1 when the manifest can't be read.
		/// </summary>
		public int GeneratePatchFileList(bool bAll = false)
		{
			try
			{
				m_DownloadFileHash.Clear();
				// The parsed manifest is kept for DeleteOldFilesByManifest and DeleteOldPackages.
				m_dicManifest = ReadFileElements(ManifestFile);
				foreach (cXmlElement xe in m_dicManifest.Values)
				{
					if (cGlobals.IgnoreList(xe.m_sFilename, cGlobals.aIgnoreList))
						continue;
					cXmlElement local;
					// A file is listed when it is missing locally, its size differs, or its CRC
					// differs ignoring case; timestamps play no part. Example: local size "100"
					// against manifest size "120" lists the file even with equal CRCs.
					if (bAll || !m_dicLocal.TryGetValue(xe.m_sFilename, out local) || local.m_sSize != xe.m_sSize || !String.Equals(local.m_sCRC, xe.m_sCRC, StringComparison.OrdinalIgnoreCase))
					{
						m_DownloadFileHash.Add(xe.m_sFilename, new cXmlElementPatching(xe));
					}
				}
				// Stores the count as this pass's FILE_REQUIRED_PATCH statistic.
				cStats.IDictionary<cStats.etOverall, string>.Update(cStats.etOverall.FILE_REQUIRED_PATCH, m_DownloadFileHash.Count.ToString(), ref Stats.m_dicOverall);
				return m_DownloadFileHash.Count;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return -1;
		}

		private long RequiredDiskSpace()
		{
			long nNeeded = 0;
			foreach (DictionaryEntry entry in m_DownloadFileHash.Get(false))
			{
				cXmlElementPatching xe = (cXmlElementPatching)entry.Value;
				// Counts the unpacked size plus the zip size, since DownloadPatchFiles holds both
				// on disk until it deletes the zip. For example, 10 MB unpacked and 4 MB zipped
				// need 14 MB.
				nNeeded += cConvertType.Value<long>(xe.m_sSize) + cConvertType.Value<long>(xe.m_sDownloadSize);
			}
			return nNeeded;
		}

		/// <summary>
		/// The free space of the mount that holds the root.
		/// </summary>
		private long FreeDiskSpace()
		{
			string sRoot = Path.GetFullPath(m_sRootDirname);
			// The longest mount root that prefixes the full root path wins: for /home/u/game,
			// /home beats /. If nothing matches, First throws.
			DriveInfo drive = DriveInfo.GetDrives()
				.Where(d => d.IsReady && sRoot.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(d => d.RootDirectory.FullName.Length).First();
			return drive.AvailableFreeSpace;
		}

		public bool HasFreeDiskSpace()
		{
			try
			{
				long nNeeded = RequiredDiskSpace();
				long nFree = FreeDiskSpace();
				// Equal counts as enough.
				if (nNeeded <= nFree)
					return true;
				ShowMessageBoxOutOfDisk(nNeeded, nFree);
				return false;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			// A failure while measuring answers true, so the pass is not stopped by it.
			return true;
		}

		public void ShowMessageBoxOutOfDisk(long nNeeded, long nFree)
		{
			// The text reads as the label, then needed size / free size, each formatted by
			// FormatSizeValue.
			string sMessage = String.Format("{0}: {1} / {2}", cLocalizationTable.OutOfDiskSpace, cGlobals.FormatSizeValue(nNeeded), cGlobals.FormatSizeValue(nFree));
			// The same text also goes to the status line as an error.
			StatusText(cLocalizationTable.ERROR, sMessage);
			cMessageBoxEx.Show(sMessage, cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Hand);
		}
		#endregion

		#region download
		private static string GetCRC(string sFile)
		{
			Crc32 crc = new Crc32();
			byte[] buffer = new byte[cGlobals.CRC_BUFFER_SIZE];
			// ReadWrite sharing lets a file that another process holds open for writing still be
			// read.
			using (FileStream fs = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				int nRead;
				while (0 < (nRead = fs.Read(buffer, 0, buffer.Length)))
					crc.Update(new ArraySegment<byte>(buffer, 0, nRead));
			}
			// Gives eight uppercase hex digits, zero-padded: a CRC of 0x1F gives "0000001F".
			// Callers compare ignoring case.
			return crc.Value.ToString("X8");
		}

		private static bool IsSameFile(string sFile, cXmlElement xe)
		{
			// Short-circuits, so the CRC is read only for an existing file of the right size.
			return File.Exists(sFile) && new FileInfo(sFile).Length.ToString() == xe.m_sSize && String.Equals(GetCRC(sFile), xe.m_sCRC, StringComparison.OrdinalIgnoreCase);
		}

		private static bool Unzip(string sZipFile, string sEntryName, string sTarget)
		{
			try
			{
				using (ZipFile zip = new ZipFile(sZipFile))
				{
					// The entry must carry exactly sEntryName; a zip without it gives false
					// without creating the target.
					ZipEntry entry = zip.GetEntry(sEntryName);
					if (entry == null)
					{
						cLog.Warning(sEntryName + " not found in " + sZipFile);
						return false;
					}
					// Creates the target folder; File.Create then overwrites any existing file.
					Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
					using (Stream input = zip.GetInputStream(entry))
					using (FileStream output = File.Create(sTarget))
					{
						input.CopyTo(output, cGlobals.ZIP_BUFFER_SIZE);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		/// <summary>
		/// Waits while the launcher is paused, and ends the pass when it is closing.
		/// </summary>
		private static void BackgroundYield()
		{
			// Runs after every buffer of a background fetch, so this sleep sets the pace.
			Thread.Sleep(cGlobals.THREAD_WAIT_TIME);
			while (cGlobals.eApplicationState == etApplicationState.PAUSED)
				Thread.Sleep(cGlobals.BACKGROUND_PAUSE_SLEEP_TIME);
			// Closing throws ApplicationExitException from inside DownloadFile's read loop to end
			// the pass.
			if (cGlobals.eApplicationState == etApplicationState.CLOSING)
				throw new ApplicationExitException();
		}

		/// <summary>
		/// The one HTTP fetch: sUrl into sDir\sFile through a temp file. A timeout or a broken
		/// transfer is tried again, up to HttpMaxAttempts, when the control asks for it.
		/// </summary>
		public bool DownloadFile(string sUrl, string sDir, string sFile, long nExpectedSize, ref long nDownloaded, cDownloadFileControl control)
		{
			Directory.CreateDirectory(sDir);
			// Each attempt writes the same fixed-name temp file in sDir and moves it into place
			// only when the transfer is complete; Cleanup removes leftovers.
			string sTemp = Path.Combine(sDir, cGlobals.TEMP_DOWNLOAD_FILE);
			// Without retry, or with a setting below one, there is exactly one attempt.
			int nAttempts = control.m_bRetry ? Math.Max(1, cPatcherSettings.m_nHttpMaxAttempts) : 1;
			for (int nAttempt = 1; nAttempt <= nAttempts; ++nAttempt)
			{
				// Counts this attempt's bytes alone, so a failed attempt can be taken back out of
				// the progress.
				long nThisAttempt = 0;
				try
				{
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
					request.UserAgent = cGlobals.HTTP_USER_AGENT;
					request.Timeout = cPatcherSettings.m_nHttpTimeout;
					request.ReadWriteTimeout = cPatcherSettings.m_nHttpReadWriteTimeout;
					request.KeepAlive = cPatcherSettings.m_bHttpKeepAlive;
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					using (Stream input = response.GetResponseStream())
					using (FileStream output = File.Create(sTemp))
					{
						if (control.m_bReportProgress)
							Status(etStatusCode.PROGRESS_CURRENT_SET_MAXIMUM, (0 < nExpectedSize ? nExpectedSize : response.ContentLength).ToString());
						byte[] buffer = new byte[cGlobals.NET_BUFFER_SIZE];
						int nRead;
						while (0 < (nRead = input.Read(buffer, 0, buffer.Length)))
						{
							output.Write(buffer, 0, nRead);
							nThisAttempt += nRead;
							if (control.m_bReportProgress)
								Status(etStatusCode.PROGRESS_CURRENT_UPDATE_ACCUMULATED, nRead.ToString());
							if (control.m_bBackground)
								BackgroundYield();
						}
					}
					// nDownloaded only grows by complete transfers.
					nDownloaded += nThisAttempt;
					// The move's result is the answer; a failed move is not retried.
					return cGlobals.MoveFile(sTemp, Path.Combine(sDir, sFile), true);
				}
				catch (WebException e)
				{
					cGlobals.DeleteFile(sTemp, true);
					if (control.m_bReportProgress && 0 < nThisAttempt)
						Status(etStatusCode.PROGRESS_CURRENT_UPDATE_ACCUMULATED, (-nThisAttempt).ToString());
					if (e.Status == WebExceptionStatus.Timeout)
						Stats.Accumulate(cStats.etHttp.TIME_OUTS_COUNT, 1);
					cLog.Warning("[" + nAttempt + "/" + nAttempts + "] " + sUrl + ": " + e.Message);
					// HTTP status errors, refused connections and unresolved names end the
					// attempts at once; timeouts and other statuses go on to the next attempt.
					if (e.Status == WebExceptionStatus.ProtocolError || e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.NameResolutionFailure)
						break;
				}
				catch (IOException e)
				{
					// File errors are retried too, without counting a timeout.
					cGlobals.DeleteFile(sTemp, true);
					cLog.Warning("[" + nAttempt + "/" + nAttempts + "] " + sUrl + ": " + e.Message);
				}
			}
			return false;
		}

		/// <summary>
		/// The size that a cPatchtest.HttpRequestMethod request (HEAD or GET) reports.
		/// </summary>
		public bool RequestFileSizeFromHttp(string sUrl, out UInt64 nSize)
		{
			nSize = 0;
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUrl);
				request.Method = cPatchtest.HttpRequestMethod;
				request.UserAgent = cGlobals.HTTP_USER_AGENT;
				request.Timeout = cPatcherSettings.m_nHttpTimeout;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					// Only a 200 with a known length counts; a missing Content-Length gives -1 and
					// false.
					if (response.StatusCode != HttpStatusCode.OK || response.ContentLength < 0)
						return false;
					// ContentLength is known to be non-negative here, so the cast keeps the value.
					nSize = (UInt64)response.ContentLength;
					return true;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(sUrl + ": " + e.Message);
			}
			return false;
		}

		private bool FailFile(string sRelative, string sReason, cXmlElementPatching.etStatusPatching eStatus)
		{
			// Marks the entry failed with the stage that failed. Returning false lets callers
			// write return FailFile(...).
			m_DownloadFileHash.Set(sRelative, false, eStatus);
			StatusText(sReason, sRelative);
			cLog.Warning(sReason + ": " + sRelative);
			return false;
		}

		/// <summary>
		/// Fetches, checks and (with bApply) applies every listed file. In the background
		/// (bForeground false) the transfer is slowed and follows the application state.
		/// </summary>
		public bool DownloadPatchFiles(bool bForeground, bool bApply)
		{
			Stopwatch watch = Stopwatch.StartNew();
			long nDownloaded = 0;
			int nPatched = 0;
			int nListed = 0;
			try
			{
				Hashtable files = m_DownloadFileHash.Get(false);
				nListed = files.Count;
				long nTotal = 0;
				foreach (cXmlElementPatching xe in files.Values)
					nTotal += cConvertType.Value<long>(xe.m_sDownloadSize);
				// The overall maximum is the sum of the listed zip sizes. Prefetched files also
				// report their download size, so the bar still adds up to its maximum.
				Status(etStatusCode.PROGRESS_OVERALL_SET_MAXIMUM, nTotal.ToString());
				// Named as GetDownloadDirname would name it for the pass prefix
				// sBackgroundDelimitName at this version.
				string sBackgroundDir = Path.Combine(DownloadsDirname, cGlobals.sBackgroundDelimitName + PatchVersion);

				List<string> names = files.Keys.Cast<string>().ToList();
				// Sorted ignoring case so files are handled in a fixed order; Hashtable order has
				// none.
				names.Sort(StringComparer.OrdinalIgnoreCase);
				foreach (string sRelative in names)
				{
					cXmlElementPatching xe = (cXmlElementPatching)files[sRelative];
					string sTarget = Path.Combine(GetDownloadDirname(), ToDisk(sRelative));
					string sPrefetched = Path.Combine(sBackgroundDir, ToDisk(sRelative));
					// Only the client pass takes prefetched files, and only when their size and
					// CRC match. Such a file is moved, not fetched.
					if (m_sDelimitName == cGlobals.sClientDelimitName && IsSameFile(sPrefetched, xe))
					{
						cLog.Write("Taken from the background download: " + sRelative);
						Directory.CreateDirectory(Path.GetDirectoryName(sTarget));
						cGlobals.MoveFile(sPrefetched, sTarget, true);
						Status(etStatusCode.PROGRESS_OVERALL_UPDATE_ACCUMULATED, xe.m_sDownloadSize);
					}
					else
					{
						StatusText(cLocalizationTable.Downloading, sRelative);
						// Example: Data\a.pak is fetched from base/Client1.2.3/Data/a.pak plus
						// ZIP_EXT.
						string sUrl = BaseURL + "/" + m_sDelimitName + PatchVersion + "/" + sRelative.Replace('\\', '/') + cGlobals.ZIP_EXT;
						string sZip = sTarget + cGlobals.ZIP_EXT;
						// Progress is on, background mode is on unless in the foreground, and
						// retries are on.
						if (!DownloadFile(sUrl, Path.GetDirectoryName(sZip), Path.GetFileName(sZip), cConvertType.Value<long>(xe.m_sDownloadSize), ref nDownloaded, new cDownloadFileControl(true, !bForeground, true)))
							return FailFile(sRelative, cLocalizationTable.DownloadFailed, cXmlElementPatching.etStatusPatching.StatusDownload);
						if (cPatcherSettings.m_bCheckDownloadedFiles)
						{
							using (FileStream fs = new FileStream(sZip, FileMode.Open, FileAccess.Read))
							{
								if (!cGlobals.verifyMD5Hash(fs, xe.m_sMD5))
								{
									// Closed before deletion because the open stream still holds
									// the zip.
									fs.Close();
									cGlobals.DeleteFile(sZip, true);
									return FailFile(sRelative, cLocalizationTable.CheckFailed, cXmlElementPatching.etStatusPatching.StatusCheck);
								}
							}
						}
						StatusText(cLocalizationTable.Decompressing, sRelative);
						// The zip's entry is the bare file name, without folders. The zip is
						// deleted whether or not unzipping worked.
						bool bUnzipped = Unzip(sZip, Path.GetFileName(sTarget), sTarget);
						cGlobals.DeleteFile(sZip, true);
						if (!bUnzipped)
							return FailFile(sRelative, cLocalizationTable.DecompressFailed, cXmlElementPatching.etStatusPatching.StatusUnzip);
					}
					// Both ways end here: the unpacked file must match the manifest's size and
					// CRC, otherwise it is deleted and the pass stops.
					if (!IsSameFile(sTarget, xe))
					{
						cGlobals.DeleteFile(sTarget, true);
						return FailFile(sRelative, cLocalizationTable.CheckFailed, cXmlElementPatching.etStatusPatching.StatusCheck);
					}
					if (bApply)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(RootPath(sRelative)));
						// Replaces the installed file, then rescans it so the local manifest
						// matches the disk.
						if (!cGlobals.MoveFile(sTarget, RootPath(sRelative), true))
							return FailFile(sRelative, cLocalizationTable.ApplyFailed, cXmlElementPatching.etStatusPatching.StatusApply);
						m_dicLocal[sRelative] = ScanFile(sRelative);
					}
					// Marked done also when the file was only fetched; the unpacked file then
					// stays in the version folder.
					m_DownloadFileHash.Set(sRelative, true, cXmlElementPatching.etStatusPatching.StatusApply);
					++nPatched;
				}
				// On full success this is the only manifest write; the finally block writes only
				// after a partial pass.
				return !bApply || WriteLocalManifest();
			}
			finally
			{
				// A pass that stops part way still records the files it applied.
				if (bApply && 0 < nPatched && nPatched < nListed)
					WriteLocalManifest();
				// Statistics are written on success, failure and exception alike.
				cStats.IDictionary<cStats.etOverall, string>.Update(cStats.etOverall.FILE_PATCHED, nPatched.ToString(), ref Stats.m_dicOverall);
				Stats.Accumulate(cStats.etHttp.SPEND_TIME, watch.Elapsed.Ticks);
				Stats.Accumulate(cStats.etHttp.DOWNLOAD_SIZE, nDownloaded);
				Stats.Accumulate(cStats.etHttp.DOWNLOAD_FILE_COUNT, nPatched);
			}
		}

		/// <summary>
		/// Fetches each region's EnvironmentGame.ini to a temp file and puts the current region's
		/// in place. A region whose file can't be fetched is left out.
		/// </summary>
		public bool DownloadEnvironmentFiles()
		{
			// Without a version file nothing is fetched, yet the answer is true.
			if (!File.Exists(VersionFile))
				return true;
			// Cleared first, so a region whose fetch fails has no entry.
			RegionSelection.EnvironmentGameTempPathsPerRegion.Clear();
			foreach (Region region in RegionSelection.PlayerChoices)
			{
				// Each region gets its own file in the system temp folder.
				string sTemp = Path.GetTempFileName();
				long nDownloaded = 0;
				if (DownloadFile(BaseURL + "/Environment/" + region.ShortName + "/EnvironmentGame.ini", Path.GetDirectoryName(sTemp), Path.GetFileName(sTemp), 0, ref nDownloaded, new cDownloadFileControl(false, false, true)))
					RegionSelection.EnvironmentGameTempPathsPerRegion[region] = sTemp;
			}
			// The target is set before the copy; with no current region nothing is placed.
			RegionSelection.EnvironmentGameCopyTargetPath = RootPath(cGlobals.CLIENT_ENVIRONMENT);
			if (cPatcherSettings.CurrentRegion != null)
				RegionSelection.CopyEnvironmentGameForRegionInToPlace(cPatcherSettings.CurrentRegion);
			return true;
		}

		public bool DownloadArmasFiles()
		{
			if (!File.Exists(VersionFile))
				return true;
			foreach (string sArmas in cGlobals.aArmasFiles)
			{
				long nDownloaded = 0;
				// The first failing file answers false; files fetched before it stay.
				if (!DownloadFile(BaseURL + "/" + cGlobals.REMOTE_ARMAS + "/" + sArmas, RootPath(cGlobals.CLIENT_ARMAS), sArmas, 0, ref nDownloaded, new cDownloadFileControl(false, false, true)))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Applies the listed files that the install media's initial patch zip holds with the right
		/// size and CRC.
		/// </summary>
		public bool PACKAGE_CD_Install(ref int nUpdated)
		{
			try
			{
				string sPatch = GameInstallationRegistry.GetRegistryValue(GameInstallationRegistry.sValueName_Installation_Initial_Patch);
				// The registry value holds a root-relative zip path; if there is no value or no
				// file, the answer is false and nothing changes.
				if (String.IsNullOrEmpty(sPatch) || !File.Exists(RootPath(sPatch)))
					return false;
				using (ZipFile zip = new ZipFile(RootPath(sPatch)))
				{
					foreach (DictionaryEntry entry in m_DownloadFileHash.Get(false))
					{
						cXmlElementPatching xe = (cXmlElementPatching)entry.Value;
						// Tries the name with forward slashes first, then the name as listed.
						ZipEntry ze = zip.GetEntry(xe.m_sFilename.Replace('\\', '/')) ?? zip.GetEntry(xe.m_sFilename);
						// Entries that are absent or have another size or CRC are skipped and keep
						// their state.
						if (ze == null || ze.Size.ToString() != xe.m_sSize || !String.Equals(ze.Crc.ToString("X8"), xe.m_sCRC, StringComparison.OrdinalIgnoreCase))
							continue;
						Directory.CreateDirectory(Path.GetDirectoryName(RootPath(xe.m_sFilename)));
						using (Stream input = zip.GetInputStream(ze))
						using (FileStream output = File.Create(RootPath(xe.m_sFilename)))
						{
							input.CopyTo(output, cGlobals.ZIP_BUFFER_SIZE);
						}
						// Each applied file is rescanned, marked applied and counted in the
						// caller's nUpdated, which this adds to without resetting.
						m_dicLocal[xe.m_sFilename] = ScanFile(xe.m_sFilename);
						m_DownloadFileHash.Set(xe.m_sFilename, true, cXmlElementPatching.etStatusPatching.StatusApply);
						++nUpdated;
					}
				}
				// Written even when no entry matched.
				return WriteLocalManifest();
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}
		#endregion

		#region cleanup
		/// <summary>
		/// Removes this downloader's temp files and its download folders of other versions.
		/// </summary>
		public void DeleteOldFiles()
		{
			if (!Directory.Exists(DownloadsDirname))
				return;
			Cleanup();
			// Example: at current version Client1.2.3, that folder is kept and Client1.2 is
			// deleted; folders with other prefixes stay.
			Regex rFolder = new Regex("^" + m_sDelimitName + @"\d+(\.\d+)*$");
			foreach (string sDir in Directory.GetDirectories(DownloadsDirname))
			{
				string sName = Path.GetFileName(sDir);
				if (rFolder.IsMatch(sName) && sName != m_sDelimitName + PatchVersion)
					cGlobals.DeleteDirectory(sDir);
			}
		}

		/// <summary>
		/// Deletes the files that the local manifest at sPath lists and the current manifest no
		/// longer does; true when one was deleted.
		/// </summary>
		public bool DeleteOldFilesByManifest(string sPath)
		{
			bool bDeleted = false;
			try
			{
				// Needs the manifest parsed by GeneratePatchFileList; sPath is an older local
				// manifest.
				if (m_dicManifest == null || !File.Exists(sPath))
					return false;
				foreach (string sRelative in ReadFileElements(sPath).Keys)
				{
					if (!m_dicManifest.ContainsKey(sRelative) && File.Exists(RootPath(sRelative)))
					{
						StatusText(cLocalizationTable.CleaningUpOldFiles, sRelative);
						// Only files still on disk are deleted. bDeleted turns true on the first
						// success and stays true.
						bDeleted |= cGlobals.DeleteFile(RootPath(sRelative), true);
					}
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			// An error ends the walk; files deleted before it stay deleted and still count.
			return bDeleted;
		}

		/// <summary>
		/// Repair: deletes package files that the manifest does not list.
		/// </summary>
		public void DeleteOldPackages()
		{
			if (m_dicManifest == null)
				return;
			foreach (string sDir in cGlobals.aPackageDirectories)
			{
				if (!Directory.Exists(RootPath(sDir)))
					continue;
				List<string> lFiles = new List<string>();
				cGlobals.GenerateFileList(RootPath(sDir), ref lFiles);
				foreach (string sFile in lFiles)
				{
					string sRelative = ToRelative(sFile);
					// The extension is lowercased before the list test, ignored names are matched
					// by file name, and the manifest lookup ignores case.
					if (cGlobals.aPackageExtensions.Contains(Path.GetExtension(sFile).ToLower())
						&& !cGlobals.aPackageIgnore.Contains(Path.GetFileName(sFile))
						&& !m_dicManifest.ContainsKey(sRelative))
					{
						cLog.Write("Delete old package " + sRelative);
						cGlobals.DeleteFile(sFile, true);
					}
				}
			}
		}

		public void Cleanup()
		{
			if (Directory.Exists(DownloadsDirname))
			{
				// Searches every subfolder, so temp files left in any version folder are removed.
				foreach (string sTemp in Directory.GetFiles(DownloadsDirname, cGlobals.TEMP_DOWNLOAD_FILE, SearchOption.AllDirectories))
					cGlobals.DeleteFile(sTemp, true);
			}
		}

		public void Close()
		{
			// Only the temp files are removed here.
			Cleanup();
		}
		#endregion
	}
}
