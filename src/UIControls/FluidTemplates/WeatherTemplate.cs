/*
 * Lays out and fills one weather row in a fluid list: an icon on the left, a title on a top row,
 * and beneath it a temperature label and an updated-time label. InitControl creates the labels
 * with provisional positions. OnBindValue then resizes and moves them for each WeatherItem by
 * measuring text with the Graphics passed to the constructor. The temperature label's measured
 * width decides where the title and the updated label start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.UIControls.FluidControls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Utils;

using Fluid.Controls;

namespace LORROLIO.UIControls.FluidTemplates
{
    public class WeatherTemplate : LorrolioTemplate
    {
        public WeatherTemplate(Graphics graphics, System.Drawing.Font fnt)
        {           
            // Throws only when both graphics and font are null; OnBindValue measures text with the
            // stored graphics object.
            if (graphics != null || fnt != null)
            {
                m_graphics = graphics;
                m_font = fnt;
            }
            else
            {
                throw new ArgumentException("Graphics argument cannot be null.");
            }
        }

        protected override void InitControl()
        {
            // Unlike ChannelTemplate, the base runs first here and the sizes are read after it.
            base.InitControl();
            ControlsProperties controlsProps = ControlsProperties.getInstance();
            m_height = controlsProps.ListItemHeight;
            m_imgWidth = ControlsProperties.getInstance().NewsIcon.Width;
            m_mainRowHeight = controlsProps.ListItemHeightMainRow;
            
            Rectangle srceenBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            //init label with weather icon
            m_icon = new FluidImageBox(m_imgLeftOffset, 0, m_imgWidth, m_height);
            
            Controls.Add(m_icon);
            //init label with weather title
            int x = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;

            // The title fills the main row, 27 pixels high by default; its Left is moved at bind
            // time.
            m_label = new FluidLabel("", 0, 0, srceenBounds.Width - x, m_mainRowHeight);
            m_label.Font = controlsProps.FontMain;
            m_label.LineAlignment = System.Drawing.StringAlignment.Center;

            Controls.Add(m_label);

            //init label that updated text
            m_labelUpdated = new FluidLabel("", 0, m_mainRowHeight, 0, m_height - m_mainRowHeight);
            // The label just created has zero width until OnBindValue measures its text; the
            // temperature label below is made the same way.
            m_labelUpdated.Font = controlsProps.FontAdditional;
            m_labelUpdated.LineAlignment = System.Drawing.StringAlignment.Center;

            Controls.Add(m_labelUpdated);

            //init label with temperature
            m_labelTemperature = new FluidLabel("", x, m_mainRowHeight, 0, m_height - m_mainRowHeight);
            m_labelTemperature.Font = controlsProps.FontAdditional;
            m_labelTemperature.LineAlignment = System.Drawing.StringAlignment.Center;

            Controls.Add(m_labelTemperature);
        }

        void itemDelete_Click(object sender, EventArgs e)
        {
        }

        protected override void OnBindValue(object value)
        {
            if (value is WeatherItem)
            {
                WeatherItem wi = (WeatherItem)value;
                ControlsProperties controlsProp = ControlsProperties.getInstance();

                m_icon.Icons = wi.Icons;
                m_data = wi.Data;
                
                // Fonts are reset on every bind, and the temperature switches to the main font
                // here, so the measuring below uses that font.
                m_labelTemperature.Font = controlsProp.FontMain;
                m_labelUpdated.Font = controlsProp.FontAdditional;
                m_label.Font = controlsProp.FontMain;

                if (wi.useAltColors)
                {
                    m_label.ForeColor = Color.Gray;
                    m_labelUpdated.ForeColor = Color.Gray;
                    m_labelTemperature.ForeColor = Color.Gray;
                }
                else
                {
                    m_label.ForeColor = Color.Black;
                    m_labelUpdated.ForeColor = Color.Black;
                    m_labelTemperature.ForeColor = Color.Black;
                }

                m_labelTemperature.Left = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;
                // The text is set even when there is no temperature; a zero width then hides it.
                m_labelTemperature.Text = String.Format("{0} {1}C", wi.Temperature, (char)176);
                
                SizeF sizeTemperature = SizeF.Empty;
                int x = m_imgWidth + m_imgLeftOffset + m_imgRightOffset;
                
                // float.MinValue marks a missing temperature. Otherwise the label is its measured
                // width plus 10, for example 38 + 10 = 48, which pushes the title's start from 60
                // to 108 with default sizes. It is also centred in the whole row: a 16-pixel-high
                // text in a 50-pixel row gets Top 25 - 8 = 17.
                if (wi.Temperature != float.MinValue)
                {
                    sizeTemperature = m_graphics.MeasureString(m_labelTemperature.Text, m_labelTemperature.Font);
                    m_labelTemperature.Width = (int)sizeTemperature.Width + 10;
                    x = m_imgWidth + m_imgLeftOffset + m_imgRightOffset + m_labelTemperature.Width;
                    m_labelTemperature.Top = m_height / 2 - (int)(sizeTemperature.Height / 2);
                }
                else
                {
                    m_labelTemperature.Width = 0;
                }

                m_label.Text = wi.Title;
                m_label.Left = x;
                m_labelUpdated.Left = x;
                m_labelUpdated.Text = wi.Updated;
                // The updated label is sized to its text plus 10, the same padding as the
                // temperature.
                m_labelUpdated.Width = (int)m_graphics.MeasureString(wi.Updated, m_labelUpdated.Font).Width + 10;

                // Without an updated line the title is centred in the full row, at 25 - 13 = 12
                // with default heights since 27 / 2 is 13 in integer division; otherwise it sits
                // on the top row.
                if (m_labelUpdated.Text == "")
                    m_label.Top = m_height / 2 - m_label.Height / 2;
                else
                    m_label.Top = 0;
            }
        }

        public FluidListBox ListBox
        {
            // Null when the parent is not a FluidListBox.
            get { return Parent as FluidListBox; }
        }

        private int m_height = 50;
        private int m_imgWidth = 50;             
        private int m_imgLeftOffset = 5;
        private int m_imgRightOffset = 5;
        private int m_mainRowHeight = 27;
        private object m_data = null;
        private FluidLabel m_label = null;
        private FluidLabel m_labelUpdated = null;
        private FluidLabel m_labelTemperature = null;
        private FluidImageBox m_icon = null;
        private Graphics m_graphics = null;
        private System.Drawing.Font m_font = null;

    }
}
