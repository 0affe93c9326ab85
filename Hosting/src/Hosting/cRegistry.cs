/*
 * Reads and writes the game's settings under HKEY_LOCAL_MACHINE. GameInstallationRegistry first
 * picks a root key, preferring the Wow6432Node path over the plain SOFTWARE path. Every subkey of
 * that root whose Installation Path value matches cGlobals.GetParentDir(), ignoring case, counts
 * as belonging to this installation. The per-installation getters and setters rebuild that
 * candidate list on each call and act on the first suitable candidate, while the shared methods
 * use the root key itself. SetRegistryLanguage is the only method here that adds a new numbered
 * subkey. cSettings overwrites defaults from optional attribute strings and formats colors as
 * HTML.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace Hosting
{
	[ComVisibleAttribute(false)]
	public class GameInstallationRegistry
	{
		/// <summary>
		/// Every registry path in this class is relative to HKEY_LOCAL_MACHINE.
		/// </summary>
		private static readonly RegistryKey topLevel = Registry.LocalMachine;

		private const string sWin64RootKey = @"SOFTWARE\Wow6432Node";

		private const string sWin32RootKey = @"SOFTWARE";

		/// <summary>
		/// Appended to both roots; it begins with a backslash because the roots end without one.
		/// </summary>
		private const string sGameKey = @"\GamersFirst\STFU";

		/// <summary>
		/// Checked before the 32-bit path in GetRootKeyForThisOSType, so it wins when both exist.
		/// </summary>
		private const string sWin64Key = sWin64RootKey + sGameKey;

		private const string sWin32Key = sWin32RootKey + sGameKey;

		/// <summary>
		/// Value names; language, path and region are read or written on installation subkeys by
		/// the methods below, and any of these names can be passed to the generic and shared
		/// accessors.
		/// </summary>
		public const string sValueName_Installation_Language = "Installation Language";

		public const string sValueName_Installation_Path = "Installation Path";

		public const string sValueName_Installation_Initial_Patch = "Installation Initial Patch";

		public const string sValueName_Launcher_Region = "Launcher Region";

		public const string sValueName_Repair_Date = "Repair Date";

		public const string sValueName_Installation_Tag = "Tag";

		public const string sValueName_SocialPopupWasShown = "SocialPopupWasShown";

		/// <summary>
		/// Creates the plain SOFTWARE path only when neither root exists, so
		/// GetRootKeyForThisOSType finds a root afterwards; an existing Wow6432Node key stays the
		/// root.
		/// </summary>
		public static void Init()
		{
			if ((!cModifyRegistry.IsExistSubKey(GameInstallationRegistry.topLevel, sWin32Key)) && (!cModifyRegistry.IsExistSubKey(GameInstallationRegistry.topLevel, sWin64Key)))
			{
				cModifyRegistry modifyRegistery = new cModifyRegistry();
				modifyRegistery.CreateSubkey(GameInstallationRegistry.topLevel, sWin32Key);
			}
		}

		/// <summary>
		/// Returns the Wow6432Node path if it exists, else the SOFTWARE path, else an empty string
		/// after a warning. An exception from the existence check is logged and also yields an
		/// empty string, so callers must treat an empty result as having no root.
		/// </summary>
		private static String GetRootKeyForThisOSType()
		{
			string strRet;

			try
			{
				if (cModifyRegistry.IsExistSubKey(GameInstallationRegistry.topLevel, sWin64Key))
				{
					strRet = sWin64Key;
				}
				else if (cModifyRegistry.IsExistSubKey(GameInstallationRegistry.topLevel, sWin32Key))
				{
					strRet = sWin32Key;
				}
				else
				{
					string strMsg = "can't find correct registry key:" + sWin64Key + " or " + sWin32Key;
					cLog.Warning(strMsg);

					strRet = "";
				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());

				string strMsg = "can't find correct registry key:" + sWin64Key + " or " + sWin32Key;
				cLog.Warning(strMsg);

				strRet = "";
			}

			return strRet;
		}

		/// <summary>
		/// Builds the full subkey paths, in the order GetSortedListSubKeyOneStep returns them,
		/// whose Installation Path equals cGlobals.GetParentDir() ignoring case. Example: subkeys 1
		/// and 2 under ...\STFU, where only 2 holds the matching path, give ["...\STFU\2"]. Returns
		/// an empty list, not null, when the root can't be listed or nothing matches.
		/// </summary>
		private static List<String> GetRootKeyForThisGameInstallation()
		{
			cModifyRegistry modifyRegistery = new cModifyRegistry();
			String strRootKey = GameInstallationRegistry.GetRootKeyForThisOSType();

			List<String> cand_parents = new List<String>(10);

			string[] sSortedSubkeyNames = modifyRegistery.GetSortedListSubKeyOneStep(GameInstallationRegistry.topLevel, strRootKey);
			if (null == sSortedSubkeyNames)
			{
				string strMsg = "can't find correct registery key:" + GameInstallationRegistry.topLevel + " " + strRootKey;
				cLog.Warning(strMsg);
			}
			else
			{
				foreach (String next in sSortedSubkeyNames)
				{
					// Path.DirectorySeparatorChar is a backslash on Windows, the same separator
					// registry paths use.
					string strSubPath = strRootKey + Path.DirectorySeparatorChar + next;
					object oValue;
					oValue = modifyRegistery.Read(GameInstallationRegistry.topLevel, strSubPath, GameInstallationRegistry.sValueName_Installation_Path);
					if (null != oValue)
					{
						string strValue = cConvertType.Value<String>(oValue.ToString());
						if (null != strValue)
						{
							string strPath = cGlobals.GetParentDir();
							// ToUpper on both sides makes the match case-insensitive. A trailing
							// separator or another spelling of the same folder still fails to
							// match.
							if (strPath.ToUpper() == strValue.ToUpper())
							{
								cand_parents.Add(strSubPath);
							}
						}
					}
				}
			}

			return cand_parents;
		}

		/// <summary>
		/// Returns the last backslash-separated segment of the first candidate, which is the subkey
		/// name; for ...\STFU\2 that is "2". With no candidate the marker string is returned
		/// instead of null.
		/// </summary>
		public static String GetFirstInstallationEnvironment()
		{
			string strRet = "NoEnvironmentFound";

			List<String> cand = GetRootKeyForThisGameInstallation();
			if (0 < cand.Count)
			{
				string strFullPath = cand[0];

				string[] nomes = strFullPath.Split(new char[] { '\\' });
				strRet = nomes[nomes.Length - 1];
			}

			return strRet;
		}

		/// <summary>
		/// Starts from sMetaLanguage as the fallback. Returns it unchanged when no candidate holds
		/// a numeric language, when the number has no known name, or on any exception.
		/// </summary>
		public static String GetRegistryLanguage(String sMetaLanguage)
		{
			String strRet = sMetaLanguage;

			try
			{
				cLog.Write("GetRegistryLanguage");

				cModifyRegistry m_ModifyRegistry = new cModifyRegistry();

				List<String> cand_parents = GetRootKeyForThisGameInstallation();

				foreach (String next_parent in cand_parents)
				{
					object oValue;
					oValue = m_ModifyRegistry.Read(GameInstallationRegistry.topLevel, next_parent, GameInstallationRegistry.sValueName_Installation_Language);
					if (null != oValue)
					{
						string strValue = cConvertType.Value<String>(oValue.ToString());
						if (null != strValue)
						{
							string sLanguageTemp = "";
							ushort id;

							// Non-numeric values and numbers above 65535 fail TryParse, and the
							// loop moves on to the next candidate.
							if (ushort.TryParse(strValue, out id))
							{
								sLanguageTemp = cLanguageIdentifier.ConvertLanguage(id);
								// An unknown id ends the search at once, keeping the fallback,
								// rather than trying later candidates.
								if (null == sLanguageTemp)
								{
									break;
								}
								strRet = cGlobals.Capitalize(sLanguageTemp);

								break;

							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());
			}

			return strRet;
		}

		/// <summary>
		/// Stores the language as a numeric id. Updates the first candidate that already has a
		/// language value and returns that write's result; otherwise it creates a new numbered
		/// installation subkey. Returns false when the root can't be listed or an exception occurs.
		/// </summary>
		public static bool SetRegistryLanguage(String sMetaLanguage, String sLanguage)
		{
			try
			{
				cModifyRegistry modifyRegistery = new cModifyRegistry();
				List<String> cand_parents = GetRootKeyForThisGameInstallation();

				ushort id = cLanguageIdentifier.ConvertLanguage(sLanguage);
				// id is unsigned, so this only catches zero, which triggers the switch to
				// sMetaLanguage; that id may itself be zero.
				if (0 >= id)
				{
					id = cLanguageIdentifier.ConvertLanguage(sMetaLanguage);
				}

				/// modify exist parent
				foreach (String next_parent in cand_parents)
				{
					object oValue;
					oValue = modifyRegistery.Read(GameInstallationRegistry.topLevel, next_parent, GameInstallationRegistry.sValueName_Installation_Language);
					if (null != oValue)
					{
						string strValue = cConvertType.Value<String>(oValue.ToString());
						if (null != strValue)
						{
							return modifyRegistery.Write(GameInstallationRegistry.topLevel, next_parent, GameInstallationRegistry.sValueName_Installation_Language, id);
						}
					}
				}

				/// create new parent
				string strRootKey = GameInstallationRegistry.GetRootKeyForThisOSType();
				// Reached only when no candidate has a language value, including when a matching
				// candidate exists without one; such a candidate is left untouched and a new
				// subkey is added.
				string[] sSortedSubkeyNames = modifyRegistery.GetSortedListSubKeyOneStep(GameInstallationRegistry.topLevel, strRootKey);
				if (null == sSortedSubkeyNames)
				{
					string strMsg = "can't find correct registery key:" + GameInstallationRegistry.topLevel + " " + strRootKey;
					cLog.Warning(strMsg);
					return false;
				}

				// Subkey names that are not numbers in the ushort range are ignored when choosing
				// the new index.
				List<ushort> nSubkeyIndex = new List<ushort>();
				foreach (String next in sSortedSubkeyNames)
				{
					ushort nSubkeyIndexTemp;
					if (ushort.TryParse(next, out nSubkeyIndexTemp))
					{
						nSubkeyIndex.Add(nSubkeyIndexTemp);
					}
				}

				// The new index is one past the largest existing number, because the first pass of
				// the loop tests max + 1, which can't be in the list; gaps are not reused.
				// Example: subkeys 1 and 3 give 4, and no numeric subkeys give 1.
				ushort nNextSubkeyIndex = 1;
				if (0 < nSubkeyIndex.Count)
				{
					nSubkeyIndex.Sort();

					for (ushort i = 0; i < nSubkeyIndex.Count; ++i)
					{
						nNextSubkeyIndex = (ushort)(nSubkeyIndex[nSubkeyIndex.Count - 1] + i + 1);
						if (false == nSubkeyIndex.Contains(nNextSubkeyIndex))
						{
							break;
						}
					}
				}

				string strHave = strRootKey + Path.DirectorySeparatorChar + nNextSubkeyIndex;

				// Writing Installation Path next to the language makes the new subkey a candidate
				// for later lookups. Both writes run even if the first fails, and the result is
				// true only when both succeed.
				bool r1 = modifyRegistery.Write(GameInstallationRegistry.topLevel, strHave, GameInstallationRegistry.sValueName_Installation_Language, id);

				bool r2 = modifyRegistery.Write(GameInstallationRegistry.topLevel, strHave, GameInstallationRegistry.sValueName_Installation_Path, cGlobals.GetParentDir());
				return r1 && r2;
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());
			}

			return false;
		}

		/// <summary>
		/// Returns null, after a warning, when the value is absent or Region.FromString rejects it.
		/// An empty stored value is not treated as absent here and goes on to Region.FromString.
		/// </summary>
		public static Region GetRegistryRegion()
		{
			cLog.Write("GetRegistryRegion");

			string regionString = GetRegistryValue(sValueName_Launcher_Region);
			if (null == regionString)
			{
				cLog.Warning("No region in registry");
				return null;
			}

			Region region = Region.FromString(regionString);
			if (null == region)
			{
				cLog.Warning("Unrecognised region in registry: " + regionString);
				return null;
			}

			cLog.Write("Got region from registry: " + regionString);

			return region;
		}

		/// <summary>
		/// Stores region.ToString(), so that text must be a form Region.FromString accepts for
		/// GetRegistryRegion to read it back.
		/// </summary>
		public static bool SetRegistryRegion(Region region)
		{
			cLog.Write("SetRegistryRegion");

			if (null == region)
			{
				cLog.Warning("Cannot set null region");
				return false;
			}

			string regionString = region.ToString();
			if (!SetRegistryValue(sValueName_Launcher_Region, regionString))
			{
				cLog.Warning("Could not set region in registry: " + regionString);
				return false;
			}

			cLog.Write("Set region in registry: " + regionString);

			return true;
		}
		
		/// <summary>
		/// Returns the value from the first candidate that holds a non-empty one. Each value read
		/// overwrites the result, so when only empty values exist the result can be an empty
		/// string. Null means no candidate had the value or an exception occurred.
		/// </summary>
		public static string GetRegistryValue(string sValueName)
		{
			String strRet = null;
			try
			{
				cModifyRegistry m_ModifyRegistry = new cModifyRegistry();

				List<String> cand_parents = GetRootKeyForThisGameInstallation();

				/// modify exist parent
				foreach (String next_parent in cand_parents)
				{
					object oValue;
					oValue = m_ModifyRegistry.Read(GameInstallationRegistry.topLevel, next_parent, sValueName);
					if (null != oValue)
					{
						strRet = cConvertType.Value<String>(oValue.ToString());
						if ((null != strRet) && (strRet.Length > 0))
						{
							break;
						}
					}

				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());
			}

			return strRet;
		}

		/// <summary>
		/// Writes to the first candidate whose write succeeds and returns false when there is no
		/// candidate. Unlike SetRegistryLanguage it never creates an installation subkey, so a
		/// matching one must already exist.
		/// </summary>
		public static bool SetRegistryValue(string sValueName, string sValue)
		{
			bool bRet = false;
			try
			{
				cModifyRegistry m_ModifyRegistry = new cModifyRegistry();

				List<String> cand_parents = GetRootKeyForThisGameInstallation();

				/// modify exist parent
				foreach (String next_parent in cand_parents)
				{
					bRet = m_ModifyRegistry.Write(GameInstallationRegistry.topLevel, next_parent, sValueName, sValue);
					if (bRet)
					{
						break;
					}
				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());
			}

			return bRet;
		}

		/// <summary>
		/// Writes straight onto the root key shared by all installations rather than onto a
		/// candidate subkey, and returns false when there is no root.
		/// </summary>
		public static bool SetSharedRegistryValue( string valueName, string value )
		{
			bool bRet;

			try
			{
				String strKey = GameInstallationRegistry.GetRootKeyForThisOSType();
				if (string.IsNullOrEmpty(strKey))
				{
					bRet = false;
				}
				else
				{
					cModifyRegistry m_ModifyRegistry = new cModifyRegistry();
					bRet = m_ModifyRegistry.Write(GameInstallationRegistry.topLevel, strKey, valueName, value);
				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());

				bRet = false;
			}

			return bRet;
		}

		/// <summary>
		/// Reads from the root key and returns the value's ToString text. Returns null for a
		/// missing root, a missing value or an exception.
		/// </summary>
		public static string GetSharedRegistryValue( string valueName )
		{
			string strRet;

			try
			{
				String strKey = GameInstallationRegistry.GetRootKeyForThisOSType();
				if ( string.IsNullOrEmpty( strKey ) )
				{
					strRet = null;
				}
				else
				{
					cModifyRegistry m_ModifyRegistry = new cModifyRegistry();
					object oValue = m_ModifyRegistry.Read(GameInstallationRegistry.topLevel, strKey, valueName);

					strRet = (null == oValue) ? null : oValue.ToString();
				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());

				strRet = null;
			}

			return strRet;
		}

		/// <summary>
		/// Acts only on the first candidate where the value is non-empty and returns DeleteKey's
		/// result. Candidates with an empty or missing value are skipped, and false comes back when
		/// none has it.
		/// </summary>
		public static bool RemoveRegistryValue(string sValueName)
		{
			try
			{
				cModifyRegistry m_ModifyRegistry = new cModifyRegistry();

				List<String> cand_parents = GetRootKeyForThisGameInstallation();

				/// modify exist parent
				foreach (String next_parent in cand_parents)
				{
					object oValue;
					oValue = m_ModifyRegistry.Read(GameInstallationRegistry.topLevel, next_parent, sValueName);
					if (null != oValue)
					{
						string strValue = cConvertType.Value<String>(oValue.ToString());
						if ((null != strValue) && (strValue.Length > 0))
						{
							return m_ModifyRegistry.DeleteKey(GameInstallationRegistry.topLevel, next_parent, sValueName);
						}
					}

				}
			}
			catch (System.Exception ex)
			{
				cLog.Warning(ex.ToString());
			}

			return false;
		}
	}

	/// <summary>
	/// Each overload overwrites the default only when the attribute string is present; null keeps
	/// the default. A present but malformed string throws from the Parse call, because none of them
	/// catch.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class cSettings
	{
		public static void SetAttributeValue(string xmlvalue, ref int defaultvalue)
		{
			if (xmlvalue != null)
				defaultvalue = Int32.Parse(xmlvalue);
		}

		/// <summary>
		/// float.Parse uses the current culture, so the decimal separator in the string must match
		/// the machine's settings.
		/// </summary>
		public static void SetAttributeValue(string xmlvalue, ref float defaultvalue)
		{
			if (xmlvalue != null)
				defaultvalue = float.Parse(xmlvalue);
		}

		public static void SetAttributeValue(string xmlvalue, ref string defaultvalue)
		{
			if (xmlvalue != null)
				defaultvalue = xmlvalue;
		}

		/// <summary>
		/// bool.Parse accepts True or False in any letter case; anything else, including 1 or 0,
		/// throws FormatException.
		/// </summary>
		public static void SetAttributeValue(string xmlvalue, ref bool defaultvalue)
		{
			if (xmlvalue != null)
				defaultvalue = bool.Parse(xmlvalue);
		}

		/// <summary>
		/// FromHtml accepts #RRGGBB hex strings as well as color names.
		/// </summary>
		public static void SetAttributeValue(string xmlvalue, ref System.Drawing.Color defaultvalue)
		{
			if (xmlvalue != null)
				defaultvalue = System.Drawing.ColorTranslator.FromHtml(xmlvalue);
		}

		/// <summary>
		/// returns the html representation of a color.
		/// </summary>
		/// <param name="cr">color to represent</param>
		/// <returns></returns>
		public static String ColorToHex(System.Drawing.Color cr)
		{
			return System.Drawing.ColorTranslator.ToHtml(cr);
		}
	}
}
