// Stand-in for Fluid.Controls.FluidTemplate: the row stamp a FluidListBox binds to each item and paints through its controls.
using System.Drawing;

namespace Fluid.Controls
{
    public class FluidTemplate : FluidControl
    {
        private FluidControlCollection m_controls;

        public FluidTemplate()
        {
            m_controls = new FluidControlCollection(this);
            InitControl();
        }

        public FluidControlCollection Controls { get { return m_controls; } }

        protected virtual void OnBindValue(object value) { }

        internal void Bind(object value)
        {
            OnBindValue(value);
        }

        /// <summary>A stamp: changing its controls while binding must not repaint the host.</summary>
        internal override void Invalidate() { }

        internal override void Paint(Graphics g, Rectangle rc)
        {
            base.Paint(g, rc);
            Region clip = g.Clip;
            g.SetClip(rc, System.Drawing.Drawing2D.CombineMode.Intersect);
            foreach (FluidControl c in m_controls)
                c.Paint(g, new Rectangle(rc.X + c.Left, rc.Y + c.Top, c.Width, c.Height));
            g.Clip = clip;
        }
    }
}
