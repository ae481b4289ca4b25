/*
 * Shows the user's subscribed channels for one category, news or Afisha, as a Fluid list, and lets
 * the user open, refresh, mark read, remove and add channels. The constructor picks the channel
 * service and labels by category, builds the list with a context menu, subscribes to the service's
 * feed events and fills the list once. Every later change the service reports is marshalled onto
 * the UI thread and rebuilds the list through updateList, and closing the form removes those
 * subscriptions. Context menu and main menu actions only call the service, so their results appear
 * through the same events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using LORROLIO.Utils;
using LORROLIO.Services;
using LORROLIO.Models;
using LORROLIO.Util;
using Fluid.Controls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.UIControls.FluidTemplates;

namespace LORROLIO.Forms
{
    public class ChannelGroupForm : LORROLIO.UIControls.LorrolioForm
    {
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItem;
        private System.Windows.Forms.MenuItem backItem;
        private System.Windows.Forms.MenuItem updateItem;
        private System.Windows.Forms.MenuItem cancelUpdateItem;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem addChannelItem;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem closeItem;
        private Fluid.Controls.FluidHost host;
        private System.Windows.Forms.MenuItem addTrackingItem;

        private System.ComponentModel.IContainer components = null;
        private LORROLIO.Services.SimpleDelegate feedModified = null;

        private string m_category = "";
        private IRSSService m_service = null;

        string m_addChannel = null;
        string m_removeChannel = null;
        string m_updateChannel = null;
        string m_addChannelLong = null;
        string m_setChannelRead = null;

        private UIControls.LorrolioImage m_icon = null;

        private FluidListBox m_list = null;

        public ChannelGroupForm(string category)
        {
            // The category is stored before InitializeComponent and makeMenu because makeMenu adds
            // the tracking menu item only when the category equals news.
            m_category = category;

            InitializeComponent();
            makeMenu();
            ReinitializeControls();

            m_category = category;

            // Only the exact string news selects the news service; any other category, including
            // null, uses the Afisha service.
            if (m_category == "news")
            {
                m_service = NewsChannelService.getInstance();
                m_icon = ControlsProperties.getInstance().NewsIcon;

                this.Text = "Новости";

                m_addChannel = "Добавить канал";
                m_removeChannel = "Удалить канал";
                m_updateChannel = "Обновить канал";
                m_addChannelLong = "Добавить канал новостей";
                m_setChannelRead = "Пометить как прочитанное";
            }
            else
            {
                m_service = AfishaService.getInstance();
                m_icon = ControlsProperties.getInstance().AfishaIcon;

                this.Text = "Афиша";
                m_addChannel = "Добавить афишу";
                m_removeChannel = "Удалить афишу";
                m_updateChannel = "Обновить афишу";
                m_addChannelLong = "Добавить афишу";
                m_setChannelRead = "Пометить как прочитанное";
            }

            // The service is also handed to the base form's Service property.
            Service = m_service;

            Rectangle rect = WorkingArea;

            // The list fills the working area reported by the base form.
            m_list = new FluidListBox(rect.X, rect.Y, rect.Width, rect.Height);

            // The three context items added to this template find their target through
            // m_list.SelectedItemIndex when clicked.
            ChannelGroupTemplate template = new ChannelGroupTemplate(host.CreateGraphics(), Font);

            MenuItem updateItem = new MenuItem();
            updateItem.Click += new EventHandler(contextUpdateItem_Click);
            updateItem.Text = m_updateChannel;
            template.AddContextMenuItem(updateItem);

            MenuItem setReadItem = new MenuItem();
            setReadItem.Click += new EventHandler(setReadItem_Click);
            setReadItem.Text = m_setChannelRead;
            template.AddContextMenuItem(setReadItem);

            MenuItem removeItem = new MenuItem();
            removeItem.Click += new EventHandler(removeChannelItem_Click);
            removeItem.Text = m_removeChannel;
            template.AddContextMenuItem(removeItem);

            m_list.ItemTemplate = template;
            m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_Click);
            m_list.applyTheme(ControlsProperties.getInstance());
            host.HandleTapAndHold = true;
            host.Add(m_list);

            addChannelItem.Text = m_addChannel;


            // Subscription, update, content and deletion events all lead to the same handler,
            // which rebuilds the whole list.
            m_service.OnMyFeedsUpdated += new FeedsChangedHandler(service_OnMyFeedsUpdated);
            m_service.OnFeedSubscribed += new FeedModifiedHandler(service_OnFeedUpdated);
            m_service.OnFeedUpdated += new FeedModifiedHandler(service_OnFeedUpdated);
            m_service.OnFeedContentUpdated += new FeedModifiedHandler(service_OnFeedUpdated);
            m_service.OnFeedDeleted += new FeedModifiedHandler(service_OnFeedUpdated);


            // feedModified wraps updateList so that event handlers called from service threads can
            // pass it to Invoke.
            feedModified = new SimpleDelegate(updateList);

            // Requests the subscribed categories from the service, then draws whatever channels it
            // already holds.
            m_service.getSubscribeCategory();
            updateList();
        }

        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem = new System.Windows.Forms.MenuItem();
            this.backItem = new System.Windows.Forms.MenuItem();
            this.host = new Fluid.Controls.FluidHost();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItem);
            this.mainMenu.MenuItems.Add(this.backItem);
            // 
            // menuItem
            // 
            this.menuItem.Text = "Меню";
            // 
            // backItem
            // 
            this.backItem.Text = "Назад";
            this.backItem.Click += new System.EventHandler(this.backItem_Click);
            // 
            // host
            // 
            this.host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.host.Location = new System.Drawing.Point(0, 0);
            this.host.Name = "host";
            this.host.Size = new System.Drawing.Size(240, 268);
            this.host.TabIndex = 0;
            // 
            // ChannelGroupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.host);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "ChannelGroupForm";
            this.ResumeLayout(false);
        }

        //Делаем меню
        void makeMenu()
        {
            // These items attach under the menu item created in InitializeComponent, so makeMenu
            // must run after it.
            this.updateItem = new System.Windows.Forms.MenuItem();
            this.cancelUpdateItem = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.addChannelItem = new System.Windows.Forms.MenuItem();
            this.addTrackingItem = new System.Windows.Forms.MenuItem();

            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.closeItem = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // menuItem
            // 
            this.menuItem.MenuItems.Add(this.updateItem);
            this.menuItem.MenuItems.Add(this.cancelUpdateItem);
            // A MenuItem whose text is a single dash is drawn as a separator line.
            this.menuItem.MenuItems.Add(this.menuItem6);
            this.menuItem.MenuItems.Add(this.addChannelItem);

            //Чтобы был пункт меню "добавить слежение"
            if (this.m_category == "news")
                this.menuItem.MenuItems.Add(this.addTrackingItem);


            this.menuItem.MenuItems.Add(this.menuItem9);
            this.menuItem.MenuItems.Add(this.closeItem);
            this.menuItem.Text = "Меню";
            // 
            // updateItem
            // 
            this.updateItem.Text = "Обновить";
            this.updateItem.Click += new System.EventHandler(this.updateItem_Click);
            // 
            // cancelUpdateItem
            // 
            this.cancelUpdateItem.Text = "Отменить обновление";

            this.cancelUpdateItem.Click += new System.EventHandler(this.cancelUpdateItem_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "-";
            // 
            // addChannelItem
            // 
            this.addChannelItem.Text = "add channel";
            // The constructor replaces this placeholder text with the category's add label.
            this.addChannelItem.Click += new System.EventHandler(this.addChannelItem_Click);

            //Пункт меню "добавить слежение"
            this.addTrackingItem.Text = "Добавить слежение";
            this.addTrackingItem.Click += new System.EventHandler(this.addTrackingItem_Click);

            // 
            // menuItem9
            // 
            this.menuItem9.Text = "-";
            // 
            // closeItem
            // 
            this.closeItem.Text = "Закрыть";
            this.closeItem.Click += new System.EventHandler(this.closeItem_Click);


            this.ResumeLayout(false);

        }


        private void updateList()
        {
            // A null channel array leaves both the list and the tracking menu item as they were.
            Feed[] list = m_service.getMyChannels();
            

            if (list != null)
            {
                ControlsProperties p = ControlsProperties.getInstance();

                List<ChannelItem> temp = new List<ChannelItem>();
                foreach (Feed feed in list)
                {                    
                    string strUpdated = DateTimeUtils.getUpdated(feed.getUpdated());

                    // For news, the icon follows each feed, and search feeds get the search icon;
                    // for Afisha, m_icon keeps the category icon. The field itself is overwritten,
                    // so after the loop it holds the last news feed's icon.
                    if (m_category == "news" && feed.getIsSearch())
                        m_icon = p.NewsSearchIcon;
                    else if (m_category == "news" && !feed.getIsSearch())
                        m_icon = p.NewsIcon;
                    
                    // The counter reads unread over total, for example 3/10; fully read feeds pass
                    // an extra true argument to ChannelGroupItem.
                    if(feed.getUnreaded() > 0)
                        temp.Add(new ChannelGroupItem(m_icon, feed.getTitle(), strUpdated, feed.getUnreaded()+"/"+feed.getCount(), feed));
                    else
                        temp.Add(new ChannelGroupItem(m_icon, feed.getTitle(), strUpdated, feed.getUnreaded() + "/" + feed.getCount(), feed, true));

                }
                // Action rows carry null data, which list_Click treats as a request to add a
                // channel rather than open one.
                temp.Add(new ChannelGroupItem(p.PlusIcon, m_addChannelLong, "", "", null));

                //Добавляем элемент "добавить слежение" в конец списка

                int numSearchFeed = getNumberSearchFeed();

                // The tracking row is added last, and the menu item enabled, only while search
                // feeds number fewer than NewsChannelService.MAX_SEARCH_NEWS. At the limit, the
                // row is omitted and the menu item is disabled.
                if (m_category == "news" && numSearchFeed < NewsChannelService.MAX_SEARCH_NEWS)
                {
                    temp.Add(new ChannelGroupItem(p.PlusIcon, "Добавить слежение", "", "", null));
                    if (!this.addTrackingItem.Enabled)
                        this.addTrackingItem.Enabled = true;
                }

                if (m_category == "news" && numSearchFeed >= NewsChannelService.MAX_SEARCH_NEWS)
                {
                    this.addTrackingItem.Enabled = false;
                }


                // The whole item list is rebuilt on each call and assigned as the new data source.
                m_list.DataSource = temp;
            }
           

        }

        //Узнать количество отслеживаемы лент
        int getNumberSearchFeed()
        {
            // Counts the feeds flagged as search feeds in a fresh getMyChannels result.
            int num = 0;
            Feed[] list = m_service.getMyChannels();
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].getIsSearch())
                    num++;
            }
            return num;
        }


        private void doClose()
        {
            // Removing freshly created delegates works because delegates with the same target and
            // method compare equal. Without this, the service would keep a reference to this form
            // and go on calling its handlers after it closes.
            m_service.OnMyFeedsUpdated -= new FeedsChangedHandler(service_OnMyFeedsUpdated);

            m_service.OnFeedSubscribed -= new FeedModifiedHandler(service_OnFeedUpdated);
            m_service.OnFeedUpdated -= new FeedModifiedHandler(service_OnFeedUpdated);
            m_service.OnFeedContentUpdated -= new FeedModifiedHandler(service_OnFeedUpdated);
            m_service.OnFeedDeleted -= new FeedModifiedHandler(service_OnFeedUpdated);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing here covers both the back and close menu items, since both call Close.
            doClose();
            base.OnClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void list_Click(object sedner, ListBoxItemEventArgs e)
        {
            if (e.Item != null)
            {
                // Rows holding a Feed open that channel; rows with null data are the add rows.
                object tag = (e.Item as ChannelGroupItem).Data;

                if (tag != null && tag is Feed)
                {
                    LORROLIO.Util.FormManager.ShowForm(this, new ChannelForm(m_category, (Feed)tag));
                }
                else 
                {

                    // For news, the last row is the tracking row only while search feeds are below
                    // the limit, so the index check is paired with a fresh count. At the limit,
                    // the last row is the add channel row and opens CategorySubscribeForm.
                    if (m_category == "news")
                    {
                        //Если выбрали последний элемент (плюс - добавить слежение - смотрим сколько его всего и если не превосходит макс., то оно)
                        if (e.ItemIndex == m_list.ItemCount - 1 && getNumberSearchFeed() < NewsChannelService.MAX_SEARCH_NEWS)
                            FormManager.ShowForm(this, new TrackingForm());
                        else
                            FormManager.ShowForm(this, new CategorySubscribeForm(m_category));
                    }
                    else
                    {
                        FormManager.ShowForm(this, new CategorySubscribeForm(m_category));
                    }
                }
            }
        }

        private void service_OnMyFeedsUpdated(object sender)
        {
            // Invoke runs updateList on the UI thread and blocks the calling thread until it
            // finishes, since service events may arrive from another thread.
            Invoke(feedModified);
        }

        private void service_OnFeedUpdated(object sender, string feedId)
        {
            Invoke(feedModified);
        }


#region Пункты меню


        private void updateItem_Click(object sender, EventArgs e)
        {
            // This only starts the refresh; the list changes when the service raises its update
            // events.
            m_service.updateMyChannelsAsync();
        }

        private void backItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void cancelUpdateItem_Click(object sender, EventArgs e)
        {
            m_service.cancelUpdateMyChannels();
        }

        private void addChannelItem_Click(object sender, EventArgs e)
        {
            FormManager.ShowForm(this, new CategorySubscribeForm(m_category));
        }

        private void addTrackingItem_Click(object sender, EventArgs e)
        {
            FormManager.ShowForm(this, new TrackingForm());
        }

        

        private void removeChannelItem_Click(object sender, EventArgs e)
        {
            // Acts on the currently selected row; add rows, whose data is null, are ignored.
            object selected = m_list.GetItem(m_list.SelectedItemIndex);

            if (selected != null && selected is ChannelGroupItem)
            {
                ChannelGroupItem item = (ChannelGroupItem)selected;
                if (item.Data != null && item.Data is Feed)
                {                    
					// Removal runs asynchronously, and the list is redrawn only when the service
					// reports the change through one of the subscribed events.
					m_service.removeChannelAsync(((Feed)item.Data).getId(), ((Feed)item.Data).getTitle());
					
                }
            }
        }



		 private void setReadItem_Click(object sender, EventArgs e)
          {
              object selected = m_list.GetItem(m_list.SelectedItemIndex);

              if (selected != null && selected is ChannelGroupItem)
              {
                  ChannelGroupItem item = (ChannelGroupItem)selected;
                  if (item.Data != null && item.Data is Feed)
                  {                      
					// Marking read goes to the service; the row's counter updates only if the
					// service raises a subscribed event.
					m_service.setFeedRead(((Feed)item.Data).getId());
                  }
              }
			
          }

          private void contextUpdateItem_Click(object sender, EventArgs e)
          {
              object selected = m_list.GetItem(m_list.SelectedItemIndex);

              if (selected != null && selected is ChannelGroupItem)
              {
                  ChannelGroupItem item = (ChannelGroupItem)selected;
                  if (item.Data != null && item.Data is Feed)
                  {
					  
					// Refreshes only this feed's content, unlike the main menu's update of all
					// channels.
					m_service.updateChannelContentAsync((Feed)item.Data);
                  }
              }
          }

          private void closeItem_Click(object sender, EventArgs e)
          {
              // Close leads to OnClosing, which removes the service subscriptions.
              this.Close();
          }
#endregion
    }


}
