/*
 * Shows a scrollable list of radio-button rows, one per LineInfo, so the user can pick a line for
 * the given vpsId, then applies the pick to the hosting remote-client form. The constructor reads
 * the stored index (the last entry if none is stored), marks that entry as selected and builds the
 * rows. Each row gets ChangeBtnTitle as its callback, which relabels the button depending on
 * whether the checked row differs from originLine. Confirming a changed line stores its index,
 * retargets the form's RDP host and port and reconnects. The close icon and an unchanged confirm
 * only remove and dispose the control.
 */
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Properties;
using CalneVan.Utils.Helpers;
using CalneVan.View.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Tip
{
    public class SwitchLines : UserControl
    {
        string Tag;

        private string vpsId;

        private List<LineInfo> LinesInfo;

        private CustomRadioButtonList selectedItem;

        /// <summary>
        /// Zero-based index read from storage at construction; compared with the checked row to
        /// decide whether confirming changes anything.
        /// </summary>
        int originLine;

        private IContainer components;
        private Panel panel1;
        private CustomLable customLable1;
        private Label label1;
        private CustomRadioButtonList customRadioButtonList1;
        private PictureBox pictureBox1;
        private CustomRadioButtonList customRadioButtonList2;
        private CustomRadioButtonList customRadioButtonList3;
        public Button button1;
        private Label label2;
        private PictureBox pictureBox2;
        private CustomLable customLable2;

        public SwitchLines(string vpsId, List<LineInfo> lineInfos)
        {
            this.Tag = "SwitchLines";

            this.vpsId = vpsId;

            this.LinesInfo = lineInfos;

            InitializeComponent();

            // This raises the designer's 68-pixel cap so that about three and a half 40-pixel rows
            // show before the panel scrolls.
            this.panel1.AutoScroll = true;
            this.panel1.MaximumSize = new Size(466, 148);

            originLine = GetSeletedLine();

            this.BackColor = Color.White;
            this.Focus();
            // Rows are added from the last index down because Dock = Top lays out a later-added
            // row above earlier ones, so the list reads 线路1, 线路2 and so on from the top.
            for (int i = LinesInfo.Count - 1; i >= 0; i--)
            {
                string title = $"线路{i + 1}";
                LinesInfo[i].IsSeleted = false;
                if (originLine == i)
                {
                    LinesInfo[i].IsSeleted = true;
                }
                AddRadioButtonListItem(title, LinesInfo[i]);
            }

            // The designer height 68 is below the 148 cap, so this branch runs. With 2 lines the
            // panel is 80 high and the control is 97 + 80 + 100 = 277. With 5 lines the panel's
            // 200 is clamped to 148, and the control's 345 is clamped to its 334 maximum.
            if (this.panel1.Height < this.panel1.MaximumSize.Height)
            {
                this.panel1.Height = lineInfos.Count * 40;
                this.Height = this.panel1.Location.Y + this.panel1.Height + 100;
            }

            //设置按钮在底部右侧 
            this.button1.Location = new Point(this.Width - this.button1.Width - 43, this.Height - this.button1.Height - 10);

            this.customLable2.Location = new Point(0, this.button1.Location.Y - 10);

            this.Refresh();
        }



        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000; // 启用双缓冲，防止闪烁
                return cp;
            }
        }

        //自定义边框
        protected override void OnPaint(PaintEventArgs e)
        {
            int borderWidth = 2; // 边框宽度
            int halfBorderWidth = borderWidth / 2;
            // The rectangle is inset by half the pen width so the 2-pixel stroke, which is centred
            // on the edge, stays inside the client area.
            Rectangle rect = new Rectangle(halfBorderWidth, halfBorderWidth, this.ClientSize.Width - borderWidth, this.ClientSize.Height - borderWidth);
            // RGB-216-216-216
            using (Pen pen = new Pen(Color.FromArgb(216, 216, 216), borderWidth))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        private void AddRadioButtonListItem(string title, LineInfo line)
        {

            // Dock = Top decides the row's position once it is added, so the computed Location
            // does not drive layout.
            var RadioButtonItem = new CustomRadioButtonList(ChangeBtnTitle)
            {
                Title = title,
                Dock = DockStyle.Top,
                Height = 40,
                Width = this.Width,
                Line = line,
                Location = new Point(0, this.panel1.Controls.Count * 40),
                IsSelected = line.IsSeleted
            };

            if (line.IsSeleted)
            {
                selectedItem = RadioButtonItem;
            }

            this.panel1.Controls.Add(RadioButtonItem);

        }

        /// <summary>
        /// The argument is ignored and the checked row is read back from the panel. When called off
        /// the UI thread, the text change is queued with BeginInvoke.
        /// </summary>
        private void ChangeBtnTitle(LineInfo line)
        {

            if (FindSelectedItem() != this.originLine)
            {
                if (this.InvokeRequired)
                    this.BeginInvoke(new Action(() =>
                    {
                        this.button1.Text = "切换并重新连接";
                    }));
                else
                    this.button1.Text = "切换并重新连接";
                this.Refresh();
                return;
            }
            if (this.InvokeRequired)
                this.BeginInvoke(new Action(() =>
                {
                    this.button1.Text = "确定";
                }));
            else
                this.button1.Text = "确定";

            this.Refresh();
        }

        /// <summary>
        /// Finds every descendant named radioButton1 and maps the checked one's parent row back to
        /// its LinesInfo index through the row's Line. If none is checked, it returns the last
        /// index, the same default GetSeletedLine uses.
        /// </summary>
        private int FindSelectedItem()
        {
            //查找
            int i = LinesInfo.Count - 1;

            foreach (RadioButton radioButton in this.panel1.Controls.Find("radioButton1", true))
            {
                if (radioButton.Checked)
                {
                    int index = this.panel1.Controls.IndexOf(radioButton.Parent);
                    CustomRadioButtonList radioButtonList = (CustomRadioButtonList)this.panel1.Controls[index];
                    i = LinesInfo.IndexOf(radioButtonList.Line);
                    break;
                }
            }

            return i;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            int i = FindSelectedItem();
            if (originLine == i)
            {
                if (this.Parent != null)
                {
                    this.Parent.Controls.Remove(this);
                }
                this.Dispose();
                return;
            }


            // The index is saved under vpsId + "_Line" so that GetSeletedLine restores this choice
            // the next time the control opens.
            LocalStorageModel.SetLocalStorage(vpsId + "_Line", i.ToString(), true);

            // The control must sit directly on a RemoteClientForm, because this cast throws for
            // any other parent.
            RemoteClientForm form = (RemoteClientForm)this.Parent;


            LogHelper.Info(Tag, "SwitchLine", LinesInfo[i].ToJson(), null);


            form.settings.clientRdpConfig.Hostname = LinesInfo[i].HostName;
            form.settings.clientRdpConfig.Port = LinesInfo[i].Port;

            form.WindowState = FormWindowState.Normal;
            form.FullScreen = false;

            // Menu ids are offset by 101, so index 2 checks item 103.
            form.CheckLineMenu(101 + i);

            form.axMsRdpc.Reconnect("", "线路切换中，将重新为您连接服务器");

            if (this.Parent != null)
            {
                this.Parent.Controls.Remove(this);
            }

            this.Dispose();
        }

        /// <summary>
        /// The stored value is the zero-based index written by button1_Click. With nothing stored,
        /// the last entry is selected.
        /// </summary>
        private int GetSeletedLine()
        {
            string line = LocalStorageModel.GetLocalStorage(vpsId + "_Line", true);

            if (string.IsNullOrEmpty(line))
            {
                return LinesInfo.Count - 1;
            }

            return Convert.ToInt32(line);
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            if (this.Parent != null)
            {
                this.Parent.Controls.Remove(this);
            }

            this.Dispose();
        }

        /// <summary>
        /// Load runs after the constructor has resized the control, so both separators take its
        /// final width as 1-pixel rules.
        /// </summary>
        private void SwitchLines_Load(object sender, EventArgs e)
        {
            this.customLable1.Width = this.Width;
            this.customLable2.Width = this.Width;

            this.customLable1.Height = 1;
            this.customLable2.Height = 1;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SwitchLines));
            this.panel1 = new Panel();
            this.customLable1 = new CustomLable();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.button1 = new Button();
            this.label2 = new Label();
            this.customLable2 = new CustomLable();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.panel1.Location = new Point(25, 97);
            this.panel1.MaximumSize = new Size(466, 68);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(466, 68);
            this.panel1.TabIndex = 0;
            // 
            // customLable1
            // 
            this.customLable1.BackColor = Color.FromArgb(217, 217, 217);
            this.customLable1.BorderColor = Color.FromArgb(217, 217, 217);
            this.customLable1.HeightFollowsParent = false;
            this.customLable1.Location = new Point(0, 48);
            this.customLable1.Name = "customLable1";
            this.customLable1.Size = new Size(538, 2);
            this.customLable1.TabIndex = 1;
            this.customLable1.WidthFollowsParent = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft YaHei UI", 16F, FontStyle.Regular, GraphicsUnit.Point);
            this.label1.Location = new Point(25, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(74, 21);
            this.label1.TabIndex = 17;
            this.label1.Text = "切换线路";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.White;
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(493, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(22, 19);
            this.pictureBox1.TabIndex = 23;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new EventHandler(this.pictureBox1_Click);
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.BackColor = Color.FromArgb(50, 103, 253);
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button1.ForeColor = SystemColors.ControlLightLight;
            this.button1.Location = new Point(434, 286);
            this.button1.Name = "button1";
            this.button1.Size = new Size(81, 35);
            this.button1.TabIndex = 24;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft YaHei UI", 13F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.Location = new Point(28, 66);
            this.label2.Name = "label2";
            this.label2.Size = new Size(230, 19);
            this.label2.TabIndex = 25;
            this.label2.Text = "若当前网速较慢，可尝试切换其他线路";
            // 
            // customLable2
            // 
            this.customLable2.BackColor = Color.FromArgb(217, 217, 217);
            this.customLable2.BorderColor = Color.FromArgb(217, 217, 217);
            this.customLable2.HeightFollowsParent = false;
            this.customLable2.Location = new Point(0, 267);
            this.customLable2.Name = "customLable2";
            this.customLable2.Size = new Size(538, 2);
            this.customLable2.TabIndex = 26;
            this.customLable2.WidthFollowsParent = true;
            // 
            // SwitchLines
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.customLable2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.customLable1);
            this.Controls.Add(this.panel1);
            this.MaximumSize = new Size(538, 334);
            this.Name = "SwitchLines";
            this.Size = new Size(538, 334);
            this.Load += new EventHandler(this.SwitchLines_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
