namespace Hosting
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Handles region selection and remembers it between game sessions
    /// </summary>
    internal static class RegionSelection
    {
        // Regions
        public static Region NoRegion = new Region("No Region", "NO");

        /// <summary>Gets or sets the list of regions the player can currently play on</summary>
        public static List<Region> PlayerChoices { get; private set; } = new List<Region> { new Region("North America", "NA") };

        public static bool ErrorUserSelectionRequired { get; set; }

        /// <summary>
        /// Set on every copy attempt: true when no temp file is known for the region or the copy
        /// throws, false after a successful copy.
        /// </summary>
        public static bool ErrorFileCopyFailed { get; private set; }

        /// <summary>
        /// Null after a successful copy, otherwise the text to show the user.
        /// </summary>
        public static string ErrorFileCopyMessage { get; private set; }

        /// <summary>Gets the paths to the temporary files used as the environment game file</summary>
        public static Dictionary<Region, string> EnvironmentGameTempPathsPerRegion { get; private set; } = new Dictionary<Region, string>();

        /// <summary>
        /// Must be set before a copy is attempted. A null or rootless path makes GetDirectoryName
        /// fail, and that failure is reported as a copy failure.
        /// </summary>
        public static string EnvironmentGameCopyTargetPath { get; set; }

        /// <summary>Copies the already downloaded environment game file in to game directory as the correct file name</summary>
        /// <param name="region">The region which was downloaded</param>
        public static void CopyEnvironmentGameForRegionInToPlace(Region region)
        {
            Exception exception = null;

            // A region with no downloaded file is a failure, and it carries no exception detail.
            if (!RegionSelection.EnvironmentGameTempPathsPerRegion.TryGetValue(region, out string tempPath))
            {
                RegionSelection.ErrorFileCopyFailed = true;
            }
            else
            {
                try
                {
                    // Creates the target folder if missing, since File.Copy does not create
                    // directories.
                    Directory.CreateDirectory(Path.GetDirectoryName(RegionSelection.EnvironmentGameCopyTargetPath));
                    File.Copy(tempPath, RegionSelection.EnvironmentGameCopyTargetPath, overwrite: true);

                    cLog.Warning("CopyEnvironmentGameForRegionInToPlace succeeded");

                    RegionSelection.ErrorFileCopyFailed = false;
                }
                catch (Exception ex)
                {
                    exception = ex;

                    cLog.Warning("CopyEnvironmentGameForRegionInToPlace failed: " + ex.ToString());

                    RegionSelection.ErrorFileCopyFailed = true;
                }
            }

            if (RegionSelection.ErrorFileCopyFailed)
            {
                // Exception details are appended only when the copy itself threw. Only the file
                // name part of the constant path appears in the message.
                RegionSelection.ErrorFileCopyMessage =
                    string.Format("Could not download and copy '{0}' file for region '{1}' in to place. However, a version downloaded in a previous session may still be in place.{2}",
                        Path.GetFileName("STFUGame\\Config\\EnvironmentGame.ini"),
                        region,
                        exception == null ? string.Empty : Environment.NewLine + Environment.NewLine + exception.ToString());
            }
            else
            {
                RegionSelection.ErrorFileCopyMessage = null;
            }
        }

        /// <summary>Shows a message box for the error that the environment game file could not be copied in to place</summary>
        public static void ShowEnvironmentGameForRegionFileCopyError()
        {
            // This shows whatever the last copy attempt left. After a success the message is null.
            MessageBox.Show(RegionSelection.ErrorFileCopyMessage, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>Loads the user's selection of region from the machine's registry</summary>
        public static Region RegistryLoad()
        {
            return GameInstallationRegistry.GetRegistryRegion();
        }

        /// <summary>Saves the user's selection of region to the machine's registry</summary>
        /// <param name="region">The region to save</param>
        public static bool RegistrySave(Region region)
        {
            return GameInstallationRegistry.SetRegistryRegion(region);
        }
    }
}
