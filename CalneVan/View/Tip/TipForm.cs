using CalneVan.Forms;
using CalneVan.Utils.Helpers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Tip
{
    /// <summary>
    /// 提示：分辨率设置在重新连接后生效
    /// </summary>
    public class TipForm : UserControl
    {
        private static string TAG = "TipForm";

        private RemoteClientForm clientForm;

        private IContainer components;
        private Label label1;
        private Label label2;
        private Button button1;

        public TipForm(RemoteClientForm parent)
        {
            clientForm = parent;
            InitializeComponent();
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

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                clientForm?.Controls.Remove(this);
            }
            catch (Exception ex)
            {
                LogHelper.Exception(TAG, "btn_confirm", ex.Message);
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
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 16F, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(21, 18);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "提示";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.ForeColor = SystemColors.ControlDarkDark;
            this.label2.Location = new Point(23, 66);
            this.label2.Name = "label2";
            this.label2.TabIndex = 1;
            this.label2.Text = "分辨率设置将在重新连接后生效";
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(50, 103, 253);
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button1.ForeColor = SystemColors.ControlLightLight;
            this.button1.Location = new Point(317, 120);
            this.button1.Name = "button1";
            this.button1.Size = new Size(72, 32);
            this.button1.TabIndex = 2;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // TipForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "TipForm";
            this.Size = new Size(411, 174);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
