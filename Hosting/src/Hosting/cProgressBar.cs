/*
 * Draws a progress bar from two images. Set sizes the control to the full image, paints the empty
 * image as the PictureBox background, and stores the full image. Each Value assignment builds a
 * new control-sized bitmap holding the full image clipped to the share Value/Maximum of the width,
 * and swaps it in as the PictureBox foreground. Set has to run before any Value assignment draws
 * anything.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;


namespace Hosting
{
    [ComVisible(false)]
    public class cProgressBar : UserControl
    {
        long m_nValue = 0;
        long m_nMaximum=0;
        /// <summary>
        /// Full image; it is null until Set runs, and while it is null RePaint returns without
        /// drawing.
        /// </summary>
        Bitmap m_bmpBar=null;
      
        /// <summary>
        /// InitializeComponent creates picProgress and hooks up SizeChanged.
        /// </summary>
        public cProgressBar()
        {
            InitializeComponent();
        }

        public long Maximum
        {
            get
            {
                return m_nMaximum;
            }
            set
            {
                // Changing Maximum does not repaint, so the new share appears only when Value is
                // next set.
                m_nMaximum = value;
            }

        }
        public long Value
        {
            get
            {
                return m_nValue;
            }
            set
            {
                m_nValue = value;
                RePaint();

            }

        }

        public void Set(Bitmap bmpEmpty, Bitmap bmpFull)
        {
            m_bmpBar = bmpFull;
            // The fill image sets the control size; the SizeChanged handler then resizes
            // picProgress to match.
            this.Width = m_bmpBar.Width;
            this.Height = m_bmpBar.Height ;

            Bitmap bm = new Bitmap(this.Width, this.Height);
            Graphics g = Graphics.FromImage(bm);
            g.DrawImageUnscaled(bmpEmpty, 0, 0);
            // The empty image sits in the background so the fill that RePaint assigns to Image is
            // drawn over it.
            picProgress.BackgroundImage = bm;
            g.Dispose();
        }

        private void RePaint()
        {
            if (m_bmpBar == null)
            {
                return;
            }

            // With Maximum at zero or below nothing is drawn, which avoids dividing by zero and
            // leaves the previous fill showing.
            if (this.m_nMaximum > 0)
            {
                Bitmap bm = new Bitmap(this.Width, this.Height);
                Graphics g = Graphics.FromImage(bm);

                // Multiplying before dividing keeps the long math from truncating to zero, so
                // Width 400, Value 30 and Maximum 120 give a 100-pixel strip.
                g.DrawImageUnscaledAndClipped(m_bmpBar, new Rectangle(0, 0, (int)(this.Width*m_nValue / this.m_nMaximum), this.Height));
                Image old = picProgress.Image;
                picProgress.Image = bm;
                // The old fill is disposed only after its replacement is assigned, so the
                // PictureBox never holds a disposed image.
                old?.Dispose();
                g.Dispose();
            }

        }

        private void cProgressBar_SizeChanged(object sender, EventArgs e)
        {
            
            // Keeps picProgress covering the whole control, so the control-sized bitmaps line up
            // with it.
            picProgress.Width = this.Width;
            picProgress.Height = this.Height;
        }

        private System.ComponentModel.IContainer components;
        private PictureBox picProgress;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.picProgress = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picProgress)).BeginInit();
            this.SuspendLayout();
            // 
            // picProgress
            // 
            this.picProgress.BackColor = System.Drawing.Color.Transparent;
            this.picProgress.Location = new System.Drawing.Point(0, 0);
            this.picProgress.Name = "picProgress";
            this.picProgress.Size = new System.Drawing.Size(397, 40);
            this.picProgress.TabIndex = 1;
            this.picProgress.TabStop = false;
            // 
            // cProgressBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.picProgress);
            this.Name = "cProgressBar";
            this.Size = new System.Drawing.Size(403, 45);
            this.SizeChanged += new System.EventHandler(this.cProgressBar_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.picProgress)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
