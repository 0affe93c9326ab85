namespace BugReport
{
	/// <summary>
	/// The language BugReport shows its texts in: the one the launcher stored in the registry.
	/// </summary>
	internal static class cLocalizationHelper
	{
		private static string m_sLanguage = "English";

		public static string Language
		{
			get { return m_sLanguage; }
			set { m_sLanguage = value; }
		}
	}
}
