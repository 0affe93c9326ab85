/*
 * Sizes a control to match a skin bitmap. For a form or a button it also paints the bitmap as the
 * background and clips the control to a rectangle the size of the bitmap.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Hosting
{
    internal class cBitmapSkin
    {
        public static void CreateControlRegion(Control ctl, Bitmap bmp)
        {
            if (ctl == null || bmp == null)
                return;

            ctl.Width = bmp.Width;
            ctl.Height = bmp.Height;

            // Controls that are neither a Form nor a Button are only resized.
            if (ctl is Form)
            {
                Form _form = (Form)ctl;

                // The form grows past the bitmap, but the region built below covers only the
                // bitmap itself, so a 400x300 bitmap gives a 415x335 form clipped to 400x300.
                _form.Width += 15;
                _form.Height += 35;

                _form.FormBorderStyle = FormBorderStyle.None;
                _form.BackgroundImage = bmp;

                System.Drawing.Drawing2D.GraphicsPath graphicsPath
                    = CalculateControlGraphicsPath(bmp);

                _form.Region = new System.Drawing.Region(graphicsPath);

            }
            else if (ctl is Button)
            {
                Button _bt = (Button)ctl;

                _bt.Text = "";

                _bt.BackgroundImage = bmp;

                System.Drawing.Drawing2D.GraphicsPath graphicsPath
                    = CalculateControlGraphicsPath(bmp);

                _bt.Region = new System.Drawing.Region(graphicsPath);
            }
        }

        static private System.Drawing.Drawing2D.GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
        {
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.AddRectangle(new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return gp;
        }
    }
}
