/*
 * Dialog listing the report's included files and its callstack. The owner fills it through
 * AddInclude and SetCallstack, and can translate its fixed texts.
 */
using System.Windows.Forms;
using Hosting;

namespace BugReport
{
	/// <summary>
	/// The report's data: the files it includes and the callstack recovered from the log.
	/// </summary>
	public class frmDetail : Form
	{
		public frmDetail()
		{
			InitializeComponent();
		}

		public void AddInclude(string sFileName)
		{
			lstFiles.Items.Add(sFileName);
		}

		public void SetCallstack(string sCallstack)
		{
			txtCallstack.Text = sCallstack;
		}

		/// <summary>
		/// Passes each text set in InitializeComponent through cLocalization.ExchangeWords, so a
		/// second call feeds already translated text in again.
		/// </summary>
		public void TranslateWords()
		{
			lblFiles.Text = cLocalization.ExchangeWords(lblFiles.Text);
			lblCallstack.Text = cLocalization.ExchangeWords(lblCallstack.Text);
			cmdClose.Text = cLocalization.ExchangeWords(cmdClose.Text);
			this.Text = cLocalization.ExchangeWords(this.Text);
		}

		private void InitializeComponent()
		{
			this.lblFiles = new System.Windows.Forms.Label();
			this.lstFiles = new System.Windows.Forms.ListBox();
			this.lblCallstack = new System.Windows.Forms.Label();
			this.txtCallstack = new System.Windows.Forms.TextBox();
			this.cmdClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.lblFiles.Location = new System.Drawing.Point(12, 9);
			this.lblFiles.Size = new System.Drawing.Size(548, 16);
			this.lblFiles.Text = "Files included in this report:";
			this.lstFiles.HorizontalScrollbar = true;
			this.lstFiles.Location = new System.Drawing.Point(12, 28);
			this.lstFiles.Size = new System.Drawing.Size(548, 95);
			this.lblCallstack.Location = new System.Drawing.Point(12, 132);
			this.lblCallstack.Size = new System.Drawing.Size(548, 16);
			this.lblCallstack.Text = "Callstack:";
			this.txtCallstack.Location = new System.Drawing.Point(12, 151);
			this.txtCallstack.Multiline = true;
			this.txtCallstack.ReadOnly = true;
			this.txtCallstack.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtCallstack.Size = new System.Drawing.Size(548, 200);
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdClose.Location = new System.Drawing.Point(471, 360);
			this.cmdClose.Size = new System.Drawing.Size(89, 23);
			this.cmdClose.Text = "OK";
			this.AcceptButton = this.cmdClose;
			this.CancelButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(572, 395);
			this.Controls.Add(this.lblFiles);
			this.Controls.Add(this.lstFiles);
			this.Controls.Add(this.lblCallstack);
			this.Controls.Add(this.txtCallstack);
			this.Controls.Add(this.cmdClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Error report contents";
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label lblFiles;
		private System.Windows.Forms.ListBox lstFiles;
		private System.Windows.Forms.Label lblCallstack;
		private System.Windows.Forms.TextBox txtCallstack;
		/// <summary>
		/// It is both the accept and the cancel button, so Enter and Escape both close the dialog.
		/// </summary>
		private System.Windows.Forms.Button cmdClose;
	}
}
