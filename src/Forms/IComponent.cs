using System;

namespace LORROLIO.Forms
{
    /// <summary>
    /// An entry of the main menu: its icon and title, the action run when it is chosen, and the
    /// service behind it (null when there is none).
    /// </summary>
    public interface IComponent
    {
        LORROLIO.UIControls.LorrolioImage getIcon();
        String getTitle();
        void run();
        object getService();
    }
}
