// Stand-in for Fluid.Controls.FluidListBox: a scrolling list that paints each item through its template and raises ItemClick.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LORROLIO.UIControls;

namespace Fluid.Controls
{
    public class ListBoxItemEventArgs : EventArgs
    {
        private object m_item;
        private int m_itemIndex;

        public ListBoxItemEventArgs(object item, int itemIndex)
        {
            m_item = item;
            m_itemIndex = itemIndex;
        }

        public object Item { get { return m_item; } }
        public int ItemIndex { get { return m_itemIndex; } }
    }

    public class FluidListBox : FluidControl
    {
        private const int DragThreshold = 4;

        private IList m_data;
        private FluidTemplate m_template;
        private int m_itemHeight = 32;
        private int m_selected = -1;
        private int m_scroll;
        private int m_pressed = -1, m_selectedBeforePress = -1;
        private int m_downY, m_downScroll;
        private bool m_dragging;
        private IListTheme m_theme;

        public event EventHandler<ListBoxItemEventArgs> ItemClick;

        public FluidListBox(int x, int y, int width, int height) : base(x, y, width, height) { }

        public FluidTemplate ItemTemplate
        {
            get { return m_template; }
            set
            {
                m_template = value;
                if (value != null)
                {
                    value.Parent = this;
                    value.Bounds = new Rectangle(0, 0, Width, m_itemHeight);
                }
                Invalidate();
            }
        }

        /// <summary>Setting it again (even the same list) shows its current contents.</summary>
        public IList DataSource
        {
            get { return m_data; }
            set
            {
                m_data = value;
                if (m_selected >= ItemCount)
                    m_selected = -1;
                ScrollTo(m_scroll);
                Invalidate();
            }
        }

        public int ItemCount { get { return m_data != null ? m_data.Count : 0; } }

        public int ItemHeight
        {
            get { return m_itemHeight; }
            set
            {
                m_itemHeight = Math.Max(1, value);
                if (m_template != null)
                    m_template.Height = m_itemHeight;
                ScrollTo(m_scroll);
                Invalidate();
            }
        }

        public int SelectedItemIndex
        {
            get { return m_selected; }
            set { m_selected = value >= 0 && value < ItemCount ? value : -1; EnsureVisible(m_selected); Invalidate(); }
        }

        /// <summary>Returns null for an index outside the list (such as -1, no selection).</summary>
        public object GetItem(int index)
        {
            return index >= 0 && index < ItemCount ? m_data[index] : null;
        }

        /// <summary>Takes the row height and colours. The phone draws without alpha, so the
        /// theme's colours are drawn opaque whatever their alpha byte.</summary>
        public void applyTheme(IListTheme theme)
        {
            m_theme = theme;
            ItemHeight = theme.ListItemHeight;
        }

        private static Color Opaque(Color c, Color fallback)
        {
            return c.IsEmpty ? fallback : Color.FromArgb(255, c.R, c.G, c.B);
        }

        /// <summary>The part of the list the host shows: the list's height cut at the host's bottom.</summary>
        private int ViewHeight
        {
            get
            {
                FluidHost host = Host;
                int h = Height;
                if (host != null)
                    h = Math.Min(h, host.ClientSize.Height - HostLocation.Y);
                return Math.Max(0, h);
            }
        }

        private void ScrollTo(int scroll)
        {
            int max = Math.Max(0, ItemCount * m_itemHeight - ViewHeight);
            int s = Math.Max(0, Math.Min(scroll, max));
            if (s != m_scroll)
            {
                m_scroll = s;
                Invalidate();
            }
        }

        private void EnsureVisible(int index)
        {
            if (index < 0)
                return;
            int top = index * m_itemHeight;
            if (top < m_scroll)
                ScrollTo(top);
            else if (top + m_itemHeight > m_scroll + ViewHeight)
                ScrollTo(top + m_itemHeight - ViewHeight);
        }

        private int IndexAt(int hostY)
        {
            int y = hostY - HostLocation.Y;
            if (y < 0 || y >= ViewHeight)
                return -1;
            int index = (y + m_scroll) / m_itemHeight;
            return index < ItemCount ? index : -1;
        }

