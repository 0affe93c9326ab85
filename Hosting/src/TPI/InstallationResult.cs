using System;
using System.Runtime.InteropServices;

namespace TPI
{
    /// <summary>
    /// This class indicates the result of the installation.
    /// </summary>
    /// 
    [ComVisible(false)]
    public class InstallationResult
    {
        /// <summary>
        /// The three fields are set only in the constructor and have no setters, so a result cannot
        /// change after the installer builds it.
        /// </summary>
        private Boolean m_success;
        private Int32 m_returningCode;
        private Boolean m_restart;

        /// <summary>
        /// Initializes a new instance of the InstallationResult class.
        /// </summary>
        /// <param name="success">True if successful; false, otherwise.</param>
        /// <param name="returningCode">The returing code.</param>
        /// <param name="restart">True if it is necessary to restart the system; false, otherwise.</param>
        public InstallationResult(Boolean success, Int32 returningCode, Boolean restart)
        {
            m_success = success;
            // The exit code is stored unchanged. How it maps to success and restart is decided by
            // each installer's GetInstallationResult.
            m_returningCode = returningCode;
            m_restart = restart;
        }

        /// <summary>
        /// Gets a value that indicates if the installation was successful.
        /// </summary>
        public Boolean Success
        {
            get
            {
                return m_success;
            }
        }

        /// <summary>
        /// Gets the returning code. This value is the one returned by the executable "Setup" after the installation process.
        /// </summary>
        public Int32 ReturningCode
        {
            get
            {
                return m_returningCode;
            }
        }

        /// <summary>
        /// Gets a value that indicates if it is necessary to restart the system.
        /// </summary>
        public Boolean Restart
        {
            get
            {
                return m_restart;
            }
        }
    }
}
