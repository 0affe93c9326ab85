using System.Runtime.InteropServices;

namespace TPIManager
{
    /// <summary>
    /// This class describes the parameters for the Deploy method.
    /// </summary>
    [ComVisible(false)]
    public class DeploymentFinishedEventArgs : DeploymentEventArgs
    {
        /// <summary>
        /// Carries no data; it only signals that the deployment ended.
        /// </summary>
        public DeploymentFinishedEventArgs()
            : base()
        {
        }
    }
}
