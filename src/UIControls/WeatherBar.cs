/*
 * Paints one weather reading as either a compact strip or a large panel. The constructor resolves
 * the images for the size variant and turns the numeric wind direction into a compass label.
 * OnPaint then picks paintSmall or paintBig, and draws nothing unless an image list with a
 * non-null first image exists. Both painters stack every image of the list into the same
 * rectangle, sized by the first image, and share prepareDate for the date line.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using LORROLIO.UIControls;
using System.Collections.Generic;
using LORROLIO.Utils;
using LORROLIO.Models;
namespace LORROLIO.UIControls
{
    public class WeatherBar : UserControl
    {
        public WeatherBar(Weather weather, bool isBig) : this(weather, isBig, null) {}

        private System.ComponentModel.IContainer components = null;

        private int m_imgOffsetLeft = 5;
        private int m_imgOffsetRight = 5;
        private Weather m_weather = null;
        private List<LorrolioImage> m_imgs = null;
        private bool m_isBig = false;
        private string m_windDirection = "";
        private string m_siteTitle = null;

        public WeatherBar(Weather weather, bool isBig, string siteTitle )
        {
            BackColor = ControlsProperties.getInstance().ListColorBackground;
            InitializeComponent();
            TabStop = false;
            m_isBig = isBig;
            m_weather = weather;
            // The size flag selects the big or small image set, and the first image's size later
            // fixes the icon rectangle.
            m_imgs = WeatherUtils.CreateImage(m_weather, isBig ? WeatherUtils.WEATHER_BIG : WeatherUtils.WEATHER_SMALL);
            // Values 1 to 8 run clockwise from north in 45-degree steps as Russian compass
            // letters; 0 and any other value leave the label empty.
            switch (m_weather.WindDirection)
            {
                case 0:
                    m_windDirection = ""; break;
                case 1:
                    m_windDirection = "С"; break;
                case 2:
                    m_windDirection = "С-В"; break;
                case 3:
                    m_windDirection = "В"; break;
                case 4:
                    m_windDirection = "Ю-В"; break;
                case 5:
                    m_windDirection = "Ю"; break;
                case 6:
                    m_windDirection = "Ю-З"; break;
                case 7:
                    m_windDirection = "З"; break;
                case 8:
                    m_windDirection = "С-З"; break;
            }
            m_siteTitle = siteTitle;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Nothing is drawn while there are no images or the first is missing, because every
            // layout below is sized from the first image.
            if (m_imgs == null || m_imgs[0] == null)
                return;

            if (!m_isBig)
                paintSmall(e);
            else if (m_isBig == true)
                paintBig(e);
        }

        /// <summary>
        /// A non-empty relative day gets a trailing comma, giving the relative day, the day and
        /// month, then the weekday; when the relative day is empty the result starts with a space
        /// before the day and month.
        /// </summary>
        private string prepareDate()
        {
            DateTime date = m_weather.Date;
            String relativeDay = LORROLIO.Utils.DateTimeUtils.getRelativeDay(date);
            StringBuilder day = new StringBuilder(relativeDay);
            if (day.Length != 0) day.Append(",");
            return String.Format("{0} {1}, {2}", day, LORROLIO.Utils.DateTimeUtils.getDayMonth(date), LORROLIO.Utils.DateTimeUtils.getDayOfWeek(date));
        }

        private void paintSmall(PaintEventArgs e)
        {
            // The icon sits at the left offset and is centred vertically: a 32-pixel image in a
            // 49-pixel bar gets Top 24 - 16 = 8.
            Rectangle dstRect = new Rectangle(m_imgOffsetLeft, Height / 2 - m_imgs[0].Height / 2, m_imgs[0].Width, m_imgs[0].Height);
            //draw weather image
            foreach (LorrolioImage img in m_imgs)
                img.Draw(e.Graphics, dstRect);
            //draw temperature
            String temperature = String.Format("{0} {1}C", m_weather.Temperature, (char)176);
            SizeF sizeTemperature = e.Graphics.MeasureString(temperature, ControlsProperties.getInstance().FontMain);
            SolidBrush blackBrush = new SolidBrush(Color.Black);
            // The temperature is right-aligned by starting at Width minus its measured width, for
            // example 142 - 40 = 102.
            e.Graphics.DrawString(temperature, ControlsProperties.getInstance().FontMain, blackBrush, Width - sizeTemperature.Width, Height / 2 - sizeTemperature.Height / 2);

            // The date starts just past the icon, at the same y as the temperature.
            e.Graphics.DrawString(prepareDate(), ControlsProperties.getInstance().FontMain, blackBrush, m_imgs[0].Width + m_imgOffsetLeft + m_imgOffsetRight, Height / 2 - sizeTemperature.Height / 2);
            blackBrush.Dispose();

             //drawbounds
            using (Pen pen = new Pen(ControlsProperties.getInstance().ListColorBorderTop))
                e.Graphics.DrawLine(pen, 0, 0, Width, 0);
            // Small mode draws both a top and a bottom border line.
            using (Pen pen = new Pen(ControlsProperties.getInstance().ListColorBorderBottom))
                e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
        }

        private void paintBig(PaintEventArgs e)
        {
            Font defaultFont = ControlsProperties.getInstance().FontMain;
            // A temporary font twice the main size, disposed at the end; the shared main font is
            // not disposed.
            Font bigFont = new Font(defaultFont.Name, defaultFont.Size * 2, defaultFont.Style);
            Brush brush = new SolidBrush(Color.Black);
            String temperature = String.Format("{0} {1}C", m_weather.Temperature, (char)176);
            SizeF sizeTemperature = e.Graphics.MeasureString(temperature, bigFont);
            SizeF sizeSiteTitle = new SizeF(0, 0);

            // An optional site title is centred at the top, 5 pixels down, and its height shifts
            // the temperature and the info rows downward; without a title the shift is zero.
            if (!String.IsNullOrEmpty(m_siteTitle))
            {
                sizeSiteTitle = e.Graphics.MeasureString(m_siteTitle, defaultFont);
                e.Graphics.DrawString(m_siteTitle, defaultFont, brush, (int)(Width/2 - sizeSiteTitle.Width/2), 5);
            }

            int x = m_imgs[0].Width + m_imgOffsetLeft + m_imgOffsetRight;
            e.Graphics.DrawString(temperature, bigFont, brush, x, Height / 2 - sizeTemperature.Height / 2 + (int)sizeSiteTitle.Height);

            // y is the centre line of the three info rows, which start at y - h - h/2, y - h/2 and
            // y + h - h/2 for text height h; with Height 100, h 14 and a 14-pixel title, y is 64
            // and the rows start at 43, 57 and 71.
            int y = Height / 2 + (int)sizeSiteTitle.Height;
            // The info column starts to the right of the big temperature text.
            x = x + (int)sizeTemperature.Width + m_imgOffsetRight;
            String strWindInfo = String.Format("{0} {1} м/c", m_windDirection, m_weather.WindSpeed);
            SizeF sizeWindInfo = e.Graphics.MeasureString(strWindInfo, defaultFont);
            LorrolioImage windDirectionImg = ControlsProperties.getInstance().WeatherWind;
            LorrolioImage humidityImg = ControlsProperties.getInstance().WeatherHumidity;
            LorrolioImage pressureImg = ControlsProperties.getInstance().WeatherPressure;

            // The vertical position is offset by the site title, measured again here.
            Rectangle dstRect = new Rectangle(m_imgOffsetLeft, Height / 2 - m_imgs[0].Height / 2 + (int)e.Graphics.MeasureString(m_siteTitle, defaultFont).Height, m_imgs[0].Width, m_imgs[0].Height);
            //draw weather image
            foreach (LorrolioImage img in m_imgs)
                img.Draw(e.Graphics, dstRect);

            // All three small icons use the wind icon's width and height.
            dstRect = new Rectangle(x, y - (int)sizeWindInfo.Height - (int)sizeWindInfo.Height/2, windDirectionImg.Width, windDirectionImg.Height);
            windDirectionImg.Draw(e.Graphics, dstRect);

            dstRect = new Rectangle(x, y - (int)sizeWindInfo.Height/2, windDirectionImg.Width, windDirectionImg.Height);
            humidityImg.Draw(e.Graphics, dstRect);

            dstRect = new Rectangle(x, y + (int)sizeWindInfo.Height - (int)sizeWindInfo.Height/2, windDirectionImg.Width, windDirectionImg.Height);
            pressureImg.Draw(e.Graphics, dstRect);

            // Each text row starts past the wind icon's width plus the right offset, level with
            // its icon.
            e.Graphics.DrawString(strWindInfo, defaultFont, brush, x + windDirectionImg.Width + m_imgOffsetRight, y - (int)sizeWindInfo.Height - (int)sizeWindInfo.Height/2);
            e.Graphics.DrawString(String.Format("{0} %", m_weather.Humidity), defaultFont, brush, x + windDirectionImg.Width + m_imgOffsetRight, y  - (int)sizeWindInfo.Height/2);
            e.Graphics.DrawString(String.Format("{0} мм рт. ст.", m_weather.Pressure), defaultFont, brush, x + windDirectionImg.Width + m_imgOffsetRight, y + (int)sizeWindInfo.Height - (int)sizeWindInfo.Height / 2);

            string date = prepareDate();
            SizeF sizeDate = e.Graphics.MeasureString(date, defaultFont);
            // The date is centred horizontally, 5 pixels below the site title or at 5 when there
            // is none; only a bottom border follows in this mode.
            e.Graphics.DrawString(date, defaultFont, brush, (int)(Width / 2 - sizeDate.Width / 2), (int)sizeSiteTitle.Height + 5);

            //drawbounds
            using (Pen pen = new Pen(ControlsProperties.getInstance().ListColorBorderBottom))
                e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
            brush.Dispose();
            bigFont.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The default size is 142 by 49.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WeatherBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "WeatherBar";
            this.Size = new System.Drawing.Size(142, 49);
            this.ResumeLayout(false);
        }
    }
}
