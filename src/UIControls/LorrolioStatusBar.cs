/*
 * A status bar control that steps through a list of image frames on a timer and draws a text
 * message beside the current frame. Setting Sprite fixes the frame size and timer interval.
 * Enabled starts or stops the timer and shows or hides the control, and each tick moves to the
 * next frame and repaints.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace LORROLIO.UIControls
{
    class LorrolioStatusBar: System.Windows.Forms.Control
    {
        /// <summary>
        /// Length in milliseconds of one full pass through all frames; the per-frame timer interval
        /// is derived from it.
        /// </summary>
        private int m_spriteLength = 1000;
        private int m_spriteLeftOffset = 10;
        private int m_msgLeftOffset = 10;

        private System.Windows.Forms.Timer m_timer = new Timer();
        private bool m_isEnabled = false;
        private int m_currentSprite = 0;

        List<LorrolioImage> m_sprite = new List<LorrolioImage>();

        private int m_height = 40;
        /// <summary>
        /// The width comes from the primary screen's bounds when the control is created.
        /// </summary>
        private int m_width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

        private int m_spriteWidth = 0;
        private int m_spriteHeight = 0;

        private string m_msg = "";


        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { set { m_msg = value; } }
        
        /// <summary>
        /// Прокручиваются ли картинки
        /// </summary>
        public bool Enabled
        {
            get { return m_isEnabled; }
            set
            {
                if (value == false)
                {
                    m_timer.Enabled = false;

                    Visible = false;

                    m_isEnabled = false;
                }
                else if (value == true)
                {
                    // Enabling with no frames is ignored, so the control stays hidden and Enabled
                    // stays false.
                    if (m_sprite == null || m_sprite.Count <= 0)
                        return;

                    m_currentSprite = 0;

                    m_timer.Enabled = true;
                    
                    Visible = true;
                    
                    m_isEnabled = true;
                }
            }
        }
        
        /// <summary>
        /// Двигающиеся картинки
        /// </summary>
        public List<LorrolioImage> Sprite
        {
            set
            {
                m_sprite = value;
                // A new list starts from its first frame.
                m_currentSprite = 0;
                if (m_sprite != null && m_sprite.Count > 0)
                {
                    m_spriteWidth = m_sprite[0].Width;
                    m_spriteHeight = m_sprite[0].Height;
                    // Uses integer division: 8 frames give 125 ms per frame and 3 frames give 333
                    // ms. Only the first frame's size is used for layout.
                    m_timer.Interval = m_spriteLength / m_sprite.Count;
                }
            }
        }       

        public LorrolioStatusBar()
        {
            Height = m_height;
            Width = m_width;
            m_timer.Tick +=new EventHandler(m_timer_Tick);
        }

        /// <summary>
        /// Moves to the next frame and wraps to 0 after the last one. Invalidate then triggers
        /// OnPaint with the new index.
        /// </summary>
        void m_timer_Tick(object sender, EventArgs e)
        {
            //OnTimer
            if (m_sprite != null && m_currentSprite < m_sprite.Count - 1)
                m_currentSprite++;
            else
                m_currentSprite = 0;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The font and brush are created on every paint and disposed at its end.
            Font f = new Font("Arial", 8, FontStyle.Regular);
            SolidBrush brush = new SolidBrush(Color.Black);

            float msgHeidh = e.Graphics.MeasureString(m_msg, f).Height;

            // The frame is centred vertically: with Height 40 and a 24-pixel frame, its top is at
            // 8. Without frames only the message is drawn.
            if (m_sprite != null && m_sprite.Count > 0)
                m_sprite[m_currentSprite].Draw(e.Graphics, new Rectangle(m_spriteLeftOffset, Height/2 - m_spriteHeight/2, m_sprite[m_currentSprite].Width, m_sprite[m_currentSprite].Height));
            // The message starts after the frame plus both 10-pixel offsets and is centred by its
            // height measured in the font it is drawn with.
            e.Graphics.DrawString(m_msg, f, brush, m_spriteLeftOffset + m_spriteWidth + m_msgLeftOffset, Height/2 - msgHeidh/2);
            brush.Dispose();
            f.Dispose();
        }

        /// <summary>
        /// The timer is disposed together with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
