/*
 * Base form for the application's screens, with an optional advertising panel docked at the top
 * and an optional status bar at the bottom, chosen by bit flags passed to the constructor.
 * Subclasses set Service. While the form is active, it listens to that object's AsyncStatusChanged
 * event if the object is an IAsyncService, and shows the status message and busy state in the
 * status bar. When advertising is on and a user name is stored, it asks AdvertisingService for an
 * image and shows it centred in the panel once the download event fires. WorkingArea gives
 * subclasses the screen area left below the panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LORROLIO.Services;
using LORROLIO.Utils;
using LORROLIO.Util;

using LORROLIO.UIControls;

namespace LORROLIO.UIControls
{
    public class LorrolioForm : Form
    {
        /// <summary>
        /// Flags combine with bitwise OR, and each set bit turns its part off: 0 enables
        /// everything, while NO_ADVERTISING | NO_STATUS (5) leaves only animation.
        /// </summary>
        public const long NO_ADVERTISING = 1;
        public const long NO_ANIMATION = 2;
        public const long NO_STATUS = 4;

        private LorrolioAdvertisingPnel advpanel;
        private LorrolioStatusBar status;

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
            this.status = new LORROLIO.UIControls.LorrolioStatusBar();
            this.advpanel = new LorrolioAdvertisingPnel();
            this.SuspendLayout();
            // 
            // status
            // 
            this.status.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.status.Location = new System.Drawing.Point(0, 254);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(240, 40);
            this.status.TabIndex = 1;
            // 
            // advpanel
            //
            this.advpanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.advpanel.Location = new System.Drawing.Point(0, 0);
            this.advpanel.Name = "advpanel";
            this.advpanel.Size = new System.Drawing.Size(240, 43);

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.status);
            this.Controls.Add(this.advpanel);
            this.Name = "LorrolioForm";
            this.Text = "LorrolioForm";
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private object m_service = null;
        private long m_style = 0;
        private SimpleDelegate m_updateStatus = null;

        /// <summary>
        /// True unless the NO_ADVERTISING bit is set in m_style; the two properties below test
        /// their own bits the same way.
        /// </summary>
        public bool hasAdvertising
        {
            get
            {
                if ((m_style & NO_ADVERTISING) != 0)
                    return false;
                else
                    return true;
            }
        }

        public bool hasAnimation
        {
            get
            {
                if ((m_style & NO_ANIMATION) != 0)
                    return false;
                else
                    return true;
            }
        }

        public bool hasStatus
        {
            get
            {
                if ((m_style & NO_STATUS) != 0)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Style 0 enables advertising, animation and status.
        /// </summary>
        public LorrolioForm() : this(0) { }

        private SimpleDelegate DrawImageDelegate = null;
        private SimpleDelegate UrlImageDelegate = null;

        private LorrolioAdvertisingBar m_advertising = null;
        private AdvertisingService advService = AdvertisingService.getInstance();
        public LorrolioForm(long style)
        {
            // Необходимо для поддержки конструктора конструктора форм
            InitializeComponent();
            m_style = style;
            // Sets the status sprite and disables the bar first, then lets UpdateStatus fill it.
            // Service is still null at this point, so UpdateStatus changes nothing until the form
            // is activated.
            if (hasStatus)
            {
                this.status.Sprite = ControlsProperties.getInstance().StatusSprite;
                this.status.Enabled = false;
                this.m_updateStatus = new SimpleDelegate(this.UpdateStatus);
                this.UpdateStatus();
            }
            else
            {
                status.Visible = false;
            }
            if (hasAdvertising)
            {
                m_advertising = new LorrolioAdvertisingBar();
                // The panel height comes from ControlsProperties, replacing the designer's 43
                // pixels; the bar stays hidden until an image arrives.
                this.advpanel.Height = ControlsProperties.getInstance().AdvertisingPanelHeight;
                advpanel.Controls.Add(this.m_advertising);
                m_advertising.Visible = false;
                DrawImageDelegate = new SimpleDelegate(this.setDrawImage);
                UrlImageDelegate = new SimpleDelegate(this.setUrlImage);
                if(!string.IsNullOrEmpty(LORROLIO.Utils.Settings.getSettings().UserName)){
                    // The download thread Invokes on this form, which needs its window handle.
                    this.CreateHandle();
                    advService.OnImageDownload += new AdvertisingHandler(AdvertisingService_OnImageDownload);
                    advService.DownloadImageAsync();
                }
            }
            else {
                advpanel.Visible = false;
            }
        }
        /// <summary>
        /// Subclasses call this after their own InitializeComponent to apply the configured panel
        /// height again.
        /// </summary>
        protected void ReinitializeControls() {
            if (hasAdvertising)
            {
                this.advpanel.Height = ControlsProperties.getInstance().AdvertisingPanelHeight;
            }
        }

        /// <summary>
        /// Both delegates run on the form's thread: first the image is placed, then its link is
        /// set.
        /// </summary>
        void AdvertisingService_OnImageDownload(object sender)
        {
            this.Invoke(this.DrawImageDelegate);
            this.Invoke(UrlImageDelegate);
        }

        /// <summary>
        /// Example: a primary working area with Y=26 and Height=294 becomes Height=268. With a
        /// 43-pixel panel, Y becomes 43 and Height 225; without advertising, Y is 0 and Height
        /// stays 268.
        /// </summary>
        public Rectangle WorkingArea {
            get {
                Rectangle rc = Screen.PrimaryScreen.WorkingArea;
                rc.Height -= rc.Y;
                if (hasAdvertising)
                {
                    rc.Y = this.advpanel.Height;
                    rc.Height -= rc.Y;
                }
                else
                {
                    rc.Y = 0;
                }
                return rc;
            }
        }
        private void setDrawImage()
        {
            System.Drawing.Bitmap img = this.advService.getImg();
            m_advertising.SetImg(img);
            // Centres the bar in the panel: a 240-wide panel and a 200-wide bar give X = 120 - 100
            // = 20.
            m_advertising.Location = new System.Drawing.Point(this.advpanel.Width / 2 - (m_advertising.Width / 2), this.advpanel.Height / 2 - (m_advertising.Height / 2));
            m_advertising.Visible = true;
            m_advertising.Invalidate();
            m_advertising.Update();
            // Unsubscribes after the first image, so a later download event does not redraw this
            // form.
            this.advService.OnImageDownload -= new AdvertisingHandler(AdvertisingService_OnImageDownload);
        }
        private void setUrlImage() { m_advertising.SetUrl = this.advService.getImgUrl(); }
        
        /// <summary>
        /// Needs to be set before the form is activated, because listening starts in OnActivated.
        /// </summary>
        public object Service { get { return this.m_service; } set { this.m_service = value; } }


        /// <summary>
        /// Returns whether the service can report status; the callers here ignore the result.
        /// </summary>
        private bool startListening()
        {
            if (m_service is IAsyncService)
            {
                ((IAsyncService)m_service).AsyncStatusChanged += new AsyncServiceDelegate(Service_AsyncStatusChanged);
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribes from both services before FormManager.CloseForm, so that no callback
            // reaches the closing form.
            stopListening();
            this.advService.OnImageDownload -= new AdvertisingHandler(AdvertisingService_OnImageDownload);
            FormManager.CloseForm();
            base.OnClosing(e);
        }

        private void stopListening()
        {
            if (m_service is IAsyncService)
                ((IAsyncService)m_service).AsyncStatusChanged -= new AsyncServiceDelegate(Service_AsyncStatusChanged);
        }

        private bool m_isActive = false;
        /// <summary>
        /// Listening follows activation: the handler is added in OnActivated and removed here and
        /// in OnClosing, so only the active form reacts to status changes.
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            m_isActive = false;
            stopListening();
            base.OnDeactivate(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            this.startListening();
            // Refreshes once on activation, because changes made while the form was inactive were
            // not received.
            this.UpdateStatus();
            m_isActive = true;
        }

        private void Service_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            // Only the active form reports errors, but the status bar refresh below runs either
            // way.
            if (status.Exception != null && m_isActive)
                Exceptions.ExceptionHandler.Handle(sender, status.Exception);
            try
            {
                // Invoke moves the refresh onto the form's thread. If the form was disposed before
                // the callback, the ObjectDisposedException is caught and passed to the handler
                // instead of reaching the caller.
                this.Invoke(this.m_updateStatus);
            }
            catch (ObjectDisposedException dispException)
            {
                Exceptions.ExceptionHandler.Handle(this, dispException);
            }
        }

        /// <summary>
        /// Copies the service's message to the bar and enables the bar exactly while the service
        /// reports isInProcess.
        /// </summary>
        private void UpdateStatus()
        {
            if (m_service != null && m_service is IAsyncService && hasStatus)
            {
                AsyncStatus svcStatus = ((IAsyncService)m_service).getStatus();
                this.status.Message = svcStatus.Message;
                this.status.Enabled = svcStatus.isInProcess;
            }
        }
    }
}
