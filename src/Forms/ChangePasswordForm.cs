/*
 * Lets a logged-in user set a new password by typing it twice and choosing the change menu item.
 * The request goes to SubscriptionService, and only a successful reply updates the password stored
 * in Settings and closes the form.
 */
using System;
using System.Windows.Forms;
using LORROLIO.UIControls;

using LORROLIO.Communications;
using LORROLIO.Utils;
using LORROLIO.Exceptions;

namespace LORROLIO.Forms
{
    public class ChangePasswordForm : Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem changeMenu;
        private System.Windows.Forms.MenuItem backMenu;
        private System.Windows.Forms.Label newPwd1;
        private System.Windows.Forms.TextBox txtNewPwd1;
        private System.Windows.Forms.Label newPwd2;
        private System.Windows.Forms.TextBox txtNewPwd2;

        private System.ComponentModel.IContainer components = null;

        public ChangePasswordForm()
        {
            InitializeComponent();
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
            this.changeMenu = new System.Windows.Forms.MenuItem();
            this.backMenu = new System.Windows.Forms.MenuItem();
            this.newPwd1 = new System.Windows.Forms.Label();
            this.txtNewPwd1 = new System.Windows.Forms.TextBox();
            this.newPwd2 = new System.Windows.Forms.Label();
            this.txtNewPwd2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.changeMenu);
            this.mainMenu1.MenuItems.Add(this.backMenu);
            // 
            // changeMenu
            // 
            this.changeMenu.Text = "Семнить";
            this.changeMenu.Click += new System.EventHandler(this.changeMenu_Click);
            // 
            // backMenu
            // 
            this.backMenu.Text = "Назад";
            this.backMenu.Click += new System.EventHandler(this.backMenu_Click);
            // 
            // newPwd1
            // 
            this.newPwd1.Location = new System.Drawing.Point(4, 14);
            this.newPwd1.Name = "newPwd1";
            this.newPwd1.Size = new System.Drawing.Size(98, 20);
            this.newPwd1.Text = "Новый пароль";
            // 
            // txtNewPwd1
            // 
            this.txtNewPwd1.Location = new System.Drawing.Point(108, 14);
            this.txtNewPwd1.Name = "txtNewPwd1";
            this.txtNewPwd1.PasswordChar = '*';
            this.txtNewPwd1.Size = new System.Drawing.Size(129, 21);
            this.txtNewPwd1.TabIndex = 6;
            // 
            // newPwd2
            // 
            this.newPwd2.Location = new System.Drawing.Point(0, 46);
            this.newPwd2.Name = "newPwd2";
            this.newPwd2.Size = new System.Drawing.Size(98, 29);
            this.newPwd2.Text = "Повторите пароль";
            // 
            // txtNewPwd2
            // 
            this.txtNewPwd2.Location = new System.Drawing.Point(108, 54);
            this.txtNewPwd2.Name = "txtNewPwd2";
            this.txtNewPwd2.PasswordChar = '*';
            this.txtNewPwd2.Size = new System.Drawing.Size(129, 21);
            this.txtNewPwd2.TabIndex = 9;
            // 
            // ChangePasswordForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.txtNewPwd2);
            this.Controls.Add(this.newPwd2);
            this.Controls.Add(this.txtNewPwd1);
            this.Controls.Add(this.newPwd1);
            this.Menu = this.mainMenu1;
            this.Name = "ChangePasswordForm";
            this.Text = "ChangePasswordForm";
            this.ResumeLayout(false);
        }

        private void backMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void changeMenu_Click(object sender, EventArgs e)
        {
            try
            {
                // A missing user name means no account is set up, so the request is not sent.
                if (string.IsNullOrEmpty(Settings.getSettings().UserName))
                {
                    MessageBox.Show("Необходимо войти в систему перед сменой пароля.");
                    return;
                }

                string newPwd = this.txtNewPwd1.Text;
                // An empty first box falls through to the mismatch message, as does any difference
                // between the two boxes.
                if (!string.IsNullOrEmpty(newPwd) && this.txtNewPwd1.Text == this.txtNewPwd2.Text)
                {
                    // When pwdChange returns false, the form stays open with no message; failures
                    // that throw go to ExceptionHandler instead.
                    if (SubscriptionService.getInstance().pwdChange(newPwd))
                    {
                        // The password is saved only after the server accepts it, so a rejected
                        // change leaves the stored password as it was.
                        Settings.getSettings().UserPassword = newPwd;
                        MessageBox.Show("Пароль успешно изменен.");
                        this.Close();
                    }
                }
                else
                {
                    MessageBox.Show("Пароли не совпадают.");
                }
            }
            catch (Exception e2)
            {
                ExceptionHandler.Handle(this, e2);
            }

        }
    }
}
