/*
 * Supplies the main-menu entry that, when run, shows the executing assembly's name and the version
 * in a message box titled like the entry. It offers no service, so getService always returns null.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using LORROLIO.Forms;
using LORROLIO.UIControls;
using LORROLIO.Utils;

namespace LORROLIO.Controllers
{
    /// <summary>
    /// Main-menu entry that shows the program's name and version. It has no service.
    /// </summary>
    class AboutComponent : IComponent
    {
        public LorrolioImage getIcon()
        {
            return ControlsProperties.getInstance().LorrolioIcon;
        }

        public string getTitle()
        {
            return "О программе";
        }

        public void run()
        {
            string name = Assembly.GetExecutingAssembly().GetName().Name;
            MessageBox.Show(name + "\nВерсия " + LORROLIO.Utils.Utils.GetVersion(), getTitle());
        }

        public object getService()
        {
            return null;
        }
    }
}
