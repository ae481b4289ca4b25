/*
 * Shows the stored weather sites as a list. Each row has an icon for the nearest forecast, the
 * site name, its update time and a temperature, and an add row follows while there are fewer than
 * five sites. Tapping a site that has forecast data opens WeatherSiteForm, and tapping the add row
 * opens WeatherSearchForm. Tap-and-hold offers a delete entry that asks WeatherService to remove
 * the site. The form subscribes to the service's added, deleted and updated events and rebuilds
 * the whole list through updateList on its own thread each time; OnClosing removes these
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fluid.Controls;

using LORROLIO.Forms;
using LORROLIO.Services;
using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Util;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Native;

namespace LORROLIO.Forms
{
    public class WeatherForm : LORROLIO.UIControls.LorrolioForm
    {
        /// <summary>
        /// Limit on site rows before the add row is dropped: 3 sites give 4 rows, while 5 sites
        /// give 5 rows and no add row.
        /// </summary>
        private const int MAX_WEATHER_SITES = 5;

        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem backMenu;
        private MenuItem updateMenu;
        private MenuItem cancleUpdateMenu;
        private MenuItem menuItem9;
        private MenuItem closeMenu;
        private FluidHost host;
        /// <summary>
        /// Parameterless wrapper over updateList, passed to Invoke by the service event handlers.
        /// </summary>
        private SimpleDelegate update = null;

        private FluidListBox m_list = null;
        private WeatherService m_service = WeatherService.getInstance();
        private System.ComponentModel.IContainer components = null;

        public WeatherForm() {
            update = new SimpleDelegate(updateList);
            InitializeComponent();
            ReinitializeControls();
            Rectangle rc = WorkingArea;
            m_list = new FluidListBox(rc.X, rc.Y, rc.Width, rc.Height);

            // The template measures with graphics taken from the host and carries the context menu
            // shown on tap-and-hold, which is switched on just below.
            LORROLIO.UIControls.FluidTemplates.WeatherTemplate template = new LORROLIO.UIControls.FluidTemplates.WeatherTemplate(host.CreateGraphics(), this.Font);
            MenuItem delMenu = new MenuItem();
            delMenu.Click += new EventHandler(deleteItem_Click);
            delMenu.Text = "Удалить";
            template.AddContextMenuItem(delMenu);
            host.HandleTapAndHold = true;
            m_list.ItemTemplate = template;
            m_list.applyTheme(ControlsProperties.getInstance());
            m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_ItemClick);
            host.Add(m_list);
            this.Service = m_service;
            m_service.OnSiteAdded += new SimpleDelegate(service_OnSiteAdded);
            m_service.OnWeatherUpdated += new LORROLIO.Services.WeatherUpdatedHandler(service_OnWeatherUpdated);
            // Deletion needs the same full rebuild as addition, so the same handler is reused.
            m_service.OnSiteDeleted += new SimpleDelegate(service_OnSiteAdded);
            // Fills the list once at construction; after that, refreshes come only from service
            // events.
            updateList();
        }

        private void deleteItem_Click(object sender, EventArgs e)
        {
            // Takes the list's selected index as the row that was held. The add row carries a
            // plain object, so the Site check skips it.
            object deletedItem = m_list.GetItem(m_list.SelectedItemIndex);
            if(deletedItem != null && deletedItem is WeatherItem)
            {
                WeatherItem wi = (WeatherItem)deletedItem;
                if (wi.Data != null && wi.Data is Site) m_service.deleteSite(((Site)wi.Data).Id);
            }
        }

        private void service_OnWeatherUpdated(object sender, string siteId)
        {
            // Both handlers go through Invoke so that updateList touches the list only on the
            // form's thread, whatever thread raised the event. siteId is not used; the whole list
            // is rebuilt.
            this.Invoke(this.update);
        }

        private void service_OnSiteAdded()
        {
            this.Invoke(this.update);
        }

        /// <summary>
        /// Handlers are removed with new delegates, which compare equal to the ones added. Without
        /// this, the service from getInstance would keep calling into a closed form.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e){
            m_service.OnSiteAdded -= new SimpleDelegate(service_OnSiteAdded);
            m_service.OnWeatherUpdated -= new LORROLIO.Services.WeatherUpdatedHandler(service_OnWeatherUpdated);
            m_service.OnSiteDeleted -= new SimpleDelegate(service_OnSiteAdded);
            base.OnClosing(e);
        }

        private void list_ItemClick(object sender, ListBoxItemEventArgs e)
        {
            // The add row's Data is a bare object, so it takes the first branch and opens the
            // search dialog.
            WeatherItem item = (WeatherItem)e.Item;
            if (item.Data == null || !(item.Data is Site))
            {
                new WeatherSearchForm().ShowDialog();
            }
            else
            {
                List<Weather> weather = m_service.GetWeatherForSite((Site)item.Data);
                // A site without forecast data opens nothing.
                if(weather != null && weather.Count > 0)
                    new WeatherSiteForm((Site)item.Data).ShowDialog();
            }
        }

        private void updateList()
        {
            // Builds a new item list and swaps it in as DataSource instead of editing rows in
            // place.
            List<Site> sites = m_service.Sites;
            List<WeatherItem> items = new List<WeatherItem>();
            List<LORROLIO.UIControls.LorrolioImage> images = new List<LORROLIO.UIControls.LorrolioImage>();
            if (sites != null)
            {
                foreach (Site s in sites)
                {
                    List<Weather> weather = m_service.GetWeatherForSite(s);
                    Weather weatherNow = WeatherUtils.getNearestWeather(weather);
                    // float.MinValue marks "no temperature" when getNearestWeather finds nothing;
                    // the add row uses the same marker.
                    float temperature = float.MinValue;
                    images = WeatherUtils.CreateImage(weatherNow, WeatherUtils.WEATHER_SMALL);
                    if (weatherNow != null) temperature = weatherNow.Temperature;
                    // Each site becomes one row whose Data is the Site itself, which the click and
                    // delete handlers depend on.
                    items.Add(new WeatherItem(images.ToArray(), s.Name, DateTimeUtils.getUpdated(s.Updated), temperature, s));
                }
            }
            if (items.Count < MAX_WEATHER_SITES)
                items.Add(new WeatherItem(ControlsProperties.getInstance().PlusIcon, "Добавить", "", float.MinValue, new object()));
            m_list.DataSource = items;
        }

        private void backMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void closeMenu_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void updateMenu_Click(object sender, EventArgs e)
        {
            m_service.updateSitesAsync();
        }

        private void cancleUpdateMenu_Click(object sender, EventArgs e)
        {
            // Cancels both the single-site update and the all-sites update, since either one may
            // be running.
            m_service.cancelUpdateSite();
            m_service.cancelUpdateSites();
        }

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
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.updateMenu = new System.Windows.Forms.MenuItem();
            this.cancleUpdateMenu = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.closeMenu = new System.Windows.Forms.MenuItem();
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
            this.menuItem1.MenuItems.Add(this.updateMenu);
            this.menuItem1.MenuItems.Add(this.cancleUpdateMenu);
            this.menuItem1.MenuItems.Add(this.menuItem9);
            this.menuItem1.MenuItems.Add(this.closeMenu);
            this.menuItem1.Text = "Меню";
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
            // menuItem9
            // 
            this.menuItem9.Text = "-";
            // 
            // closeMenu
            // 
            this.closeMenu.Text = "Закрыть";
            this.closeMenu.Click += new System.EventHandler(this.closeMenu_Click);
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
            // WeatherForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.host);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "WeatherForm";
            this.Text = "Погода";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
