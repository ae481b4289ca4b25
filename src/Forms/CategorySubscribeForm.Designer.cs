namespace LORROLIO.Forms
{
    partial class CategorySubscribeForm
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
            this.backMenu = new System.Windows.Forms.MenuItem();
            this.host = new Fluid.Controls.FluidHost();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.backMenu);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "";
            // 
            // backMenu
            // 
            this.backMenu.Text = "Назад";
            this.backMenu.Click += new System.EventHandler(this.backMenu_Click);
            // 
            // host
            // 
            this.host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.host.Location = new System.Drawing.Point(0, 0);
            this.host.Name = "host";
            this.host.Size = new System.Drawing.Size(240, 268);
            this.host.TabIndex = 0;
            // 
            // CategorySubscribeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.host);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "CategorySubscribeForm";
            this.Text = "Выбор группы каналов";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private Fluid.Controls.FluidHost host;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem backMenu;
    }
}
