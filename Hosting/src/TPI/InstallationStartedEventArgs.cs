using System.Runtime.InteropServices;

namespace TPI
{
    /// <summary>
    /// Hidden from COM so it stays a managed-only type; the base class carries the installer name
    /// and version for progress reporting.
    /// </summary>
    [ComVisible(false)]
    public class InstallationStartedEventArgs : ThirdPartyInstallerEventArgs
    {
        #region Construction

        /// <summary>
        /// Creates a new event arguments object to represent the event: InstallationStarted
        /// </summary>
        public InstallationStartedEventArgs(string installerName, string installerVersion) : base(installerName, installerVersion)
        {
        }
        #endregion
    }
}
