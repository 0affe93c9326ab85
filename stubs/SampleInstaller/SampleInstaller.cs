// Stand-in for the game's third-party installers, which the client patch brings in its TPI folder
// and the launcher only loads; the sample patch and the tests ship this one. It counts as installed
// once its setup succeeded (recorded in the game's registry key), refuses with the reason in
// SAMPLE_INSTALLER_REFUSE when that is set, and reads the setup's exit code: 0 done, 1 done but a
// restart is needed, any other failed.
using System;
using TPI;

namespace SampleInstaller
{
    public class SampleRuntimeInstaller : ThirdPartyInstaller
    {
        public SampleRuntimeInstaller() : base("Sample Runtime", "1.0", "/quiet /norestart")
        {
        }

        public override bool IsInstalled()
        {
            return GetValue(m_name) == m_version;
        }

        public override bool CanInstall(out string reason)
        {
            reason = Environment.GetEnvironmentVariable("SAMPLE_INSTALLER_REFUSE");
            return string.IsNullOrEmpty(reason);
        }

        protected override InstallationResult GetInstallationResult(int returningCode)
        {
            bool success = returningCode == 0 || returningCode == 1;
            if (success)
                SetValue(m_name, m_version);
            return new InstallationResult(success, returningCode, returningCode == 1);
        }
    }
}
