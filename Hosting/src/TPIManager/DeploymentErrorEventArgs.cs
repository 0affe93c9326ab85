using System;
using System.Runtime.InteropServices;

namespace TPIManager
{
    /// <summary>
    /// This class describes the parameters for the Deploy method.
    /// </summary>
    [ComVisible(false)]
    public class DeploymentErrorEventArgs : DeploymentEventArgs
    {
        /// <summary>
        /// A deployment-level failure, kept apart from the per-installer
        /// InstallationErrorEventArgs.
        /// </summary>
        private Exception m_exception;

        public DeploymentErrorEventArgs(Exception exception)
            : base()
        {
            m_exception = exception;
        }

        public Exception Exception
        {
            get
            {
                return m_exception;
            }
        }
    }
}
