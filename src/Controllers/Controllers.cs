/*
 * Defines three main menu entries. Each supplies an icon from the shared ControlsProperties
 * instance, a Russian title, an action to run when selected, and an optional service object.
 */
using System;

namespace LORROLIO.Controllers
{
    class SettingsComponent : LORROLIO.Forms.IComponent
    {
        public UIControls.LorrolioImage getIcon()
        {
            return LORROLIO.Utils.ControlsProperties.getInstance().SettingsIcon;
        }

        public String getTitle()
        {
            return "Настройки";
        }

        public void run()
        {
            // Settings opens through FormManager with the main menu form as its owner, rather than
            // as a modal dialog.
            LORROLIO.Util.FormManager.ShowForm(LORROLIO.Forms.MainMenuForm.getInstance(), new LORROLIO.Forms.SettingsForm());
        }

        public object getService()
        {
            return null;
        }
       
    }

    class RadioComponent : LORROLIO.Forms.IComponent
    {
        public UIControls.LorrolioImage getIcon()
        {
            return LORROLIO.Utils.ControlsProperties.getInstance().RadioIcon;
        }

        public String getTitle()
        {
            return "Радио(beta)";
        }

        public void run()
        {
        }

        public object getService()
        {
            return null;
        }
    }

    class CurrencyComponent : LORROLIO.Forms.IComponent
    {
        public UIControls.LorrolioImage getIcon()
        {
            return LORROLIO.Utils.ControlsProperties.getInstance().CurrencyIcon;
        }

        public String getTitle()
        {
            return "Валюты";
        }

        public void run()
        {
            // Currency opens its form modally, so run returns only after that form closes.
            new LORROLIO.Forms.CurrencyForm().ShowDialog();
        }

        public object getService()
        {
            // Only the currency entry exposes a service; the others return null.
            return LORROLIO.Services.CurrencyService.getInstance();
        }
    }
}
