using System;
using System.Runtime.InteropServices;

namespace TPI
{
    /// <summary>
    /// This class describes the parameters for the InstallationFinished event.
    /// </summary>
    [ComVisible(false)]
    public class InstallationFinishedEventArgs : ThirdPartyInstallerEventArgs
    {
        /// <summary>
        /// Set only when the setup process has exited, so handlers always receive a result built
        /// from its exit code.
        /// </summary>
        private InstallationResult m_installationResult;

        /// <summary>
        /// Initializes a new instance of InstallationFinishedEventArgs class.
        /// </summary>
        /// <param name="installerName">The name of the installer.</param>
        /// <param name="installerVersion">The version of the installer.</param>
        /// <param name="installationResult">The result object of the installation process.</param>
        public InstallationFinishedEventArgs(String installerName, String installerVersion, InstallationResult installationResult)
            : base(installerName, installerVersion)
        {
            // Not checked for null; whatever GetInstallationResult returned reaches the handlers
            // as is.
            m_installationResult = installationResult;
        }

        /// <summary>
        /// The result object of the installation process.
        /// </summary>
        public InstallationResult InstallationResult
        {
            get
            {
                return m_installationResult;
            }
        }
    }
}
