/*
 * Creates a keyword search channel through NewsChannelService.subscribeSearchChannelAsync. While a
 * request is pending, the Click handlers of the button and menu item are detached so no second
 * request starts. OnFeedSubscribed closes the form and OnFeedError reattaches the handlers; both
 * events are marshalled to the UI thread with Invoke. OnClosing removes the form's service
 * subscriptions.
 */
using System;
using System.Windows.Forms;
using LORROLIO.UIControls;
using LORROLIO.Services;
using LORROLIO.Utils;
using LORROLIO.Models;

namespace LORROLIO.Forms
{
    public partial class TrackingForm : LorrolioForm
    {
        NewsChannelService m_service = NewsChannelService.getInstance();

        LORROLIO.Services.SimpleDelegate closeDelegate = null;
        LORROLIO.Services.SimpleDelegate restoreDelegate = null;

        public TrackingForm()
            : base(NO_ADVERTISING)
        {
            InitializeComponent();
            closeDelegate = new SimpleDelegate(close);
            restoreDelegate = new SimpleDelegate(RestoreBtnListener);
            m_service.OnFeedSubscribed += new FeedModifiedHandler(InvokeClose);
            m_service.OnFeedError += new LORROLIO.Services.SimpleDelegate(InvokeRestore);
        }

        private void btn_add_Click(object sender, EventArgs e)
        {
            Subscribe();
        }

        private void Subscribe()
        {
            // Only an empty string is rejected; whitespace-only text is sent.
            if (text.Text == "")
            {
                MessageBox.Show("Введите ключевые слова");
            }
            else
            {
                // Detached before the asynchronous call; RestoreBtnListener reattaches them if the
                // service reports an error.
                btn_add.Click -= new EventHandler(btn_add_Click);
                menuAdd.Click -= new EventHandler(menuAdd_Click);
                m_service.subscribeSearchChannelAsync(text.Text);
            }
        }

        private void menuAdd_Click(object sender, EventArgs e)
        {
            Subscribe();
        }

        private void InvokeRestore()
        {
            // Invoke runs the restore on the form's thread, as the error event may come from
            // another thread.
            this.Invoke(restoreDelegate);
        }

        private void RestoreBtnListener()
        {
            btn_add.Click += new EventHandler(btn_add_Click);
            menuAdd.Click += new EventHandler(menuAdd_Click);
        }

        private void doClose()
        {
            // Removing these stops the shared singleton service from calling into this form after
            // it closes.
            m_service.OnFeedSubscribed -= new FeedModifiedHandler(InvokeClose);
            m_service.OnFeedError -= new LORROLIO.Services.SimpleDelegate(InvokeRestore);
        }

        private void InvokeClose(object sender, string feedId)
        {
            this.Invoke(closeDelegate);
        }

        private void close()
        {
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            doClose();
            base.OnClosing(e);
        }

        private void menuCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
