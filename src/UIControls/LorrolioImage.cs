/*
 * Wraps a bitmap, either given directly or loaded from a named embedded resource in this assembly,
 * and draws it stretched into a rectangle.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace LORROLIO.UIControls
{
    public class LorrolioImage
    {
        private Bitmap m_img = null;
        private string m_path = null;

        public LorrolioImage(Bitmap img)
        {
            m_img = img;
        }

        public LorrolioImage(string resource)
        {
            m_path = resource;
            reloadImg();
        }

        private void reloadImg()
        {
            Stream strm = GetType().Assembly.GetManifestResourceStream(m_path);
            m_img = new Bitmap(strm);
        }

        public void Draw(Graphics graph, Rectangle dstRect)
        {
            // The colour of the top-left pixel is keyed out, so every pixel of that colour is
            // drawn transparent; the whole bitmap is scaled to dstRect.
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(m_img.GetPixel(0, 0), m_img.GetPixel(0, 0));
            graph.DrawImage(m_img, dstRect, 0, 0, m_img.Width, m_img.Height, GraphicsUnit.Pixel, attr);
            attr.Dispose();
        }

        public int Width
        {
            get
            {
                // Zero when no bitmap is held.
                if (m_img != null)
                    return m_img.Width;
                return 0;
            }
        }

        public int Height
        {
            get
            {
                if (m_img != null)
                    return m_img.Height;
                return 0;
            }
        }
    }
}
