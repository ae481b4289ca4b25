// Stand-in for Fluid.Controls.FluidHost: the one real window control that paints the Fluid controls added to it and hands them mouse and key input.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Fluid.Controls
{
    public class FluidHost : Control, IControlContainer
    {
        private List<FluidControl> m_controls = new List<FluidControl>();
        private FluidControl m_captured;
        private FluidControl m_focused;
        private bool m_handleTapAndHold;

        public FluidHost()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            TabStop = true;
        }

        FluidHost IControlContainer.Host { get { return this; } }

        /// <summary>When set, a right click (the desktop's tap and hold) is passed as a gesture.</summary>
        public bool HandleTapAndHold { get { return m_handleTapAndHold; } set { m_handleTapAndHold = value; } }

        public void Add(FluidControl control)
        {
            control.Container = this;
            m_controls.Add(control);
            if (m_focused == null)
                m_focused = control;
            Invalidate();
        }

        private FluidControl ControlAt(int x, int y)
        {
            for (int i = m_controls.Count - 1; i >= 0; i--)
                if (m_controls[i].HostBounds.Contains(x, y))
                    return m_controls[i];
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (FluidControl c in m_controls)
            {
                Rectangle rc = c.HostBounds;
                if (rc.IntersectsWith(e.ClipRectangle))
                    c.Paint(e.Graphics, rc);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            FluidControl c = ControlAt(e.X, e.Y);
            if (c == null)
                return;
            m_focused = c;
            if (e.Button == MouseButtons.Right)
            {
                if (m_handleTapAndHold)
                    c.OnGesture(new GestureEventArgs(Gesture.RightClick, e.X, e.Y));
            }
            else if (e.Button == MouseButtons.Left)
            {
                m_captured = c;
                c.OnDown(new PointEventArgs(Gesture.None, e.X, e.Y));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_captured != null)
                m_captured.OnMove(new PointEventArgs(Gesture.None, e.X, e.Y));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            FluidControl c = m_captured;
            m_captured = null;
            if (c != null && e.Button == MouseButtons.Left)
                c.OnUp(new PointEventArgs(Gesture.None, e.X, e.Y));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            FluidControl c = ControlAt(e.X, e.Y) ?? m_focused;
            if (c != null)
                c.OnWheel(e.Delta);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown:
                case Keys.Home: case Keys.End: case Keys.Enter:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && m_focused != null)
                m_focused.OnKeyDown(e);
        }
    }
}
