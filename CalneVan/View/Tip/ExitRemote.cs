using CalneVan.Forms;
using CalneVan.Module.Base;
using CalneVan.Module;
using CalneVan.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Tip
{
    /// <summary>
    /// 自有设备断开远程时的确认弹窗，可选择断开后对服务器的操作
    /// </summary>
    public class ExitRemote : UserControl
    {
        private static string TAG = "ExitRemote";

        private Action<string> Confirm; // 确定：参数为断开后的操作，"" 仅断开，"restart" 断开并重启
        private Action Cancel;          // 取消

        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private RadioButton radioButton1;
        private RadioButton radioButton2;
        private Button button1;
        private Button button2;

        public ExitRemote(Action<string> confirm, Action cancel)
        {
            Confirm = confirm;
            Cancel = cancel;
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

        /// <summary>
        /// 根据父窗体的设备信息显示提示
        /// </summary>
        public void GetDeviceInfo()
        {
            try
            {
                RemoteClientForm form = this.Parent as RemoteClientForm;
                if (form == null || form.devicesInfos == null)
                {
                    return;
                }
                List<string> lines = new List<string>();
                if (form.devicesInfos.isUsingByOther)
                {
                    lines.Add("该服务器正在被其他用户使用");
                }
                if (form.devicesInfos.isOver10Hours)
                {
                    lines.Add("该服务器已连续使用超过10小时");
                }
                this.label3.Text = string.Join("\n", lines);
                this.label3.Visible = lines.Count > 0;
            }
            catch (Exception e)
            {
                LogHelper.Exception(TAG, "GetDeviceInfo", e.Message);
            }
        }

        private void ExitRemote_Load(object sender, EventArgs e)
        {
            try
            {
                GetDeviceInfo();
                RemoteClientForm form = this.Parent as RemoteClientForm;
                if (form != null)
                {
                    // 向控制端查询服务器当前状态，结果由 VpsManagerModule.ReturnGetVpsUsingState 回调 GetDeviceInfo
                    NativeModuleManager.GetModule<VpsManagerModule>().GetVpsUsingState(form.VpsId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(TAG, "ExitRemote_Load", ex.Message);
            }
        }

        /// <summary>
        /// 先从父窗体移除自己（父窗体存在 ExitRemote 时不允许关闭）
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
                string action = this.radioButton2.Checked ? "restart" : "";
                RemoveSelf();
                Confirm?.Invoke(action);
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
                Cancel?.Invoke();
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
            this.label3 = new Label();
            this.radioButton1 = new RadioButton();
            this.radioButton2 = new RadioButton();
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
            this.label1.Text = "断开远程连接";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.ForeColor = SystemColors.ControlDarkDark;
            this.label2.Location = new Point(23, 60);
            this.label2.Name = "label2";
            this.label2.TabIndex = 1;
            this.label2.Text = "确定要断开当前远程连接吗？断开后服务器：";
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.radioButton1.Location = new Point(25, 92);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.TabIndex = 2;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "仅断开连接";
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.radioButton2.Location = new Point(25, 122);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.TabIndex = 3;
            this.radioButton2.Text = "断开并重启服务器";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("微软雅黑", 11F, FontStyle.Regular, GraphicsUnit.Point);
            this.label3.ForeColor = Color.FromArgb(245, 63, 63);
            this.label3.Location = new Point(23, 156);
            this.label3.Name = "label3";
            this.label3.TabIndex = 4;
            this.label3.Visible = false;
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(50, 103, 253);
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button1.ForeColor = SystemColors.ControlLightLight;
            this.button1.Location = new Point(395, 204);
            this.button1.Name = "button1";
            this.button1.Size = new Size(72, 32);
            this.button1.TabIndex = 5;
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
            this.button2.Location = new Point(304, 204);
            this.button2.Name = "button2";
            this.button2.Size = new Size(72, 32);
            this.button2.TabIndex = 6;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // ExitRemote
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "ExitRemote";
            this.Size = new Size(489, 258);
            this.Load += new EventHandler(this.ExitRemote_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
