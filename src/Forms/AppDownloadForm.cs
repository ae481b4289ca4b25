/*
 * Runs an update download as a background action while a timer polls the bytes saved so far into a
 * progress bar and a label. When the action ends, its status handler hands the result to the
 * form's thread, which reports an error or starts the saved file, and then closes the form.
 * Closing by any path sets a flag, stops the timer and cancels the action, and the flag makes the
 * handler ignore the end that cancelling produces. The download writes m_result and m_error, and
 * only downloadFinished reads them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using LORROLIO.UIControls;
using LORROLIO.Services;
using LORROLIO.Communications;
using LORROLIO.Exceptions;

namespace LORROLIO.Forms
{
    /// <summary>
    /// Downloads a program update in the background, shows its progress, then opens the saved
    /// file. Closing the form stops the download.
    /// </summary>
    public class AppDownloadForm : LorrolioForm
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem cancelMenu;
        private System.Windows.Forms.Label title;
        private System.Windows.Forms.ProgressBar progress;
        private System.Windows.Forms.Label sizeLabel;
        /// <summary>
        /// Polls progress every 200 ms; it is switched on at load and off at the end of the
        /// download or on closing.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        private System.ComponentModel.IContainer components = null;

        private string m_url = null;
        private AsyncAction m_download = null;
        private SimpleDelegate m_finishedDelegate = null;
        private bool m_result = false;
        private Exception m_error = null;
        /// <summary>
        /// Set on closing before the cancel, so the end event that follows is not invoked on a
        /// closing form.
        /// </summary>
        private bool m_closing = false;

        public AppDownloadForm(string url)
            : base(NO_ADVERTISING | NO_STATUS)
        {
            InitializeComponent();
            m_url = url;
            m_finishedDelegate = new SimpleDelegate(downloadFinished);
            m_download = new AsyncAction(download);
            m_download.AsyncStatusChanged += new AsyncServiceDelegate(download_AsyncStatusChanged);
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
            this.cancelMenu = new System.Windows.Forms.MenuItem();
            this.title = new System.Windows.Forms.Label();
            this.progress = new System.Windows.Forms.ProgressBar();
            this.sizeLabel = new System.Windows.Forms.Label();
            this.timer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.cancelMenu);
            // 
            // cancelMenu
            // 
            this.cancelMenu.Text = "Отмена";
            this.cancelMenu.Click += new System.EventHandler(this.cancelMenu_Click);
            // 
            // title
            // 
            this.title.Location = new System.Drawing.Point(4, 40);
            this.title.Name = "title";
            this.title.Size = new System.Drawing.Size(232, 20);
            this.title.Text = "Загрузка обновления";
            // 
            // progress
            // 
            this.progress.Location = new System.Drawing.Point(4, 68);
            this.progress.Name = "progress";
            this.progress.Size = new System.Drawing.Size(232, 20);
            // 
            // sizeLabel
            // 
            this.sizeLabel.Location = new System.Drawing.Point(4, 96);
            this.sizeLabel.Name = "sizeLabel";
            this.sizeLabel.Size = new System.Drawing.Size(232, 20);
            // 
            // timer
            // 
            this.timer.Interval = 200;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // AppDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.progress);
            this.Controls.Add(this.title);
            this.Menu = this.mainMenu1;
            this.Name = "AppDownloadForm";
            this.Text = "Обновление";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The download starts once the window exists, so its end can always be invoked on it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            timer.Enabled = true;
            m_download.start();
        }

        private void download(AsyncAction async)
        {
            m_result = AutoUpdateCommunication.getInstance().downloadCabFile(m_url);
        }

        /// <summary>
        /// The end event of a download stopped by closing the form is ignored.
        /// </summary>
        private void download_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            if (!status.isInProcess && !m_closing)
            {
                m_error = status.Exception;
                // Invoke runs downloadFinished on the form's thread, so it may touch controls
                // whatever thread raises the event.
                this.Invoke(m_finishedDelegate);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            long size = CommunicationService.APP_DOWNLOAD_SIZE;
            long done = CabSerializer.getInstance().getDownloadedSize();
            if (size > 0)
            {
                // Min clamps an overshoot to a full bar, and the product is taken in long before
                // dividing. With size 2,000,000, done 500,000 and the default Maximum of 100,
                // 500,000 × 100 / 2,000,000 gives 25.
                progress.Value = (int)(Math.Min(done, size) * progress.Maximum / size);
                sizeLabel.Text = String.Format("{0} из {1} КБ", done / 1024, size / 1024);
            }
        }

        private void downloadFinished()
        {
            timer.Enabled = false;
            if (m_error != null)
            {
                ExceptionHandler.Handle(this, m_error);
            }
            else if (m_result)
            {
                progress.Value = progress.Maximum;
                try
                {
                    Process.Start(CabSerializer.getInstance().getFilePath(), "");
                }
                catch (Win32Exception e)
                {
                    ExceptionHandler.Handle(AutoUpdateService.getInstance(), e);
                }
            }
            // Reached on every outcome, including a false result with no error, which closes the
            // form without a message.
            Close();
        }

        private void cancelMenu_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            m_closing = true;
            timer.Enabled = false;
            m_download.cancel();
            base.OnClosing(e);
        }
    }
}
