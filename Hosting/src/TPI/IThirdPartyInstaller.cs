using System;

namespace TPI
{
    /// <summary>
    /// What the installer manager calls on an installer loaded from a TPI DLL.
    /// </summary>
    public interface IThirdPartyInstaller
    {
        String Name { get; }

        String Version { get; }

        bool IsInstalled();

        bool CanInstall(out String reason);

        void Install(String setupFile);

        event EventHandler<InstallationStartedEventArgs> InstallationStarted;
        event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
        event EventHandler<InstallationErrorEventArgs> InstallationError;
    }
}
