/*
 * Lays out and fills one channel row in a fluid list, with an icon box on the left and a
 * vertically centred title label taking the rest of the screen width. InitControl builds the two
 * controls once from shared sizes, and OnBindValue copies a ChannelItem's title, icon, colour
 * choice and data into them.
 */
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.UIControls.FluidControls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Utils;

using Fluid.Controls;

namespace LORROLIO.UIControls.FluidTemplates
{
    using MenuItem = System.Windows.Forms.MenuItem;
    class ChannelTemplate : LorrolioTemplate
    {

        protected override void InitControl()
        {
            ControlsProperties controlsProps = ControlsProperties.getInstance();

            // Row height and icon width come from the shared properties and are assigned before
            // base.InitControl runs.
            m_height = controlsProps.ListItemHeight;
            m_imgWidth = ControlsProperties.getInstance().NewsIcon.Width;

            base.InitControl();

            Rectangle srceenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            //init label with channel icon
            m_icon = new FluidImageBox(m_imgLeftOffset, 0, m_imgWidth, m_height);
            
            Controls.Add(m_icon);
            //init label with channel title
            int x = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;

            // With the default sizes x is 50 + 5 + 5 = 60, so on a 240-pixel-wide screen the label
            // is 180 wide.
            m_label = new FluidLabel("", x, 0, srceenBounds.Width - x, m_height);
            m_label.Font = controlsProps.FontMain;
            m_label.LineAlignment = System.Drawing.StringAlignment.Center;

            Controls.Add(m_label);
        }

        protected override void OnBindValue(object value)
        {
            // Any other value is ignored, and the row keeps what it showed before.
            if (value is ChannelItem)
            {
                ChannelItem cellItem = (ChannelItem)value;
                    
                if (!cellItem.useAltColors)
                    m_label.ForeColor = Color.Black;
                else
                    m_label.ForeColor = Color.Gray;
                m_label.Text = cellItem.Title;
                m_icon.Icon = cellItem.Icon;
                m_data = cellItem.Data;
            }
        }

        private int m_height = 50;
        private int m_imgWidth = 50;
        private int m_imgLeftOffset = 5;
        private int m_imgRightOffset = 5;
        private object m_data = null;
        private FluidLabel m_label = null;
        private FluidImageBox m_icon = null;
    }
}
