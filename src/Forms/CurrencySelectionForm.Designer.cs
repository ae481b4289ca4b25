namespace LORROLIO.Forms
{
    partial class CurrencySelectionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuChoose = new System.Windows.Forms.MenuItem();
            this.menuBack = new System.Windows.Forms.MenuItem();
            this.host = new Fluid.Controls.FluidHost();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuChoose);
            this.mainMenu1.MenuItems.Add(this.menuBack);
            // 
            // menuChoose
            // 
            this.menuChoose.Text = "Выбрать";
            this.menuChoose.Click += new System.EventHandler(this.menuChoose_Click);
            // 
            // menuBack
            // 
            this.menuBack.Text = "Назад";
            this.menuBack.Click += new System.EventHandler(this.menuBack_Click);
            // 
            // host
            // 
            this.host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.host.Location = new System.Drawing.Point(0, 0);
            this.host.Name = "host";
            this.host.Size = new System.Drawing.Size(240, 268);
            this.host.TabIndex = 1;
            // 
            // CurrencySelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.host);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "CurrencySelectionForm";
            this.Text = "Выбор валют";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuChoose;
        private System.Windows.Forms.MenuItem menuBack;
        private Fluid.Controls.FluidHost host;
    }
}
