/*
 * Carries the data for a skipped installation: the installer's name and version plus a free-text
 * reason. All three are set once by the constructor and are read through get-only properties. It
 * derives from DeploymentEventArgs like the other deployment event arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace TPIManager
{
    /// <summary>
    /// This class describes the parameters for the Deploy method.
    /// </summary>
    [ComVisible(false)]
    public class InstallationSkippedEventArgs : DeploymentEventArgs
    {
        private String m_installerName;
        private String m_installerVersion;
        private String m_reason;

        /// <summary>
        /// The strings are stored as given, with no check for null or empty values, so handlers may
        /// receive either.
        /// </summary>
        public InstallationSkippedEventArgs(String installerName, String installerVersion, String reason)
            : base()
        {
            m_installerName = installerName;
            m_installerVersion = installerVersion;
            m_reason = reason;
        }

        public String InstallerName
        {
            get
            {
                return m_installerName;
            }
        }

        public String InstallerVersion
        {
            get
            {
                return m_installerVersion;
            }
        }

        public String Reason
        {
            get
            {
                return m_reason;
            }
        }
    }
}
