using System.Resources;

namespace PatchConsoleClient
{
	/// <summary>
	/// The region flags (flag_&lt;shortname&gt; images) of the region popup.
	/// </summary>
	internal static class Flags
	{
		private static ResourceManager s_ResourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (s_ResourceManager == null)
					s_ResourceManager = new ResourceManager("PatchConsoleClient.Flags", typeof(Flags).Assembly);
				return s_ResourceManager;
			}
		}
	}
}
