using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BugReport
{
	/// <summary>
	/// The modal progress of a send. The sending thread calls Set for each step and Terminate at
	/// the end, also before the dialog's window exists; the calls then wait for it.
	/// </summary>
	public class frmProgress : Form
	{
		private readonly int m_nStep;
		private readonly List<MethodInvoker> m_lPending = new List<MethodInvoker>();

		public frmProgress(int nStep)
		{
			m_nStep = nStep;
			InitializeComponent();
		}

		/// <summary>
		/// Shows the step's text and moves the bar on by one step.
		/// </summary>
		public void Set(string sText)
		{
			Run(delegate
			{
				lblStatus.Text = sText;
				progressBar.Value = Math.Min(progressBar.Maximum, progressBar.Value + m_nStep);
			});
		}

		public void Terminate()
		{
			Run(Close);
		}

		private void Run(MethodInvoker action)
		{
			lock (m_lPending)
			{
				if (IsHandleCreated)
					BeginInvoke(action);
				else
					m_lPending.Add(action);
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			lock (m_lPending)
			{
				foreach (MethodInvoker action in m_lPending)
					BeginInvoke(action);
				m_lPending.Clear();
			}
		}

		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			this.lblStatus.Location = new System.Drawing.Point(12, 12);
			this.lblStatus.Size = new System.Drawing.Size(360, 16);
			this.progressBar.Location = new System.Drawing.Point(12, 36);
			this.progressBar.Size = new System.Drawing.Size(360, 20);
			this.ClientSize = new System.Drawing.Size(384, 70);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.progressBar);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error Report";
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.ProgressBar progressBar;
	}
}
