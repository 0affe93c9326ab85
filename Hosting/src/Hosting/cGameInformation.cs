/*
 * Constants for the game's registry key path and three value names, taken from
 * GameInstallationRegistry so both classes use the same names.
 */
namespace Hosting
{
	/// <summary>
	/// The game's registry names, as GameInstallationRegistry holds them.
	/// </summary>
	internal static class cGameInformation
	{
		public const string RegistryKey = @"GamersFirst\STFU";
		/// <summary>
		/// These only compile while GameInstallationRegistry's names stay constants, and any change
		/// to them takes effect here on rebuild.
		/// </summary>
		public const string RegistryOptionLanguageCode = GameInstallationRegistry.sValueName_Installation_Language;
		public const string RegistryOptionLanguageDir = GameInstallationRegistry.sValueName_Installation_Path;
		public const string RegistryValueInitialPatchName = GameInstallationRegistry.sValueName_Installation_Initial_Patch;
	}
}
