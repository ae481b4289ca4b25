/*
 * Shows a login dialog for any IShare service and drives its asynchronous login. The constructor
 * fills the fields from the service, lays the controls out below an optional image and subscribes
 * to the service's login events, which OnClosing removes again. Captcha events are subscribed only
 * while the form is active. Service events go through Invoke so that form work runs on the form's
 * thread. The login button handler detaches itself for each attempt and is attached again only
 * when the service reports a login error.
 */
using System;
using LORROLIO.Services;
using System.Windows.Forms;
using LORROLIO.Util;
using LORROLIO.Exceptions;
using System.Drawing;

namespace LORROLIO.Share
{
	/// <summary>
	/// Форма авторизации, используемая при публикации сообщения в какой-либо социальной сети.
	/// </summary>
	public class ShareLogin : System.Windows.Forms.Form
	{
        private MainMenu menu;

        private IShare m_share = null;
        private TextBox txtName;
        private Label lblName;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnLogin;

        private PictureBox pbImage;

        private MenuItem menuItem1;
        private MenuItem menuCancel;

        /// <summary>
        /// Delegates handed to Invoke, built once in the constructor and kept for the form's
        /// lifetime.
        /// </summary>
        private SimpleDelegate LoginCompl = null;
        private SimpleDelegate LoginError = null;

		public ShareLogin(IShare share)
		{
            InitializeComponent();

            m_share = share;
            // Layout reads the image from m_share, so it has to run after m_share is assigned.
            Layout();

            this.Text = m_share.GetTitle();
            txtName.Text = m_share.GetUserName();
            txtPassword.Text = m_share.GetPassword();
            LoginCompl = new SimpleDelegate(m_share_OnLogin);
            LoginError = new SimpleDelegate(m_share_OnLoginError);

            m_share.OnLogin += new LoginComplete(InvokeOnLogin);
            m_share.OnLoginError += new ErrorHandler(InvokeLoginError);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // FormManager is asked to close only when this form is the current one, so a form
            // shown above it is left alone.
            Form form = FormManager.CurrentForm();
            if (form is ShareLogin)
                FormManager.CloseForm();

            // A new delegate with the same target and method removes the one added in the
            // constructor, so the service stops calling into this closed form.
            m_share.OnLogin -= new LoginComplete(InvokeOnLogin);
            m_share.OnLoginError -= new ErrorHandler(InvokeLoginError);
            
            base.OnClosing(e);
        }

        private void InvokeOnLogin()
        {
            this.Invoke(LoginCompl);
        }

        private void m_share_OnLogin()
        {
            FormManager.CloseForm();
        }

        private void InvokeLoginError()
        {
            this.Invoke(LoginError);
        }

        private void m_share_OnLoginError()
        {
            // Attaches again the click handler that btnLogin_Click removed, so the user can retry
            // after a failed login.
            btnLogin.Click += new EventHandler(btnLogin_Click);
        }

        private void share_OnCaptcha()
        {
            // A captcha request opens a CaptchaForm for the same service over this form, on the
            // form's thread.
            this.Invoke(new SimpleDelegate(delegate { FormManager.ShowForm(this, new CaptchaForm(m_share)); }));
        }

        /// <summary>
        /// Stacks the name row, the password row and the button below the image, SPACE pixels
        /// apart. With no image, pbImage gets zero height, so with its top at 0 and the designer's
        /// 20-pixel labels the rows land at 10 and 40 and the button at 70.
        /// </summary>
        private void Layout()
        {
            Bitmap image = m_share.GetImage();

            int SPACE = 10;

            if (image != null)
            {
                pbImage.Image = image;
                pbImage.Width = image.Width;
                pbImage.Height = image.Height;
                // Centres the image horizontally in the form.
                pbImage.Left = this.Width / 2 - pbImage.Width / 2;
            }
            else
            {
                pbImage.Height = 0;
            }

            int y = pbImage.Top + pbImage.Height + SPACE;

            lblName.Top = y;
            txtName.Top = y;

            y = y + lblName.Height + SPACE;

            lblPassword.Top = y;
            txtPassword.Top = y;

            btnLogin.Top = y + lblPassword.Height + SPACE;
        }

        /// <summary>
        /// Captcha handling follows activation, so while a CaptchaForm is on top this form does not
        /// react to the same captcha again.
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            m_share.OnCaptcha -= new CaptchaHandler(share_OnCaptcha);
            base.OnDeactivate(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            m_share.OnCaptcha += new CaptchaHandler(share_OnCaptcha);
            base.OnActivated(e);
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            // Detached first, so clicks made while the asynchronous login runs start no further
            // attempts.
            btnLogin.Click -= new EventHandler(btnLogin_Click);

            try
            {
                m_share.SetUserName(txtName.Text);
                m_share.SetPassword(txtPassword.Text);
                m_share.Login();
            }
            catch (Exception ex)
            {
                // Exceptions thrown synchronously by the service setters or Login are passed to
                // ExceptionHandler together with the service.
                ExceptionHandler.Handle(m_share, ex);
            }
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            FormManager.CloseForm();
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
        private System.ComponentModel.IContainer components = null;
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.menu = new System.Windows.Forms.MainMenu();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.pbImage = new System.Windows.Forms.PictureBox();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.menuItem1);
            this.menu.MenuItems.Add(this.menuCancel);
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(137, 88);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(100, 21);
            this.txtName.TabIndex = 0;
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(3, 88);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(128, 20);
            this.lblName.Text = "Имя пользователя";
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(3, 131);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(100, 20);
            this.lblPassword.Text = "Пароль";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(137, 130);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(100, 21);
            this.txtPassword.TabIndex = 2;
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(3, 167);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(234, 32);
            this.btnLogin.TabIndex = 3;
            this.btnLogin.Text = "Войти";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // pbImage
            // 
            this.pbImage.Location = new System.Drawing.Point(0, 0);
            this.pbImage.Name = "pbImage";
            this.pbImage.Size = new System.Drawing.Size(240, 50);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = " ";
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Отмена";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // ShareLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pbImage);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Menu = this.menu;
            this.MinimizeBox = false;
            this.Name = "ShareLogin";
            this.Text = "ShareLogin";
            this.ResumeLayout(false);

        }
		#endregion
	}
}
