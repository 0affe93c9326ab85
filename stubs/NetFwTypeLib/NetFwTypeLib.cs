// Stand-in for the Windows Firewall type library (NetFwTypeLib): the COM interfaces that
// Hosting.WindowsFirewall uses, declared as the Windows type library declares them. There is no
// COM here, so creating the firewall objects fails and WindowsFirewall logs that failure.
using System;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { [DispId(1)] get; }
        int CurrentProfileType { [DispId(2)] get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { [DispId(1)] get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwProfile
    {
        int Type { [DispId(1)] get; }
        bool FirewallEnabled { [DispId(2)] get; [DispId(2)] set; }
        bool ExceptionsNotAllowed { [DispId(3)] get; [DispId(3)] set; }
        bool NotificationsDisabled { [DispId(4)] get; [DispId(4)] set; }
        bool UnicastResponsesToMulticastBroadcastDisabled { [DispId(5)] get; [DispId(5)] set; }
        /// <summary>
        /// Typed object in this stub; the Windows type library gives these four their own
        /// interfaces (INetFwRemoteAdminSettings, INetFwIcmpSettings, INetFwOpenPorts,
        /// INetFwServices).
        /// </summary>
        object RemoteAdminSettings { [DispId(6)] get; }
        object IcmpSettings { [DispId(7)] get; }
        object GloballyOpenPorts { [DispId(8)] get; }
        object Services { [DispId(9)] get; }
        INetFwAuthorizedApplications AuthorizedApplications { [DispId(10)] get; }
    }

    [ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwAuthorizedApplications
    {
        int Count { [DispId(1)] get; }
        /// <summary>
        /// The Windows INetFwAuthorizedApplications also has Item and _NewEnum, absent here.
        /// </summary>
        [DispId(2)] void Add(INetFwAuthorizedApplication app);
        [DispId(3)] void Remove(string imageFileName);
    }

    [ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwAuthorizedApplication
    {
        string Name { [DispId(1)] get; [DispId(1)] set; }
        string ProcessImageFileName { [DispId(2)] get; [DispId(2)] set; }
    }
}
