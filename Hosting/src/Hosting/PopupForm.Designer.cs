using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Hosting
{
    partial class PopupForm
    {
        private System.Windows.Forms.Panel containingGroupPanel;

        private void InitializeComponent()
        {
            this.containingGroupPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // containingGroupPanel
            // 
            this.containingGroupPanel.AutoSize = true;
            this.containingGroupPanel.BackColor = System.Drawing.Color.Black;
            this.containingGroupPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F);
            this.containingGroupPanel.Location = new System.Drawing.Point(2, 2);
            this.containingGroupPanel.Name = "containingGroupPanel";
            this.containingGroupPanel.Size = new System.Drawing.Size(106, 177);
            this.containingGroupPanel.TabIndex = 0;
            this.containingGroupPanel.Click += new System.EventHandler(this.containingGroupPanel_Click);
            // 
            // PopupForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(116, 181);
            this.ControlBox = false;
            this.Controls.Add(this.containingGroupPanel);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PopupForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Language";
            this.TransparencyKey = System.Drawing.Color.Transparent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                this.ButtonsRemoveAll();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
    }
}
