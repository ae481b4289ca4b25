/*
 * Lets the user type a city name, starts an asynchronous search on the shared weather service, and
 * lists the found sites when the service raises its found event. The event handler hands control
 * to the form's thread, which rebuilds the list from the service's found sites. Tapping a site
 * starts adding it asynchronously and closes the form at once, without waiting. The form
 * subscribes in its constructor and unsubscribes on closing, so a closed form receives no more
 * results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fluid.Controls;

using LORROLIO.Services;
using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.UIControls.FluidItems;

namespace LORROLIO.Forms
{
    /// <summary>
    /// Finds cities by the start of their name. A tap on a found city adds it to the weather sites,
    /// which fetches its forecast, and closes the form.
    /// </summary>
    public class WeatherSearchForm : LORROLIO.UIControls.LorrolioForm
    {
        private MainMenu mainMenu1;
        private MenuItem searchMenu;
        private MenuItem backMenu;
        private TextBox cityBox;
        private FluidHost host;
        private SimpleDelegate showResultsDelegate = null;

        private FluidListBox m_list = null;
        private WeatherService m_service = WeatherService.getInstance();
        private System.ComponentModel.IContainer components = null;

        public WeatherSearchForm()
        {
            // Created once, before any event can fire, so every Invoke reuses the same delegate.
            showResultsDelegate = new SimpleDelegate(showResults);
            InitializeComponent();
            ReinitializeControls();
            // The field sits under the banner and the list below the field.
            Rectangle rc = WorkingArea;
            cityBox.Location = new Point(rc.X, rc.Y);
            cityBox.Width = rc.Width;
            // The list fills what the field leaves. With a working area 268 high and a field 21
            // high, the list starts 21 lower and is 247 high.
            m_list = new FluidListBox(rc.X, rc.Y + cityBox.Height, rc.Width, rc.Height - cityBox.Height);

            m_list.ItemTemplate = new WeatherTemplate(host.CreateGraphics(), this.Font);
            m_list.applyTheme(ControlsProperties.getInstance());
            m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_ItemClick);
            host.Add(m_list);
            // An empty source is set at once, so the list stays empty until the first search
            // answers.
            m_list.DataSource = new List<WeatherItem>();

            this.Service = m_service;
            m_service.OnCitiesFound += new SimpleDelegate(service_OnCitiesFound);
        }

        private void service_OnCitiesFound()
        {
            // Invoke moves showResults onto the form's thread, since controls may only be changed
            // there.
            this.Invoke(showResultsDelegate);
        }

        /// <summary>
        /// Shows the cities of the last search; no match gives an empty list.
        /// </summary>
        private void showResults()
        {
            List<WeatherItem> items = new List<WeatherItem>();
            List<Site> sites = m_service.FoundSites;
            if (sites != null)
            {
                foreach (Site s in sites)
                {
                    List<string> place = new List<string>();
                    // Empty parts are left out before joining, so Area X, no Region and Country Y
                    // give "X, Y".
                    foreach (string part in new string[] { s.Area, s.Region, s.Country })
                        if (!String.IsNullOrEmpty(part)) place.Add(part);
                    items.Add(new WeatherItem(ControlsProperties.getInstance().WeatherIcon, s.Name,
                        String.Join(", ", place.ToArray()), float.MinValue, s));
                }
            }
            m_list.DataSource = items;
        }

        private void searchMenu_Click(object sender, EventArgs e)
        {
            // Text made only of spaces counts as empty, and the trimmed text is what gets
            // searched.
            if (cityBox.Text.Trim() == "")
                MessageBox.Show("Введите название города");
            else
                m_service.searchCityAsync(cityBox.Text.Trim());
        }

        private void list_ItemClick(object sender, ListBoxItemEventArgs e)
        {
            WeatherItem item = e.Item as WeatherItem;
            // Items without a Site are ignored and keep the form open.
            if (item != null && item.Data is Site)
            {
                m_service.addSiteAsync((Site)item.Data);
                Close();
            }
        }

        private void backMenu_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A new delegate for the same method and instance removes the one added in the
            // constructor, since delegates compare by target and method.
            m_service.OnCitiesFound -= new SimpleDelegate(service_OnCitiesFound);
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.searchMenu = new System.Windows.Forms.MenuItem();
            this.backMenu = new System.Windows.Forms.MenuItem();
            this.cityBox = new System.Windows.Forms.TextBox();
            this.host = new Fluid.Controls.FluidHost();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.searchMenu);
            this.mainMenu1.MenuItems.Add(this.backMenu);
            // 
            // searchMenu
            // 
            this.searchMenu.Text = "Найти";
            this.searchMenu.Click += new System.EventHandler(this.searchMenu_Click);
            // 
            // backMenu
            // 
            this.backMenu.Text = "Назад";
            this.backMenu.Click += new System.EventHandler(this.backMenu_Click);
            // 
            // cityBox
            // 
            this.cityBox.Location = new System.Drawing.Point(0, 0);
            this.cityBox.Name = "cityBox";
            this.cityBox.Size = new System.Drawing.Size(240, 21);
            this.cityBox.TabIndex = 0;
            // 
            // host
            // 
            this.host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.host.Location = new System.Drawing.Point(0, 0);
            this.host.Name = "host";
            this.host.Size = new System.Drawing.Size(240, 268);
            this.host.TabIndex = 1;
            // 
            // WeatherSearchForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.cityBox);
            this.Controls.Add(this.host);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "WeatherSearchForm";
            this.Text = "Поиск города";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
