namespace LORROLIO.Forms
{
    partial class TrackingForm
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
            this.menuAdd = new System.Windows.Forms.MenuItem();
            this.menuCancel = new System.Windows.Forms.MenuItem();
            this.title = new System.Windows.Forms.Label();
            this.example = new System.Windows.Forms.Label();
            this.btn_add = new System.Windows.Forms.Button();
            this.text = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuAdd);
            this.mainMenu1.MenuItems.Add(this.menuCancel);
            // 
            // menuAdd
            // 
            this.menuAdd.Text = "Добавить канал";
            this.menuAdd.Click += new System.EventHandler(this.menuAdd_Click);
            // 
            // menuCancel
            // 
            this.menuCancel.Text = "Отмена";
            this.menuCancel.Click += new System.EventHandler(this.menuCancel_Click);
            // 
            // title
            // 
            this.title.Location = new System.Drawing.Point(4, 0);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(226, 86);
            this.title.Text = "Укажите ключевые слова для поиска в новстях. айСтрим сформирует канал и будет отслеживать новости во всех источниках своего каталога по указанным вами ключевым словам:";
            // 
            // example
            // 
            this.example.Location = new System.Drawing.Point(4, 126);
            this.example.Name = "example";
            this.example.Size = new System.Drawing.Size(225, 20);
            this.example.Text = "Например: Сколково инновации";
            // 
            // btn_add
            // 
            this.btn_add.Location = new System.Drawing.Point(43, 167);
            this.btn_add.Name = "btn_add";
            this.btn_add.Size = new System.Drawing.Size(143, 31);
            this.btn_add.TabIndex = 2;
            this.btn_add.Text = "Добавить канал";
            this.btn_add.Click += new System.EventHandler(this.btn_add_Click);
            // 
            // text
            // 
            this.text.Location = new System.Drawing.Point(4, 89);
            this.text.Name = "text";
            this.text.Size = new System.Drawing.Size(225, 21);
            this.text.TabIndex = 3;
            // 
            // TrackingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.text);
            this.Controls.Add(this.btn_add);
            this.Controls.Add(this.example);
            this.Controls.Add(this.title);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "TrackingForm";
            this.Text = "Добавить слежение";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label title;
        private System.Windows.Forms.Label example;
        private System.Windows.Forms.Button btn_add;
        private System.Windows.Forms.TextBox text;
        private System.Windows.Forms.MenuItem menuAdd;
        private System.Windows.Forms.MenuItem menuCancel;
    }
}
