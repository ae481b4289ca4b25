/*
 * Shows the entries of one feed as a touch list and keeps that list in step with the feed service
 * chosen by category. The constructor builds the list and its item template with a context menu,
 * subscribes to the service's content-updated event and fills the list once. After that, every
 * update for this feed id re-reads the entries on the UI thread. Context and main menu commands
 * only call the service (mark read, delete, update, cancel, mark all read) and rely on that event
 * to redraw. Closing the form drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LORROLIO.Util;
using LORROLIO.Models;
using LORROLIO.Services;
using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.UIControls.FluidItems;
using Fluid.Controls;
using LORROLIO.Utils;

namespace LORROLIO.Forms
{
	public class ChannelForm : LorrolioForm
	{
		private MainMenu mainMenu1;
		private MenuItem menu;
		private MenuItem menuClose;
		private FluidHost host;
		private MenuItem updatMenu;
		private MenuItem cancelUpdateMenu;
		private MenuItem separator;
		private MenuItem allReadMenu;

		/// <summary>
		/// Cached delegate for updateList, passed to Invoke when the service reports a change.
		/// </summary>
		private SimpleDelegate m_updateList;	
		#region Designer
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menu = new System.Windows.Forms.MenuItem();
			this.updatMenu = new System.Windows.Forms.MenuItem();
			this.cancelUpdateMenu = new System.Windows.Forms.MenuItem();
			this.separator = new System.Windows.Forms.MenuItem();
			this.allReadMenu = new System.Windows.Forms.MenuItem();
			this.menuClose = new System.Windows.Forms.MenuItem();
			this.host = new Fluid.Controls.FluidHost();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menu);
			this.mainMenu1.MenuItems.Add(this.menuClose);
			// 
			// menu
			// 
			this.menu.MenuItems.Add(this.updatMenu);
			this.menu.MenuItems.Add(this.cancelUpdateMenu);
			this.menu.MenuItems.Add(this.separator);
			this.menu.MenuItems.Add(this.allReadMenu);
			this.menu.Text = "Меню";
			// 
			// updatMenu
			// 
			this.updatMenu.Text = "Обновить";
			this.updatMenu.Click += new System.EventHandler(this.updatMenu_Click);
			// 
			// cancelUpdateMenu
			// 
			this.cancelUpdateMenu.Text = "Отменить обновление";
			this.cancelUpdateMenu.Click += new System.EventHandler(this.cancelUpdateMenu_Click);
			// 
			// separator
			// 
			this.separator.Text = "-";
			// 
			// allReadMenu
			// 
			this.allReadMenu.Text = "Все прочитано";
			this.allReadMenu.Click += new System.EventHandler(this.allReadMenu_Click);
			// 
			// menuClose
			// 
			this.menuClose.Text = "Назад";
			this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// host
			// 
			this.host.Dock = System.Windows.Forms.DockStyle.Fill;
			this.host.Location = new System.Drawing.Point(0, 0);
			this.host.Name = "host";
			this.host.Size = new System.Drawing.Size(240, 268);
			this.host.TabIndex = 0;
			// 
			// ChannelForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.host);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "ChannelForm";
			this.Text = "ChannelForm";
			this.ResumeLayout(false);

		}

		#endregion
		private System.ComponentModel.IContainer components = null;
		#endregion
		
		private Feed m_feed = null;
		private IRSSService m_service = null;
		private string m_category = null;
		private FluidListBox m_list = null;
		
		#region init
		public ChannelForm(string category, Feed feed)
		{
			InitializeComponent();
			ReinitializeControls();

			//init list view
			Rectangle workingArea = WorkingArea;
			// The list fills the form's working area rather than the host's designer size.
			m_list = new FluidListBox(workingArea.X, workingArea.Y, workingArea.Width, workingArea.Height);
			
			//init template
			ChannelTemplate1 channelTemplate = new ChannelTemplate1(host.CreateGraphics());
			
			//init context menu
			MenuItem contextItem = new MenuItem();
			contextItem.Text = "Прочитано";
			contextItem.Click += new EventHandler(readContextItem_Click);
			// The handlers below act on whichever row is selected when the menu is used.
			channelTemplate.AddContextMenuItem(contextItem);

			MenuItem contextItemReadAll = new MenuItem();
			contextItemReadAll.Text = "Отсюда прочитано все";
			contextItemReadAll.Click += new EventHandler(readAllContextItem_Click);
			channelTemplate.AddContextMenuItem(contextItemReadAll);

			MenuItem contextItemSeparator = new MenuItem();
			contextItemSeparator.Text = "-";
			channelTemplate.AddContextMenuItem(contextItemSeparator);

			MenuItem contextItemDelete = new MenuItem();
			contextItemDelete.Text = "Удалить";
			contextItemDelete.Click += new EventHandler(deleteContextItem_Click);
			channelTemplate.AddContextMenuItem(contextItemDelete);

			m_list.ItemTemplate = channelTemplate;
			m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_Click);
			m_list.applyTheme(ControlsProperties.getInstance());

			host.HandleTapAndHold = true;
			host.Add(m_list);

			m_feed = feed;
			// The category must be "news" or "afisha": no other value sets m_service, which the
			// lines below use.
			m_category = category;

			//init service
			switch (m_category)
			{
				case "news":
					m_service = NewsChannelService.getInstance();
					break;
				case "afisha":
					m_service = AfishaService.getInstance();
					break;
			}
			this.Text = feed.getTitle();
			Service = m_service;

			// Removed again in OnClosing.
			m_service.OnFeedContentUpdated += new FeedModifiedHandler(m_service_OnFeedContentUpdated);

			m_updateList = new SimpleDelegate(updateList);
			updateList();
		}
		#endregion
		
		#region context menu
		/// <summary>
		/// Marks every entry from the selected row down to the last row as read by passing both
		/// ends to the service; with ten rows and the fourth selected, the entries at indexes 3 and
		/// 9 are sent.
		/// </summary>
		private void readAllContextItem_Click(object sender, EventArgs e)
		{
			object item1 = m_list.GetItem(m_list.SelectedItemIndex);
			object item2 = m_list.GetItem(m_list.ItemCount-1);

            if (item1 != null && item1 is ChannelItem && item2 != null && item2 is ChannelItem)
            {
                ChannelItem channelItem1 = (ChannelItem)item1;
                ChannelItem channelItem2 = (ChannelItem)item2;
				if (channelItem1.Data != null && channelItem1.Data is LORROLIO.Models.Entry && 
                    channelItem2.Data != null && channelItem2.Data is LORROLIO.Models.Entry)
					m_service.setEntriesRead((LORROLIO.Models.Entry)channelItem1.Data, (LORROLIO.Models.Entry)channelItem2.Data, true);
            }
		}

		/// <summary>
		/// Passes the selected entry with null as the second entry.
		/// </summary>
		private void readContextItem_Click(object sender, EventArgs e)
		{
			object item = m_list.GetItem(m_list.SelectedItemIndex);
			if (item != null && item is ChannelItem)
			{
				ChannelItem channelItem = (ChannelItem)item;
				if (channelItem.Data != null && channelItem.Data is LORROLIO.Models.Entry)
					m_service.setEntriesRead((LORROLIO.Models.Entry)channelItem.Data, null, true);
			}
		}

		private void deleteContextItem_Click(object sender, EventArgs e)
		{
			object item = m_list.GetItem(m_list.SelectedItemIndex);
			if (item != null && item is ChannelItem)
			{
				ChannelItem channelItem = (ChannelItem)item;
				if (channelItem.Data != null && channelItem.Data is LORROLIO.Models.Entry)
					m_service.removeEntry((LORROLIO.Models.Entry)channelItem.Data);
			}
		}
		#endregion

		#region events
		/// <summary>
		/// Updates for other feeds are ignored; Invoke runs updateList on the form's own thread, so
		/// the service can raise this event from a worker thread.
		/// </summary>
		void m_service_OnFeedContentUpdated(object sender, string feedId)
		{
			if (m_feed.getId() == feedId)
				this.Invoke(m_updateList);
		}
		
		private void updateList()
		{
			// When the service returns null the list keeps its current items; an empty array
			// clears it.
			Entry[] entries = m_service.getFeedContent(m_feed.getId());
			
			if (entries == null)
				return;
			
			List<ChannelItem> items = new List<ChannelItem>();
			
			foreach (Entry entry in entries)
			{
				// Read entries get the read icon and the extra true flag, unread ones the unread
				// icon.
				if (!entry.m_read)
					items.Add(new ChannelItem(ControlsProperties.getInstance().NewsUnread, entry.m_title, entry));
				else
					items.Add(new ChannelItem(ControlsProperties.getInstance().NewsRead, entry.m_title, entry, true));
			}
			m_list.DataSource = items;
		}

		private void list_Click(object sender, ListBoxItemEventArgs e)
		{
			if (e.Item != null)
			{
				// The entry opens in EntityForm together with the feed's title and search flag.
				object data = ((ChannelItem)e.Item).Data;
				if (data != null && data is LORROLIO.Models.Entry)
					FormManager.ShowForm(this, new EntityForm(m_category, (LORROLIO.Models.Entry)data, m_feed.getTitle(), m_feed.getIsSearch()));
			}
		}
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// A fresh delegate for the same method and target still removes the earlier one, so
			// the service stops calling back into this closed form.
			m_service.OnFeedContentUpdated -= new FeedModifiedHandler(m_service_OnFeedContentUpdated);
			base.OnClosing(e);
		}
		#endregion

		#region menu
		private void menuClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void updatMenu_Click(object sender, EventArgs e)
		{
			// The list is refreshed later through the content-updated event, not here.
			m_service.updateChannelContentAsync(m_feed);
		}

		private void cancelUpdateMenu_Click(object sender, EventArgs e)
		{
			m_service.cancelChannelContentAsync();
		}

		private void allReadMenu_Click(object sender, EventArgs e)
		{
			m_service.setFeedRead(m_feed.getId());
		}
		#endregion
	}
}
