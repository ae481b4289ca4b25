/*
 * Plain data items for list rows. ChannelItem carries a title, an icon, an arbitrary data object
 * and an alternate-colors flag. WeatherItem adds an update label, a temperature and an icon array,
 * and hides Icon and useAltColors with its own members.
 */
using System;
using LORROLIO.Share;
using LORROLIO.Models;

namespace LORROLIO.UIControls.FluidItems
{
    public class ChannelItem
    {
        protected object m_data = null;
        protected LorrolioImage m_icon = null;
        protected string m_title = null;
        protected bool m_useAltColors = false;

        public object Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
        public LorrolioImage Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public bool useAltColors { get { return m_useAltColors; } }

        public ChannelItem() { }

        public ChannelItem(string text)
        {
            m_title = text;
        }

        public ChannelItem(LorrolioImage icon, string text, object data)
            : this(icon, text, data, false) { }

        public ChannelItem(LorrolioImage icon, string text, object data, bool useAltColors)
        {
            m_title = text;
            m_icon = icon;
            m_data = data;
            m_useAltColors = useAltColors;
        }
    }

    public class WeatherItem : ChannelItem
    {
        private float m_temperature;
        public WeatherItem(LorrolioImage icon, string label, string updated, float temperature, object data)
            : this(new LorrolioImage[] { icon }, label, updated, temperature, data) { }

        public WeatherItem(LorrolioImage[] icons, string label, string updated, float temperature, object data)
            : this(icons, label, updated, temperature, data, false) { }

        private string m_labelUpdated = null;
        /// <summary>
        /// This private field hides the base one, and WeatherItem's constructor sets only this one.
        /// The base field stays false, so useAltColors read through a ChannelItem reference returns
        /// false.
        /// </summary>
        private new bool m_useAltColors = false;
        private LorrolioImage[] m_icons = null;

        /// <summary>
        /// Runs the parameterless base constructor, so the base Data and Title read the protected
        /// fields set here.
        /// </summary>
        public WeatherItem(LorrolioImage[] icons, string label, string updated, float temperature, object data, bool useAltColors)
        {
            this.m_title = label;
            this.m_labelUpdated = updated;
            this.m_data = data;
            this.m_icons = icons;
            this.m_useAltColors = useAltColors;
            this.m_temperature = temperature;
        }

        public LorrolioImage[] Icons
        {
            get { return m_icons; }
        }

        /// <summary>
        /// Hiding works by static type. Through a WeatherItem reference Icon throws, while through
        /// a ChannelItem reference it returns the base field, which WeatherItem never sets and
        /// which stays null.
        /// </summary>
        public new LorrolioImage Icon
        {
            get { throw new NotImplementedException("Use Icons propertie instead of Icon"); }
            set { throw new NotImplementedException("Use Icons propertie instead of Icon"); }
        }
        
        public new bool useAltColors { get { return m_useAltColors; } }

        public string Updated
        {
            get { return m_labelUpdated; }
            set { m_labelUpdated = value; }
        }

        public float Temperature
        {
            get { return m_temperature; }
            set { m_temperature = value; }
        }
    }
}
