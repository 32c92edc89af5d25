using CalneVan.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Tip
{
    /// <summary>
    /// 挂机设置弹窗：选择离开后服务器继续挂机的时长
    /// </summary>
    public class HangupSetting : UserControl
    {
        private static string TAG = "HangupSetting";

        // 可选的挂机时长（分钟）
        private static readonly long[] Choices = { 30, 60, 120, 240, 480, 720, 1440 };

        private Action<string> RightMethod; // 确定：参数为挂机分钟数
        private Action LeftMethod;    // 取消

        private List<long> minutesList = new List<long>(); // 与 comboBox1 的选项一一对应

        private IContainer components;
        private Label label1;
        private Label label2;
        private ComboBox comboBox1;
        private Button button1;
        private Button button2;

        public HangupSetting(Action<string> right, Action left, long hangUpMinutes)
        {
            RightMethod = right;
            LeftMethod = left;
            InitializeComponent();

            foreach (long minutes in Choices)
            {
                if (minutes <= hangUpMinutes)
                {
                    minutesList.Add(minutes);
                }
            }
            if (minutesList.Count == 0)
            {
                minutesList.Add(hangUpMinutes);
            }
            foreach (long minutes in minutesList)
            {
                this.comboBox1.Items.Add(FormatMinutes(minutes));
            }
            this.comboBox1.SelectedIndex = 0;
        }

        /// <summary>
        /// 分钟数转显示文字，如 30分钟、1小时
        /// </summary>
        private static string FormatMinutes(long minutes)
        {
            if (minutes > 0 && minutes % 60 == 0)
            {
                return $"{minutes / 60}小时";
            }
            return $"{minutes}分钟";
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

        /// <summary>
        /// 先从父窗体移除自己（父窗体存在 HangupSetting 时不允许关闭）
        /// </summary>
        private void RemoveSelf()
        {
            if (this.Parent != null)
            {
                this.Parent.Controls.Remove(this);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                string minutes = minutesList[this.comboBox1.SelectedIndex].ToString();
                RemoveSelf();
                RightMethod?.Invoke(minutes);
            }
            catch (Exception ex)
            {
                LogHelper.Exception(TAG, "btn_confirm", ex.Message);
            }
            this.Dispose();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                RemoveSelf();
                LeftMethod?.Invoke();
            }
            catch (Exception ex)
            {
                LogHelper.Exception(TAG, "btn_cancel", ex.Message);
            }
            this.Dispose();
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
            this.comboBox1 = new ComboBox();
            this.button1 = new Button();
            this.button2 = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 16F, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(21, 18);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "挂机设置";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.ForeColor = SystemColors.ControlDarkDark;
            this.label2.Location = new Point(23, 60);
            this.label2.Name = "label2";
            this.label2.TabIndex = 1;
            this.label2.Text = "离开远程后，服务器保持挂机的时长：";
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBox1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.comboBox1.Location = new Point(25, 95);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(200, 29);
            this.comboBox1.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(50, 103, 253);
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button1.ForeColor = SystemColors.ControlLightLight;
            this.button1.Location = new Point(395, 160);
            this.button1.Name = "button1";
            this.button1.Size = new Size(72, 32);
            this.button1.TabIndex = 3;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.BackColor = Color.White;
            this.button2.FlatAppearance.BorderColor = Color.FromArgb(217, 217, 217);
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button2.ForeColor = Color.Black;
            this.button2.Location = new Point(304, 160);
            this.button2.Name = "button2";
            this.button2.Size = new Size(72, 32);
            this.button2.TabIndex = 4;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // HangupSetting
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "HangupSetting";
            this.Size = new Size(489, 214);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
