// Stand-in for the Fluid list theme interface that FluidListBox.applyTheme takes; declared where the program's ControlsProperties finds it.
using System.Drawing;

namespace LORROLIO.UIControls
{
    public interface IListTheme
    {
        int ListItemHeight { get; }
        Color ListColorBackground { get; }
        Color ListColorSelectedTop { get; }
        Color ListColorSelectedBottom { get; }
        Color ListColorBorderTop { get; }
        Color ListColorBorderBottom { get; }
    }
}
