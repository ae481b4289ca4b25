/*
 * Edits application settings: news per channel (combo of 0 to 100), maximum channel count
 * (digit-only text box), update-on-activation and new-version notification. The
 * update-on-activation box maps to Settings.UpdateInterval through AUInterval and AUBool: one hour
 * when ticked, zero otherwise. Save writes every control back and closes; Cancel closes without
 * saving. The Closing handler compares the controls with the settings and asks whether to save
 * unless menuClickFlag says Save ran or Cancel found nothing changed. The soft input panel is
 * shown while the channel box has focus, and the panel height is adjusted to make room for it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LORROLIO.UIControls;
using LORROLIO.Utils;

namespace LORROLIO.Forms
{
    public partial class OptionsForm : LorrolioForm
    {
        Settings s = Settings.getSettings();
        ControlsProperties properties = ControlsProperties.getInstance();
        /// <summary>
        /// Set to true by Save, or by Cancel when nothing changed, to suppress the save prompt on
        /// closing; OptionsFormClosed resets it.
        /// </summary>
        bool menuClickFlag = false;

        public OptionsForm()
            : base(NO_ADVERTISING)
        {
            InitializeComponent();
            maxNews.Font = properties.FontMain; maxChannel.Font = properties.FontMain; autoUpdateApp.Font = properties.FontMain;
            cbUpdateOnActive.Font = properties.FontMain;
            autoUpdateApp.Font = properties.FontMain;

            // Ticked only for an interval of exactly one hour; any other interval shows as
            // unticked.
            cbUpdateOnActive.Checked = AUBool(s.UpdateInterval);
            maxNewsBox.Text = s.MaxNewsOnChannel.ToString();
            maxChannelbox.Text = s.MaxChannel.ToString();
            autoUpdateApp.Checked = s.AutoUpdateApp;

            Rectangle area = WorkingArea;
            winpanel.Location = new Point(0, area.Y);
            winpanel.Height = area.Height;
            winpanel.Width = area.Width;
        }

        /// <summary>
        /// Key filter for the channel box: at most three digits, no leading zero, backspace
        /// allowed, everything else rejected. With text "12", '0' at the caret position 0 is
        /// rejected, but at position 2 it gives "120". With empty text e.Handled keeps its default
        /// false, so any digit is accepted.
        /// </summary>
        private void maxChanneboxEnter(object sender, KeyPressEventArgs e)
        {
            if (Char.IsDigit(e.KeyChar))
            {
                if (maxChannelbox.Text.Length == 3)
                    e.Handled = true;
                else if (!maxChannelbox.Text.Equals(""))
                    if (e.KeyChar == '0' && maxChannelbox.Text[0] != '0' && maxChannelbox.SelectionStart != 0)
                        e.Handled = false;
                    else if (e.KeyChar != '0' && maxChannelbox.Text[0] != '0')
                        e.Handled = false;
                    else
                        e.Handled = true;
            }
            else if (e.KeyChar == 8)
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void back_Click(object sender, EventArgs e)
        {
            // An empty channel box counts as a change, and is checked before int.Parse so "" is
            // never parsed.
            if (s.UpdateInterval == AUInterval(cbUpdateOnActive.Checked) &&
                s.AutoUpdateApp == autoUpdateApp.Checked &&
                s.MaxNewsOnChannel == int.Parse(maxNewsBox.Text) &&
                maxChannelbox.Text != "" && s.MaxChannel == int.Parse(maxChannelbox.Text))
            {
                menuClickFlag = true;
            }
            else
            {
                menuClickFlag = false;
            }
            Close();
        }

        private void SaveSettings()
        {
            menuClickFlag = true;
            // An empty channel box keeps the previous MaxChannel.
            s.MaxNewsOnChannel = int.Parse(maxNewsBox.Text);
            if (maxChannelbox.Text != "")
                s.MaxChannel = int.Parse(maxChannelbox.Text);
            s.UpdateInterval = AUInterval(cbUpdateOnActive.Checked);
            s.AutoUpdateApp = autoUpdateApp.Checked;
        }

        private void save_Click(object sender, EventArgs e)
        {
            SaveSettings();
            Close();
        }

        /// <summary>
        /// true gives one hour, false a zero TimeSpan; AUBool is the reverse check.
        /// </summary>
        private TimeSpan AUInterval(bool value)
        {
            return value ? TimeSpan.FromHours(1) : new TimeSpan();
        }

        private bool AUBool(TimeSpan span)
        {
            return span == TimeSpan.FromHours(1) ? true : false;
        }

        /// <summary>
        /// When the input panel appears the scroll panel shrinks by its height, and grows back when
        /// it hides, so the fields stay visible above the keyboard.
        /// </summary>
        private void sip_EnabledChanged(object sender, EventArgs e)
        {
            if (!sip.Enabled)
                winpanel.Height = winpanel.Height + sip.Bounds.Height;
            if (sip.Enabled)
                winpanel.Height = winpanel.Height - sip.Bounds.Height;
        }

        private void OptionsFormClosed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detached so the input panel no longer resizes this form once it is closing.
            sip.EnabledChanged -= new EventHandler(sip_EnabledChanged);
            if (menuClickFlag == false)
            {
                // Same comparison as back_Click with the opposite sense: any difference, or an
                // empty channel box, leads to the prompt.
                if (s.UpdateInterval != AUInterval(cbUpdateOnActive.Checked) ||
                    s.AutoUpdateApp != autoUpdateApp.Checked ||
                    s.MaxNewsOnChannel != int.Parse(maxNewsBox.Text) ||
                    maxChannelbox.Text == "" || s.MaxChannel != int.Parse(maxChannelbox.Text))
                {
                    DialogResult res = MessageBox.Show("Сохранить измененя?", "", MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (res == DialogResult.Yes)
                    {
                        SaveSettings();
                    }
                }
            }
            // Cleared so a later close starts from the default state.
            menuClickFlag = false;
        }

        private void maxChannelbox_GotFocus(object sender, EventArgs e)
        {
            sip.Enabled = true;
        }

        private void maxChannelbox_LostFocus(object sender, EventArgs e)
        {
            sip.Enabled = false;
        }

        /// <summary>
        /// Removes any non-digit characters that bypass the key filter, such as pasted text: "1a2"
        /// becomes "12".
        /// </summary>
        private void maxChannelbox_TextChanged(object sender, EventArgs e)
        {
            char x;
            string r = "";
            for (int i = 0; i < maxChannelbox.Text.Length; i++)
            {
                x = maxChannelbox.Text[i];
                if (Char.IsDigit(x))
                    r += x;
            }
            maxChannelbox.Text = r;
        }
    }
}
