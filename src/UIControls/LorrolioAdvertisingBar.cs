/*
 * A control that shows a bitmap banner sized to the image. When clicked with both an image and a
 * URL set, it draws a frame and opens the URL through the xdg-open command. It starts at zero size
 * and stays invisible until SetImg sizes it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using LORROLIO.Utils;
using System.Diagnostics;

namespace LORROLIO.UIControls
{
    class LorrolioAdvertisingBar : Control
    {
        private string m_url = null;
        private Bitmap m_img = null;
        private const int BOARDER_HEIGHT = 2;
        ControlsProperties properties = ControlsProperties.getInstance();

        public LorrolioAdvertisingBar()
            : base()
        {
			Height = 0;
            Width = 0;
		}

        private void drawFocus()
        {
            if (m_img != null)
            {
                Graphics g = this.CreateGraphics();
                SolidBrush brush = new SolidBrush(Color.FromArgb(0x9f8000));
                // Four 2-pixel bands along the left, bottom, right and top edges form the frame;
                // they are drawn straight onto the control outside OnPaint, so the next repaint
                // erases them.
                g.FillRectangle(brush, 0, 1, 2, Height - 2);
                g.FillRectangle(brush, 1, Height - 2, Width - 2, 2);
                g.FillRectangle(brush, Width - 2, 1, 2, Height - 2);
                g.FillRectangle(brush, 1, 0, Width - 2, 2);
                brush.Dispose();
                g.Dispose();
            }
        }

        public void SetImg(Bitmap img)
        {
            m_img = img;
            // The control takes the image's exact size, e.g. a 240×40 bitmap makes a 240×40 bar.
            Height = m_img.Height;
            Width = m_img.Width;
        }
        /// <summary>
        /// Write-only; the value is opened on click exactly as given.
        /// </summary>
        public string SetUrl
        {
            set
            {
                m_url = value;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_img != null)
            {
                e.Graphics.DrawImage(m_img, 0, 0);
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            if (m_img != null && m_url != null)
            {
                drawFocus();
                // The URL is wrapped in double quotes so that it reaches xdg-open as one argument
                // even if it holds spaces or &.
                Process.Start("xdg-open", "\"" + m_url + "\"");
            }
        }

    }
}
