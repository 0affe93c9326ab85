/*
 * Reads and writes values and subkeys under a caller-supplied base key, opening each subkey for a
 * single call and disposing it before returning. Every method catches any exception, logs its text
 * through cLog.Warning and answers false or null, so a failure looks the same to the caller as a
 * key or value that is not there.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Hosting
{
	/// <summary>
	/// Thin wrapper over Microsoft.Win32.Registry; failures are logged and answered with null or
	/// false.
	/// </summary>
	[ComVisible(false)]
	public class cModifyRegistry
	{
		public static bool IsExistSubKey(RegistryKey baseKey, string sSubKey)
		{
			try
			{
				using (RegistryKey key = baseKey.OpenSubKey(sSubKey))
				{
					// OpenSubKey gives null for a missing key, and a using statement accepts null,
					// so a missing key returns false without throwing.
					return key != null;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		public bool CreateSubkey(RegistryKey baseKey, string sSubKey)
		{
			try
			{
				using (RegistryKey key = baseKey.CreateSubKey(sSubKey))
				{
					return key != null;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}

		/// <summary>
		/// The names of the direct subkeys, sorted; null when the key is missing.
		/// </summary>
		public string[] GetSortedListSubKeyOneStep(RegistryKey baseKey, string sSubKey)
		{
			try
			{
				using (RegistryKey key = baseKey.OpenSubKey(sSubKey))
				{
					if (key == null)
						return null;
					string[] names = key.GetSubKeyNames();
					Array.Sort(names);
					return names;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return null;
		}

		public object Read(RegistryKey baseKey, string sSubKey, string sValueName)
		{
			try
			{
				using (RegistryKey key = baseKey.OpenSubKey(sSubKey))
				{
					return (key == null) ? null : key.GetValue(sValueName);
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return null;
		}

		public bool Write(RegistryKey baseKey, string sSubKey, string sValueName, object oValue)
		{
			try
			{
				using (RegistryKey key = baseKey.CreateSubKey(sSubKey))
				{
					// CreateSubKey opens an existing subkey writable or creates the whole path, so
					// this overwrites any old value; SetValue infers the value kind from oValue's
					// type.
					key.SetValue(sValueName, oValue);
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
		/// Deletes the value sValueName under sSubKey.
		/// </summary>
		public bool DeleteKey(RegistryKey baseKey, string sSubKey, string sValueName)
		{
			try
			{
				using (RegistryKey key = baseKey.OpenSubKey(sSubKey, true))
				{
					if (key == null)
						return false;
					// Passing false makes a missing value no error, so true comes back whenever
					// the key opened, whether or not a value was deleted.
					key.DeleteValue(sValueName, false);
					return true;
				}
			}
			catch (Exception e)
			{
				cLog.Warning(e.ToString());
			}
			return false;
		}
	}
}
