/*
 * Queries WMI through System.Management, one class per nested subclass: each subclass only
 * supplies the class name, and the shared base runs "SELECT * FROM" that name and collects
 * PropertyData from every instance returned. Print turns each property into "Class.Property:
 * value" for the caller's delegate, while GetWMI called directly lets query errors reach the
 * caller.
 */
using System;
using System.Collections;
using System.Management;
using System.Runtime.InteropServices;

namespace Hosting
{
	/// <summary>
	/// Reads one WMI class each through System.Management. Print never throws: a failed query is
	/// logged as a warning.
	/// </summary>
	[ComVisible(false)]
	public static class cOSInfoWMI
	{
		public abstract class IWin32
		{
			public delegate void PrintDelegate(string sMessage);

			protected abstract string ClassName { get; }

			/// <summary>
			/// The values of the named properties of every instance; all of them when names is null.
			/// </summary>
			public ArrayList GetWMI(ArrayList names)
			{
				// The list is flat: the properties of several instances follow one another with
				// nothing marking where one instance ends, so a name can appear once per instance.
				ArrayList list = new ArrayList();
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + ClassName))
				{
					foreach (ManagementBaseObject obj in searcher.Get())
					{
						foreach (PropertyData data in obj.Properties)
						{
							// ArrayList.Contains compares with Equals, so names must hold strings
							// spelled and cased exactly as WMI's property names.
							if (names == null || names.Contains(data.Name))
								list.Add(data);
						}
					}
				}
				return list;
			}

			public void Print(PrintDelegate _Print)
			{
				try
				{
					foreach (PropertyData data in GetWMI(null))
					{
						// Null-valued properties are skipped; an exception thrown by the delegate
						// also lands in the catch below and ends the rest of the output.
						if (data.Value != null)
							_Print(ClassName + "." + data.Name + ": " + data.Value);
					}
				}
				catch (Exception e)
				{
					cLog.Warning(ClassName + ": " + e.Message);
				}
			}
		}

		public class Win32_OperatingSystem : IWin32 { protected override string ClassName { get { return "Win32_OperatingSystem"; } } }
		public class Win32_Processor : IWin32 { protected override string ClassName { get { return "Win32_Processor"; } } }
		public class Win32_ComputerSystem : IWin32 { protected override string ClassName { get { return "Win32_ComputerSystem"; } } }
		public class Win32_NetworkAdapterConfiguration : IWin32 { protected override string ClassName { get { return "Win32_NetworkAdapterConfiguration"; } } }
		public class Win32_LogicalDisk : IWin32 { protected override string ClassName { get { return "Win32_LogicalDisk"; } } }
		public class Win32_VideoController : IWin32 { protected override string ClassName { get { return "Win32_VideoController"; } } }
		public class Win32_SoundDevice : IWin32 { protected override string ClassName { get { return "Win32_SoundDevice"; } } }
	}
}
