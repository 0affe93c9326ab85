using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TPI
{
    /// <summary>
    /// Base class that defines the behavior of a generic installer.
    /// Classes inheriting from this class whould be the installers.
    /// </summary>
    [ComVisible(false)]
    public abstract class ThirdPartyInstaller : IThirdPartyInstaller
    {
        //////////////////////////////////////////////////////////////////////
        // M E M B E R S
        //////////////////////////////////////////////////////////////////////
        #region Members
        protected String m_name;
        protected String m_version;
        protected String m_commandLineOptions;
        #endregion

        //////////////////////////////////////////////////////////////////////
        // C O N S T R U C T O R
        //////////////////////////////////////////////////////////////////////
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the ThirdPartyInstaller class.
        /// </summary>
        /// <param name="name">The name of the installer.</param>
        /// <param name="version">The version of the installer.</param>
        /// <param name="commandLineOptions">The command line options passed to the "Setup" file.</param>
        public ThirdPartyInstaller(String name, String version, String commandLineOptions)
        {
            m_name = name;
            m_version = version;
            m_commandLineOptions = commandLineOptions;
        }
        #endregion

        //////////////////////////////////////////////////////////////////////
        // P U B L I C   M E T H O D S
        //////////////////////////////////////////////////////////////////////
        #region Public methods
        /// <summary>
        /// Attempts to install a product.
        /// </summary>
        /// <param name="setupFile">The path to the executable "Setup" file.</param>
        public virtual void Install(String setupFile)
        {
            // Every failure from here on, including a missing or unstartable setup file, is
            // reported through InstallationError instead of being thrown to the caller, and
            // InstallationFinished is then not raised.
            Process process = null;
            try
            {
                process = new Process();

                process.StartInfo.FileName = setupFile;
                process.StartInfo.Arguments = m_commandLineOptions;

                // CreateNoWindow only takes effect when UseShellExecute is false, so both settings
                // are needed to keep the setup hidden.
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.UseShellExecute = false;

                process.EnableRaisingEvents = true;

                process.Start();

                // Raised only after Start succeeded, so a setup that fails to start produces
                // InstallationError without InstallationStarted.
                OnStarted();

                // Install does not return until the setup exits, and all events are raised
                // synchronously on the calling thread.
                process.WaitForExit();

                // The subclass turns the exit code into success and restart flags.
                OnFinished(GetInstallationResult(process.ExitCode));
            }
            catch (Exception exception)
            {
                // This also catches exceptions thrown by InstallationStarted or
                // InstallationFinished handlers and by GetInstallationResult, so they too arrive
                // as InstallationError.
                OnError(exception);
            }
            finally
            {
                process?.Dispose();
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////////
        // A B S T R A C T   M E T H O D S
        //////////////////////////////////////////////////////////////////////
        #region Abstract methods
        public abstract bool IsInstalled();

        public abstract bool CanInstall(out String reason);
        #endregion

        //////////////////////////////////////////////////////////////////////
        // P R O T E C T E D   M E T H O D S
        //////////////////////////////////////////////////////////////////////
        #region Protected methods
        #region Get result
        protected abstract InstallationResult GetInstallationResult(Int32 returningCode);
        #endregion
        #endregion

        //////////////////////////////////////////////////////////////////////
        // E V E N T S
        //////////////////////////////////////////////////////////////////////
        #region Events
        public event EventHandler<InstallationStartedEventArgs> InstallationStarted;
        public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
        public event EventHandler<InstallationErrorEventArgs> InstallationError;
        #endregion

        //////////////////////////////////////////////////////////////////////
        // E V E N T   T R I G G E R S
        //////////////////////////////////////////////////////////////////////
        #region Event triggers
        protected void OnStarted()
        {
            // With no subscribers the event is null and the notification is dropped.
            if (InstallationStarted != null)
            {
                InstallationStarted(this, new InstallationStartedEventArgs(m_name, m_version));
            }
        }

        protected void OnFinished(InstallationResult installationResult)
        {
            if (InstallationFinished != null)
            {
                InstallationFinished(this, new InstallationFinishedEventArgs(m_name, m_version, installationResult));
            }
        }

        protected void OnError(System.Exception exception)
        {
            if (InstallationError != null)
            {
                InstallationError(this, new InstallationErrorEventArgs(m_name, m_version, exception));
            }
        }
        #endregion

        //////////////////////////////////////////////////////////////////////
        // P U B L I C   M E T H O D S
        //////////////////////////////////////////////////////////////////////
        #region Public methods
        #region Properties
        /// <summary>
        /// Gets the name of the installer.
        /// </summary>
        public String Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Gets the version of the installer.
        /// </summary>
        public String Version
        {
            get
            {
                return m_version;
            }
        }

        /// <summary>
        /// Provides information about the installation environment.
        /// </summary>
        public static String InstallationEnvironment
        {
            get
            {
                // Static, so it can be read without an installer instance.
                return Hosting.GameInstallationRegistry.GetFirstInstallationEnvironment();
            }
        }
        #endregion
        #endregion

        //////////////////////////////////////////////////////////////////////
        // P R O T E C T E D   M E T H O D S
        //////////////////////////////////////////////////////////////////////
        #region Protected methods
        protected Boolean FindKey(string key)
        {
            Boolean result = false;

            try
            {
                // The key is relative to HKEY_LOCAL_MACHINE. OpenSubKey returns null when it does
                // not exist; the key is only tested and closed.
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    result = (subKey != null);
                }
            }
            catch (System.Exception exception)
            {
                // A registry failure is reported through InstallationError and also counts as not
                // found.
                OnError(exception);
                result = false;
            }

            return (result);
        }

        /// <summary>
        /// These helpers pass straight through to the game's installation registry store; the
        /// Shared pair uses that store's shared values.
        /// </summary>
        protected Boolean SetValue(String valueName, String value)
        {
            return Hosting.GameInstallationRegistry.SetRegistryValue(valueName, value);
        }

        protected String GetValue(String valueName)
        {
            return Hosting.GameInstallationRegistry.GetRegistryValue(valueName);
        }

        protected Boolean SetSharedValue(String valueName, String value)
        {
            return Hosting.GameInstallationRegistry.SetSharedRegistryValue(valueName, value);
        }

        protected static String GetSharedValue(String valueName)
        {
            return Hosting.GameInstallationRegistry.GetSharedRegistryValue(valueName);
        }
        #endregion
    }
}
