using CalneVan.Utils.Helpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Tip
{
    /// <summary>
    /// 显示设置弹窗：选择远程桌面的分辨率，按钮事件由 PinConnectionBar 绑定
    /// </summary>
    public class DisplaySetting : UserControl
    {
        private static string TAG = "DisplaySetting";

        private IContainer components;
        private Label label1;
        private Label label2;
        public PictureBox pictureBox;
        public ComboBox comboBox1;
        public Button button1;
        public Button button2;

        public DisplaySetting()
        {
            InitializeComponent();
            this.comboBox1.Items.AddRange(new object[] { "原始", "1920", "1680", "1600", "1440", "1366", "1280", "1024" });
            this.comboBox1.SelectedIndex = 0;
            try
            {
                // 本地保存的分辨率格式为 "宽,高"
                string res = LocalStorageModel.GetLocalStorage("resolution_ratio", true);
                if (!string.IsNullOrEmpty(res))
                {
                    int index = this.comboBox1.Items.IndexOf(res.Split(',')[0].Trim());
                    if (index >= 0)
                    {
                        this.comboBox1.SelectedIndex = index;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception(TAG, "DisplaySetting", e.Message);
            }
        }

        //添加边框
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(Color.FromArgb(216, 216, 216), 2))
            {
                e.Graphics.DrawRectangle(pen, 1, 1, ClientSize.Width - 2, ClientSize.Height - 2);
            }
        }

        //右上角关闭按钮画成 ×
        private void pictureBox_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(Color.FromArgb(89, 89, 89), 2))
            {
                e.Graphics.DrawLine(pen, 5, 5, this.pictureBox.Width - 6, this.pictureBox.Height - 6);
                e.Graphics.DrawLine(pen, this.pictureBox.Width - 6, 5, 5, this.pictureBox.Height - 6);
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
            this.components = new Container();
            this.label1 = new Label();
            this.label2 = new Label();
            this.pictureBox = new PictureBox();
            this.comboBox1 = new ComboBox();
            this.button1 = new Button();
            this.button2 = new Button();
            ((ISupportInitialize)this.pictureBox).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 16F, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(21, 18);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "显示设置";
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = Color.White;
            this.pictureBox.Cursor = Cursors.Hand;
            this.pictureBox.Location = new Point(437, 18);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(24, 24);
            this.pictureBox.TabIndex = 1;
            this.pictureBox.TabStop = false;
            this.pictureBox.Paint += new PaintEventHandler(this.pictureBox_Paint);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.Location = new Point(23, 72);
            this.label2.Name = "label2";
            this.label2.TabIndex = 2;
            this.label2.Text = "分辨率";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.comboBox1.Location = new Point(100, 68);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(200, 29);
            this.comboBox1.TabIndex = 3;
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(50, 103, 253);
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button1.ForeColor = SystemColors.ControlLightLight;
            this.button1.Location = new Point(389, 140);
            this.button1.Name = "button1";
            this.button1.Size = new Size(72, 32);
            this.button1.TabIndex = 4;
            this.button1.Text = "应用";
            this.button1.UseVisualStyleBackColor = false;
            // 
            // button2
            // 
            this.button2.BackColor = Color.White;
            this.button2.FlatAppearance.BorderColor = Color.FromArgb(217, 217, 217);
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button2.ForeColor = Color.Black;
            this.button2.Location = new Point(298, 140);
            this.button2.Name = "button2";
            this.button2.Size = new Size(72, 32);
            this.button2.TabIndex = 5;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = false;
            // 
            // DisplaySetting
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.label1);
            this.Name = "DisplaySetting";
            this.Size = new Size(483, 194);
            ((ISupportInitialize)this.pictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
