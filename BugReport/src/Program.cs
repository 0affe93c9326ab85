using System;
using System.Windows.Forms;

namespace BugReport
{
	static class Program
	{
		/// <summary>
		/// A quiet report is sent at once, with no window; otherwise the report form asks first.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			frmReport report = new frmReport(args);
			if (report.Quiet)
				report.SendReport();
			else
				Application.Run(report);
		}
	}
}
