// Stand-in for Fluid.Controls.FluidPanel: a Fluid control covering the host that holds other Fluid controls.
using System.Drawing;
using System.Windows.Forms;

namespace Fluid.Controls
{
    public class FluidPanel : FluidControl, IControlContainer
    {
        private FluidHost m_host;
        private FluidControlCollection m_controls;

        public FluidPanel(FluidHost host) : base(0, 0, host.ClientSize.Width, host.ClientSize.Height)
        {
            m_host = host;
            m_controls = new FluidControlCollection(this);
            InitControl();
        }

        FluidHost IControlContainer.Host { get { return m_host; } }

        public FluidControlCollection Controls { get { return m_controls; } }

        private FluidControl ControlAt(int x, int y)
        {
            FluidControl found = null;
            foreach (FluidControl c in m_controls)
                if (c.HostBounds.Contains(x, y))
                    found = c;
            return found;
        }

        internal override void Paint(Graphics g, Rectangle rc)
        {
            base.Paint(g, rc);
            foreach (FluidControl c in m_controls)
                c.Paint(g, c.HostBounds);
        }

        private FluidControl m_captured;

        internal override void OnDown(PointEventArgs e)
        {
            m_captured = ControlAt(e.X, e.Y);
            if (m_captured != null)
                m_captured.OnDown(e);
        }

        internal override void OnMove(PointEventArgs e)
        {
            if (m_captured != null)
                m_captured.OnMove(e);
        }

        public override void OnUp(PointEventArgs e)
        {
            FluidControl c = m_captured;
            m_captured = null;
            if (c != null)
                c.OnUp(e);
        }

        public override void OnGesture(GestureEventArgs e)
        {
            FluidControl c = ControlAt(e.X, e.Y);
            if (c != null)
                c.OnGesture(e);
        }

        internal override void OnWheel(int delta)
        {
            foreach (FluidControl c in m_controls)
                c.OnWheel(delta);
        }

        internal override void OnKeyDown(KeyEventArgs e)
        {
            foreach (FluidControl c in m_controls)
                c.OnKeyDown(e);
        }
    }
}
