/*
 * Keeps a static, in-memory reboot flag plus the installer name and version passed to the last
 * SetInfo call; once SetInfo sets the flag, nothing here clears it.
 */
namespace Hosting
{
	class cReboot
	{
		private class cInfo
		{
			public bool m_bHasReboot = false;

			public string m_strLastInstallerName = "";

			public string m_strLastInstallerVersion = "";
		}

		static private cInfo m_Info = new cInfo();

		public static void SetInfo(string installerName, string installerVersion)
		{
			m_Info.m_bHasReboot = true;
			m_Info.m_strLastInstallerName = installerName;
			m_Info.m_strLastInstallerVersion = installerVersion;
		}

		/// <summary>
		/// Both outputs are empty strings until SetInfo has run.
		/// </summary>
		public static void GetInfo(out string installerName, out string installerVersion)
		{
			installerName = m_Info.m_strLastInstallerName;
			installerVersion = m_Info.m_strLastInstallerVersion;
		}

		public static bool HasReboot()
		{
			return m_Info.m_bHasReboot;
		}
	}
}
