/*
 * A panel whose height comes from ControlsProperties; its background is painted as two bands, dark
 * grey on the top half and black on the bottom half.
 */
using System.Windows.Forms;
using System.Drawing;

using LORROLIO.Utils;

namespace LORROLIO.UIControls
{
    class LorrolioAdvertisingPnel : Panel
    {
        ControlsProperties properties = ControlsProperties.getInstance();

        public LorrolioAdvertisingPnel()
            : base()
        {
            this.Height = properties.AdvertisingPanelHeight;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            using (SolidBrush brush = new SolidBrush(Color.FromArgb(0x323232)))
                e.Graphics.FillRectangle(brush, 0, 0, Width, Height/2);

            // Height/2 uses integer division, so with an odd height such as 51 both bands are 25
            // pixels and the last row keeps the base background.
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(0, 0, 0)))
                e.Graphics.FillRectangle(brush, 0, Height/2, Width, Height / 2);
		}
    }
}
