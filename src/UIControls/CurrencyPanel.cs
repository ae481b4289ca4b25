/*
 * Shows one exchange rate as a text line, an up or down arrow image and the change. Callers pass
 * two CurrencyRate values to updateCurrency and then call setText. setText writes the nominal and
 * symbol, the computed value and the main symbol, then lets setDecreased pick the arrow, color and
 * change text from the computed delta.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using LORROLIO.Models;
using LORROLIO.Utils;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Drawing.Imaging;
using Fluid;

namespace LORROLIO.UIControls
{
    class CurrencyPanel : Panel
    {
        ControlsProperties properties = ControlsProperties.getInstance();
        private CurrencyRate m_maincurrency = new CurrencyRate();
        private CurrencyRate m_subcurrency = new CurrencyRate();
        private Label ratelabel = new Label();
        private PictureBox deltaimage = new PictureBox();
        private Label deltalabel = new Label();
        Font m_fnt = new Font("Plain", 10, FontStyle.Regular);
        public bool isDecreased = false;
        public CurrencyPanel()
        {

            this.Controls.Add(ratelabel);
            this.Controls.Add(deltalabel);
            this.Controls.Add(deltaimage);
            ratelabel.Font = m_fnt;
            deltalabel.Font = m_fnt;
            ratelabel.Height = 20;
            ratelabel.Location = new Point(5, 5);
            ratelabel.Width = 155;
            deltaimage.Height = properties.CurrencyUp.Height;
            // The arrow image starts right after the 155-pixel rate label, at x = 160, and its top
            // comes from properties.CurrencyImageOffset.
            deltaimage.Location = new Point(ratelabel.Location.X + ratelabel.Width,
                   properties.CurrencyImageOffset);
            deltaimage.Width = properties.CurrencyUp.Width;
            deltalabel.Height = 20;
            deltalabel.Location = new Point(ratelabel.Location.X + ratelabel.Width +
                deltaimage.Width - properties.CurrencyDeltaOffset, 5);
            deltalabel.Width = 55;
        }
        private void setDecreased()
        {
            // The delta is formatted with F4 and parsed back under the same current culture, so it
            // arrives rounded to four decimals.
            float delta = float.Parse(prepareDelta());
            // A NaN delta makes this comparison false, so it goes to the down branch and shows
            // "0".
            if (delta >= 0)
            {
                isDecreased = false;
                deltaimage.Image = properties.CurrencyUp;
                deltalabel.ForeColor = Color.FromArgb(0x00, 0xAA, 0x00);
                if (Single.IsNaN(delta)) deltalabel.Text = "0";
                else deltalabel.Text = delta.ToString("F4");
            }
            else
            {
                isDecreased = true;
                deltaimage.Image = properties.CurrencyDown;
                deltalabel.ForeColor = Color.FromArgb(0xAA, 0x00, 0x00);
                if (Single.IsNaN(delta)) deltalabel.Text = "0";
                else deltalabel.Text = delta.ToString("F4");
            }
        }
        public void updateCurrency(CurrencyRate mainCurrency, CurrencyRate subCurrency)
        {
            m_maincurrency = mainCurrency;
            m_subcurrency = subCurrency;
        }
        private string prepareTitle()
        {
            // The nominal is cast to int, so any fractional part is dropped from the title.
            return (int)m_subcurrency.nominal + m_subcurrency.symbol + " = ";
        }
        private string prepareValue()
        {
            return ((m_subcurrency.getAbsValue() / m_maincurrency.getAbsValue()) *
               m_subcurrency.nominal).ToString("F4");
        }
        private string prepareDelta()
        {
            // Change of the cross rate: the current ratio minus the ratio with each rate's delta
            // subtracted, times the nominal. For sub 30 with delta 1, main 40 with delta 0 and
            // nominal 1: 30/40 - 29/40 = 0.025, giving "0.0250".
            return ((m_subcurrency.getAbsValue() / m_maincurrency.getAbsValue() - ((m_subcurrency.getAbsValue() - m_subcurrency.getAbsDelta()) / (m_maincurrency.getAbsValue() - m_maincurrency.getAbsDelta()))) * m_subcurrency.nominal).ToString("F4");
        }

        public void setText()
        {
            if (Single.IsNaN(float.Parse(prepareValue())))
                ratelabel.Text = prepareTitle() + "0 " + m_maincurrency.symbol;
            else ratelabel.Text = prepareTitle() + prepareValue() + " " + m_maincurrency.symbol;
            setDecreased();
        }

    }
}
