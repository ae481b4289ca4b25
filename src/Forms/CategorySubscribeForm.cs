/*
 * Lists the channel groups (Workspace objects) of one category and opens a SubscribeForm for the
 * group the user taps. The constructor picks the service and icon for the category, subscribes to
 * the service's OnSubscribableUpdated event and asks the service to refresh that category. When
 * the event fires, the handler marshals to the UI thread and updateList rebuilds the list from
 * getSubscribeCategory. The event subscription is removed in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.Models;
using LORROLIO.Services;
using Fluid.Controls;
using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Util;

namespace LORROLIO.Forms
{
    public partial class CategorySubscribeForm : LorrolioForm
    {
        private string m_category = null;

        private SimpleDelegate updateListDelegate = null;

        private IRSSService m_service = null;
        private FluidListBox m_list = null;
        private LorrolioImage m_icon = null;

        public CategorySubscribeForm(string category)
            : base(NO_ADVERTISING)
        {
            InitializeComponent();
            ReinitializeControls();
            // m_service and m_icon are set only for "news" and "afisha"; the code below relies on
            // m_service having been chosen here.
            switch (category)
            {
                case "news":
                    m_service = NewsChannelService.getInstance();
                    m_icon = LORROLIO.Utils.ControlsProperties.getInstance().NewsIcon;
                    break;
                case "afisha":
                    m_service = AfishaService.getInstance();
                    m_icon = LORROLIO.Utils.ControlsProperties.getInstance().AfishaIcon;
                    break;
            }
            Service = m_service;

            updateListDelegate = new SimpleDelegate(updateList);

            m_category = category;

            // Subscribed before the refresh request below, so an update raised during or right
            // after that request still reaches this form.
            m_service.OnSubscribableUpdated += new FeedsChangedHandler(NewsChannelService_OnSubscribableUpdated);
            m_service.updateSubscribeCategory(m_category);

            Rectangle area = WorkingArea;
            m_list = new FluidListBox(area.X, area.Y, area.Width, area.Height);
            m_list.ItemTemplate = new ChannelTemplate();
            m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_Click);

            m_list.applyTheme(LORROLIO.Utils.ControlsProperties.getInstance());

            host.Add(m_list);

            // Starts empty; items appear only after the service reports an update.
            m_list.DataSource = new List<ChannelItem>();
        }

        private void NewsChannelService_OnSubscribableUpdated(object sender)
        {

            // Invoke runs updateList synchronously on the form's thread, since the event may be
            // raised on another thread and the list must only be touched from the UI thread.
            this.Invoke(updateListDelegate);

        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Removing a new delegate instance works because delegates compare equal by target and
            // method; without this the service keeps calling into a closed form.
            m_service.OnSubscribableUpdated -= new FeedsChangedHandler(NewsChannelService_OnSubscribableUpdated);
        }

        private void updateList()
        {
            Workspace[] ws = m_service.getSubscribeCategory();

            List<ChannelItem> list = new List<ChannelItem>();
            // A null result from the service leaves the list empty.
            if (ws != null)
                for (int i = 0; i < ws.Length; i++)
                    list.Add(new ChannelItem(m_icon,
                                ws[i].Title,
                                ws[i]));
   
            m_list.DataSource = list;
                    
        }

        private void list_Click(object sender, ListBoxItemEventArgs e)
        {
            if (e.Item != null)
            {

                object data = ((ChannelItem)e.Item).Data;
                // Items whose Data is not a Workspace are ignored.
                if ((data != null) && (data is Workspace))
                    FormManager.ShowForm(this,
                        new SubscribeForm(m_category, (Workspace)data));

            }
        }

        private void backMenu_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
