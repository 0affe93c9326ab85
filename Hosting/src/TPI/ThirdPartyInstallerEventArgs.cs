using System;
using System.Runtime.InteropServices;

namespace TPI
{
    /// <summary>
    /// Base class that describes the parameters for all events of an IThirdPartyInstaller object.
    /// </summary>
    [ComVisible(false)]
    public abstract class ThirdPartyInstallerEventArgs : EventArgs
    {
        /// <summary>
        /// Copied from the installer when the event is raised. There are no setters, so every
        /// started, finished and error event keeps identifying its source.
        /// </summary>
        private String m_installerName;
        private String m_installerVersion;

        /// <summary>
        /// Initializes a new instance of ThirdPartyInstallerEventArgs class.
        /// </summary>
        /// <param name="installerName">The name of the installer.</param>
        /// <param name="installerVersion">The version of the installer.</param>
        public ThirdPartyInstallerEventArgs(String installerName, String installerVersion)
        {
            m_installerName = installerName;
            m_installerVersion = installerVersion;
        }

        /// <summary>
        /// Gets the name of the installer.
        /// </summary>
        public String InstallerName
        {
            get
            {
                return m_installerName;
            }
        }

        /// <summary>
        /// Gets the version of the installer.
        /// </summary>
        public String InstallerVersion
        {
            get
            {
                return m_installerVersion;
            }
        }
    }
}
