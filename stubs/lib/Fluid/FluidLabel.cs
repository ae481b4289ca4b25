// Stand-in for Fluid.Controls.FluidLabel: one line (or wrapped lines) of text drawn in its rectangle.
using System.Drawing;

namespace Fluid.Controls
{
    public class FluidLabel : FluidControl
    {
        private string m_text;
        private StringAlignment m_lineAlignment = StringAlignment.Near;

        public FluidLabel(string text, int x, int y, int width, int height) : base(x, y, width, height)
        {
            m_text = text;
        }

        public string Text { get { return m_text; } set { m_text = value; Invalidate(); } }

        public StringAlignment LineAlignment { get { return m_lineAlignment; } set { m_lineAlignment = value; Invalidate(); } }

        internal override void Paint(Graphics g, Rectangle rc)
        {
            base.Paint(g, rc);
            if (string.IsNullOrEmpty(m_text) || rc.Width <= 0 || rc.Height <= 0)
                return;
            using (StringFormat format = new StringFormat())
            using (SolidBrush brush = new SolidBrush(ForeColor))
            {
                format.LineAlignment = m_lineAlignment;
                format.Trimming = StringTrimming.EllipsisWord;
                g.DrawString(m_text, Font, brush, rc, format);
            }
        }
    }
}
