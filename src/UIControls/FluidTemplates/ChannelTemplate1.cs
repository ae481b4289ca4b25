using System;
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.UIControls.FluidControls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Utils;

using Fluid.Controls;

namespace LORROLIO.UIControls.FluidTemplates
{
    /// <summary>
    /// Entry row of a channel: the read or unread icon the item carries, the title, grey for read
    /// entries. A title that does not fit the row when wrapped to the label's width is measured
    /// with the given Graphics and cut, ending with "...". The context menu is what the form adds.
    /// </summary>
    class ChannelTemplate1 : LorrolioTemplate
    {
        private const string ELLIPSIS = "...";

        public ChannelTemplate1(Graphics graphics)
        {
            if (graphics == null)
                throw new ArgumentException("Graphics argument cannot be null.");
            m_graphics = graphics;
        }

        protected override void InitControl()
        {
            ControlsProperties controlsProps = ControlsProperties.getInstance();

            m_height = controlsProps.ListItemHeight;
            m_imgWidth = controlsProps.NewsIcon.Width;

            base.InitControl();

            Rectangle screenBounds = Screen.PrimaryScreen.Bounds;

            m_icon = new FluidImageBox(m_imgLeftOffset, 0, m_imgWidth, m_height);
            Controls.Add(m_icon);

            int x = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;
            m_label = new FluidLabel("", x, 0, screenBounds.Width - x, m_height);
            m_label.Font = controlsProps.FontMain;
            m_label.LineAlignment = StringAlignment.Center;
            Controls.Add(m_label);
        }

        protected override void OnBindValue(object value)
        {
            if (value is ChannelItem)
            {
                ChannelItem cellItem = (ChannelItem)value;

                if (!cellItem.useAltColors)
                    m_label.ForeColor = Color.Black;
                else
                    m_label.ForeColor = Color.Gray;
                m_label.Text = fitTitle(cellItem.Title);
                m_icon.Icon = cellItem.Icon;
                m_data = cellItem.Data;
            }
        }

        /// <summary>
        /// Longest start of the title that, with "...", still fits the row height.
        /// </summary>
        private string fitTitle(string title)
        {
            if (string.IsNullOrEmpty(title) || fits(title))
                return title;

            int lo = 0, hi = title.Length;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (fits(title.Substring(0, mid) + ELLIPSIS))
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return title.Substring(0, lo).TrimEnd() + ELLIPSIS;
        }

        private bool fits(string text)
        {
            SizeF size = m_graphics.MeasureString(text, m_label.Font, Math.Max(1, m_label.Width));
            return size.Height <= m_height;
        }

        private Graphics m_graphics = null;
        private int m_height = 50;
        private int m_imgWidth = 50;
        private int m_imgLeftOffset = 5;
        private int m_imgRightOffset = 5;
        private object m_data = null;
        private FluidLabel m_label = null;
        private FluidImageBox m_icon = null;
    }
}
