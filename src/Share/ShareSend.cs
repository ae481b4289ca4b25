/*
 * Lets the user edit and send a message for an IShare. The constructor lays out the controls,
 * shows the share's title, message and symbol limit, and subscribes to three share events. Each
 * event handler uses Invoke to run its work on the form's thread: it closes the form after a send,
 * reloads the text when a short reference arrives, or re-enables sending after an error. Editing
 * the text writes it back to the share. Sending removes the send handlers until the share reports
 * an error, and closing unsubscribes from the share.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using LORROLIO.Utils;
using LORROLIO.Util;
using LORROLIO.Exceptions;
using LORROLIO.Services;

namespace LORROLIO.Share
{
    public class ShareSend : Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.PictureBox pbImage;
        private System.Windows.Forms.TextBox txtPreview;
        private System.Windows.Forms.Label lblSymbols;
        private System.Windows.Forms.MenuItem menu;
        private System.Windows.Forms.MenuItem menuChangeUser;
        private System.Windows.Forms.MenuItem menuSend;
        private System.Windows.Forms.MenuItem menuCancel;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Label lblSymbolsCount;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menu = new System.Windows.Forms.MenuItem();
            this.menuChangeUser = new System.Windows.Forms.MenuItem();
            this.menuSend = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.pbImage = new System.Windows.Forms.PictureBox();
            this.txtPreview = new System.Windows.Forms.TextBox();
            this.lblSymbols = new System.Windows.Forms.Label();
            this.btnSend = new System.Windows.Forms.Button();
            this.lblSymbolsCount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menu);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.menuChangeUser);
            this.menu.MenuItems.Add(this.menuSend);
            this.menu.Text = "Меню";
            // 
            // menuChangeUser
            // 
            this.menuChangeUser.Text = "Сменить пользователя";
            this.menuChangeUser.Click += new System.EventHandler(this.menuChangeUser_Click);
            // 
            // menuSend
            // 
            this.menuSend.Text = "Отправить";
            this.menuSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Отмена";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // pbImage
            // 
            this.pbImage.Location = new System.Drawing.Point(0, 0);
            this.pbImage.Name = "pbImage";
            this.pbImage.Size = new System.Drawing.Size(240, 50);
            // 
            // txtPreview
            // 
            this.txtPreview.Location = new System.Drawing.Point(4, 56);
            this.txtPreview.Multiline = true;
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.Size = new System.Drawing.Size(233, 142);
            this.txtPreview.TabIndex = 1;
            // 
            // lblSymbols
            // 
            this.lblSymbols.Location = new System.Drawing.Point(4, 204);
            this.lblSymbols.Name = "lblSymbols";
            this.lblSymbols.Size = new System.Drawing.Size(76, 20);
            this.lblSymbols.Text = "Символы";
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(3, 231);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(234, 34);
            this.btnSend.TabIndex = 5;
            this.btnSend.Text = "Отправить";
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // lblSymbolsCount
            // 
            this.lblSymbolsCount.Location = new System.Drawing.Point(137, 204);
            this.lblSymbolsCount.Name = "lblSymbolsCount";
            this.lblSymbolsCount.Size = new System.Drawing.Size(100, 20);
            this.lblSymbolsCount.Text = "label1";
            // 
            // ShareSend
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.lblSymbolsCount);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.lblSymbols);
            this.Controls.Add(this.txtPreview);
            this.Controls.Add(this.pbImage);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "ShareSend";
            this.Text = "ShareSend";
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private IShare m_share = null;
        private SimpleDelegate CloseForm = null;
        private SimpleDelegate TextRefresh = null;
        private SimpleDelegate SendError = null;

        public ShareSend(IShare share)
        {
            InitializeComponent();

            m_share = share;

            // Layout reads the designer sizes, so it must run after InitializeComponent.
            Layout();

            this.Text = m_share.GetTitle();

            // The window is made before GetMessage starts the short link in the background, so
            // that the share's events can always be invoked on it.
            IntPtr handle = this.Handle;
            string msg = m_share.GetMessage();

            // The counter shows the current length over the limit, for example "42 / 140".
            lblSymbolsCount.Text = msg.Length + " / " + m_share.GetMaxSymbols();

            txtPreview.Text = msg;
            txtPreview.ScrollBars = ScrollBars.Vertical;

            // Subscribed after the initial text is set, so loading the message does not call
            // SetMessage back.
            txtPreview.TextChanged += new EventHandler(txtPreview_TextChanged);

            txtPreview.MaxLength = m_share.GetMaxSymbols();

            CloseForm = new SimpleDelegate(Close);
            TextRefresh = new SimpleDelegate(RefreshText);
            SendError = new SimpleDelegate(m_share_SendError);

            //subscribe on when message sent
            m_share.MessageSent += new MessageSentHandler(InvokeClose);
            m_share.OnShortReference += new ShortReferenceHandler(InvokeUpdateText);
            m_share.OnSendError += new ErrorHandler(InvokeSendError);
        }

        private void InvokeClose(object sender)
        {
            // Invoke blocks until Close has run on the thread that owns the form, so the event may
            // be raised on any thread.
            this.Invoke(CloseForm);
        }
        private void InvokeUpdateText()
        {
            this.Invoke(TextRefresh);
        }
        private void RefreshText()
        {
            // Setting Text raises TextChanged, which writes the same text back through SetMessage
            // and updates the counter.
            txtPreview.Text = m_share.GetMessage();
        }

        private void InvokeSendError()
        {
            this.Invoke(SendError);
        }
        private void m_share_SendError()
        {
            // Reattaches the send handlers that btnSend_Click removed, so the user can retry.
            this.btnSend.Click += new EventHandler(btnSend_Click);
            this.menuSend.Click += new EventHandler(btnSend_Click);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Opens login on top of this form when the share has no authorization, once this form
            // is shown, so that the login is not left behind it.
            if (!m_share.isAuthorization()) BeginInvoke(new SimpleDelegate(delegate { FormManager.ShowForm(this, new ShareLogin(m_share)); }));
        }

        private void txtPreview_TextChanged(object sender, EventArgs e)
        {
            m_share.SetMessage(txtPreview.Text);
            lblSymbolsCount.Text = txtPreview.Text.Length + " / " + m_share.GetMaxSymbols();
        }

        /// <summary>
        /// Layout controls on the form
        /// </summary>
        private void Layout()
        {
            Bitmap image = m_share.GetImage();

            int offsetY = 10;

            if (image != null)
            {
                this.pbImage.Image = image;
                this.pbImage.Width = image.Width;
                this.pbImage.Height = image.Height;
                // Centers the image on the form width: a 200-pixel image on a 240-pixel form
                // starts at 120 - 100 = 20.
                this.pbImage.Left = this.Width / 2 - this.pbImage.Width / 2;
            }
            else
            {
                // With no image the picture box takes no height, so the text box starts offsetY
                // below the top.
                this.pbImage.Height = 0;
            }

            // Stacks controls from the bottom. With the designer client height 268 and button
            // height 34, the button top is 268 - 34 - 10 = 224, and both labels sit at 268 - 34 -
            // 20 - 20 = 194.
            this.btnSend.Top = this.ClientSize.Height - this.btnSend.Height - offsetY;
            this.lblSymbols.Top = this.ClientSize.Height - this.btnSend.Height - offsetY * 2 - this.lblSymbols.Height;
            this.lblSymbolsCount.Top = this.ClientSize.Height - this.btnSend.Height - offsetY * 2 - this.lblSymbols.Height;

            this.txtPreview.Top = this.pbImage.Top + this.pbImage.Height + offsetY;
            // The text box fills what remains; with no image that is 268 - 0 - 0 - 40 - 20 - 34 =
            // 174 pixels.
            this.txtPreview.Height = this.ClientSize.Height -
                this.pbImage.Height -
                this.pbImage.Top -
                offsetY * 4 - lblSymbols.Height -
                btnSend.Height;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (FormManager.CurrentForm() is ShareSend)
                FormManager.CloseForm();

            // Unsubscribing stops the share from invoking on this form after it closes.
            txtPreview.TextChanged -= txtPreview_TextChanged;
            m_share.MessageSent -= InvokeClose;
            m_share.OnShortReference -= InvokeUpdateText;
            m_share.OnSendError -= InvokeSendError;
            
            base.OnClosing(e);
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            FormManager.CloseForm();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            //no more sending messages, while it is
            btnSend.Click -= btnSend_Click;
            // The button and the menu item share this handler, so both are removed;
            // m_share_SendError adds them back.
            menuSend.Click -= btnSend_Click;

            try
            {
                m_share.Send();
            }
            catch (Exception ex)
            {
                // Exceptions thrown by Send go to ExceptionHandler and do not reattach the send
                // handlers; only OnSendError does.
                ExceptionHandler.Handle(m_share, ex);
            }
        }

        private void menuChangeUser_Click(object sender, EventArgs e)
        {
            FormManager.ShowForm(this, new ShareLogin(m_share));
        }
    }
}
