using System;
using System.Runtime.InteropServices;

namespace TPI
{
    /// <summary>
    /// This class describes the parameters for the InstallationError event.
    /// </summary>
    [ComVisible(false)]
    public class InstallationErrorEventArgs : ThirdPartyInstallerEventArgs
    {
        /// <summary>
        /// Holds whatever was thrown during Install or FindKey, including failures to start the
        /// process and exceptions from event handlers.
        /// </summary>
        private Exception m_exception;

        /// <summary>
        /// Initializes a new instance of the InstallationErrorEventArgs class.
        /// </summary>
        /// <param name="installerName">The name of the installer.</param>
        /// <param name="installerVersion">The version of the installer.</param>
        /// <param name="exception">The exception object returned by the system.</param>
        public InstallationErrorEventArgs(String installerName, String installerVersion, Exception exception)
            : base(installerName, installerVersion)
        {
            m_exception = exception;
        }

        /// <summary>
        /// Gets the Exception object returned by the thrown exception.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return m_exception;
            }
        }
    }
}
