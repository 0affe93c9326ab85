/*
 * Runs third-party installers listed in a TPI.XML file. The constructor reads the file in the
 * given folder into an ordered list of DLL and setup-file paths, both relative to that folder. Run
 * and Repair share RunInstallers, which loads each DLL by reflection and takes an
 * IThirdPartyInstaller from it. It then installs that entry's setup file if the component is
 * missing, or always when repairing. Deployment events come from this object around the whole
 * pass, while each installer's own events are forwarded with that installer as sender.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Reflection;
using TPI;


namespace TPIManager
{
    /// <summary>
    /// ThirdPartyInstallerManager encapsulates all logic for scanning TPI.XML, load TPI DLL and execute installation.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ThirdParyInstallerManager
    {
        // Private members.
        string m_tpiPath;
        List<KeyValuePair<string, string>> m_installers;              // One DLL / setup file pair per third-party installer.

        public ThirdParyInstallerManager(string tpiPath)
        {
            // Paths are built with backslashes and converted to the platform separator, so the
            // same form works where the separator is '/'.
            string filename = (tpiPath + @"\TPI.XML").Replace('\\', System.IO.Path.DirectorySeparatorChar);

            // Entries keep document order, and duplicates are not merged.
            m_installers = new List<KeyValuePair<string, string>>();
            // Errors reading the file, such as a missing TPI.XML or a bad entry, propagate out of
            // the constructor. m_tpiPath is set only after a successful load.
            LoadInstallerDictionary(filename);
            m_tpiPath = tpiPath;
        }

        #region Public interface

        public void Run()
        {
            // Installs only components whose IsInstalled returns false.
            RunInstallers(false);
        }

        public void Repair()
        {
            // Reinstalls every component even when IsInstalled reports it present; CanInstall is
            // still checked.
            RunInstallers(true);
        }

        #endregion

        #region Public events
        /// <summary>
        /// Raised when the TPI deployment has started.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<DeploymentStartedEventArgs> DeploymentStarted;

        /// <summary>
        /// Raised when the TPI deployment has finished.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<DeploymentFinishedEventArgs> DeploymentFinished;

        /// <summary>
        /// Raised when the TPI deployment has encountered an error.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<DeploymentErrorEventArgs> DeploymentError;

        /// <summary>
        /// Raised when an individual DLL installation has been skipped.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<InstallationSkippedEventArgs> InstallationSkipped;

        /// <summary>
        /// Raised when an individual DLL installation has started.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<TPI.InstallationStartedEventArgs> InstallationStarted;

        /// <summary>
        /// Raised when an individual DLL installation has finished.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<TPI.InstallationFinishedEventArgs> InstallationFinished;

        /// <summary>
        /// Raised when an error has happened during the installation of an individual DLL.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<TPI.InstallationErrorEventArgs> InstallationError;

        #endregion

        #region Installation methods

        private void RunInstallers(bool forceInstallation)
        {
            // Raised before any DLL is loaded, with the count of listed entries, including ones
            // later skipped or failing to load.
            OnDeploymentStarted();

            try
            {
                // One try covers the whole loop, so an exception from any installer stops the
                // remaining entries. DeploymentError is then raised, and DeploymentFinished still
                // follows from finally.
                foreach (KeyValuePair<string, string> pair in m_installers)
                {
                    IThirdPartyInstaller installer = LoadFromDLL((m_tpiPath + @"\" +
                                                                    pair.Key).Replace('\\', System.IO.Path.DirectorySeparatorChar));
                    // A DLL that fails to load yields null and has already raised DeploymentError
                    // in LoadFromDLL; the entry is passed over without an InstallationSkipped
                    // event.
                    if (installer != null)
                    {
                        if (forceInstallation || !installer.IsInstalled())
                        {
                            string reason;

                            if (installer.CanInstall(out reason))
                            {
                                // Handlers are attached to the fresh instance just before Install,
                                // so its events reach this manager's subscribers.
                                installer.InstallationStarted += new EventHandler<TPI.InstallationStartedEventArgs>(OnInstallationStarted);
                                installer.InstallationFinished += new EventHandler<TPI.InstallationFinishedEventArgs>(OnInstallationFinished);
                                installer.InstallationError += new EventHandler<TPI.InstallationErrorEventArgs>(OnInstallationError);

                                // Install.
                                installer.Install((m_tpiPath + @"\" +
                                                    pair.Value).Replace('\\', System.IO.Path.DirectorySeparatorChar));
                            }
                            else
                            {
                                // reason comes from CanInstall and is passed on unchanged.
                                OnInstallationSkipped(installer.Name, installer.Version, reason);
                            }
                        }
                        else
                        {
                            OnInstallationSkipped(installer.Name, installer.Version, "already installed");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                OnDeploymentError(exception);
            }
            finally
            {
                OnDeploymentFinished();
            }
        }

        private void LoadInstallerDictionary(string filename)
        {
            XmlTextReader reader = new XmlTextReader(filename);
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            reader.XmlResolver = null;

            // The reader, and TPI.XML with it, is closed when the loop ends or throws.
            using (reader)
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "InstallerInfo")
                    {
                        bool nameFound = false;
                        bool dllFound = false;
                        bool setupFound = false;
                        string dll = "";
                        string setup = "";

                        // Reads child nodes until Name, DllRelativePath and SetupFileRelativePath
                        // have all been seen, in any order. Any other node name throws and aborts
                        // loading, including the closing InstallerInfo tag reached when a child is
                        // missing. The text of Name is read and discarded.
                        while (!(nameFound && dllFound && setupFound) && reader.Read())
                        {
                            reader.MoveToContent();

                            if (reader.Name == "Name")
                            {
                                nameFound = true;
                                reader.ReadString();
                            }
                            else if (reader.Name == "DllRelativePath")
                            {
                                dllFound = true;
                                dll = reader.ReadString();
                            }
                            else if (reader.Name == "SetupFileRelativePath")
                            {
                                setupFound = true;
                                setup = reader.ReadString();
                            }
                            else
                            {
                                throw new ApplicationException("Bad TPI.XML format.");
                            }
                        }

                        if (nameFound && dllFound && setupFound)
                        {
                            // The setup path is stored as given; it is joined to the TPI folder
                            // only when installing.
                            m_installers.Add(new KeyValuePair<string, string>(dll, setup));
                        }
                    }
                }
            }
        }

        private IThirdPartyInstaller LoadFromDLL(string filename)
        {
            IThirdPartyInstaller instance = null;

            try
            {
                // Analyze TPI DLL file.
                Assembly tpiAssembly = Assembly.Load(AssemblyName.GetAssemblyName(filename));
                Type[] types = tpiAssembly.GetTypes();
                // Every type is checked, and a later match replaces an earlier one, so with
                // several installer types the last one GetTypes returns is used.
                for (int i = 0; i < types.Length; ++i)
                {
                    // The 'as' cast leaves instance null rather than throwing when the created
                    // object is not this IThirdPartyInstaller.
                    if (types[i].GetInterface("IThirdPartyInstaller") != null)
                    {
                        // At this point we have created a valid instance.
                        instance = tpiAssembly.CreateInstance(types[i].FullName) as IThirdPartyInstaller;
                    }
                }
            }
            catch (Exception exception)
            {
                // A load failure is reported as a deployment error but does not stop the pass. The
                // method then returns null unless an instance was already created.
                OnDeploymentError(exception);
            }

            return instance;
        }
        #endregion

        #region Event Dispatching
        private void OnDeploymentStarted()
        {
            // Each dispatcher raises its event only when it has subscribers; with none the call
            // does nothing.
            if (DeploymentStarted != null)
            {
                DeploymentStarted(this, new DeploymentStartedEventArgs(m_installers.Count));
            }
        }

        private void OnDeploymentFinished()
        {
            if (DeploymentFinished != null)
            {
                DeploymentFinished(this, new DeploymentFinishedEventArgs());
            }
        }

        private void OnDeploymentError(Exception exception)
        {
            if (DeploymentError != null)
            {
                DeploymentError(this, new DeploymentErrorEventArgs(exception));
            }
        }

        private void OnInstallationStarted(object sender, InstallationStartedEventArgs e)
        {
            if (InstallationStarted != null)
            {
                // Installer events are forwarded with the installer's sender and arguments
                // unchanged, unlike the deployment and skip events, which use this manager as
                // sender.
                InstallationStarted(sender, e);
            }
        }

        private void OnInstallationFinished(object sender, InstallationFinishedEventArgs e)
        {
            if (InstallationFinished != null)
            {
                InstallationFinished(sender, e);
            }
        }

        private void OnInstallationError(object sender, InstallationErrorEventArgs e)
        {
            if (InstallationError != null)
            {
                InstallationError(sender, e);
            }
        }

        private void OnInstallationSkipped(string installerName, string installerVersion, string reason)
        {
            if (InstallationSkipped != null)
            {
                // Skips for "already installed" and for a CanInstall refusal both arrive here with
                // the installer's Name and Version.
                InstallationSkipped(this, new InstallationSkippedEventArgs(installerName, installerVersion, reason));
            }
        }
        #endregion
    }
}
