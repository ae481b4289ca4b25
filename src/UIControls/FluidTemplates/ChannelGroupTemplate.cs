/*
 * Renders one list row for a ChannelGroupItem: an icon on the left, a main title and up to two
 * sub-labels. InitControl builds the controls with sizes from ControlsProperties and the screen
 * width. OnBindValue fills them for each bound item, placing the second sub-label at the right
 * edge and giving the first sub-label the width in between. The Graphics passed to the constructor
 * is used to measure text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Fluid;
using Fluid.Controls;
using LORROLIO.Util;
using LORROLIO.UIControls.FluidControls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Utils;

namespace LORROLIO.UIControls.FluidTemplates
{
    class ChannelGroupTemplate : LorrolioTemplate
    {
        private int m_height = 50;
        private int m_imgWidth = 50;
        private int m_imgLeftOffset = 5;
        private int m_imgRightOffset = 5;
        private int m_mainRowHeight = 27;
        public FluidListBox ListBox { get { return this.Parent as FluidListBox; } }

        private object m_data = null;
        private FluidLabel m_label = null;
        private FluidLabel m_labelSub1 = null;
        private FluidLabel m_labelSub2 = null;
        private FluidImageBox m_icon = null;

        private Graphics m_graphics = null;
        private Font m_font = null;

        public ChannelGroupTemplate(Graphics graphics, Font fnt)
        {
            // Throws only when both arguments are null; if just one is null it is stored as null.
            if (graphics != null || fnt != null)
            {
                m_graphics = graphics;
                m_font = fnt;
            }
            else
                throw new ArgumentException("Graphics argument cannot be null.");
        }

        protected override void InitControl()
        {
            base.InitControl();
            m_height = ControlsProperties.getInstance().ListItemHeight;
            m_imgWidth = ControlsProperties.getInstance().NewsIcon.Width;
            m_mainRowHeight = ControlsProperties.getInstance().ListItemHeightMainRow;

            Rectangle bounds = Screen.PrimaryScreen.Bounds;

            // The icon box starts 5 pixels from the left and spans the full row height.
            m_icon = new FluidImageBox(m_imgLeftOffset, 0, m_imgWidth, m_height);
            this.Controls.Add(m_icon);

            // The text column starts after the icon and both offsets; with a 50-pixel icon it
            // starts at 50 + 5 + 5 = 60.
            int paddingLeft = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;
            m_label = new FluidLabel("", paddingLeft, 0, bounds.Width - paddingLeft, m_mainRowHeight);
            m_label.Font = ControlsProperties.getInstance().FontMain;
            m_label.LineAlignment = StringAlignment.Center;
            this.Controls.Add(m_label);

            // Sub-labels start with zero left and width; OnBindValue sets their position on each
            // bind.
            m_labelSub1 = new FluidLabel("", 0, m_mainRowHeight, 0, m_height - m_mainRowHeight);
            m_labelSub1.Font = ControlsProperties.getInstance().FontAdditional;
            m_labelSub1.LineAlignment = StringAlignment.Center;
            this.Controls.Add(m_labelSub1);

            m_labelSub2 = new FluidLabel("", 0, m_mainRowHeight, 0, m_height - m_mainRowHeight);
            m_labelSub2.Font = ControlsProperties.getInstance().FontAdditional;
            m_labelSub2.LineAlignment = StringAlignment.Center;
            this.Controls.Add(m_labelSub2);
        }

        void itemDelete_Click(object sender, EventArgs e)
        {
        }

        protected override void OnBindValue(object value)
        {
            // Values of any other type leave the row as it was.
            if (value is ChannelGroupItem)
            {
                ChannelGroupItem item = (ChannelGroupItem)value;

                m_icon.Icon = item.Icon;
                m_data = item.Data;

                if (item.useAltColors)
                {
                    m_label.ForeColor = Color.Gray;
                    m_labelSub1.ForeColor = Color.Gray;
                    m_labelSub2.ForeColor = Color.Gray;
                }
                else
                {
                    m_label.ForeColor = Color.Black;
                    m_labelSub1.ForeColor = Color.Black;
                    m_labelSub2.ForeColor = Color.Black;
                }

                m_label.Text = item.Title;

                //there are news or weather items
                if (item.LabelSub1 != "" || item.LabelSub2 != "")
                {

                    m_label.Top = 0;
                    SizeF size = m_graphics.MeasureString(item.LabelSub2, m_labelSub2.Font);
                    // Right-aligns the second sub-label with a 10-pixel margin. On a 240-pixel
                    // screen, a 50-pixel text gives left 240 - 50 - 10 = 180 and width 60, which
                    // reaches the edge.
                    int l = (int)(Screen.PrimaryScreen.Bounds.Width - size.Width) - 10;
                    m_labelSub2.Text = item.LabelSub2;
                    m_labelSub2.Left = l;
                    m_labelSub2.Width = (int)size.Width + 10;

                    size = m_graphics.MeasureString(item.LabelSub2, m_labelSub1.Font);

                    int paddingLeft = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;
                    // The first sub-label fills from the text column to 5 pixels before the
                    // second; with the values above it is 180 - 5 - 60 = 115 pixels wide.
                    m_labelSub1.Width = l - 5 - paddingLeft;
                    m_labelSub1.Left = paddingLeft;

                    m_labelSub1.Text = item.LabelSub1;
                }
                //there are only sites
                else
                {
                    m_labelSub1.Text = "";
                    m_labelSub2.Text = "";
                    // With no sub-labels the title is centered vertically: with row height 50 and
                    // label height 27, its top is 25 - 13 = 12.
                    m_label.Top = m_height / 2 - m_label.Height / 2;
                }
            }
        }
    }
}
