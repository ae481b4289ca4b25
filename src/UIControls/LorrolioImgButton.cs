using System;
using System.Windows.Forms;
using LORROLIO.Utils;
using System.Drawing;

namespace LORROLIO.UIControls
{
    /// <summary>
    /// Кнопка с фоновой картинкой, иконкой и текстом
    /// </summary>
    public class LorrolioImgButton : UserControl
    {
        private System.ComponentModel.IContainer components = null;

        private Color m_textColor = Color.White;
        public Color TextColor
        {
            get { return m_textColor; }
            set { m_textColor = value; calculateWH(); }
        }

        private Color m_textColorF = Color.Black;
        public Color TextColorFocused
        {
            get { return m_textColorF; }
            set { m_textColorF = value; calculateWH(); }
        }


        // Картинки
        /// <summary>
        /// Index 0 is the normal state and sets the control size; index 1 is drawn while pressed.
        /// All images are taken to share the size of image 0.
        /// </summary>
        private LorrolioImage[] m_images = new LorrolioImage[3];
        public LorrolioImage[] Images
        {
            get { return m_images; } 
            set 
            { 
                m_images = value;
                if (m_images != null && m_images[0] != null)
                {
                    // Size comes from image 0 first; calculateWH then replaces the width whenever
                    // an icon or label is set.
                    Height = m_images[0].Height;
                    Width = m_images[0].Width;
			calculateWH(); 
                }
            }
        }
        

        /// <summary>
        /// Cache of background plus icon per image index, built on the first paint of that state at
        /// the size current then. Every setter clears it through calculateWH, so a new icon, image or
        /// size shows on the next paint; text is drawn outside it.
        /// </summary>
        private Bitmap[] m_bitmaps = new Bitmap[3];

        private void clearBitmaps()
        {
            for (int i = 0; i < m_bitmaps.Length; i++)
            {
                if (m_bitmaps[i] != null)
                    m_bitmaps[i].Dispose();
                m_bitmaps[i] = null;
            }
        }

        // Иконка слева от текста
        private LorrolioImage m_icon = null;
        public LorrolioImage Icon
        {
            get { return m_icon; }
            set 
            { 
                m_icon = value;
                calculateWH();
            }
        }

        // Текст кнопки
        private string m_label = null;
        public string Label
        {
            get { return m_label; }
            set 
            { 
                m_label = value;
                calculateWH();
            }
        }

        private bool m_isBackgroundComposite = false;   
        public bool isBackgroundComposite
        {
            get { return m_isBackgroundComposite; }
            set 
            { 
                m_isBackgroundComposite = value; 
                calculateWH();
            }
        }
        /// <summary>
        /// Pixels by which neighbouring tiles overlap in a composite background.
        /// </summary>
        private int m_collision = 7;

        private Font m_font = null;
        public Font Font
        {
            get { return m_font; }
            set { m_font = value; calculateWH(); }
        }

        private Color m_backgroundColor = Color.White;

        private int m_imgIndex = 0;

        public LorrolioImgButton() {}

        public LorrolioImgButton(LorrolioImage[] images)
            : this(images, null, null, false) {}

        public LorrolioImgButton(LorrolioImage[] images, LorrolioImage icon, string label, bool isComposite)
        {
            InitializeComponent();
            m_images = images;
            m_icon = icon;
            m_label = label;
            m_isBackgroundComposite = isComposite;
            calculateWH();
        }


        /// <summary>
        /// The pressed state switches to image 1 and the focused text colour. If Images[1] is null,
        /// only the background colour and the text are painted.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_imgIndex = 1;
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_imgIndex = 0;
            this.Invalidate();
        }

