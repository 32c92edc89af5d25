/*
 * A Panel that paints a solid border in a settable colour, red by default, around its client
 * rectangle on every paint; setting the colour invalidates the panel so it repaints at once.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Controls
{
    public class CustomPanel : Panel
    {
        private IContainer components;

        private Color borderColor = Color.Red;

        public CustomPanel()
        {
            InitializeComponent();
        }

        //边框颜色属性
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();  // 重绘控件
            }
        }

        //重载OnPaint方法，绘制边框
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // DrawBorder keeps the whole border inside ClientRectangle, so no one-pixel shrink is
            // needed here.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, borderColor, ButtonBorderStyle.Solid);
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
            this.SuspendLayout();
            // 
            // CustomPanel
            // 
            this.Name = "CustomPanel";
            this.Size = new Size(391, 163);
            this.ResumeLayout(false);
        }
    }
}
