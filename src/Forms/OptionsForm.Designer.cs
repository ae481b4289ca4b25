namespace LORROLIO.Forms
{
    partial class OptionsForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.winpanel = new System.Windows.Forms.Panel();
            this.autoUpdateApp = new System.Windows.Forms.CheckBox();
            this.maxChannelbox = new System.Windows.Forms.TextBox();
            this.maxChannel = new System.Windows.Forms.Label();
            this.maxNewsBox = new System.Windows.Forms.ComboBox();
            this.maxNews = new System.Windows.Forms.Label();
            this.sip = new Microsoft.WindowsCE.Forms.InputPanel();
            this.cbUpdateOnActive = new System.Windows.Forms.CheckBox();
            this.winpanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Сохранить";
            this.menuItem1.Click += new System.EventHandler(this.save_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Отмена";
            this.menuItem2.Click += new System.EventHandler(this.back_Click);
            // 
            // winpanel
            // 
            this.winpanel.AutoScroll = true;
            this.winpanel.Controls.Add(this.cbUpdateOnActive);
            this.winpanel.Controls.Add(this.autoUpdateApp);
            this.winpanel.Controls.Add(this.maxChannelbox);
            this.winpanel.Controls.Add(this.maxChannel);
            this.winpanel.Controls.Add(this.maxNewsBox);
            this.winpanel.Controls.Add(this.maxNews);
            this.winpanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.winpanel.Location = new System.Drawing.Point(0, 0);
            this.winpanel.Name = "winpanel";
            this.winpanel.Size = new System.Drawing.Size(240, 268);
            // 
            // autoUpdateApp
            // 
            this.autoUpdateApp.Location = new System.Drawing.Point(8, 164);
            this.autoUpdateApp.Name = "autoUpdateApp";
            this.autoUpdateApp.Size = new System.Drawing.Size(229, 28);
            this.autoUpdateApp.TabIndex = 23;
            this.autoUpdateApp.Text = "Сообщать о новой версии";
            // 
            // maxChannelbox
            // 
            this.maxChannelbox.Location = new System.Drawing.Point(170, 72);
            this.maxChannelbox.Name = "maxChannelbox";
            this.maxChannelbox.Size = new System.Drawing.Size(58, 21);
            this.maxChannelbox.TabIndex = 19;
            this.maxChannelbox.TextChanged += new System.EventHandler(this.maxChannelbox_TextChanged);
            this.maxChannelbox.GotFocus += new System.EventHandler(this.maxChannelbox_GotFocus);
            this.maxChannelbox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.maxChanneboxEnter);
            this.maxChannelbox.LostFocus += new System.EventHandler(this.maxChannelbox_LostFocus);
            // 
            // maxChannel
            // 
            this.maxChannel.Location = new System.Drawing.Point(7, 64);
            this.maxChannel.Name = "maxChannel";
            this.maxChannel.Size = new System.Drawing.Size(157, 34);
            this.maxChannel.Text = "Максимальное число каналов";
            // 
            // maxNewsBox
            // 
            for (int i = 0; i <= 100; i++)
                this.maxNewsBox.Items.Add(i.ToString());
            this.maxNewsBox.Location = new System.Drawing.Point(170, 20);
            this.maxNewsBox.Name = "maxNewsBox";
            this.maxNewsBox.Size = new System.Drawing.Size(58, 22);
            this.maxNewsBox.TabIndex = 18;
            // 
            // maxNews
            // 
            this.maxNews.Location = new System.Drawing.Point(8, 14);
            this.maxNews.Name = "maxNews";
            this.maxNews.Size = new System.Drawing.Size(156, 34);
            this.maxNews.Text = "Максимальное число новостей на канале";
            // 
            // sip
            // 
            this.sip.EnabledChanged += new System.EventHandler(this.sip_EnabledChanged);
            // 
            // cbUpdateOnActive
            // 
            this.cbUpdateOnActive.Location = new System.Drawing.Point(8, 114);
            this.cbUpdateOnActive.Name = "cbUpdateOnActive";
            this.cbUpdateOnActive.Size = new System.Drawing.Size(206, 20);
            this.cbUpdateOnActive.TabIndex = 29;
            this.cbUpdateOnActive.Text = "Обновление при активации";
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.winpanel);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.Text = "Настройки приложения";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OptionsFormClosed);
            this.winpanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.Panel winpanel;
        private System.Windows.Forms.CheckBox autoUpdateApp;
        private System.Windows.Forms.TextBox maxChannelbox;
        private System.Windows.Forms.Label maxChannel;
        private System.Windows.Forms.ComboBox maxNewsBox;
        private System.Windows.Forms.Label maxNews;
        private Microsoft.WindowsCE.Forms.InputPanel sip;
        private System.Windows.Forms.CheckBox cbUpdateOnActive;
    }
}