        private void DrawCompositeBackGround(Graphics g, Rectangle rectangle)
        {
            // Tiles step by image width minus the overlap, so image 0 must be wider than
            // m_collision. The count is rounded up, so the last tile reaches the right edge.
            // Example: control 200 wide, image 27 wide: step 20, 10 tiles at x = 0, 20 … 180, the
            // last one clipped at the edge; a control 210 wide gets an 11th tile at x = 200.
            int count = (rectangle.Width + m_images[0].Width - m_collision - 1) / (m_images[0].Width - m_collision);
            int width = m_images[0].Width;
            int heigth = m_images[0].Height;
            for (int i = 0; i < count; i++)
            {
                Rectangle rect = new Rectangle(i * (width - m_collision), 0, width, heigth);
                m_images[m_imgIndex].Draw(g, rect);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int spacing;
            if (ControlsProperties.getInstance().SmallScreen)
                spacing = 1;
            else spacing = 5;

            // Шрифт для рисования текста
            Font font = (m_font == null) 
                ? ControlsProperties.getInstance().FontMain 
                : m_font;

            // Вычисляем размеры текста и иконки
            SizeF textSizeF = (m_label == null) 
                ? new SizeF() 
                : e.Graphics.MeasureString(m_label, font);
            int IconPixelWidth = (m_icon != null) ? m_icon.Width : 0;

            // Выделенная под кнопку область
            Rectangle rect = new Rectangle(0, 0, Width, Height);

            // Кэшируем битмапу, если ее нет
            if (m_bitmaps[m_imgIndex] == null && m_images[m_imgIndex] != null)
            {
                m_bitmaps[m_imgIndex] = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                using (Graphics g = Graphics.FromImage(m_bitmaps[m_imgIndex]))
                {
                    // Фон
                    g.Clear(m_backgroundColor);

                    // Картинка
                    if (!m_isBackgroundComposite)
                        m_images[m_imgIndex].Draw(g, rect);
                    else 
                        DrawCompositeBackGround(g, rect);                        

                    // Иконка
                    if (m_icon != null)
                        m_icon.Draw(g, new Rectangle(spacing, m_images[0].Height / 2 - m_icon.Height / 2, m_icon.Width, m_icon.Height));
                }
            }

            e.Graphics.Clear(m_backgroundColor);

            // Рисуем картинку из кэша
            if (m_bitmaps[m_imgIndex] != null)
                e.Graphics.DrawImage(m_bitmaps[m_imgIndex], 0, 0);

            Brush mainBrush = new SolidBrush((m_imgIndex != 0) ? m_textColorF : m_textColor);

            // Рисуем текст
            if (!String.IsNullOrEmpty(m_label))
                e.Graphics.DrawString(m_label, font, mainBrush, 
                    spacing + IconPixelWidth + spacing, rect.Height / 2 - textSizeF.Height / 2);
            mainBrush.Dispose();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                clearBitmaps();
            base.Dispose(disposing);
        }

		/// <summary>
		/// Fits the width to icon and label, e.g. spacing 5, icon 24, text 60 wide: 5 + 24 + 5 + 60
		/// + 5 = 99. Does nothing while the image for the current state is null, and the height
		/// always follows image 0. Runs from every setter, and clears the cached bitmaps.
		/// </summary>
		private void calculateWH()
		{
			clearBitmaps();
			int spacing;
            if (ControlsProperties.getInstance().SmallScreen)
                spacing = 2;
            else
                spacing = 5;

            // Шрифт для рисования текста
            Font font = (m_font == null) 
                ? ControlsProperties.getInstance().FontMain 
                : m_font;

            // Вычисляем размеры текста и иконки
            SizeF textSizeF = new SizeF();
            if (m_label != null)
                using (Graphics g = CreateGraphics())
                    textSizeF = g.MeasureString(m_label, font);
            int IconPixelWidth = (m_icon != null) ? m_icon.Width : 0;
			
			if (m_images[m_imgIndex] != null)
			{
				if (m_icon == null && m_label == null)
					Width = m_images[0].Width;
				else if (m_icon == null)
					Width = spacing + (Int32)textSizeF.Width + spacing;
				else if (m_label == null)
					Width = spacing + IconPixelWidth + spacing;
				else
					Width = spacing + IconPixelWidth + spacing + (Int32)textSizeF.Width + spacing;

				Height = m_images[0].Height;
			}
		}

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LorrolioImgButton
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Name = "LorrolioImgButton";
            this.Size = new Size(80, 36);
            this.ResumeLayout(false);

        }
    }
}
