/*
 * Opens a fixed web page in the default browser and records in the registry value
 * SocialPopupWasShown that it was shown. cPatcherSettings.NotesURL reads the same value to set its
 * first-launch flag.
 */
using Hosting;
using System;
using System.Diagnostics;

namespace Hosting
{
	class FacebookPopup
	{
		private const string registryName = "SocialPopupWasShown";
		private const string url = "http://www.launcher-portal.example/launchers/stfu/fblaunch.php";

		public bool HasBeenShownThisSession { get; private set; }

		public bool HasBeenShownEver
		{
			get
			{
				return RegistryRead();
			}
			set
			{
				// Retain if it was set
				HasBeenShownThisSession |= value;
				// Stored as "True"/"False" via bool.ToString(), which matches the bool.TrueString
				// comparison in RegistryRead.
				RegistryWrite(value.ToString());
			}
		}

		public bool RegistryWriteFailedThisSession
		{
			get
			{
				if (HasBeenShownThisSession)
				{
					// A show this session followed by reading back anything but "True" means the
					// write did not persist.
					return !RegistryRead();
				}

				return false;
			}
		}

		public void Show()
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception ex)
			{
				cLog.Warning(nameof(FacebookPopup) + " exception: " + ex.ToString());
			}
			finally
			{
				// Don't try again
				HasBeenShownEver = true;
			}
		}

		bool RegistryRead()
		{
			var value = GameInstallationRegistry.GetRegistryValue(registryName);
			if (value != null)
			{
				return value == bool.TrueString;
			}

			return false;
		}

		void RegistryWrite(string value)
		{
			GameInstallationRegistry.SetRegistryValue(registryName, value);
		}
	}
}
