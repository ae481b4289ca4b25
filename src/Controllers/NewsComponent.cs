/*
 * Supplies one main-menu entry per category string. The exact value "news" picks the news icon,
 * title and channel service, and every other value, null included, picks the Afisha ones. Running
 * the entry opens a ChannelGroupForm for the same category on top of the main menu.
 */
using LORROLIO.Forms;
using LORROLIO.UIControls;
using LORROLIO.Utils;
using LORROLIO.Services;

namespace LORROLIO.Controllers
{
    /// <summary>
    /// Main-menu entry for the channel lists: "news" gives Новости, any other category Афиша, as
    /// ChannelGroupForm reads it.
    /// </summary>
    class NewsComponent : IComponent
    {
        private string m_category = null;

        public NewsComponent(string category)
        {
            m_category = category;
        }

        public LorrolioImage getIcon()
        {
            if (m_category == "news")
                return ControlsProperties.getInstance().NewsIcon;
            return ControlsProperties.getInstance().AfishaIcon;
        }

        public string getTitle()
        {
            if (m_category == "news")
                return "Новости";
            return "Афиша";
        }

        public void run()
        {
            // The category is passed on unchanged, so the form's choice and the service choice
            // agree.
            LORROLIO.Util.FormManager.ShowForm(MainMenuForm.getInstance(), new ChannelGroupForm(m_category));
        }

        public object getService()
        {
            if (m_category == "news")
                return NewsChannelService.getInstance();
            return AfishaService.getInstance();
        }
    }
}
