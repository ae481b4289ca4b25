/*
 * A full-screen panel holding one FluidListBox of channel items. Callers supply the row template,
 * the data list and a click handler, and read back the selected item. InitControl creates the
 * list, so the setters and ListSelectedItem need it to have run first, or m_list is still null.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;

using Fluid.Controls;

using LORROLIO.UIControls.FluidItems;

namespace LORROLIO.UIControls.FluidControls
{
    class ChannelPanel : FluidPanel
    {
        FluidListBox m_list = null;

        public ChannelPanel(FluidHost host) : base(host)
        {
        }

        protected override void InitControl()
        {
            base.InitControl();

            BackColor = Color.LightSteelBlue;
            ForeColor = Color.White;

            Rectangle screen = Screen.PrimaryScreen.Bounds;
            // The list takes the primary screen's bounds, not the panel's own size.
            m_list = new FluidListBox(screen.X, screen.Y, screen.Width, screen.Height);
            m_list.ItemHeight = 50;
            Controls.Add(m_list);
        }

        public void setTemplate(FluidTemplate template)
        {
            m_list.ItemTemplate = template;
        }

        public void setOnClickHandler(EventHandler<ListBoxItemEventArgs> handler)
        {
            // Handlers accumulate; calling this twice makes both run on each click.
            m_list.ItemClick += handler;
        }

        public void setListDateSource(List<ChannelItem> data)
        {
            m_list.DataSource = data;
        }

        public object ListSelectedItem
        {
            get
            {
                // Returns whatever GetItem gives for the current SelectedItemIndex, typed as
                // object.
                return m_list.GetItem(m_list.SelectedItemIndex);
            }
        }
    }
}
