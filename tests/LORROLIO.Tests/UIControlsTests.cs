using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using LORROLIO.UIControls;

namespace LORROLIO.Tests
{
    public class UIControlsTests
    {
        /// <summary>Runs the control's paint into a bitmap of its size, clipped as a partial repaint is.</summary>
        static Bitmap Paint(Control control, Rectangle clip)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SetClip(clip);
                typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(control, new object[] { new PaintEventArgs(g, clip) });
            }
            return bmp;
        }

        [Fact]
        public void StatusBar_PaintsWithoutFrames()
        {
            LorrolioStatusBar bar = new LorrolioStatusBar();
            new Form().Controls.Add(bar);
            Paint(bar, bar.ClientRectangle);
            bar.Sprite = null;
            Paint(bar, bar.ClientRectangle);
        }
    }
}
