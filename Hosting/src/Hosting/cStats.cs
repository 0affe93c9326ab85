/*
 * Collects patch statistics for three patcher runs, Launcher, Client and Background, each a
 * cPatcherStats holding two enum-keyed dictionaries of values kept as strings. CreatePatcherStats
 * must run first to register the three entries by enum name, which GetStats then looks up, while
 * callers feed counts and times through Accumulate. Print derives the average speed, writes every
 * run as tab-aligned log lines and then as one XML document, and may send a single log report.
 * Both outputs go through the nested generic IDictionary helper, which in XML mode writes to the
 * shared static m_xmlWriter that WriteXML opens.
 */
using System;
using System.Xml;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Hosting
{
	[ComVisible(false)]
	public static class cStats
	{
		/// <summary>
		/// etOverall starts at 100 so its integer values never match the etHttp values 0 to 4 that
		/// the key-value Print switch tests.
		/// </summary>
		const int nDefault_etOverallType = 100;
		const int nDefault_etHttp = 200;
		public enum etOutput
		{
			NORMAL = 0,
			XML
		}
		public enum etStatus
		{
			Launcher = 0,
			Client,
			Background
		}
		public enum etOverall
		{
			PATCH_SUCCESS = nDefault_etOverallType,
			FILE_REQUIRED_PATCH,
			FILE_PATCHED,
		}
		public enum etHttp
		{
			SPEND_TIME = 0,
			DOWNLOAD_SIZE,
			DOWNLOAD_FILE_COUNT,
			AVERAGE_DOWNLOAD,
			TIME_OUTS_COUNT
		}

		public class cPatcherStats
		{
			public Dictionary<etOverall, string> m_dicOverall = new Dictionary<etOverall, string>();
			public Dictionary<etHttp, string> m_dicHTTP = new Dictionary<etHttp, string>();
			
			/// <summary>
			/// AVERAGE_DOWNLOAD is not seeded here; CalculateBeforePrint adds it, so it only exists
			/// once that has run.
			/// </summary>
			public cPatcherStats()
			{
				IDictionary<etOverall, string>.Update(etOverall.PATCH_SUCCESS, "FALSE", ref m_dicOverall);
				IDictionary<etOverall, string>.Update(etOverall.FILE_REQUIRED_PATCH, "0", ref m_dicOverall);
				IDictionary<etOverall, string>.Update(etOverall.FILE_PATCHED, "0", ref m_dicOverall);

				IDictionary<etHttp, string>.Update(etHttp.SPEND_TIME, "0", ref m_dicHTTP);
				IDictionary<etHttp, string>.Update(etHttp.DOWNLOAD_SIZE, "0", ref m_dicHTTP);
				IDictionary<etHttp, string>.Update(etHttp.DOWNLOAD_FILE_COUNT, "0", ref m_dicHTTP);
				IDictionary<etHttp, string>.Update(etHttp.TIME_OUTS_COUNT, "0", ref m_dicHTTP);
			}

			/// <summary>
			/// A FILE_PATCHED count above zero means there is something to report; "0" or text that
			/// does not parse leaves the count at 0 and gives false.
			/// </summary>
			public bool IsReport()
			{
				uint nFilePatched = 0;
				uint.TryParse(m_dicOverall[etOverall.FILE_PATCHED], out nFilePatched);
				if (0 >= nFilePatched)
				{
					return false;
				}
				return true;
			}

			public bool IsPatchFail()
			{
				return !(IsPatchSuccess());
			}

			/// <summary>
			/// bool.TryParse ignores case, so "TRUE" or "true" succeed, while the seeded "FALSE" or
			/// unparsable text give false.
			/// </summary>
			private bool IsPatchSuccess()
			{
				bool bSuccess = false;
				bool.TryParse(m_dicOverall[etOverall.PATCH_SUCCESS], out bSuccess);
				return bSuccess;
			}

			public void Print(etOutput outType)
			{
				IDictionary<etOverall, string>.Print(ref m_dicOverall, outType);
				IDictionary<etHttp, string>.Print(ref m_dicHTTP, outType);
			}
			/// <summary>
			/// Average is size divided by total seconds, e.g. size 1000000 over 4 seconds stores
			/// 250000; a zero size or zero time stores "0" instead of Infinity or NaN.
			/// </summary>
			public void CalculateBeforePrint()
			{
				if (0 == cConvertType.Value<long>(m_dicHTTP[etHttp.DOWNLOAD_SIZE]) || 0.0 == cConvertType.Value<TimeSpan>(m_dicHTTP[etHttp.SPEND_TIME]).TotalSeconds)
				{
					m_dicHTTP[etHttp.AVERAGE_DOWNLOAD] = "0";
					return;
				}
				m_dicHTTP[etHttp.AVERAGE_DOWNLOAD] = ((double)(cConvertType.Value<long>(m_dicHTTP[etHttp.DOWNLOAD_SIZE]) / cConvertType.Value<TimeSpan>(m_dicHTTP[etHttp.SPEND_TIME]).TotalSeconds)).ToString();
			}
			/// <summary>
			/// nData is a plain count for the size, file and timeout keys but a tick count for
			/// SPEND_TIME, where 10000000 ticks make one second.
			/// </summary>
			public void Accumulate(etHttp type, long nData)
			{
				switch (type)
				{
					case etHttp.SPEND_TIME:
						string sTime = "";
						// A missing key starts from nData alone.
						if (!m_dicHTTP.TryGetValue(type, out sTime))
						{
							m_dicHTTP[type] = new TimeSpan(nData).ToString();
							return;
						}
						// Adds to the stored time converted back to a TimeSpan, e.g. one second
						// plus 5000000 ticks is stored as "00:00:01.5000000".
						m_dicHTTP[type] = (cConvertType.Value<TimeSpan>(m_dicHTTP[type]) + new TimeSpan(nData)).ToString();
						break;
					case etHttp.DOWNLOAD_SIZE:
					case etHttp.DOWNLOAD_FILE_COUNT:
					case etHttp.TIME_OUTS_COUNT:
						string sNumber = "";
						if (!m_dicHTTP.TryGetValue(type, out sNumber))
						{
							m_dicHTTP[type] = nData.ToString();
							return;
						}
						m_dicHTTP[type] = (cConvertType.Value<long>(m_dicHTTP[type]) + nData).ToString();
						break;
					// AVERAGE_DOWNLOAD is derived rather than accumulated, so it is ignored here.
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Patcher's Stats for each of launcher, client, background
		/// </summary>
		static Dictionary<string, cPatcherStats> m_PatcherStats = new Dictionary<string, cPatcherStats>();

		/// <summary>
		/// Management Stats
		/// </summary>
		public static void CreatePatcherStats()
		{
			try
			{
				// Clearing first lets this run again to reset all three runs; without it Add would
				// throw on the existing keys.
				if (0 < m_PatcherStats.Count)
				{
					m_PatcherStats.Clear();
				}
				m_PatcherStats.Add(etStatus.Launcher.ToString(), new cPatcherStats());
				m_PatcherStats.Add(etStatus.Client.ToString(), new cPatcherStats());
				m_PatcherStats.Add(etStatus.Background.ToString(), new cPatcherStats());
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}
		/// <summary>
		/// Keys are the etStatus names, so the status string goes through the enum before the
		/// lookup; an unregistered entry throws KeyNotFoundException.
		/// </summary>
		public static cPatcherStats GetStats(string strStatus)
		{
			etStatus eStatus;
			cConvertType.TryParseEnum<etStatus>(strStatus, out eStatus);
			return m_PatcherStats[eStatus.ToString()];
		}

		static bool m_bHasSentLogReport = false;
		public static bool HasSentLogReport
		{
			get { return m_bHasSentLogReport; }
		}
		public static void Print()
		{
			try
			{
				try
				{
					// Averages must be derived before either the log lines or the XML are written.
					GetStats(etStatus.Launcher.ToString()).CalculateBeforePrint();
					GetStats(etStatus.Client.ToString()).CalculateBeforePrint();
					GetStats(etStatus.Background.ToString()).CalculateBeforePrint();
					cLog.Write("[STATS] " + string.Format("{0,-25}\t{1,-25}\t{2,-25}", cGlobals.GetAssembly().Name, cGlobals.GetAssembly().Version, cGlobals.GetAssemblyFileVersion()));
					cLog.Write("[STATS] " + string.Format("{0,-25}", "\t ==LAUNCHER PATCH=="));
					GetStats(etStatus.Launcher.ToString()).Print(etOutput.NORMAL);
					cLog.LineSpace(2);
					cLog.Write("[STATS] " + string.Format("{0,-25}", "\t ==CLIENT PATCH=="));
					GetStats(etStatus.Client.ToString()).Print(etOutput.NORMAL);
					cLog.LineSpace(2);
					cLog.Write("[STATS] " + string.Format("{0,-25}", "\t ==BACKGROUND PATCH=="));
					GetStats(etStatus.Background.ToString()).Print(etOutput.NORMAL);
					WriteXML();
				}
				catch (Exception e)
				{
					cLog.Warning(e.ToString());
				}
				
				// The report goes out at most once while the static flag stays set, and only when
				// reporting is enabled, the launcher status is not "restart_start" and at least
				// one run patched a file.
				if (!("restart_start" == Program.LauncherStatus) && cPatcherSettings.m_bLogReportEnabled && IsReport() && !m_bHasSentLogReport)
				{
					// Any single run failing marks the whole report as failed.
					if (IsPatchFail())
					{
						cLog.ReportLog("Launcher log report", string.Format("{0}, {1} {2}", "Failed", "Application", cGlobals.eApplicationState.ToString()));
					}
					else
					{
						cLog.ReportLog("Launcher log report", string.Format("{0}, {1} {2}", "Success", "Application", cGlobals.eApplicationState.ToString()));
					}
					m_bHasSentLogReport = true;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}

		public static bool IsReport()
		{
			if (GetStats(etStatus.Launcher.ToString()).IsReport()
				|| GetStats(etStatus.Client.ToString()).IsReport()
				|| GetStats(etStatus.Background.ToString()).IsReport()
				)
			{
				return true;
			}
			return false;
		}
		public static bool IsPatchFail()
		{
			if (GetStats(etStatus.Launcher.ToString()).IsPatchFail()
				|| GetStats(etStatus.Client.ToString()).IsPatchFail()
				|| GetStats(etStatus.Background.ToString()).IsPatchFail()
				)
			{
				return true;
			}
			return false;
		}

		public const short nSkipReportByPatchSecond = 2;
		/// <summary>
		/// Shared with the IDictionary helper's XML printing, which writes through it only while
		/// WriteXML's using block has it open.
		/// </summary>
		public static XmlWriter m_xmlWriter;
		public static void WriteXML()
		{
			try
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.NewLineOnAttributes = true;
				settings.Indent = true;
				settings.NewLineOnAttributes = true;
				settings.Encoding = Encoding.UTF8;
				// With no log output stream, no XML is written.
				if (null != cLog.Out)
				{
					using (m_xmlWriter = XmlWriter.Create(cLog.Out, settings))
					{
						m_xmlWriter.WriteStartDocument();
						m_xmlWriter.WriteStartElement("STATS");
						m_xmlWriter.WriteAttributeString("Assembly", cGlobals.GetAssembly().Name);
						m_xmlWriter.WriteAttributeString("Version", cGlobals.GetAssembly().Version.ToString());
						m_xmlWriter.WriteAttributeString("FileVersion", cGlobals.GetAssemblyFileVersion());
						m_xmlWriter.WriteStartElement("Patch", "Launcher");
						GetStats(etStatus.Launcher.ToString()).Print(etOutput.XML);
						m_xmlWriter.WriteEndElement();
						m_xmlWriter.WriteStartElement("Patch", "Client");
						GetStats(etStatus.Client.ToString()).Print(etOutput.XML);
						m_xmlWriter.WriteEndElement();
						m_xmlWriter.WriteStartElement("Patch", "Background");
						GetStats(etStatus.Background.ToString()).Print(etOutput.XML);
						m_xmlWriter.WriteEndElement();
						m_xmlWriter.WriteEndElement();
						m_xmlWriter.WriteEndDocument();
					}
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
		}
		/// <summary>
		/// Static helper nested in cStats; inside cStats its name hides the
		/// System.Collections.Generic interface of the same name.
		/// </summary>
		public static class IDictionary<L, R>
		{
			public static void Update(L l, R r, ref Dictionary<L, R> dic)
			{
				dic[l] = r;
			}
			/// <summary>
			/// Caption is the key enum's type name, e.g. "[STATS] etOverall" as a log line or a
			/// bare "etOverall" element name in XML.
			/// </summary>
			public static void Print(ref Dictionary<L, R> dic, etOutput outType)
			{
				try
				{
					string sCaption = "[STATS] " + typeof(L).UnderlyingSystemType.Name;
					if (etOutput.XML == outType)
					{
						sCaption = typeof(L).UnderlyingSystemType.Name;
					}
					Print(sCaption, ref dic, outType);
				}
				catch (Exception e)
				{
					cLog.Warning(e.ToString());
				}
			}
			public static void Print(string str, ref Dictionary<L, R> dic, etOutput outType)
			{
				try
				{
					// An empty dictionary writes nothing, not even its caption or element.
					if (0 < dic.Count)
					{
						if (etOutput.XML == outType)
						{
							m_xmlWriter.WriteStartElement(str);
						}
						else
						{
							cLog.LineSpace(1);
							cLog.Write(str);
						}

						List<L> lstKey = new List<L>(dic.Keys);
						// Enum keys sort by underlying value, so etHttp prints SPEND_TIME through
						// TIME_OUTS_COUNT in declaration order.
						lstKey.Sort();
						foreach (L l in lstKey)
						{
							R r = dic[l];
							Print(new KeyValuePair<L, R>(l, r), outType);
						}
						if (etOutput.XML == outType)
						{
							m_xmlWriter.WriteEndElement();
						}
					}
				}
				catch (Exception e)
				{
					cLog.Warning(e.ToString());
				}
			}
			
			public static void Print(KeyValuePair<L, R> kv, etOutput outType)
			{
				try
				{
					// Only the key's integer value is compared, so etOverall keys at 100 and up,
					// as well as DOWNLOAD_FILE_COUNT and TIME_OUTS_COUNT, fall through to plain
					// output.
					if (kv.Key is System.Enum)
					{
						switch (System.Convert.ToInt32(kv.Key))
						{
							case (int)cStats.etHttp.SPEND_TIME:
								WriteFormatToTimeSpan(kv, 0, outType);
								return;
							case (int)cStats.etHttp.DOWNLOAD_SIZE:
								WriteFormatToSize(kv, 0, outType);
								return;
							case (int)cStats.etHttp.AVERAGE_DOWNLOAD:
								WriteFormatToSpeed(kv, 0, outType);
								return;
							default:
								break;
						}
					}
					if (etOutput.XML == outType)
					{
						m_xmlWriter.WriteAttributeString(kv.Key.ToString(), kv.Value.ToString());
						return;
					}
					// Log lines pad the key to 25 characters and separate the value with a tab.
					cLog.Write("[STATS] " + string.Format("{0,-25}\t{1}", kv.Key.ToString(), kv.Value.ToString()));
				}
				catch (Exception e)
				{
					cLog.Warning(e.ToString());
				}
			}

			/// <summary>
			/// Unparsable text leaves TimeSpan.Zero; the size and speed writers below fall back to
			/// 0 the same way.
			/// </summary>
			static void WriteFormatToTimeSpan(KeyValuePair<L, R> kv, int nIndent, etOutput outType)
			{
				System.TimeSpan timeSpan;
				System.TimeSpan.TryParse(kv.Value.ToString(), out timeSpan);
				if (etOutput.XML == outType)
				{
					m_xmlWriter.WriteAttributeString(kv.Key.ToString(), timeSpan.ToString());
					return;
				}
				cLog.Write("[STATS] " + string.Format("{0}{1,-25}\t{2}", IndentTab(nIndent), kv.Key.ToString(), cGlobals.FormatTimeValue(timeSpan)));
			}
			static void WriteFormatToSize(KeyValuePair<L, R> kv, int nIndent, etOutput outType)
			{
				double doubleSize;
				double.TryParse(kv.Value.ToString(), out doubleSize);
				// XML keeps the raw number, while the log line uses cGlobals formatting.
				if (etOutput.XML == outType)
				{
					m_xmlWriter.WriteAttributeString(kv.Key.ToString(), doubleSize.ToString());
					return;
				}
				cLog.Write("[STATS] " + string.Format("{0}{1,-25}\t{2}", IndentTab(nIndent), kv.Key.ToString(), cGlobals.FormatSizeValue(doubleSize)));
			}
			static void WriteFormatToSpeed(KeyValuePair<L, R> kv, int nIndent, etOutput outType)
			{
				double doubleSize;
				double.TryParse(kv.Value.ToString(), out doubleSize);
				if (etOutput.XML == outType)
				{
					m_xmlWriter.WriteAttributeString(kv.Key.ToString(), doubleSize.ToString());
					return;
				}
				cLog.Write("[STATS] " + string.Format("{0}{1,-25}\t{2}", IndentTab(nIndent), kv.Key.ToString(), cGlobals.FormatSpeedValue(doubleSize)));
			}

			/// <summary>
			/// Builds one tab per level, e.g. 2 gives two tabs; every call here passes 0, giving an
			/// empty prefix.
			/// </summary>
			static string IndentTab(int nIndent)
			{
				string sTabIndent = "";
				for (int n = 0; n < nIndent; n++)
				{
					sTabIndent += "\t";
				}
				return sTabIndent;
			}
		}
	}
}
