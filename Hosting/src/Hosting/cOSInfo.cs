/*
 * Reports operating system and machine facts read straight from System.Environment on every call,
 * with nothing cached.
 */
using System;
using System.Runtime.InteropServices;

namespace Hosting
{
	public enum eProcessorArchitecture
	{
		UNKNOWN = 0,
		INTEL_32BIT,
		AMD_64BIT,
	}

	/// <summary>
	/// Operating system facts from System.Environment.
	/// </summary>
	[ComVisible(false)]
	public static class cOSInfo
	{
		public static int OSMajorVersion
		{
			get { return Environment.OSVersion.Version.Major; }
		}

		public static string OSVersion
		{
			get { return Environment.OSVersion.Version.ToString(); }
		}

		public static string GetOSName()
		{
			return Environment.OSVersion.VersionString;
		}

		public static string GetOSProductType()
		{
			return Environment.OSVersion.Platform.ToString();
		}

		public static string GetOSServicePack()
		{
			return Environment.OSVersion.ServicePack;
		}

		public static eProcessorArchitecture GetProcessArchitectureEnum()
		{
			// Only the operating system's bitness decides this, not the process's or the
			// processor's: any 64-bit Windows reports AMD_64BIT and any other INTEL_32BIT, so
			// UNKNOWN is never returned.
			return Environment.Is64BitOperatingSystem ? eProcessorArchitecture.AMD_64BIT : eProcessorArchitecture.INTEL_32BIT;
		}

		public static string GetProcessArchitecture()
		{
			return GetProcessArchitectureEnum().ToString();
		}

		public static int GetNumerOfProcessors()
		{
			return Environment.ProcessorCount;
		}
	}
}
