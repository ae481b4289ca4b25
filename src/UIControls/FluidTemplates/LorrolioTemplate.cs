/*
 * Base for list-row templates that owns a context menu; items added through AddContextMenuItem
 * appear when the row gets a right-click gesture.
 */
using System.Windows.Forms;

using Fluid.Controls;

namespace LORROLIO.UIControls.FluidTemplates
{
    using MenuItem = System.Windows.Forms.MenuItem;
    
    public class LorrolioTemplate : FluidTemplate
    {
        public override void OnGesture(GestureEventArgs e)
        {
            if (e.Gesture == Gesture.RightClick)
            {
                // Sends the parent a right-click up at 0,0 first, then shows the menu at the
                // gesture point on the host control.
                Parent.OnUp(new PointEventArgs(Gesture.RightClick, 0, 0));
                m_menu.Show(Parent.Container.Host, new System.Drawing.Point(e.X, e.Y));
            }
        }

        public void AddContextMenuItem(MenuItem item)
        {
            // Null items are skipped.
            if (item != null)
                m_menu.MenuItems.Add(item);
        }

        protected ContextMenu m_menu = new ContextMenu();

    }
}
