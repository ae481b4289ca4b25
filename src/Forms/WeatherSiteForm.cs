/*
 * Shows the forecast of one site as a stack of weather bars in a scrolling panel. It redraws them
 * whenever the weather service reports new data for that site. The constructor subscribes to the
 * update event and draws once. The update menu only asks the service to refresh, and the event
 * brings the redraw back onto the UI thread. Closing the form removes the handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Services;
using LORROLIO.Models;
using Fluid.Controls;
using LORROLIO.Util;
using LORROLIO.Utils;

namespace LORROLIO.Forms
{
	public class WeatherSiteForm : LorrolioForm
	{
		private MainMenu mainMenu1;
		private Label lblDate;
		private MenuItem updateMenu;
		private MenuItem backMenu;
		private Panel panel;
		private SimpleDelegate update = null;

		private Site m_site = null;
		private WeatherService m_service = null;
		private System.ComponentModel.IContainer components = null;
		
		public WeatherSiteForm(Site site)
		{
			update = new SimpleDelegate(updateWeather);
			InitializeComponent();
			ReinitializeControls();
			panel.Top = WorkingArea.Top;
			// Alpha 255 makes the themed list colour fully opaque.
			this.BackColor = Color.FromArgb(255, ControlsProperties.getInstance().ListColorBackground);

			m_service = WeatherService.getInstance();
			m_site = site;
			Service = m_service;
			m_service.OnWeatherUpdated += new WeatherUpdatedHandler(WeatherSiteForm_OnWeatherUpdated);
			updateWeather();
			
			this.Text = "Погода " + site.Name;
		}

		void WeatherSiteForm_OnWeatherUpdated(object sender, string siteId)
		{
			// Updates for other sites are ignored.
			if (siteId == m_site.Id)
				this.Invoke(update);
		}

		private void updateWeather()
		{
			if (m_site == null)
				return;
			
			List<Weather> weather = m_service.GetWeatherForSite(m_site);
			int weatherBarHeightSmall = ControlsProperties.getInstance().WeatherHeightSmall;
			int weatherBarHeightBig = ControlsProperties.getInstance().WeatherHeightBig;
			int weatherReferenceHeight = ControlsProperties.getInstance().WeatherHeightReference;
						
			AutoScrollPosition = new Point(0, 0);
			// The height is rebuilt from zero by summing the bars added below; with no forecasts
			// the panel just collapses and keeps its old controls.
			panel.Height = 0;
			if (weather != null && weather.Count > 0)
			{
				WeatherBar wBar = null;
				// The old bars are disposed, not only removed, so that their windows are freed.
				Control[] old = new Control[panel.Controls.Count];
				panel.Controls.CopyTo(old, 0);
				// This also removes lblDate, which InitializeComponent put in the panel, and it is
				// disposed with the bars.
				panel.Controls.Clear();
				foreach (Control c in old)
					c.Dispose();
				
				Weather nearestWeather = WeatherUtils.getNearestWeather(weather);
				
				for (int i = weather.Count-1; i >= 0; i--)
				{
					
					// The nearest forecast is skipped here because it gets its own big bar below;
					// with five forecasts that include the nearest one, this gives four small bars
					// and one big one.
					if (nearestWeather == null || !nearestWeather.Date.Equals(weather[i].Date))
					{
						wBar = new WeatherBar(weather[i], false);
						wBar.Dock = DockStyle.Top;
						wBar.Height = weatherBarHeightSmall;
						panel.Controls.Add(wBar);
						panel.Height += wBar.Height;
					}
				}
				if (nearestWeather != null)
				{					
					wBar = new WeatherBar(nearestWeather, true, m_site.Name);
					wBar.Dock = DockStyle.Top;
					wBar.Height = weatherBarHeightBig;
					panel.Height += wBar.Height;
					panel.Controls.Add(wBar);
				}
			}

			//add the weather reference control
			if (weather != null && weather.Count > 0)
			{
				// The panel height ends as the small bars plus the big bar plus this reference
				// bar, for example 4 × 40 + 80 + 30 = 270 with those heights.
				WeatherReferenceBar wReferenceBar = new WeatherReferenceBar(m_site.Id);
				wReferenceBar.Dock = DockStyle.Bottom;
				wReferenceBar.Height = weatherReferenceHeight;
				panel.Height += wReferenceBar.Height;
				panel.Controls.Add(wReferenceBar);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			m_service.OnWeatherUpdated -= new WeatherUpdatedHandler(WeatherSiteForm_OnWeatherUpdated);
			base.OnClosing(e);
		}

		private void backMenu_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void updateMenu_Click(object sender, EventArgs e)
		{
			m_service.updateSiteAsync(m_site.Id);
		}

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
			this.updateMenu = new System.Windows.Forms.MenuItem();
			this.backMenu = new System.Windows.Forms.MenuItem();
			this.lblDate = new System.Windows.Forms.Label();
			this.panel = new System.Windows.Forms.Panel();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.updateMenu);
			this.mainMenu1.MenuItems.Add(this.backMenu);
			// 
			// updateMenu
			// 
			this.updateMenu.Text = "Обновить";
			this.updateMenu.Click += new System.EventHandler(this.updateMenu_Click);
			// 
			// backMenu
			// 
			this.backMenu.Text = "Назад";
			this.backMenu.Click += new System.EventHandler(this.backMenu_Click);
			// 
			// lblDate
			// 
			this.lblDate.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDate.Location = new System.Drawing.Point(0, 0);
			this.lblDate.Name = "lblDate";
			this.lblDate.Size = new System.Drawing.Size(240, 20);
			// 
			// panel
			// 
			this.panel.Controls.Add(this.lblDate);
			this.panel.Location = new System.Drawing.Point(0, 50);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(240, 218);
			// 
			// WeatherSiteForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel);
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "WeatherSiteForm";
			this.Text = "WeatherSiteForm";
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
