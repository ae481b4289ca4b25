/*
 * Shows a settings menu whose body is one Fluid list box with two entries, each carrying a string
 * key as its data. The constructor runs the designer setup, builds and themes the list inside the
 * host, and then fills it. Tapping an entry maps its key to a subform, which is opened through
 * FormManager. The menu's second item closes this form.
 */
using System;
using System.Drawing ;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Fluid.Controls;
using LORROLIO.Utils;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.UIControls.FluidTemplates;
using LORROLIO.Util;
using LORROLIO.Exceptions;

namespace LORROLIO.Forms
{
	/// <summary>
	/// Summary description for SettingsForm.
	/// </summary>


	public class SettingsForm : LORROLIO.UIControls.LorrolioForm
	{
		private const string SETTINGS_ACCOUNT = "account";
		private const string SETTINGS_APP = "app";

        #region Designer Members
        private MainMenu mainMenu1;
		private MenuItem menu;
		private MenuItem closeMenu;
        private FluidHost host;
        #endregion Designer Members
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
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
            this.closeMenu = new System.Windows.Forms.MenuItem();
            this.host = new Fluid.Controls.FluidHost();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menu);
            this.mainMenu1.MenuItems.Add(this.closeMenu);
            // 
            // menu
            // 
            this.menu.Text = "";
            // 
            // closeMenu
            // 
            this.closeMenu.Text = "Назад";
            this.closeMenu.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // host
            // 
            this.host.Dock = System.Windows.Forms.DockStyle.Fill;
            this.host.Location = new System.Drawing.Point(0, 0);
            this.host.Name = "host";
            this.host.Size = new System.Drawing.Size(240, 268);
            this.host.TabIndex = 0;
            this.host.Text = "fluidHost1";
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.host);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.Text = "Настройки";
            this.ResumeLayout(false);

		}
        #endregion
        private System.ComponentModel.IContainer components = null;
        private FluidListBox m_list = null;

		public SettingsForm()
		{
			InitializeComponent();
			ReinitializeControls();

			// The list takes its bounds from the form's working area, passed in as position and
			// size.
			Rectangle rect = this.WorkingArea;
			this.m_list = new FluidListBox( rect.X, rect.Y, rect.Width, rect.Height );
			ChannelTemplate itemTmpl = new ChannelTemplate();
			m_list.ItemTemplate = itemTmpl;
			m_list.ItemClick += new EventHandler<ListBoxItemEventArgs>(list_Click);
            m_list.applyTheme(ControlsProperties.getInstance());
			
			host.HandleTapAndHold = true;
            host.Add(this.m_list);

			this.updateList();
		}

		/// <summary>
		/// Rebuilds the list from scratch on each call. Both entries share the settings icon and
		/// differ only in caption and key, which list_Click switches on.
		/// </summary>
		private void updateList()
		{
			List<ChannelItem> items = new List<ChannelItem>();
			items.Add( new ChannelItem( ControlsProperties.getInstance().SettingsIcon, "Учетная запись", SETTINGS_ACCOUNT ) );
			items.Add( new ChannelItem( ControlsProperties.getInstance().SettingsIcon, "Настройки приложения", SETTINGS_APP ) );
            m_list.DataSource = items;
		}

		private void list_Click(object sender, ListBoxItemEventArgs e)
		{
			if ( e.Item != null )
			{
				// The cast holds because updateList adds only ChannelItem objects.
				object data = ((ChannelItem)e.Item ).Data ;
				if ( data != null && data is string )
				{
					string choice = (string) data;
					// Keys other than the two constants fall through and open nothing. Each match
					// creates a new form instance.
					switch ( choice )
					{
						case SETTINGS_ACCOUNT : FormManager.ShowForm( this, new RegisterForm() ); break ;
						case SETTINGS_APP : FormManager.ShowForm( this, new OptionsForm() ); break ;
					}
				}
			}
		}

		/// <summary>
		/// Wired to closeMenu in InitializeComponent.
		/// </summary>
		private void menuItem2_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
