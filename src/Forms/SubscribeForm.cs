/*
 * Lists the collections of a workspace that the category's service still reports as subscribable,
 * and subscribes to one when it is tapped. Subscription runs asynchronously. The service's
 * subscribed event makes the form rebuild the list on the UI thread and then announce the new
 * channel by title in a message box. The event handler is removed when the form closes.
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
	public class SubscribeForm : LorrolioForm
	{
		private MainMenu mainMenu1;
		private FluidHost host;
		private MenuItem menuItem1;
		private MenuItem backMenu;

		private SimpleDelegate updateListDelegate = null;
		
		private Workspace m_workspace = null;
		private FluidListBox m_list = null;
		private string m_category = null;
		private LorrolioImage m_icon = null;
		private IRSSService m_service = null;
		private System.ComponentModel.IContainer components = null;

		public SubscribeForm(string category, Workspace workspace) : base(NO_ADVERTISING)
		{
			m_category = category;
			InitializeComponent();
			ReinitializeControls();
			
			// Each category brings its own service and the icon shown on every row; other
			// categories leave both null.
			switch (m_category)
			{
				case "news":
					m_service = NewsChannelService.getInstance();
					m_icon = ControlsProperties.getInstance().NewsIcon;
					break;
				case "afisha":
					m_service = AfishaService.getInstance();
					m_icon = ControlsProperties.getInstance().AfishaIcon;
					break;
			}
			Service = m_service;
			m_workspace = workspace;
			
			Rectangle workingArea = WorkingArea;
			m_list = new FluidListBox(workingArea.X, workingArea.Y, workingArea.Width, workingArea.Height);
			m_list.ItemTemplate = new ChannelTemplate();
			m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_click);
			m_list.applyTheme(ControlsProperties.getInstance());
			host.Add(m_list);

			updateList();
			// Created after the first fill but before the event subscription below, since only the
			// handler uses it.
			updateListDelegate = new SimpleDelegate(updateList);

			m_service.OnFeedSubscribed += new FeedModifiedHandler(SubscribeForm_OnFeedSubscribed);
		}

		private void updateList()
		{
			// The service gets a new List built from the workspace array rather than the array
			// itself.
			Collection[] collections = m_service.filterSubscribable(new List<Collection>(m_workspace.feeds));
			List<ChannelItem> items = new List<ChannelItem>();
			foreach (Collection collection in collections)
			{
				items.Add(new ChannelItem(m_icon, collection.m_title, collection));
			}
			m_list.DataSource = items;
		}

		#region events
		private void list_click(object sedner, ListBoxItemEventArgs e)
		{
			if (e.Item != null)
			{
				object data = ((ChannelItem)e.Item).Data;
				if (data != null && data is LORROLIO.Models.Collection)
				{
					LORROLIO.Models.Collection collection = (LORROLIO.Models.Collection)data;
					// Only the request is sent here; the list changes when the subscribed event
					// arrives.
					m_service.subscribeChannelAsync(collection.m_feedId, collection.m_title);
				}
			}
		}
		void SubscribeForm_OnFeedSubscribed(object sender, object feedId)
		{
			this.Invoke(updateListDelegate);

			Feed[] feeds = m_service.getMyChannels();
			foreach (Feed feed in feeds)
			{
				// object.Equals compares by value when both ids are strings, since the event
				// delivers the id as object.
				if (object.Equals(feed.getId(), feedId))
					MessageBox.Show("Добавлен канал "+feed.getTitle());
			}
		}
		#endregion

		#region menu

		protected override void OnClosing(CancelEventArgs e)
		{
			// Removes the handler so that later subscriptions no longer refresh this closed form.
			m_service.OnFeedSubscribed -= new FeedModifiedHandler(SubscribeForm_OnFeedSubscribed);
			base.OnClosing(e);
		}

		private void backMenu_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion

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
			// SubscribeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.host);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "SubscribeForm";
			this.Text = "Выбор канала";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
