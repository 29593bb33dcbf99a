using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Valvidor.Controls
{
    /// <summary>
    /// Draws a border, a filled bar scaled from Value between Minimum and Maximum, and a centred
    /// caption; the bar grows along the longer side of the control.
    /// </summary>
    public class TextProgressBar : System.Windows.Forms.Control
    {
        /// <summary>
        /// Striped draws separate blocks of StripeWidth pixels with StripeSpacing gaps; the other
        /// modes draw one continuous block.
        /// </summary>
        public enum DrawingMode
        {
            Striped,
            Solid,
            SoftGradient,
            Gradient,
            RaisedDark
        }

        /// <summary>
        /// HalfGradient splits the bar across its thickness into two mirrored gradients,
        /// FullGradient uses one light-to-dark gradient, and Solid fills with BarInnerColorDark
        /// only. LightGradient is painted as HalfGradient.
        /// </summary>
        public enum PaintingMode
        {
            HalfGradient,
            FullGradient,
            Solid,
            LightGradient
        }

        private Color m_text_color;
        private Color m_center_light;
        private Color m_center_dark;
        private Color m_outline;
        private long m_minimum;
        private long m_maximum;
        private long m_value;
        private int m_stripe_width;
        private int m_stripe_spacing;
        private DrawingMode m_drawing_mode;
        private PaintingMode m_paint_mode;
        private bool m_add_percent;
        
        // keep WinForms designer happy
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Defaults give a 0..100 range with a half-gradient striped bar; double buffering avoids
        /// flicker from the full repaint on every property change.
        /// </summary>
        public TextProgressBar()
        {
            BackColor = Color.White;
            m_text_color = Color.Yellow;
            m_center_light = Color.FromArgb(0, 192, 0);
            m_center_dark = Color.FromArgb(192, 255, 192);
            m_outline = Color.DarkGreen;
            m_minimum = 0;
            m_maximum = 100;
            m_value = 0;
            m_stripe_width = 6;
            m_stripe_spacing = 3;
            m_drawing_mode = DrawingMode.Striped;
            m_paint_mode = PaintingMode.HalfGradient;
            m_add_percent = false;
            this.DoubleBuffered = true;

            // keep WinForms designer happy
            InitializeComponent();
        }

        #region Public Properties

        /// <summary>
        /// Minimum and Maximum are not checked against each other or against Value, so Value can
        /// lie outside a range narrowed after it was set.
        /// </summary>
        [Category("Behavior")]
        [Description("The minimum value for this bar")]
        public long Minimum
        {
            get { return m_minimum; }
            set 
            { 
                m_minimum = value;  
                Invalidate();  
            }
        }

        [Category("Behavior")]
        [Description("The maximum value for this bar")]
        public long Maximum
        {
            get { return m_maximum; }
            set 
            { 
                m_maximum = value;   
                Invalidate(); 
            }
        }

        /// <summary>
        /// Value is clamped into Minimum..Maximum as it stands at the time of setting; with 0..100,
        /// setting 150 stores 100 and setting -5 stores 0.
        /// </summary>
        [Category("Behavior")]
        [Description("The value for this bar")]
        public long Value
        {
            get { return m_value; }
            set 
            { 
                m_value = value; 

                // The minimum check runs first, so if Minimum is greater than Maximum the value
                // always ends up equal to Maximum.
                if (m_value < m_minimum)
                    m_value = m_minimum;

                if (m_value > m_maximum)
                    m_value = m_maximum;

                Invalidate(); 
            }
        }

        [Category("Appearance")]
        [Description("The text to display in the control")]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("If true, display the percentage done in additon to the text")]
        public bool AddPercent
        {
            get { return m_add_percent; }
            set 
            { 
                m_add_percent = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("The method for drawing the bar")]
        public DrawingMode DrawMode
        {
            get { return m_drawing_mode; }
            set 
            { 
                m_drawing_mode = value;   
                Invalidate(); 
            }
        }

        [Category("Appearance")]
        [Description("The style for painting the bar")]
        public PaintingMode PaintMode
        {
            get { return m_paint_mode; }
            set 
            { 
                m_paint_mode = value;   
                Invalidate(); 
            }
        }

        /// <summary>
        /// StripeWidth plus StripeSpacing is used as a divisor when painting, so the two must not
        /// sum to zero.
        /// </summary>
        [Category("Appearance")]
        [Description("The width of the stripes in the progress bar")]
        public int StripeWidth
        {
            get { return m_stripe_width; }
            set 
            { 
                m_stripe_width = value;   
                Invalidate(); 
            }
        }

        [Category("Appearance")]
        [Description("The spacing of the stripes in the progress bar")]
        public int StripeSpacing
        {
            get { return m_stripe_spacing; }
            set 
            { 
                m_stripe_spacing = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("The color of the bar")]
        public Color BarInnerColorLight
        {
            get { return m_center_light; }
            set 
            { 
                m_center_light = value;  
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("The color of the bar")]
        public Color BarInnerColorDark
        {
            get { return m_center_dark; }
            set 
            {
                m_center_dark = value; 
                Invalidate(); 
            }
        }

        [Category("Appearance")]
        [Description("The color of the bar")]
        public Color BarOutlineColor
        {
            get { return m_outline; }
            set 
            { 
                m_outline = value;     
                Invalidate(); 
            }
        }


        [Category("Appearance")]
        [Description("The color of the text")]
        public Color ColorText
        {
            get { return m_text_color; }
            set 
            { 
                m_text_color = value;
                Invalidate();
            }
        }

        #endregion

        #region Overrides of Control
        
        /// <summary>
        /// Display the bar when the size has been changed
        /// </summary>
        /// <param name="e">event argument</param>
        protected override void OnSizeChanged(EventArgs e) 
        {
            // Every paint method sizes its shapes from Width and Height, so a resize needs a full
            // repaint.
            base.OnSizeChanged(e);
            Invalidate();
        }

        /// <summary>
        /// The routine to display the bar, no need to call this routine from the client
        /// </summary>
        /// <param name="pe">paint event</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            // draw the background of the control
            Rectangle outline = new Rectangle(0, 0, Width - 1, Height - 1);
            using (System.Drawing.Brush b = new SolidBrush(BackColor))
                pe.Graphics.FillRectangle(b, outline);

            // now draw the outline
            using (Pen p = new Pen(m_outline))
                pe.Graphics.DrawRectangle(p, outline);

            // An empty range would divide by zero in the bar methods, so only the caption is
            // drawn.
            if (Maximum == Minimum)
            {
                // handle rotated text
                if (Width > Height)
                {
                    // draw horizontal text
                    DrawTextHorizontal(pe.Graphics, outline);
                }
                else
                {
                    // draw vertical text
                    DrawTextVertical(pe.Graphics, outline);
                }
            }
            else
            {
                // A square control matches neither branch, so only the background and outline are
                // drawn.
                if (Width > Height)
                {
                    // draw the bar first
                    if (m_drawing_mode == DrawingMode.Striped)
                        DrawStripedHorizontal(pe.Graphics, outline);
                    else
                        DrawSolidHorizontal(pe.Graphics, outline);

                    // draw the text on top
                    DrawTextHorizontal(pe.Graphics, outline);
                }
                else if (Height > Width)
                {
                    // draw the bar first
                    if (m_drawing_mode == DrawingMode.Striped)
                        DrawStripedVertical(pe.Graphics, outline);
                    else
                        DrawSolidVertical(pe.Graphics, outline);

                    // draw the text on top
                    DrawTextVertical(pe.Graphics, outline);
                }
            }
        }

        /// <summary>
        /// Builds the caption; with AddPercent the rounded percentage is appended, e.g. Value 25 in
        /// 0..200 gives "Text (13%)".
        /// </summary>
        private string GetString()
        {
            // get the base text
            string s = Text;
            // This path is also reached when Minimum equals Maximum; the division then gives NaN
            // or infinity, which the check below drops so only the plain text shows.
            if (m_add_percent)
            {
                // get the percentage value
                double percent = ((double)Value - (double)Minimum) * 
                    100.0 / 
                    ((double)Maximum - (double)Minimum);

                // only display valid numbers
                if (!Double.IsNaN(percent) && !Double.IsInfinity(percent))
                    s += " (" + percent.ToString("F0") + "%)";
            }
            return (s);
        }

        /// <summary>
        /// Stripes run left to right, each offset by one spacing from the previous, starting one
        /// pixel inside the outline.
        /// </summary>
        private void DrawStripedHorizontal(Graphics g, Rectangle outline)
        {
            // decide the number of stripes
            int real_width = m_stripe_width + m_stripe_spacing;
            // The number of whole stripes that fit; e.g. a width of 240 with a 6+3 stride gives
            // 238 / 9 = 26.
            int max = (Width - 2) / real_width;
            int num_stripes;

            // we need 2 different brushes
            Brush b1 = null;
            Brush b2 = null;

            // calc the percentage of the number of stripes
            num_stripes = (int)((max * (Value - Minimum)) / (Maximum - Minimum));

            // the solid one is easy, just setup the brush
            if (m_paint_mode == PaintingMode.Solid)
                b1 = new SolidBrush(m_center_dark);
            else if (m_paint_mode == PaintingMode.FullGradient)
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 90.0f);
            else
            {
                // need a gradient from light to dark and another light to dark
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 90.0f);
                // The second brush runs dark to light so the lower half mirrors the upper one,
                // giving a lit-centre look.
                b2 = new LinearGradientBrush(outline, m_center_dark, m_center_light, 90.0f);
            }

            // Each stripe starts at i * stride + 1 + spacing, so a spacing-sized gap always
            // precedes the first stripe.
            for (int i = 0; i < num_stripes; i++)
            {
                // if we are doing solid or full gradient we just draw full height
                if (m_paint_mode == PaintingMode.Solid || m_paint_mode == PaintingMode.FullGradient)
                {
                    Rectangle r = new Rectangle(i * real_width + 1 + m_stripe_spacing, 
                                                1, 
                                                m_stripe_width, 
                                                Height - 2);
                    g.FillRectangle(b1, r);
                }
                else
                {
                    // half gradiates use 2 half height bars
                    int h = Height - 2;
                    Rectangle r = new Rectangle(i * real_width + 1 + m_stripe_spacing,
                                                1, 
                                                m_stripe_width, 
                                                h / 2);
                    g.FillRectangle(b1, r);
                    r = new Rectangle(i * real_width + 1 + m_stripe_spacing,
                                      h / 2 + 1, 
                                      m_stripe_width, 
                                      h / 2);
                    g.FillRectangle(b2, r);
                }
            }

            // clean up
            b1.Dispose();
            // b2 only exists in the half-gradient modes, so it is disposed only then.
            if (b2 != null)
                b2.Dispose();
        }

        private void DrawSolidHorizontal(Graphics g, Rectangle outline)
        {
            // we need 2 different brushes
            Brush b1 = null;
            Brush b2 = null;

            // the solid one is easy, just setup the brush
            if (m_paint_mode == PaintingMode.Solid)
                b1 = new SolidBrush(m_center_dark);
            else if (m_paint_mode == PaintingMode.FullGradient)
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 90.0f);
            else
            {
                // need a gradient from light to dark and another light to dark
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 90.0f);
                b2 = new LinearGradientBrush(outline, m_center_dark, m_center_light, 90.0f);
            }

            // get the width of this bar 
            int w = (int)((((Width - 2) * (Value - Minimum)) / (Maximum - Minimum)));
            if (m_paint_mode == PaintingMode.Solid || m_paint_mode == PaintingMode.FullGradient)
            {
                // just draw it all these options use a full height bar
                Rectangle r = new Rectangle(1, 1, w,  Height - 2);
                g.FillRectangle(b1, r);
            }
            else
            {
                // these options use half height bars
                int h = Height - 2;
                // The top half ends where the lower half starts, at h / 2; the lower one is one
                // pixel taller to cover an odd inner height.
                Rectangle r = new Rectangle(1, 1, w, h / 2);
                g.FillRectangle(b1, r);
                r = new Rectangle(1, h / 2, w, h / 2 + 1);
                g.FillRectangle(b2, r);
            }

            // clean up
            b1.Dispose();
            if (b2 != null)
                b2.Dispose();
        }

        /// <summary>
        /// Centres the caption over the outline; the text is drawn after the bar so it stays on
        /// top.
        /// </summary>
        private void DrawTextHorizontal(Graphics g, Rectangle outline)
        {
            // setup the brush
            using (Brush b = new SolidBrush(m_text_color))
            {
                // get the string to draw
                string s = GetString();

                // measure the text
                SizeF size = g.MeasureString(s, this.Font);

                // setup the rectangle to draw
                RectangleF target = new RectangleF((outline.Width - size.Width) / 2, 
                                                   (outline.Height - size.Height) / 2,
                                                   size.Width, 
                                                   size.Height);

                // draw it
                g.DrawString(s, this.Font, b, target);
            }
        }

        /// <summary>
        /// Vertical version of the striped bar: stripes start at the top and stack downward, and
        /// gradients run horizontally (angle 0).
        /// </summary>
        private void DrawStripedVertical(Graphics g, Rectangle outline)
        {
            // decide the number of stripes
            int real_width = m_stripe_width + m_stripe_spacing;
            // Whole stripes that fit along the inner height, as in the horizontal case.
            int max = (Height - 2) / real_width;
            int num_stripes;

            // we need 2 different brushes
            Brush b1 = null;
            Brush b2 = null;

            // calc the percentage of the number of stripes
            num_stripes = (int)((max * (Value - Minimum)) / (Maximum - Minimum));

            // the solid one is easy, just setup the brush
            if (m_paint_mode == PaintingMode.Solid)
                b1 = new SolidBrush(m_center_dark);
            else if (m_paint_mode == PaintingMode.FullGradient)
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 0f);
            else
            {
                // need a gradient from light to dark and another light to dark
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 0f);
                b2 = new LinearGradientBrush(outline, m_center_dark, m_center_light, 0f);
            }

            for (int i = 0; i < num_stripes; i++)
            {
                // if we are doing solid or full gradient we just draw full height
                if (m_paint_mode == PaintingMode.Solid || m_paint_mode == PaintingMode.FullGradient)
                {
                    Rectangle r = new Rectangle(1, 
                                                i * real_width + 1 + m_stripe_spacing, 
                                                Width - 2,
                                                m_stripe_width);
                                                
                    g.FillRectangle(b1, r);
                }
                else
                {
                    // half gradiates use 2 half height bars
                    int w = Width - 2;
                    Rectangle r = new Rectangle(1, 
                                                i * real_width + 1 + m_stripe_spacing, 
                                                w / 2, 
                                                m_stripe_width);
                    // In this orientation the dark-to-light brush fills the left half and the
                    // light-to-dark brush the right half.
                    g.FillRectangle(b2, r);
                    r = new Rectangle(w / 2 + 1, 
                                      i * real_width + 1 + m_stripe_spacing, 
                                      w / 2, 
                                      m_stripe_width);
                    g.FillRectangle(b1, r);
                }
            }

            // clean up
            b1.Dispose();
            if (b2 != null)
                b2.Dispose();
        }

        /// <summary>
        /// Vertical solid bar, filled from the top down to the computed height.
        /// </summary>
        private void DrawSolidVertical(Graphics g, Rectangle outline)
        {
            // we need 2 different brushes
            Brush b1 = null;
            Brush b2 = null;

            // the solid one is easy, just setup the brush
            if (m_paint_mode == PaintingMode.Solid)
                b1 = new SolidBrush(m_center_dark);
            else if (m_paint_mode == PaintingMode.FullGradient)
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 0f);
            else
            {
                // need a gradient from light to dark and another light to dark
                b1 = new LinearGradientBrush(outline, m_center_light, m_center_dark, 0f);
                b2 = new LinearGradientBrush(outline, m_center_dark, m_center_light, 0f);
            }

            // get the height of this bar 
            int height = (int)(((Height - 2) * (Value - Minimum)) / (Maximum - Minimum));
            if (m_paint_mode == PaintingMode.Solid || m_paint_mode == PaintingMode.FullGradient)
            {
                // just draw it all these options use a full height bar
                Rectangle r = new Rectangle(1, 1, Width - 2,  height);
                g.FillRectangle(b1, r);
            }
            else
            {
                // these options use half height bars
                int w = Width - 2;
                Rectangle r = new Rectangle(1, 1, w / 2, height);
                g.FillRectangle(b2, r);
                // The right half begins where the left half ends and fills the rest of the inner
                // width.
                r = new Rectangle(1 + w / 2, 1, w - w / 2, height);
                g.FillRectangle(b1, r);
            }

            // clean up
            b1.Dispose();
            if (b2 != null)
                b2.Dispose();
        }

        /// <summary>
        /// Same centring as the horizontal caption, but the text runs top to bottom; measuring is
        /// limited to the outline width so the text wraps within it.
        /// </summary>
        private void DrawTextVertical(Graphics g, Rectangle outline)
        {
            // setup the brush
            using (Brush b = new SolidBrush(m_text_color))
            {
                // get the string to draw
                string s = GetString();

                // calc a vertical string format
                StringFormat vertical = new StringFormat(StringFormatFlags.DirectionVertical);

                // measure the text
                SizeF size = g.MeasureString(s, this.Font, outline.Width, vertical);

                // setup the rectangle to draw
                RectangleF target = new RectangleF((outline.Width - size.Width) / 2,
                                                   (outline.Height - size.Height) / 2,
                                                   size.Width,
                                                   size.Height);

                // draw it
                g.DrawString(s, this.Font, b, target, vertical);
                vertical.Dispose();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);
        }

        protected override System.Drawing.Size DefaultSize
        {
            // The size the designer uses when the control is first placed on a form.
            get { return new System.Drawing.Size(240, 23); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