        internal override void Paint(Graphics g, Rectangle rc)
        {
            Color back = m_theme != null ? Opaque(m_theme.ListColorBackground, Color.White) : Color.White;
            using (SolidBrush b = new SolidBrush(back))
                g.FillRectangle(b, rc);
            if (m_template == null || ItemCount == 0)
                return;
            Region clip = g.Clip;
            g.SetClip(new Rectangle(rc.X, rc.Y, rc.Width, ViewHeight), CombineMode.Intersect);
            int first = m_scroll / m_itemHeight;
            for (int i = first; i < ItemCount; i++)
            {
                Rectangle row = new Rectangle(rc.X, rc.Y + i * m_itemHeight - m_scroll, rc.Width, m_itemHeight);
                if (row.Top >= rc.Bottom)
                    break;
                PaintRow(g, row, i);
            }
            g.Clip = clip;
        }

        private void PaintRow(Graphics g, Rectangle row, int index)
        {
            if (index == m_selected)
            {
                Color top = m_theme != null ? Opaque(m_theme.ListColorSelectedTop, SystemColors.Highlight) : SystemColors.Highlight;
                Color bottom = m_theme != null ? Opaque(m_theme.ListColorSelectedBottom, SystemColors.Highlight) : SystemColors.Highlight;
                using (LinearGradientBrush b = new LinearGradientBrush(new Rectangle(row.X, row.Y - 1, row.Width, row.Height + 2),
                    top, bottom, LinearGradientMode.Vertical))
                    g.FillRectangle(b, row);
            }
            else if (m_theme != null)
            {
                using (Pen p = new Pen(Opaque(m_theme.ListColorBorderTop, Color.White)))
                    g.DrawLine(p, row.Left, row.Top, row.Right, row.Top);
                using (Pen p = new Pen(Opaque(m_theme.ListColorBorderBottom, Color.Gray)))
                    g.DrawLine(p, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
            }
            m_template.Bind(m_data[index]);
            m_template.Paint(g, row);
        }

        private void RaiseItemClick(int index)
        {
            EventHandler<ListBoxItemEventArgs> handler = ItemClick;
            if (handler != null)
                handler(this, new ListBoxItemEventArgs(m_data[index], index));
        }

        internal override void OnDown(PointEventArgs e)
        {
            m_pressed = IndexAt(e.Y);
            m_downY = e.Y;
            m_downScroll = m_scroll;
            m_dragging = false;
            m_selectedBeforePress = m_selected;
            if (m_pressed >= 0)
            {
                m_selected = m_pressed;
                Invalidate();
            }
        }

        internal override void OnMove(PointEventArgs e)
        {
            if (!m_dragging && Math.Abs(e.Y - m_downY) > DragThreshold)
            {
                // A drag scrolls; the row it started on is not chosen.
                m_dragging = true;
                m_selected = m_selectedBeforePress;
                Invalidate();
            }
            if (m_dragging)
                ScrollTo(m_downScroll - (e.Y - m_downY));
        }

        /// <summary>A release on the pressed row is a click; a drag or a gesture's release is not.</summary>
        public override void OnUp(PointEventArgs e)
        {
            int pressed = m_pressed;
            m_pressed = -1;
            if (e.Gesture != Gesture.None || m_dragging || pressed < 0)
                return;
            if (IndexAt(e.Y) == pressed)
                RaiseItemClick(pressed);
        }

        /// <summary>Selects the row under the gesture and passes the gesture to the template bound to it.</summary>
        public override void OnGesture(GestureEventArgs e)
        {
            int index = IndexAt(e.Y);
            if (index < 0 || m_template == null)
                return;
            m_selected = index;
            Invalidate();
            FluidHost host = Host;
            if (host != null)
                host.Update();
            m_template.Bind(m_data[index]);
            m_template.OnGesture(e);
        }

        internal override void OnWheel(int delta)
        {
            ScrollTo(m_scroll - delta / 120 * m_itemHeight);
        }

        internal override void OnKeyDown(KeyEventArgs e)
        {
            int count = ItemCount;
            if (count == 0)
                return;
            int page = Math.Max(1, ViewHeight / m_itemHeight);
            int index = m_selected;
            switch (e.KeyCode)
            {
                case Keys.Up: index = index < 0 ? 0 : index - 1; break;
                case Keys.Down: index = index + 1; break;
                case Keys.PageUp: index = index - page; break;
                case Keys.PageDown: index = index + page; break;
                case Keys.Home: index = 0; break;
                case Keys.End: index = count - 1; break;
                case Keys.Enter:
                    e.Handled = true;
                    if (m_selected >= 0)
                        RaiseItemClick(m_selected);
                    return;
                default:
                    return;
            }
            e.Handled = true;
            SelectedItemIndex = Math.Max(0, Math.Min(count - 1, index));
        }
    }
}
