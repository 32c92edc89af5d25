/*
 * A Label that draws a one-pixel border in a settable colour and can stretch its width, its height
 * or both to match its parent. Changing the text, size, parent or either follow flag calls
 * PerformLayout, and OnLayout then copies the parent's dimension for each flag that is set. The
 * resize happens only on layout passes of this label, so it follows the parent's size at those
 * moments.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace CalneVan.View.Controls
{
    public class CustomLable : Label
    {
        private IContainer components;

        private Color borderColor = Color.Black;

        public CustomLable()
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
            using (Pen pen = new Pen(borderColor))
            {
                // Width - 1 and Height - 1 are needed because a one-pixel pen outlines a rectangle
                // one pixel wider and taller than given. For a 100x20 label this draws from 0 to
                // 99 and 0 to 19, keeping the right and bottom edges visible.
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
        }


        //添加属性，是否随容器尺寸变化
        //宽度随容器变化的属性
        private bool widthFollowsParent = false;
        public bool WidthFollowsParent
        {
            get { return widthFollowsParent; }
            set { widthFollowsParent = value; PerformLayout(); }
        }

        //高度随容器变化的属性
        private bool heightFollowsParent = false;
        public bool HeightFollowsParent
        {
            get { return heightFollowsParent; }
            set { heightFollowsParent = value; PerformLayout(); }
        }

        //将控件添加到容器中时，重新布局
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            PerformLayout();
        }
        //控件尺寸变化后，重新布局
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            PerformLayout();
        }
        //控件文本改变后，重新布局
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            PerformLayout();
        }
        //布局时，按父控件尺寸调整控件
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Parent != null)
            {
                if (widthFollowsParent || heightFollowsParent)
                {
                    // Example: parent 300x50, label 80x20, only the width flag set, gives 300x20.
                    int newWidth = widthFollowsParent ? Parent.Width : Width;
                    int newHeight = heightFollowsParent ? Parent.Height : Height;
                    // Setting Size raises SizeChanged, which calls PerformLayout again. The second
                    // pass computes the same size, so no further change event fires and the
                    // recursion stops.
                    this.Size = new Size(newWidth, newHeight);
                }
            }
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
            components = new Container();
        }
    }
}
