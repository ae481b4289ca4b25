namespace LORROLIO.UIControls.FluidItems
{
    /// <summary>
    /// Channel-list row: icon and title as ChannelItem, plus two sub labels (update time and the
    /// "unread/total" count) that ChannelGroupTemplate shows on the second line.
    /// </summary>
    public class ChannelGroupItem : ChannelItem
    {
        private string m_labelSub1 = null;
        private string m_labelSub2 = null;

        public ChannelGroupItem(LorrolioImage icon, string title, string labelSub1, string labelSub2, object data)
            : this(icon, title, labelSub1, labelSub2, data, false) { }

        public ChannelGroupItem(LorrolioImage icon, string title, string labelSub1, string labelSub2, object data, bool useAltColors)
            : base(icon, title, data, useAltColors)
        {
            m_labelSub1 = labelSub1;
            m_labelSub2 = labelSub2;
        }

        public string LabelSub1
        {
            get { return m_labelSub1; }
            set { m_labelSub1 = value; }
        }

        public string LabelSub2
        {
            get { return m_labelSub2; }
            set { m_labelSub2 = value; }
        }
    }
}
