// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the phone's soft keyboard: a desktop has a real keyboard, so the panel takes no room.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        private bool m_enabled;

        public event EventHandler EnabledChanged;

        /// <summary>Shows or hides the (empty) panel; a change raises EnabledChanged.</summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                EventHandler handler = EnabledChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Where the panel sits: the bottom edge of the screen, zero pixels high.</summary>
        public Rectangle Bounds
        {
            get
            {
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                return new Rectangle(screen.X, screen.Bottom, screen.Width, 0);
            }
        }
    }
}
