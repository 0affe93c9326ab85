/*
 * Holds launcher settings in static fields. LoadEnvironment, Load and LoadLanguageMappingTable
 * fill them from XML attributes, and SaveEnvironment and Save write them back. Environment
 * settings and general settings use separate load/save pairs, and each save method rewrites its
 * whole file. NotesURL rebuilds its address on every read, filling the {language}, {cid} and {fl}
 * placeholders from the chosen language, the language mapping table and two registry values.
 * tLanguagePair keeps the chosen language, its numeric code and its file extension.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;

namespace Hosting
{
	class cPatcherSettings : cSettings
	{
		private static string m_sPatchURL = "";
		private static string m_sNotesURL = "";

		public static string PatchURL
		{
			get { return m_sPatchURL; }
			set { m_sPatchURL = value; }
		}

		private const string m_sLanguageTemplate = "{language}";
		private const string m_sParameterString = "?cid={cid}&fl={fl}";
		private const string m_sCIDTemplate = "{cid}";
		private const string m_sFirstLaunchTemplate = "{fl}";
		public static string NotesURL
		{
			get
			{
				// The query template is appended before substitution, so placeholders in the base
				// URL and in the query are replaced alike.
				var url = m_sNotesURL + m_sParameterString;
				try
				{
					var sLang = cPatcherSettings.Language;
					cLanguageIdentifier.etPrimeLang _lang;
					string sLangCode;
					// The language name becomes an enum name by prefixing: "english " is tried as
					// LANG_ENGLISH. Names with no matching enum skip the mapping lookup.
					if (cConvertType.TryParseEnum<cLanguageIdentifier.etPrimeLang>("LANG_" + sLang.ToString().ToUpper().Trim(), out _lang))
					{
						sLangCode = "";
						if (m_dicLanguageMappingTable.TryGetValue(_lang, out sLangCode))
						{
							// If this branch is skipped or throws, {language} survives until the
							// en-US fallback that runs after the catch.
							url = url.Replace(m_sLanguageTemplate, sLangCode);
						}
					}
				}
				catch (Exception e)
				{
					cLog.Warning(e.ToString());
				}

				// If language-specific is not supported, use English
				url = url.Replace(m_sLanguageTemplate, "en-US");

				// Registry lookup for cid
				var cid = "unknown";
				// Registry lookup for first-launch
				var firstLaunch = "1";
				// Registry tags
				string value = "";
				value = GameInstallationRegistry.GetRegistryValue("Tag");
				if (value != null)
				{
					// The tag is URL-encoded because it goes into the query string. With no Tag
					// value, cid stays "unknown".
					cid = HttpUtility.UrlEncode(value);
				}

				// This is the value FacebookPopup writes. Only an exact "True" sets fl to 0; a
				// missing value or "False" reports a first launch.
				value = GameInstallationRegistry.GetRegistryValue("SocialPopupWasShown");
				if (value != null)
				{
					if (value == bool.TrueString)
					{
						firstLaunch = "0";
					}
				}

				// Example: with no language mapping, Tag "a b" and no popup record, the query
				// becomes ?cid=a+b&fl=1 and {language} becomes en-US.
				url = url.Replace(m_sCIDTemplate, cid);
				url = url.Replace(m_sFirstLaunchTemplate, firstLaunch);

				return url;
			}
			set
			{
				// The setter stores the raw template. The getter's substitutions never write back,
				// so every read starts from this template again.
				m_sNotesURL = value;
			}
		}

		/// <summary>
		/// The getter returns a struct copy, but Set still takes effect everywhere because
		/// tLanguagePair keeps its data in static fields.
		/// </summary>
		private static tLanguagePair m_Language = new tLanguagePair();
		public static tLanguagePair Language
		{
			get { return m_Language; }
		}

		public static bool m_bRegionSelectionEnabled = true;
		public static Region CurrentRegion { get; set; }

		public static string m_sCrashReportURL = "";
		public static string m_sCrashReportReporter = "";
		public static bool m_bLogReportEnabled = false;
		public static string m_sLogReportURL = "";
		public static string m_sLogReportReporter = "";
		public static string m_sClientSettings = "Binaries\\client.config";
		public static int m_nHttpTimeout = 100000;
		public static int m_nHttpReadWriteTimeout = 300000;
		public static bool m_bHttpKeepAlive = true;
		public static int m_nHttpMaxAttempts = 100;
		public static bool m_bCheckDownloadedFiles = true;

		/// <summary>
		/// Reads attributes of the reader's current element only; SaveEnvironment writes these same
		/// names on an EnvironmentSettings element.
		/// </summary>
		internal static void LoadEnvironment(XmlReader reader)
		{
			SetAttributeValue(reader.GetAttribute("PatchURL"), ref m_sPatchURL);
			SetAttributeValue(reader.GetAttribute("NotesURL"), ref m_sNotesURL);
			SetAttributeValue(reader.GetAttribute("CrashReportURL"), ref m_sCrashReportURL);
			SetAttributeValue(reader.GetAttribute("CrashReportReporter"), ref m_sCrashReportReporter);
			SetAttributeValue(reader.GetAttribute("LogReportEnabled"), ref m_bLogReportEnabled);
			SetAttributeValue(reader.GetAttribute("LogReportURL"), ref m_sLogReportURL);
			SetAttributeValue(reader.GetAttribute("LogReportReporter"), ref m_sLogReportReporter);
			SetAttributeValue(reader.GetAttribute("RegionSelectionEnabled"), ref m_bRegionSelectionEnabled);
		}

		/// <summary>
		/// Counterpart of Save: reads the attribute names that Save writes on its Settings element.
		/// </summary>
		internal static void Load(XmlReader reader)
		{
			SetAttributeValue(reader.GetAttribute("ClientSettings"), ref m_sClientSettings);
			SetAttributeValue(reader.GetAttribute("HttpTimeout"), ref m_nHttpTimeout);
			SetAttributeValue(reader.GetAttribute("HttpReadWriteTimeout"), ref m_nHttpReadWriteTimeout);
			SetAttributeValue(reader.GetAttribute("HttpKeepAlive"), ref m_bHttpKeepAlive);
			SetAttributeValue(reader.GetAttribute("HttpMaxAttempts"), ref m_nHttpMaxAttempts);
			SetAttributeValue(reader.GetAttribute("CheckDownloadedFiles"), ref m_bCheckDownloadedFiles);
		}

		/// <summary>
		/// Keyed by language category, so when several ISO codes convert to one category, only the
		/// last one read is kept.
		/// </summary>
		private static Dictionary<cLanguageIdentifier.etPrimeLang, string> m_dicLanguageMappingTable = new Dictionary<cLanguageIdentifier.etPrimeLang, string>(10);
		internal static void LoadLanguageMappingTable(XmlReader reader)
		{
			try
			{
				// Attribute names are ignored here. Each value is treated as an ISO code and
				// converted to a category, so the names written by SaveLanguageMappingTable serve
				// only as labels.
				for (int i = 0; i < reader.AttributeCount; i++)
				{
					var sLangCode = reader.GetAttribute(i);
					cLanguageIdentifier.etPrimeLangISO langIso = cLanguageIdentifier.etPrimeLangISO._User_default_locale_language;
					if (cLanguageIdentifier.Convert(sLangCode, out langIso))
					{
						cLanguageIdentifier.etPrimeLang langCategory = cLanguageIdentifier.etPrimeLang.LANG_USER_DEFAULT;
						if (cLanguageIdentifier.Convert(langIso, out langCategory))
						{
							m_dicLanguageMappingTable[langCategory] = sLangCode;
							continue;
						}
					}
					// Reached when either conversion fails; that attribute is skipped and the loop
					// goes on.
					cLog.Warning("Failed to Load " + reader.Name + ":" + sLangCode);
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}

		public const string m_sMetaLanguage = "English";
		public const string m_sMetaRootLanguageFolder = "Localization";
		/// <summary>
		/// All three fields are static, so every tLanguagePair value reads and writes the same
		/// language, code and extension. The defaults are the English settings.
		/// </summary>
		public struct tLanguagePair
		{
			private static string sLanguage = "ENGLISH";
			private static ushort nNationalLanguageSupport = 1033;
			private static string sExtension = "INT";

			public void Set( string sL )
			{
				try
				{
					sLanguage = sL;
					nNationalLanguageSupport = cLanguageIdentifier.ConvertLanguage( sLanguage );
					// A code of zero is only logged; it is kept, and the extension is still
					// updated.
					if (0 >= nNationalLanguageSupport)
					{
						cLog.Warning("Can't convert to NationalLanguageSupport type:" + sL);
					}
					sExtension = cLanguageIdentifier.ConvertLanguageToExtension( sLanguage );
				}
				catch (Exception e)
				{
					// If a conversion throws, sLanguage already holds the new name, while the code
					// or extension may keep their old values.
					cLog.Warning("Convert Exception on NationalLanguageSupport:" + e.Message);
				}
			}
			public override string ToString()
			{
				return sLanguage;
			}
			public uint ToInt()
			{
				return nNationalLanguageSupport;
			}
			public string ToExtension()
			{
				return sExtension;
			}
		}

		internal static bool SaveEnvironment(string sFilename)
		{
			try
			{
				XmlWriterSettings xmlwritersettings = new XmlWriterSettings();
				xmlwritersettings.NewLineOnAttributes = true;
				xmlwritersettings.Indent = true;

				using (XmlWriter xmlwriter = XmlWriter.Create(sFilename, xmlwritersettings))
				{
					xmlwriter.WriteStartDocument();
					// Overwrites sFilename with a document holding only the Launcher root and its
					// EnvironmentSettings element.
					xmlwriter.WriteStartElement("Launcher");

					xmlwriter.WriteStartElement("EnvironmentSettings");				
					xmlwriter.WriteAttributeString("PatchURL", m_sPatchURL);
					xmlwriter.WriteAttributeString("NotesURL", m_sNotesURL);					
					xmlwriter.WriteAttributeString("CrashReportURL", m_sCrashReportURL);
					xmlwriter.WriteAttributeString("CrashReportReporter", m_sCrashReportReporter);					
					// Booleans are written as True/False through ToString.
					xmlwriter.WriteAttributeString("LogReportEnabled", m_bLogReportEnabled.ToString());
					xmlwriter.WriteAttributeString("LogReportURL", m_sLogReportURL);					
					xmlwriter.WriteAttributeString("LogReportReporter", m_sLogReportReporter);					
					xmlwriter.WriteAttributeString("RegionSelectionEnabled", m_bRegionSelectionEnabled.ToString());
					xmlwriter.WriteEndElement();

					xmlwriter.WriteEndElement();
					xmlwriter.WriteEndDocument();
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
				return false;
			}

			return true;
		}

		internal static bool Save(string sFilename)
		{
			try
			{
				XmlWriterSettings xmlwritersettings = new XmlWriterSettings();
				xmlwritersettings.NewLineOnAttributes = true;
				xmlwritersettings.Indent = true;

				using (XmlWriter xmlwriter = XmlWriter.Create(sFilename, xmlwritersettings))
				{
					xmlwriter.WriteStartDocument();
					xmlwriter.WriteStartElement("Launcher");

					xmlwriter.WriteStartElement("Settings");
					xmlwriter.WriteAttributeString("ClientSettings", m_sClientSettings);
					xmlwriter.WriteAttributeString("HttpTimeout", m_nHttpTimeout.ToString());
					xmlwriter.WriteAttributeString("HttpReadWriteTimeout", m_nHttpReadWriteTimeout.ToString());
					xmlwriter.WriteAttributeString("HttpKeepAlive", m_bHttpKeepAlive.ToString());
					xmlwriter.WriteAttributeString("HttpMaxAttempts", m_nHttpMaxAttempts.ToString());
					xmlwriter.WriteAttributeString("CheckDownloadedFiles", m_bCheckDownloadedFiles.ToString());
					xmlwriter.WriteEndElement();

					// The mapping table is written inside Launcher as a sibling of Settings. Its
					// own failures are logged without making Save return false.
					SaveLanguageMappingTable(xmlwriter);

					xmlwriter.WriteEndElement();
					xmlwriter.WriteEndDocument();
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
				return false;
			}

			return true;
		}
		static private void SaveLanguageMappingTable(XmlWriter xmlwriter)
		{
			try
			{
				xmlwriter.WriteStartElement("LanguageMappingTable");
				foreach(KeyValuePair<cLanguageIdentifier.etPrimeLang, string> entry in m_dicLanguageMappingTable)
				{
					// The LANG_ prefix is stripped, so LANG_ENGLISH is written as attribute
					// ENGLISH with the ISO code as its value.
					xmlwriter.WriteAttributeString(entry.Key.ToString().Replace("LANG_", ""), entry.Value);
				}
				xmlwriter.WriteEndElement();
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}
	}
}
