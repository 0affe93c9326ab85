using System;
using System.Runtime.InteropServices;

namespace TPIManager
{
    /// <summary>
    /// Base class that describes the parameters for all events of an IThirdPartyInstallerManager object.
    /// </summary>
    [ComVisible(false)]
    public class DeploymentEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DeploymentEventArgs class.
        /// </summary>
        public DeploymentEventArgs() : base()
        {
        }
    }

    /// <summary>
    /// This class describes the parameters for the Deploy method.
    /// </summary>
    [ComVisible(false)]
    public class DeploymentStartedEventArgs : DeploymentEventArgs
    {
        /// <summary>
        /// Number of installers in the deployment, given before any runs so subscribers can set up
        /// progress reporting.
        /// </summary>
        private Int32 m_numInstallers;

        public DeploymentStartedEventArgs(Int32 numInstallers)
            : base()
        {
            m_numInstallers = numInstallers;
        }

        public Int32 NumInstallers
        {
            get
            {
                return m_numInstallers;
            }
        }
    }
}
