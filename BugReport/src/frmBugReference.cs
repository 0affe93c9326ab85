/*
 * Dialog that shows the server's reply text read-only, under a label joining the report's type and
 * summary.
 */
using System.Windows.Forms;

namespace BugReport
{
	/// <summary>
	/// Shows what the report server answered when it did not accept the report.
	/// </summary>
	public class frmBugReference : Form
	{
		public frmBugReference(string sType, string sSummary, string sResponse)
		{
			InitializeComponent();
			// Example: type "Crash" and summary "Load failed" read "Crash: Load failed".
			lblSummary.Text = sType + ": " + sSummary;
			txtResponse.Text = sResponse;
		}

		private void InitializeComponent()
		{
			this.lblSummary = new System.Windows.Forms.Label();
			this.txtResponse = new System.Windows.Forms.TextBox();
			this.cmdClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblSummary.Location = new System.Drawing.Point(12, 9);
			this.lblSummary.Size = new System.Drawing.Size(440, 32);
			this.txtResponse.Location = new System.Drawing.Point(12, 44);
			this.txtResponse.Multiline = true;
			this.txtResponse.ReadOnly = true;
			this.txtResponse.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtResponse.Size = new System.Drawing.Size(440, 120);
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdClose.Location = new System.Drawing.Point(363, 172);
			this.cmdClose.Size = new System.Drawing.Size(89, 23);
			this.cmdClose.Text = "OK";
			this.AcceptButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(464, 207);
			this.Controls.Add(this.lblSummary);
			this.Controls.Add(this.txtResponse);
			this.Controls.Add(this.cmdClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Report reference";
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label lblSummary;
		private System.Windows.Forms.TextBox txtResponse;
		private System.Windows.Forms.Button cmdClose;
	}
}
