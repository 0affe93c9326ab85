/*
 * Keeps one process-wide table of display strings loaded from per-language XML files in a folder
 * under the application directory, and can write the table back to such files. FileLoad runs the
 * reload in order: it snapshots the current table into the previous-table field and clears it,
 * rebuilds the language list from subfolders that hold a matching file, loads the meta language
 * and then overlays the chosen one. AddDic and GetDic normalize every key by turning spaces into
 * underscores and upper-casing it, so "main menu" and "MAIN_MENU" name the same entry.
 * ExchangeWords uses the snapshot and the current table to rewrite text from one language's
 * wording into the other's. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Text;

namespace Hosting
{
	[ComVisible(false)]
	public class cLocalization : cSettings
	{
		#region private definition

		/// <summary>
		/// Current key-to-text table, holding normalized keys; later loads overwrite earlier values
		/// for the same key.
		/// </summary>
		private static Dictionary<string, string> m_strLocalization = new Dictionary<string, string>(cLocalization.nPreAllocSize);
		/// <summary>
		/// Stays null until the first Destroy, then holds the table as it was before the last
		/// reload; ExchangeWords does nothing while it is null.
		/// </summary>
		private static Dictionary<string, string> m_strLocalizationOld;

		#endregion

		#region private static utility

		private const ushort nPreAllocSize = 2000;
		/// <summary>
		/// Languages found on disk, keyed by normalized name; only names accepted by
		/// IsSupportedLanguage get in.
		/// </summary>
		private static Dictionary<string, string> m_strLanguage = new Dictionary<string, string>(10);

		/// <summary>
		/// Written as an XML comment at the top of every saved file to describe the attribute
		/// format.
		/// </summary>
		private const string m_strXmlComment =
		"KEY=\"VALUE\"" +
		"\r\n" +
		"        KEY: reference unique key" +
		"\r\n" +
		"        VALUE: localize sentence";
		private const string m_strXmlTitle = "Localization";
		private const string m_strXmlSubTitle = "StringTable";

		#endregion

		#region private static method

		public static void Add(string strKey, string strValue)
		{
			cLocalization.AddDic(ref m_strLocalization, strKey, strValue);
		}

		static void AddLanguage(string strKey, string strValue)
		{
			if(IsSupportedLanguage(strValue))
				cLocalization.AddDic(ref m_strLanguage, strKey, strValue);
		}

		public static string Get(string strKey)
		{
			return cLocalization.GetDic(ref m_strLocalization, strKey);
		}

		public static string GetLanguage(string strKey)
		{
			return cLocalization.GetDic(ref m_strLanguage, strKey);
		}

		/// <summary>
		/// Returns a key, so it is upper-cased with underscores. The index wraps: with ENGLISH and
		/// RUSSIAN sorted, index 3 gives 3 % 2 = 1, which is RUSSIAN.
		/// </summary>
		public static string GetLanguage(int nKeyIndex)
		{
			List<string> keys = new List<string>(m_strLanguage.Keys);
			keys.Sort();
			return keys[nKeyIndex % keys.Count];
		}

		/// <summary>
		/// Compares upper-cased forms, so "english" matches the stored key ENGLISH; a null name
		/// gives false.
		/// </summary>
		public static bool IsExistLanguase(string sLanguage)
		{
			if(null == sLanguage)
				return false;

			foreach(KeyValuePair<string, string> keyValue in m_strLanguage)
			{
				if(keyValue.Key.ToUpper()==sLanguage.ToUpper())
					return true;
			}

			return false;
		}

		public static int GetLanguageCount()
		{
			return m_strLanguage.Count;
		}

		/// <summary>
		/// Falls back to the given meta language when no language is known. Next(Count) stays below
		/// Count, so the modulo in GetLanguage never wraps here.
		/// </summary>
		public static string GetLanguageRandom(string sMetaLanguage)
		{
			if(0 >= m_strLanguage.Count)
				return sMetaLanguage;

			return cLocalization.GetLanguage(new System.Random().Next(m_strLanguage.Count));
		}

		/// <summary>
		/// Treats a subfolder as a language only if it holds a file whose name
		/// GetLocalizationFileName builds from that folder's own name. A missing root folder yields
		/// an empty list.
		/// </summary>
		static List<string> GetListLanguage(string sMetaRootLanguageFolder)
		{
			string sLanguagePath =
				cGlobals.APPLICATION_DIRECTORY +
				System.IO.Path.DirectorySeparatorChar +
				sMetaRootLanguageFolder;

			List<string> listLanguage = new List<string>(10);

			if(System.IO.Directory.Exists(sLanguagePath))
			{
				string[] subdirectoryEntries = System.IO.Directory.GetDirectories(sLanguagePath);
				int nLoop = 0;
				while(nLoop < subdirectoryEntries.Length)
				{
					string subdirectoryEntry = subdirectoryEntries[nLoop];
					string parentDirectoryName = System.IO.Path.GetDirectoryName(subdirectoryEntry);
					// Cuts off the parent path and then the leading separator, so
					// ".../Lang/English" gives "/English" and then "English".
					string subdirectoryName = subdirectoryEntry.Substring(parentDirectoryName.Length);
					string currentDirectoryName = subdirectoryName.Substring(System.IO.Path.DirectorySeparatorChar.ToString().Length);

					string sFile =
						cGlobals.APPLICATION_DIRECTORY +
						System.IO.Path.DirectorySeparatorChar +
						sMetaRootLanguageFolder +
						System.IO.Path.DirectorySeparatorChar +
						currentDirectoryName +
						System.IO.Path.DirectorySeparatorChar +
						GetLocalizationFileName(currentDirectoryName);

					if(System.IO.File.Exists(sFile))
						listLanguage.Add(currentDirectoryName);

					nLoop++;
				}
			}

			return listLanguage;
		}

		/// <summary>
		/// If an exception is thrown partway, it is logged and the list keeps only the languages
		/// added before it.
		/// </summary>
		public static void InitLanguage(string sMetaRootLanguageFolder)
		{
			try
			{
				m_strLanguage.Clear();

				foreach(string sLanguage in cLocalization.GetListLanguage(sMetaRootLanguageFolder))
					cLocalization.AddLanguage(sLanguage, sLanguage);
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// When no language folder is found, nothing is cleared, so the old table stays in use.
		/// </summary>
		public static void FileLoad(string sMetaRootLanguageFolder, string sMetaLanguage, string sLanguage)
		{
			try
			{
				List<string> listLanguage = cLocalization.GetListLanguage(sMetaRootLanguageFolder);

				if(0 < listLanguage.Count)
				{
					cLocalization.Destroy();
					cLocalizationTable.Initialize();
					cLocalization.InitLanguage(sMetaRootLanguageFolder);
					// The meta language is loaded first as a base; loading sLanguage next
					// overwrites the keys both files define and keeps meta-only keys. The second
					// load is skipped when the two names differ only in case.
					cLocalization.Load(sMetaRootLanguageFolder, sMetaLanguage);
					if(!string.Equals(sMetaLanguage, sLanguage, StringComparison.OrdinalIgnoreCase))
						cLocalization.Load(sMetaRootLanguageFolder, sLanguage);
				}
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// Only these two names pass, compared case-insensitively with invariant rules.
		/// </summary>
		public static bool IsSupportedLanguage(string sLanguage)
		{
			return 
				(sLanguage.ToUpperInvariant() == "ENGLISH") ||
				(sLanguage.ToUpperInvariant() == "RUSSIAN");
		}

		/// <summary>
		/// Saves to the same folder/file layout that Load reads. An existing file is first moved
		/// aside with a ".old" suffix, and then the whole current table is written.
		/// </summary>
		public static void FileSave(string sMetaRootLanguageFolder, string sLanguage)
		{
			try
			{
				string sZone = cLocalization.GetLocalizationFileName(sLanguage);

				string sDirectory =
					cGlobals.APPLICATION_DIRECTORY +
					System.IO.Path.DirectorySeparatorChar +
					sMetaRootLanguageFolder +
					System.IO.Path.DirectorySeparatorChar +
					sLanguage;

				if(false == System.IO.Directory.Exists(sDirectory))
					System.IO.Directory.CreateDirectory(sDirectory);

				string sFile = sDirectory + System.IO.Path.DirectorySeparatorChar + sZone;

				if(System.IO.File.Exists(sFile))
					cGlobals.MoveFile(sFile, sFile + ".old", true);

				cLocalization.Save(sFile);
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// Keys are sorted so the log output has a stable order.
		/// </summary>
		public static void Print()
		{
			List<string> keys = new List<string>(m_strLocalization.Keys);
			keys.Sort();
			cLog.Write("\nPrint Localization [key] = [value]");
			foreach(string key in keys)
			{
				cLog.Write("\t" + key + "=" + m_strLocalization[key]);
			}
		}

		/// <summary>
		/// Replacement order matters when one text contains another: if "Open" were replaced before
		/// "Open File", the longer text would no longer match. For this reason keys are sorted with
		/// cGlobals.CompareExchangeWordsByLengthDesc first. Replace is ordinal and case-sensitive.
		/// After an exception, the text is returned with only the replacements made before it.
		/// </summary>
		public static string ExchangeWords(string strOri, bool bEnglishToX = true)
		{
			string str = strOri;

			try
			{
				if(null != m_strLocalizationOld)
				{
					List<string> keys = new List<string>(m_strLocalization.Keys);
					keys.Sort(cGlobals.CompareExchangeWordsByLengthDesc);

					foreach(string key in keys)
					{
						// An empty text is not looked for, as Replace refuses it.
						if(m_strLocalizationOld.ContainsKey(key) && 0 < (bEnglishToX ? m_strLocalizationOld[key] : m_strLocalization[key]).Length)
						{
							if(bEnglishToX)
								str = str.Replace(m_strLocalizationOld[key], m_strLocalization[key]);
							else
								str = str.Replace(m_strLocalization[key], m_strLocalizationOld[key]);
						}
					}

					// Logs only when some replacement changed the text.
					if(strOri != str)
						cLog.Write("ExchangeWords:RESULT:" + strOri + "=" + str);
				}
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}

			return str;
		}

		#endregion

		static void Destroy()
		{
			// A copy is taken so that the Clear on the next line does not empty the snapshot as
			// well.
			cLocalization.m_strLocalizationOld = new Dictionary<string, string>(m_strLocalization);
			m_strLocalization.Clear();
		}

		/// <summary>
		/// The indexer overwrites on a duplicate key instead of throwing. A null key makes Replace
		/// throw, which is logged and nothing is stored.
		/// </summary>
		static void AddDic(ref Dictionary<string, string> dic, string strKey, string strValue)
		{
			try
			{
				strKey = strKey.Replace(" ", "_");
				strKey = strKey.ToUpper();

				dic[strKey] = strValue;
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// On a miss, returns the key exactly as passed, not normalized, so Get("Main menu") yields
		/// "Main menu". If the key is null, the exception is logged and "" is returned.
		/// </summary>
		static string GetDic(ref Dictionary<string, string> dic, string strKey)
		{
			string strValue = "";
			try
			{
				string str = strKey;

				strKey = strKey.Replace(" ", "_");
				strKey = strKey.ToUpper();

				if(false == dic.TryGetValue(strKey, out strValue))
				{
					strValue = str;
				}
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}

			return strValue;
		}

		/// <summary>
		/// Handler for a StringTable element. Each attribute name/value pair becomes one entry
		/// through Add. MoveToElement puts the reader back on the element so the caller's reading
		/// can continue.
		/// </summary>
		static void Load(System.Xml.XmlReader reader)
		{
			try
			{
				if(XmlNodeType.Element == reader.MoveToContent())
				{
					if(reader.HasAttributes)
					{
						for(int nLoop = 0; nLoop < reader.AttributeCount; nLoop++)
						{
							reader.MoveToAttribute(nLoop);
							cLocalization.Add(reader.Name, reader.Value);
						}
						reader.MoveToElement();
					}
				}
				else
					cLog.Warning(reader.Name + "is not a " + XmlNodeType.Element + ": " + reader.NodeType);
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// Writes all entries as attributes of a single StringTable element inside Localization,
		/// sorted by key, one attribute per line, in UTF-8.
		/// </summary>
		static void Save(string sFilename)
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.NewLineOnAttributes = true;
				settings.Encoding = System.Text.Encoding.UTF8;

				List<string> keys = new List<string>(m_strLocalization.Keys);
				keys.Sort();

				using(XmlWriter writer = XmlWriter.Create(sFilename, settings))
				{
					writer.WriteStartDocument();
					writer.WriteComment(m_strXmlComment);
					writer.WriteStartElement(m_strXmlTitle);
					writer.WriteStartElement(m_strXmlSubTitle);

					foreach(string key in keys)
					{
						string strValue = m_strLocalization[key];
						writer.WriteAttributeString(key, strValue);
					}

					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		static void Load(string sMetaRootLanguageFolder, string sLanguage)
		{
			try
			{
				string sKey = cLocalization.GetLocalizationFileName(sLanguage);

				string sFile =
					cGlobals.APPLICATION_DIRECTORY +
					System.IO.Path.DirectorySeparatorChar +
					sMetaRootLanguageFolder +
					System.IO.Path.DirectorySeparatorChar +
					sLanguage +
					System.IO.Path.DirectorySeparatorChar +
					sKey;
				// Maps the StringTable element name to the reader-based Load, then hands the file
				// and the map to cGlobals.LoadXml.
				Dictionary<string, cGlobals.sFunctor> funcMap = new Dictionary<string, cGlobals.sFunctor>(2);
				funcMap[m_strXmlSubTitle] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(cLocalization.Load));
				cGlobals.LoadXml(sFile, ref funcMap);
			}
			catch(Exception exception)
			{
				cLog.Warning(exception.ToString());
			}
		}

		/// <summary>
		/// The base name has no extension, so it passes through unchanged; the result is the base
		/// name, a dot, the language and ".xml".
		/// </summary>
		public static string GetLocalizationFileName(string sLanguage)
		{
			return Path.GetFileNameWithoutExtension("STFULauncher") + "." + sLanguage + ".xml";
		}
	}
}
