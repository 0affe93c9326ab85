/*
 * Adds Windows Firewall authorized-application entries for executables under the directory from
 * cGlobals.GetParentDir(). The public method builds full paths from client settings and hands each
 * to a private helper, which registers one program in the current profile's authorized list. Two
 * paths are always attempted, and a third only when the client is not 64-bit.
 */
using NetFwTypeLib;
using System;
using System.IO;

namespace Hosting
{
    static class WindowsFirewall
    {
        public static void WhitelistGameAndVivoxService()
        {
            WhitelistExecutableWithPath(cGlobals.GetParentDir() + Path.DirectorySeparatorChar + cClientSettings.sExecutablePath);

            WhitelistExecutableWithPath(cGlobals.GetParentDir() + Path.DirectorySeparatorChar + cClientSettings.sBaseExecutablePath);

            // Vivox32 only.
            if (!cClientSettings.Is64Bit)
                WhitelistExecutableWithPath(cGlobals.GetParentDir() + Path.DirectorySeparatorChar + "Binaries\\VivoxVoiceService.exe");
        }

        private static void WhitelistExecutableWithPath(string applicationPath)
        {
            // The entry name uses only the file name, so two paths ending in the same file name
            // get the same entry name.
            string applicationName = "STFU: " + Path.GetFileName(applicationPath);

            string LogText = String.Format("Adding a firewall exception for '{0}' ({1})", applicationName, applicationPath);

            try
            {
                Type typeFwMgr = Type.GetTypeFromCLSID(new Guid("{304CE942-6E39-40D8-943A-B913C40C9CD4}"));
                INetFwMgr manager = (INetFwMgr)Activator.CreateInstance(typeFwMgr);

                INetFwAuthorizedApplication authApp =
                    (INetFwAuthorizedApplication)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("{EC9846B3-2762-4A6B-A214-6ACB603462D2}")));

                authApp.Name = applicationName;
                authApp.ProcessImageFileName = applicationPath;

                manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(authApp);

                cLog.Write(LogText + " succeeded");
            }
            catch (Exception e)
            {
                // Any exception from creating the COM objects or adding the entry is logged and
                // not rethrown, so the caller moves on to the next path.
                cLog.Warning(LogText + " failed: " + e.ToString());
                return;
            }
        }
    }
}
