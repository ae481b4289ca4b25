// Stand-in for Fluid.Controls.FluidImageBox: draws the program's LorrolioImage (or several, layered) centred in its rectangle.
using System.Drawing;
using LORROLIO.UIControls;

namespace Fluid.Controls
{
    public class FluidImageBox : FluidControl
    {
        private LorrolioImage[] m_icons;

        public FluidImageBox(int x, int y, int width, int height) : base(x, y, width, height) { }

        public LorrolioImage Icon
        {
            get { return m_icons != null && m_icons.Length > 0 ? m_icons[0] : null; }
            set { m_icons = value != null ? new LorrolioImage[] { value } : null; Invalidate(); }
        }

        public LorrolioImage[] Icons { get { return m_icons; } set { m_icons = value; Invalidate(); } }

        internal override void Paint(Graphics g, Rectangle rc)
        {
            base.Paint(g, rc);
            if (m_icons == null)
                return;
            foreach (LorrolioImage icon in m_icons)
            {
                if (icon == null || icon.Width == 0)
                    continue;
                icon.Draw(g, new Rectangle(rc.X + (rc.Width - icon.Width) / 2, rc.Y + (rc.Height - icon.Height) / 2,
                    icon.Width, icon.Height));
            }
        }
    }
}
