using CalneVan.Utils.Helpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Controls
{
    /// <summary>
    /// 右上角的警告提示，约3秒后自动隐藏
    /// </summary>
    public class WaringForm : UserControl
    {
        private static string TAG = "WaringForm";

        private IContainer components;
        private PictureBox pictureBox1;
        private Label label1;
        private Label label2;
        private System.Windows.Forms.Timer timer1;

        public WaringForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置标题、内容和图标，并重新开始计时
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="content">内容</param>
        /// <param name="icon">本控件资源中的图片名，如 "pictureBox1.Image"、"prohibit"</param>
        public void Init(string title, string content, string icon)
        {
            try
            {
                this.label1.Text = title;
                this.label2.Text = content;
                ComponentResourceManager resources = new ComponentResourceManager(typeof(WaringForm));
                Image image = resources.GetObject(icon) as Image;
                if (image != null)
                {
                    this.pictureBox1.Image = image;
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception(TAG, "Init", e.Message);
            }
            StartTimer();
        }

        /// <summary>
        /// (重新)开始计时，到时隐藏提示
        /// </summary>
        public void StartTimer()
        {
            this.timer1.Stop();
            this.timer1.Start();
        }

        private void Timer1_Tick(object sender, EventArgs e)
        {
            this.timer1.Stop();
            this.Visible = false;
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
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WaringForm));
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(15, 15);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(24, 24);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(47, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(42, 21);
            this.label1.TabIndex = 1;
            this.label1.Text = "警告";
            // 
            // label2
            // 
            this.label2.AutoEllipsis = true;
            this.label2.Font = new Font("微软雅黑", 10F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.ForeColor = Color.FromArgb(89, 89, 89);
            this.label2.Location = new Point(47, 42);
            this.label2.Name = "label2";
            this.label2.Size = new Size(280, 40);
            this.label2.TabIndex = 2;
            // 
            // timer1
            // 
            this.timer1.Interval = 3000;
            this.timer1.Tick += new EventHandler(this.Timer1_Tick);
            // 
            // WaringForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "WaringForm";
            this.Size = new Size(340, 90);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
