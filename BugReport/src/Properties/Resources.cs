namespace BugReport.Properties
{
	/// <summary>
	/// The report icons of Resources.resx: blank placeholder images, blue for feedback and red
	/// for a crash.
	/// </summary>
	internal class Resources
	{
		private static System.Resources.ResourceManager m_ResourceManager;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (m_ResourceManager == null)
					m_ResourceManager = new System.Resources.ResourceManager("BugReport.Properties.Resources", typeof(Resources).Assembly);
				return m_ResourceManager;
			}
		}

		internal static System.Drawing.Bitmap Feedback
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Feedback"); }
		}

		internal static System.Drawing.Bitmap Crash
		{
			get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Crash"); }
		}
	}
}
