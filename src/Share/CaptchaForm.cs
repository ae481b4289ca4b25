/*
 * Shows the captcha image a share supplies and sends the key the user types back to that share.
 * The constructor reads the title and image from the share, sizes and centres the picture, and
 * puts the key row below it. Send closes the form before passing the key to SendCaptcha. A new
 * captcha request during that call opens a fresh form over the same owner. Send errors go to
 * ExceptionHandler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.Util;
using LORROLIO.Exceptions;
using LORROLIO.Services;

namespace LORROLIO.Share
{
    /// <summary>
    /// Shows the captcha image of a share and sends the typed key back to it.
    /// </summary>
    public class CaptchaForm : System.Windows.Forms.Form
    {
        private MainMenu menu;
        private MenuItem menuSend;
        private MenuItem menuCancel;
        private PictureBox pbCaptcha;
        private Label lblKey;
        private TextBox txtKey;

        /// <summary>
        /// Set once in the constructor; menuSend_Click uses it both to send the key and to build
        /// any follow-up form.
        /// </summary>
        private IShare m_share = null;

        public CaptchaForm(IShare share)
        {
            InitializeComponent();

            m_share = share;
            this.Text = m_share.GetTitle();

            Bitmap image = m_share.GetCaptcha();
            // With no image the picture box keeps its designer place and size, 240 by 50 at top
            // 10, so the key row lands at 70.
            if (image != null)
            {
                // A copy in the default pixel format: on this host a PictureBox draws no 24-bit
                // image, which is what a decoded captcha is.
                pbCaptcha.Image = new Bitmap(image);
                pbCaptcha.Width = image.Width;
                pbCaptcha.Height = image.Height;
                // Centres the image: a 240-wide form and a 120-wide captcha give Left = 120 - 60 =
                // 60.
                pbCaptcha.Left = this.Width / 2 - pbCaptcha.Width / 2;
            }

            int SPACE = 10;
            // The key row follows the image with a gap of 10; a 40-high image at top 10 puts label
            // and field at 60.
            lblKey.Top = pbCaptcha.Top + pbCaptcha.Height + SPACE;
            txtKey.Top = lblKey.Top;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (FormManager.CurrentForm() is CaptchaForm)
                FormManager.CloseForm();
            base.OnClosing(e);
        }

        /// <summary>
        /// The form closes before the key is sent, so a finished login closes the login form under
        /// it. That form listens for captchas only while active, which it is not yet during the
        /// send, so a captcha asked again is shown from here, in a new CaptchaForm on top.
        /// </summary>
        private void menuSend_Click(object sender, EventArgs e)
        {
            string key = txtKey.Text;
            // Read before the close so the follow-up form can be shown over the same owner.
            Form owner = Owner;
            FormManager.CloseForm();

            CaptchaHandler askAgain = delegate { FormManager.ShowForm(owner, new CaptchaForm(m_share)); };
            m_share.OnCaptcha += askAgain;
            try
            {
                m_share.SendCaptcha(key);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(m_share, ex);
            }
            finally
            {
                // Removing the handler stops captchas asked for after this send from opening forms
                // from here.
                m_share.OnCaptcha -= askAgain;
            }
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            FormManager.CloseForm();
        }

        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.menu = new System.Windows.Forms.MainMenu();
            this.menuSend = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.pbCaptcha = new System.Windows.Forms.PictureBox();
            this.lblKey = new System.Windows.Forms.Label();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.menuSend);
            this.menu.MenuItems.Add(this.menuCancel);
            // 
            // menuSend
            // 
            this.menuSend.Text = "Отправить";
            this.menuSend.Click += new System.EventHandler(this.menuSend_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Отмена";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // pbCaptcha
            // 
            this.pbCaptcha.Location = new System.Drawing.Point(0, 10);
            this.pbCaptcha.Name = "pbCaptcha";
            this.pbCaptcha.Size = new System.Drawing.Size(240, 50);
            // 
            // lblKey
            // 
            this.lblKey.Location = new System.Drawing.Point(3, 70);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new System.Drawing.Size(128, 20);
            this.lblKey.Text = "Код с картинки";
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(137, 70);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(100, 21);
            this.txtKey.TabIndex = 0;
            // 
            // CaptchaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.pbCaptcha);
            this.Menu = this.menu;
            this.MinimizeBox = false;
            this.Name = "CaptchaForm";
            this.Text = "CaptchaForm";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
