/*
 * One row holding a title label on the left and a radio button on the right, with a light grey
 * bottom line. Clicking the button unchecks every control named "radioButton1" anywhere under the
 * parent, checks the clicked one and passes Line to the callback given to the constructor. This
 * makes sibling rows act as one choice group. OnResize keeps the title and button vertically
 * centred.
 */
using CalneVan.Model;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Controls
{
    public class CustomRadioButtonList : UserControl
    {
        private LineInfo line;

        private IContainer components;

        private Label title;

        private RadioButton radioButton1;

        public CustomRadioButtonList(Action<LineInfo> action)
        {
            InitializeComponent();
            ChangeTitle = action;
        }

        public string Title
        {
            get { return this.title.Text; }
            set { this.title.Text = value; }
        }

        public LineInfo Line { get; set; }


        public bool IsSelected
        {
            get { return this.radioButton1.Checked; }
            set { this.radioButton1.Checked = value; }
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


        private void radioButton1_Click(object sender, System.EventArgs e)
        {
            // Each button sits in its own UserControl, so WinForms would not group them; a
            // recursive search by name across the parent makes all rows one group. Parent must not
            // be null here.
            foreach (Control item in this.Parent.Controls.Find("radioButton1", true))
            {
                ((RadioButton)item).Checked = false;
            }

            ((RadioButton)sender).Checked = true;

            // The constructor's action is invoked without a null check, so it must not be null.
            ChangeTitle.Invoke(Line);
        }



        //重载OnPaint方法，绘制边框
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(borderColor))
            {
                //底边
                e.Graphics.DrawLine(pen, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);
            }
        }

        private Color borderColor = Color.FromArgb(240, 240, 240);

        private Action<LineInfo> ChangeTitle;

        //控件调整大小时重新设置布局
        protected override void OnResize(EventArgs e)
        {
            int margin = 15;
            // Example at the default 259x34: the title (19 high) lands at y = 15 / 2 = 7. The
            // button (14x13) lands at x = 259 - 14 - 15 = 230 and y = 21 / 2 = 10.
            title.Location = new Point(margin, (this.Height - title.Height) / 2);
            this.radioButton1.Location = new Point(this.Width - radioButton1.Width - margin, ((ClientSize.Height - radioButton1.Height) / 2));
            base.OnResize(e);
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
            this.title = new Label();
            this.radioButton1 = new RadioButton();
            this.SuspendLayout();
            // 
            // title
            // 
            this.title.AutoSize = true;
            this.title.Font = new Font("Microsoft YaHei UI", 13F, FontStyle.Regular, GraphicsUnit.Point);
            this.title.Location = new Point(14, 7);
            this.title.Name = "title";
            this.title.Size = new Size(43, 19);
            this.title.TabIndex = 0;
            this.title.Text = "线路1";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new Point(223, 11);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new Size(14, 13);
            this.radioButton1.TabIndex = 1;
            this.radioButton1.TabStop = true;
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Click += new EventHandler(this.radioButton1_Click);
            // 
            // CustomRadioButtonList
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.title);
            this.Name = "CustomRadioButtonList";
            this.Size = new Size(259, 34);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
