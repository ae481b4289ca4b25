/*
 * Lets the user register, save an existing e-mail and password, ask for the password to be resent,
 * or open the password change dialog. Each action first checks the fields it needs. Registering
 * and saving then write both fields to the shared settings and close, so the settings change only
 * after a successful register call or an explicit save. Service failures go to the exception
 * handler and leave the form open.
 */
using System;
using System.Windows.Forms;

using LORROLIO.Communications;
using LORROLIO.Utils;
using LORROLIO.Util;
using LORROLIO.Exceptions;

namespace LORROLIO.Forms
{
    /// <summary>
    /// The account: registers a new user, stores the credentials of an existing one, restores and
    /// changes the password. Shown modally on a first start and through FormManager from the settings.
    /// </summary>
    public class RegisterForm : Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menu;
        private System.Windows.Forms.MenuItem registerMenu;
        private System.Windows.Forms.MenuItem saveMenu;
        private System.Windows.Forms.MenuItem restoreMenu;
        private System.Windows.Forms.MenuItem changeMenu;
        private System.Windows.Forms.MenuItem backMenu;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;

        private System.ComponentModel.IContainer components = null;

        public RegisterForm()
        {
            InitializeComponent();

            // Prefills the e-mail with the stored user name; the password field always starts
            // empty.
            string user = Settings.getSettings().UserName;
            if (!string.IsNullOrEmpty(user))
                txtEmail.Text = user;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menu = new System.Windows.Forms.MenuItem();
            this.registerMenu = new System.Windows.Forms.MenuItem();
            this.saveMenu = new System.Windows.Forms.MenuItem();
            this.restoreMenu = new System.Windows.Forms.MenuItem();
            this.changeMenu = new System.Windows.Forms.MenuItem();
            this.backMenu = new System.Windows.Forms.MenuItem();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menu);
            this.mainMenu1.MenuItems.Add(this.backMenu);
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.registerMenu);
            this.menu.MenuItems.Add(this.saveMenu);
            this.menu.MenuItems.Add(this.restoreMenu);
            this.menu.MenuItems.Add(this.changeMenu);
            this.menu.Text = "Меню";
            // 
            // registerMenu
            // 
            this.registerMenu.Text = "Зарегистрироваться";
            this.registerMenu.Click += new System.EventHandler(this.registerMenu_Click);
            // 
            // saveMenu
            // 
            this.saveMenu.Text = "Сохранить";
            this.saveMenu.Click += new System.EventHandler(this.saveMenu_Click);
            // 
            // restoreMenu
            // 
            this.restoreMenu.Text = "Восстановить пароль";
            this.restoreMenu.Click += new System.EventHandler(this.restoreMenu_Click);
            // 
            // changeMenu
            // 
            this.changeMenu.Text = "Сменить пароль";
            this.changeMenu.Click += new System.EventHandler(this.changeMenu_Click);
            // 
            // backMenu
            // 
            this.backMenu.Text = "Назад";
            this.backMenu.Click += new System.EventHandler(this.backMenu_Click);
            // 
            // lblEmail
            // 
            this.lblEmail.Location = new System.Drawing.Point(4, 14);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(98, 20);
            this.lblEmail.Text = "E-mail";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(108, 14);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(129, 21);
            this.txtEmail.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new System.Drawing.Point(4, 54);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(98, 20);
            this.lblPassword.Text = "Пароль";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(108, 54);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(129, 21);
            this.txtPassword.TabIndex = 1;
            // 
            // RegisterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.lblEmail);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "RegisterForm";
            this.Text = "Учетная запись";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pops the form stack only when this form is on top (it is not there when shown modally).
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (FormManager.CurrentForm() == this)
                FormManager.CloseForm();
            base.OnClosing(e);
        }

        /// <summary>
        /// The password is required for registering and saving but not for restoring. A missing
        /// field shows one message and returns false, so the caller stops.
        /// </summary>
        private bool checkFields(bool needPassword)
        {
            if (string.IsNullOrEmpty(txtEmail.Text) || (needPassword && string.IsNullOrEmpty(txtPassword.Text)))
            {
                MessageBox.Show(needPassword ? "Укажите e-mail и пароль." : "Укажите e-mail.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both fields are copied as typed, without trimming, into the shared settings.
        /// </summary>
        private void storeCredentials()
        {
            Settings.getSettings().UserName = txtEmail.Text;
            Settings.getSettings().UserPassword = txtPassword.Text;
        }

        private void registerMenu_Click(object sender, EventArgs e)
        {
            if (!checkFields(true))
                return;
            try
            {
                SubscriptionService.getInstance().registerUser(txtEmail.Text, txtPassword.Text);
                // Reached only when registerUser returns without throwing, so a refused
                // registration leaves the stored credentials unchanged.
                storeCredentials();
                this.Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(this, ex);
            }
        }

        /// <summary>
        /// Stores the credentials of an existing account; the server checks them on the next request.
        /// </summary>
        private void saveMenu_Click(object sender, EventArgs e)
        {
            if (!checkFields(true))
                return;
            storeCredentials();
            this.Close();
        }

        private void restoreMenu_Click(object sender, EventArgs e)
        {
            if (!checkFields(false))
                return;
            try
            {
                // Only the e-mail is sent; the confirmation names it and the form stays open.
                SubscriptionService.getInstance().pwdRestore(txtEmail.Text);
                MessageBox.Show("Пароль отправлен на " + txtEmail.Text + ".");
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(this, ex);
            }
        }

        private void changeMenu_Click(object sender, EventArgs e)
        {
            // The dialog is modal and is disposed on return; this form's fields are not updated
            // from it.
            using (ChangePasswordForm form = new ChangePasswordForm())
                form.ShowDialog();
        }

        private void backMenu_Click(object sender, EventArgs e)
        {
            // Closes without storing anything typed.
            this.Close();
        }
    }
}
