/*
 * Builds the application's start screen: one instance lists six feature components as tappable
 * channel rows and runs the one that is tapped. The constructor hands the same component list to
 * MainMenuService, so the update and cancel menu items act on every component at once, and the
 * base form shows that service's status. On startup it starts the auto-update service and, if a
 * user name is already stored, asks for an application update; if not, the first activation shows
 * RegisterForm and asks afterwards. When the update service reports a download, the URL is stored
 * and AppDownloadForm is opened on the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Fluid.Controls;

using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Services;
using LORROLIO.Models;
using LORROLIO.Exceptions;
using LORROLIO.Controllers;
using LORROLIO.Utils;
using LORROLIO.Util;
using LORROLIO.Native;

namespace LORROLIO.Forms
{
    public class MainMenuForm : LorrolioForm
    {
        /// <summary>
        /// Created eagerly during static initialization, so the constructor below, with its service
        /// subscriptions and background update start, runs the first time the class is touched.
        /// getInstance returns this one object every time.
        /// </summary>
        private static MainMenuForm s_instance = new MainMenuForm();
        public static MainMenuForm getInstance()
        {
            return MainMenuForm.s_instance;
        }
        #region дизайн
        private MainMenu menu;
        private MenuItem rootItem;
        private MenuItem closeMenu;
        private MenuItem updateMenu;
        private MenuItem cancleUpdateMenu;
        private MenuItem menuItem5;
        private MenuItem checkUpdateMenu;
        private MenuItem aboutMenu;
        private MenuItem menuItem8;
        private MenuItem MenuExit;
        private FluidHost host;

        /// <summary>
        /// Builds a two-entry soft-key menu: a submenu with update, cancel, check-for-update, about
        /// and exit, plus a separate close item; both close entries call Close.
        /// </summary>
        protected void InitializeComponent()
        {
            this.menu = new System.Windows.Forms.MainMenu();
            this.rootItem = new System.Windows.Forms.MenuItem();
            this.updateMenu = new System.Windows.Forms.MenuItem();
            this.cancleUpdateMenu = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.checkUpdateMenu = new System.Windows.Forms.MenuItem();
            this.aboutMenu = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.MenuExit = new System.Windows.Forms.MenuItem();
            this.closeMenu = new System.Windows.Forms.MenuItem();
            this.host = new Fluid.Controls.FluidHost();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.MenuItems.Add(this.rootItem);
            this.menu.MenuItems.Add(this.closeMenu);
            // 
            // rootItem
            // 
            this.rootItem.MenuItems.Add(this.updateMenu);
            this.rootItem.MenuItems.Add(this.cancleUpdateMenu);
            this.rootItem.MenuItems.Add(this.menuItem5);
            this.rootItem.MenuItems.Add(this.checkUpdateMenu);
            this.rootItem.MenuItems.Add(this.aboutMenu);
            this.rootItem.MenuItems.Add(this.menuItem8);
            this.rootItem.MenuItems.Add(this.MenuExit);
            this.rootItem.Text = "Меню";
            // 
            // updateMenu
            // 
            this.updateMenu.Text = "Обновить";
            this.updateMenu.Click += new System.EventHandler(this.updateMenu_Click);
            // 
            // cancleUpdateMenu
            // 
            this.cancleUpdateMenu.Text = "Отменить обновление";
            this.cancleUpdateMenu.Click += new System.EventHandler(this.cancleUpdateMenu_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "-";
            // 
            // checkUpdateMenu
            // 
            this.checkUpdateMenu.Text = "Проверить наличие обновлений";
            this.checkUpdateMenu.Click += new System.EventHandler(this.checkUpdateAppClick);
            // 
            // aboutMenu
            // 
            this.aboutMenu.Text = "О программе";
            this.aboutMenu.Click += new System.EventHandler(this.aboutMenu_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "-";
            // 
            // MenuExit
            // 
            this.MenuExit.Text = "Закрыть";
            this.MenuExit.Click += new System.EventHandler(this.MenuExit_Click);
            // 
            // closeMenu
            // 
            this.closeMenu.Text = "Закрыть";
            this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
            // 
            // host
            // 
            this.host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.host.Location = new System.Drawing.Point(0, 0);
            this.host.Name = "host";
            this.host.Size = new System.Drawing.Size(240, 268);
            this.host.TabIndex = 0;
            // 
            // MainMenuForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.host);
            this.ForeColor = System.Drawing.Color.Red;
            this.KeyPreview = true;
            this.Menu = this.menu;
            this.MinimizeBox = false;
            this.Name = "MainMenuForm";
            this.Text = "Айстрим v.2.0.30";
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Dispose releases this only when it has been assigned.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// The order here is the order of rows in the list, because the channel items are built by
        /// walking this list.
        /// </summary>
        private List<IComponent> m_components = new List<IComponent>();
        private RegisterForm m_registerDialog = null;
        private FluidListBox m_list = null;
        private MainMenuService m_service = MainMenuService.getInstance();
        private AutoUpdateService m_autoupdate = AutoUpdateService.getInstance();

        private MainMenuForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the advertising panel height is set before
            // WorkingArea is read a few lines below.
            ReinitializeControls();
            // beginAppDownload cannot pass its URL through this parameterless delegate, so the URL
            // is kept in m_appUpdateUrl instead.
            AppUpdateDelegate = new SimpleDelegate(showAppDownloadForm);
            m_autoupdate.beginAppDownload += new AppUpdateHandler(beginAppDownload);
            m_components.Add(new LORROLIO.Controllers.NewsComponent("news"));
            m_components.Add(new LORROLIO.Controllers.WeatherComponent());
            m_components.Add(new LORROLIO.Controllers.CurrencyComponent());
            m_components.Add(new LORROLIO.Controllers.NewsComponent("afisha"));
            m_components.Add(new LORROLIO.Controllers.SettingsComponent());
            m_components.Add(new LORROLIO.Controllers.AboutComponent());
            // The service receives this same list, so UpdateAll and CancelUpdateAll reach exactly
            // the components shown as rows.
            m_service.Components = m_components;
            this.Service = m_service;
            Rectangle rc = WorkingArea;
            // Sized to WorkingArea, which already leaves out the advertising panel; for example, Y
            // is 43 when that panel is 43 pixels tall.
            m_list = new FluidListBox(rc.X, rc.Y,  rc.Width,  rc.Height);
            host.Top = rc.Y;
            m_list.ItemTemplate = new ChannelTemplate();
            m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_Click);
            m_list.applyTheme(ControlsProperties.getInstance());
            host.Add(m_list);
            List<ChannelItem> channelList = new List<ChannelItem>();
            // Each row keeps its component in Data, and list_Click casts it back to run it.
            foreach (IComponent c in m_components)
                channelList.Add(new ChannelItem(c.getIcon(), c.getTitle(), c));
            m_list.DataSource = channelList;
            this.Text = "Айстрим " + LORROLIO.Utils.Utils.GetVersion();
            LORROLIO.Services.AutoUpdateService.getInstance().AutoUpdateAsync();
            // Without a stored user name, the application update check waits for OnActivated,
            // after registration.
            if(!string.IsNullOrEmpty(LORROLIO.Utils.Settings.getSettings().UserName)){
                LORROLIO.Services.AutoUpdateService.getInstance().getAppUpdatedAsync();
            }
        }

        /// <summary>
        /// Rows whose Data is null or not an IComponent are ignored.
        /// </summary>
        private void list_Click(object sender, ListBoxItemEventArgs e)
        {
            if (e.Item != null)
            {
                Object data = ((ChannelItem)e.Item).Data;
                if (data != null && data is IComponent)
                {
                    ((IComponent)data).run();
                }
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // m_registerDialog stays non-null after the first showing, so the dialog appears at
            // most once even though activation repeats, for example when the dialog closes and
            // this form is activated again.
            if (string.IsNullOrEmpty(LORROLIO.Utils.Settings.getSettings().UserName) && m_registerDialog == null)
            {
                m_registerDialog = new RegisterForm();
                m_registerDialog.ShowDialog();
                // Runs after ShowDialog returns, so the update request follows registration.
                this.m_autoupdate.getAppUpdatedAsync();
            }
            else {
                // Later activations dispose the dialog kept from the first showing.
                if (m_registerDialog != null) m_registerDialog.Dispose();
            }
        }

        private void closeMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void MenuExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void updateMenu_Click(object sender, EventArgs e)
        {
            m_service.UpdateAll();
        }

        private void cancleUpdateMenu_Click(object sender, EventArgs e)
        {
            m_service.CancelUpdateAll();
        }

        /// <summary>
        /// Runs only the first AboutComponent found; the list built in the constructor holds one.
        /// </summary>
        private void aboutMenu_Click(object sender, EventArgs e)
        {
            foreach (IComponent c in m_components)
            {
                if (c is LORROLIO.Controllers.AboutComponent)
                {
                    c.run();
                    break;
                }
            }
        }

        private void checkUpdateAppClick(object sender, EventArgs e) {
            m_autoupdate.getAppUpdatedForceAsync();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // A new delegate over the same method and target compares equal, so this removes the
            // handler added in the constructor.
            m_autoupdate.beginAppDownload -= new AppUpdateHandler(beginAppDownload);
            // Stops the auto-update work started in the constructor before the form goes away.
            m_autoupdate.AutoUpdateCancel();
            base.OnClosing(e);
        }

        private SimpleDelegate AppUpdateDelegate = null;
        private string m_appUpdateUrl = null;

        /// <summary>
        /// Stores the URL first, then uses Invoke so that showAppDownloadForm runs on the thread
        /// that owns the form's window handle, where creating and showing a form is allowed.
        /// </summary>
        private void beginAppDownload(object sender, string updateUrl)
        {
            m_appUpdateUrl = updateUrl;
            this.Invoke(this.AppUpdateDelegate);
        }

        private void showAppDownloadForm() {
            FormManager.ShowForm(this, new AppDownloadForm(m_appUpdateUrl));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
