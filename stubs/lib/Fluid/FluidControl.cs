// Stand-in for the Fluid.Controls touch-list library: the base of its light controls, drawn and fed input by a FluidHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Fluid.Controls
{
    public enum Gesture { None, RightClick }

    /// <summary>A pointer event; X and Y are in the host's client coordinates.</summary>
    public class PointEventArgs : EventArgs
    {
        private Gesture m_gesture;
        private int m_x, m_y;

        public PointEventArgs(Gesture gesture, int x, int y)
        {
            m_gesture = gesture;
            m_x = x;
            m_y = y;
        }

        public Gesture Gesture { get { return m_gesture; } }
        public int X { get { return m_x; } }
        public int Y { get { return m_y; } }
    }

    public class GestureEventArgs : PointEventArgs
    {
        public GestureEventArgs(Gesture gesture, int x, int y) : base(gesture, x, y) { }
    }

    /// <summary>What holds top-level controls: the host itself or a panel on it.</summary>
    public interface IControlContainer
    {
        FluidHost Host { get; }
    }

    public class FluidControlCollection : IEnumerable<FluidControl>
    {
        private List<FluidControl> m_items = new List<FluidControl>();
        private FluidControl m_owner;

        internal FluidControlCollection(FluidControl owner)
        {
            m_owner = owner;
        }

        public void Add(FluidControl control)
        {
            control.Parent = m_owner;
            control.Container = m_owner as IControlContainer;
            m_items.Add(control);
            m_owner.Invalidate();
        }

        public IEnumerator<FluidControl> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_items.GetEnumerator(); }
    }

    /// <summary>
    /// A windowless control: a rectangle inside its parent that paints itself on the host's
    /// Graphics. Left/Top are relative to the parent (or to the host for top-level controls).
    /// </summary>
    public class FluidControl
    {
        private Rectangle m_bounds;
        private Color m_backColor = Color.Empty;
        private Color m_foreColor = Color.Black;
        private Font m_font;

        public FluidControl() { }

        public FluidControl(int x, int y, int width, int height)
        {
            m_bounds = new Rectangle(x, y, width, height);
        }

        public int Left { get { return m_bounds.X; } set { m_bounds.X = value; Invalidate(); } }
        public int Top { get { return m_bounds.Y; } set { m_bounds.Y = value; Invalidate(); } }
        public int Width { get { return m_bounds.Width; } set { m_bounds.Width = value; Invalidate(); } }
        public int Height { get { return m_bounds.Height; } set { m_bounds.Height = value; Invalidate(); } }
        internal Rectangle Bounds { get { return m_bounds; } set { m_bounds = value; } }

        public Color BackColor { get { return m_backColor; } set { m_backColor = value; Invalidate(); } }
        public Color ForeColor { get { return m_foreColor; } set { m_foreColor = value; Invalidate(); } }

        /// <summary>Falls back to the parent's font, then to the default control font.</summary>
        public Font Font
        {
            get
            {
                if (m_font != null) return m_font;
                return Parent != null ? Parent.Font : Control.DefaultFont;
            }
            set { m_font = value; Invalidate(); }
        }

        public FluidControl Parent { get; internal set; }

        /// <summary>The host or panel the control (or its nearest ancestor) was added to.</summary>
        public IControlContainer Container
        {
            get
            {
                if (m_container != null) return m_container;
                return Parent != null ? Parent.Container : null;
            }
            internal set { m_container = value; }
        }
        private IControlContainer m_container;

        internal FluidHost Host { get { return Container != null ? Container.Host : null; } }

        /// <summary>Top-left corner in host coordinates.</summary>
        internal Point HostLocation
        {
            get
            {
                Point p = m_bounds.Location;
                FluidControl panel = m_container as FluidControl;
                if (panel != null)
                    p.Offset(panel.HostLocation);
                return p;
            }
        }

        internal Rectangle HostBounds { get { return new Rectangle(HostLocation, m_bounds.Size); } }

        protected virtual void InitControl() { }

        /// <summary>Paints the control into rc, its rectangle in host coordinates.</summary>
        internal virtual void Paint(Graphics g, Rectangle rc)
        {
            if (m_backColor != Color.Empty)
                using (SolidBrush b = new SolidBrush(m_backColor))
                    g.FillRectangle(b, rc);
        }

        internal virtual void Invalidate()
        {
            FluidHost host = Host;
            if (host != null && Parent == null)
                host.Invalidate(HostBounds);
            else if (Parent != null)
                Parent.Invalidate();
        }

        internal virtual void OnDown(PointEventArgs e) { }
        internal virtual void OnMove(PointEventArgs e) { }
        public virtual void OnUp(PointEventArgs e) { }
        public virtual void OnGesture(GestureEventArgs e) { }
        internal virtual void OnWheel(int delta) { }
        internal virtual void OnKeyDown(KeyEventArgs e) { }
    }
}
