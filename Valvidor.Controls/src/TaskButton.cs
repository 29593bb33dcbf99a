using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvidor.Controls
{
    /// <summary>
    /// A button drawn as one of two pictures: the coloured one while DrawInColor is set (the
    /// mouse is over it), else the grey one. Its buddy is the label that names the task, and its
    /// DescriptionText the help tag of the task.
    /// </summary>
    public class TaskButton : Button
    {
        #region Private Members

        private Control m_buddy;
        private string m_description;
        private Image m_enabled_image;
        private Image m_disabled_image;
        private bool m_draw_in_color;

        #endregion

        #region Public Properties

        public Control BuddyControl
        {
            get { return m_buddy; }
            set { m_buddy = value; }
        }

        public string DescriptionText
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public Image EnabledButtonImage
        {
            get { return m_enabled_image; }
            set
            {
                m_enabled_image = value;
                Invalidate();
            }
        }

        public Image DisabledButtonImage
        {
            get { return m_disabled_image; }
            set
            {
                m_disabled_image = value;
                Invalidate();
            }
        }

        public bool DrawInColor
        {
            get { return m_draw_in_color; }
            set
            {
                m_draw_in_color = value;
                Invalidate();
            }
        }

        #endregion

        #region Overrides of Control

        /// <summary>
        /// The picture covers the whole button, so the designer's Text never shows.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            Image image = m_draw_in_color ? m_enabled_image : m_disabled_image;
            if (image == null)
            {
                base.OnPaint(pe);
                return;
            }
            pe.Graphics.DrawImage(image, ClientRectangle);
        }

        #endregion
    }
}
