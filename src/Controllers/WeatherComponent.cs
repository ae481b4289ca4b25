/*
 * Plugs the weather feature into the app as a component: it supplies the shared weather icon, a
 * fixed title and the weather service singleton, and opens the weather form modally when run.
 */
using LORROLIO.Forms;
using LORROLIO.UIControls;
using LORROLIO.Utils;
using LORROLIO.Services;

namespace LORROLIO.Controllers
{
    class WeatherComponent : IComponent
    {
        public LorrolioImage getIcon()
        {
            return ControlsProperties.getInstance().WeatherIcon;
        }

        public string getTitle()
        {
            return "Погода";
        }

        public void run()
        {
            WeatherForm wf = new WeatherForm();
            wf.ShowDialog();
        }

        public object getService()
        {
            return WeatherService.getInstance();
        }
    }
}
