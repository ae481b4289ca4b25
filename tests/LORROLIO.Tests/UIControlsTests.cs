/*
 * Checks that the image button and status bar paint correctly by drawing them off-screen. Image
 * builds a test bitmap with a known colour in each column. Paint calls the protected OnPaint
 * through reflection and draws into a bitmap of the control's size under a chosen clip. The facts
 * then compare pixels from whole and partial repaints.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using LORROLIO.UIControls;

namespace LORROLIO.Tests
{
    public class UIControlsTests
    {
        /// <summary>An image whose red grows by 6 a column; its top-left colour, and so column 0, is keyed out.</summary>
        static LorrolioImage Image(int width, int height, int blue)
        {
            Bitmap img = new Bitmap(width, height);
            // Column x gets red x*6, so a 40-wide image runs from 0 to 234; from column 43 on the
            // value would pass 255 and Color.FromArgb would throw.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    img.SetPixel(x, y, Color.FromArgb(x * 6, 0, blue));
            return new LorrolioImage(img);
        }

        /// <summary>Runs the control's paint into a bitmap of its size, clipped as a partial repaint is.</summary>
        static Bitmap Paint(Control control, Rectangle clip)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Setting the clip on the Graphics as well as passing it in PaintEventArgs makes
                // drawing outside the rectangle fall away, as in a real partial repaint.
                g.SetClip(clip);
                typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(control, new object[] { new PaintEventArgs(g, clip) });
            }
            return bmp;
        }

        [Fact]
        public void ImgButton_BackgroundLiesAtTheControlWhateverTheClipOrWidth()
        {
            LorrolioImgButton button = new LorrolioImgButton(new LorrolioImage[] { Image(40, 30, 0) });
            // Column 30 of the whole paint is the reference; the second paint covers only columns
            // 20 to 39, so a background placed from the clip's left edge rather than the control's
            // would change this pixel.
            Color whole = Paint(button, button.ClientRectangle).GetPixel(30, 15);
            Assert.Equal(whole, Paint(button, new Rectangle(20, 0, 20, 30)).GetPixel(30, 15));

            // Tiles of 27 overlapping by 7 step by 20: a control 215 wide ends in a tile's column 14.
            button = new LorrolioImgButton(new LorrolioImage[] { Image(27, 30, 0) }, null, null, true);
            button.Width = 215;
            Bitmap bmp = Paint(button, button.ClientRectangle);
            // Tiles start at 0, 20, …, 200, so column 214 is 14 into the last tile and 194 is 14
            // into the one at 180; both pixels must match.
            Assert.Equal(bmp.GetPixel(194, 15), bmp.GetPixel(214, 15));
        }

        [Fact]
        public void ImgButton_IconSetAfterAPaintIsDrawn()
        {
            LorrolioImgButton button = new LorrolioImgButton(new LorrolioImage[] { Image(40, 30, 0) }, Image(10, 10, 100), null, false);
            Paint(button, button.ClientRectangle);
            button.Icon = Image(10, 10, 200);
            // The test takes pixel (8,15) to lie on the icon; blue 200 shows the new icon was
            // drawn, not the one from the first paint.
            Assert.Equal(200, Paint(button, button.ClientRectangle).GetPixel(8, 15).B);
        }

        [Fact]
        public void StatusBar_PaintsWithoutFrames()
        {
            LorrolioStatusBar bar = new LorrolioStatusBar();
            Paint(bar, bar.ClientRectangle);
            bar.Sprite = null;
            // Passes as long as neither the default paint nor the paint with a null Sprite throws.
            Paint(bar, bar.ClientRectangle);
        }
    }
}
