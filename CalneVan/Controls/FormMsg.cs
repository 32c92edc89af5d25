/*
 * A popup message panel built from a JSON object. The constructor reads the title, content, button
 * labels, the two callback arrays, position, timer flag and countdown from the JObject, then
 * builds the child controls and fills them through SetContent. On Load it attaches itself to the
 * RemoteClientForm and places itself on that form. It re-places itself when the form resizes, and
 * it can run a one-second countdown that tears down the remote session when it ends. Button clicks
 * run a supplied delegate if there is one, otherwise they act on the JSON callback array, and then
 * they remove the popup from the form's Controls.
 */
using CalneVan.Enums;
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using Newtonsoft.Json.Linq;

namespace CalneVan.Controls
{
    public class FormMsg : UserControl
    {
        /// <summary>
        /// Log tag passed to LogHelper.Exception by both button handlers.
        /// </summary>
        private static string TAG = "FormMsg";
        /// <summary>
        /// Host form: the popup is added to and removed from its Controls, is positioned from its
        /// Width and Height, and reads VpsId and the RDP line config from it.
        /// </summary>
        RemoteClientForm clientForm;
        Action CloseMethod; //取消按钮关闭方法
        Action ConfimMethond; // 确定按钮调用方法
        /// <summary>
        /// Read in button2_Click as [module, action, flag] by indexes 0, 1 and 2; "1" in slot 2
        /// means send a pipe message.
        /// </summary>
        JArray leftbtnCall;          //左边按钮回调
        JArray rightbtnCall;          //右边按钮回调
        /// <summary>
        /// Plain data holder; Position is a public field while the other members are
        /// auto-properties.
        /// </summary>
        public class FormMsgStruct
        {
            public FormMsgStruct() { }
            public FormMsgStruct(Position position, string title, string rightBtn, string leftBtn, string content)
            {
                this.Position = position;
                this.Title = title;
                this.RightBtn = rightBtn;
                this.LeftBtn = leftBtn;
                this.Content = content;
            }
            public Position Position;
            public string Title { get; set; }
            public string RightBtn { get; set; }
            public string LeftBtn { get; set; }
            public string Content { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Matched in PopPostion against "top_left", "top_right", "bottom_left", "bottom_right" and
        /// "center"; any other value, including empty, also centers. Other FormMsg instances read
        /// it when a centered popup clears its siblings.
        /// </summary>
        public string position = string.Empty;

        bool EnableTimer = false;                     //是否启用定时器开关            
        /// <summary>
        /// Kept so Countdown can rebuild the label from the original content each tick.
        /// </summary>
        JObject data;
        /// <summary>
        /// Seconds left; the JSON read falls back to 60.
        /// </summary>
        int countdown = 60;
        /// <summary>
        /// Runs only when the countdown expires or the host form is closing.
        /// </summary>
        Action CallBack;

        bool ShowSwitchLine = false;                //启用切换线路

        /// <summary>
        /// The JSON is read before InitializeComponent, and SetContent runs after it because it
        /// writes into the labels and buttons created there. An empty button label hides that
        /// button.
        /// </summary>
        public FormMsg(JObject jo, RemoteClientForm remote, Action closeMethod = null, Action confimMethond = null, Action action = null,bool isShowSwitchLine = false)
        {
            clientForm = remote;
            data = jo;
            string title = jo.Value("title", string.Empty);
            string content = jo.Value("content", string.Empty);
            string leftbtn = jo.Value("leftbtn", string.Empty);
            string rightbtn = jo.Value("rightbtn", string.Empty);
            leftbtnCall = jo.Value("leftBtnCallback", new JArray());
            rightbtnCall = jo.Value("rightBtnCallback", new JArray());
            position = jo.Value("position", string.Empty);               //案件选中的位置用来打开对应位置的弹框，默认是中间
            EnableTimer = jo.Value("enabletimer", false);                 //开启定时器
            countdown = jo.Value("countdown", 60);                        //自定义倒计时
            this.CallBack = action;
            InitializeComponent();
            this.SetContent(title, content, leftbtn, rightbtn);
            this.BackColor = Color.White;
            CloseMethod = closeMethod;
            ConfimMethond = confimMethond;
            // The designer gives label2 SystemColors.Control; this matches it to the white panel.
            label2.BackColor = Color.White;
            ShowSwitchLine = isShowSwitchLine;
        }

        //添加边框
        protected override void OnPaint(PaintEventArgs e)
        {
            // 边框宽度和颜色
            int borderWidth = 2;
            // The pen is centered on the rectangle edge, so the rectangle is inset by half the
            // width. With width 2 it starts at (1,1) and spans ClientSize minus 2, which keeps
            // both pixels inside the client area.
            int halfBorderWidth = borderWidth / 2;

            // 创建矩形来绘制边框
            Rectangle rect = new Rectangle(halfBorderWidth, halfBorderWidth, ClientSize.Width - borderWidth, ClientSize.Height - borderWidth);
            using (Pen pen = new Pen(Color.FromArgb(216, 216, 216), borderWidth))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // 0x02000000 is WS_EX_COMPOSITED, which paints the control and its children
                // through one off-screen buffer and cuts flicker during countdown refreshes and
                // dragging.
                cp.ExStyle |= 0x02000000; // Enable double buffering
                return cp;
            }
        }
        /// <summary>
        /// Runs on the UI thread through BeginInvoke. The stop check comes before the decrement, so
        /// countdown = 2 shows "(1秒)", then "(0秒)", and the third tick stops the timer. On stopping
        /// it disposes the remote session, removes the popup and invokes CallBack.
        /// </summary>
        private void Countdown()
        {
            if (countdown <= 0 || clientForm.IsClosing)
            {
                timer1.Enabled = false;
                timer1.Dispose();
                timer1.Stop();
                this.clientForm.DisposeRemote();
                clientForm.Controls.Remove(this);
                CallBack?.Invoke();
                return;
            }
            // Rebuilding from data rather than from label2.Text keeps the seconds suffix from
            // piling up on each tick.
            string content = data.Value("content", string.Empty);
            countdown--;
            label2.Text = content + $"({countdown}秒)";
            this.Refresh();
        }
        /// <summary>
        /// Marshals Countdown onto clientForm's thread; any exception from BeginInvoke is caught
        /// and dropped so the tick handler never throws.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                clientForm?.BeginInvoke(() => Countdown());
            }
            catch (Exception ex)
            {
            }
        }

        private void Label2_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Coordinates are relative to clientForm's outer size. For a 1000x700 form and this
        /// 489x214 panel, center gives (255, 243) by integer division, and top_right gives (461,
        /// 10).
        /// </summary>
        private void PopPostion(string pos)
        {
            switch (pos)
            {
                //左上角
                case "top_left":
                    this.Location = new Point(10, 10);
                    break;
                //右上角
                case "top_right":
                    this.Location = new Point(clientForm.Width - this.Width - 50, 10);
                    break;
                //左下角
                case "bottom_left":
                    this.Location = new Point(0, clientForm.Height - this.Height + 10);
                    break;
                //右下角
                case "bottom_right":
                    this.Location = new Point(clientForm.Width - this.Width, clientForm.Height - this.Height + 10);
                    break;
                //中间
                case "center":
                    this.Location = new Point((clientForm.Width - this.Width) / 2, (clientForm.Height - this.Height) / 2);
                    // A centered popup removes every direct child named "FormMsg" whose position
                    // is not "center", so corner popups give way to it; centered ones, this one
                    // included, stay.
                    if (clientForm.Controls.ContainsKey("FormMsg"))
                    {
                        Control[] controls = clientForm.Controls.Find("FormMsg",false);
                        for(int i = 0;i<controls.Length;i++)
                        {
                            FormMsg element = (FormMsg)controls[i];
                            if (element.position != "center")
                            {
                                clientForm.Controls.Remove(element);
                            }
                        }
                    }
                    break;
                default:
                    this.Location = new Point((clientForm.Width - this.Width) / 2, (clientForm.Height - this.Height) / 2);
                    break;
            }
        }

        //拖拽方法
        bool isDragging = false;
        /// <summary>
        /// Pointer position inside the control, captured on left-button down.
        /// </summary>
        Point dragStartPosition;
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                isDragging = true;
                dragStartPosition = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging)
            {
                // e.X and e.Y are relative to this control, which moves with the pointer, so the
                // delta is how far the pointer left the grab point. Grabbing at (30,10) and moving
                // to (35,12) shifts the panel by (5,2).
                int deltaX = e.X - dragStartPosition.X;
                int deltaY = e.Y - dragStartPosition.Y;

                // Move the control
                this.Location = new Point(this.Left + deltaX, this.Top + deltaY);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left)
            {
                isDragging = false;
            }
        }
        //拖拽方法

        private void FormMsg_Load(object sender, EventArgs e)
        {
            SysApiHelpers.SetParent(this.Handle, this.clientForm.Handle);
            this.BringToFront();
            this.PopPostion(position);
            // This subscription is removed again in ClientForm_SizeChanged once the popup has no
            // Parent.
            clientForm.SizeChanged += ClientForm_SizeChanged;
            if (EnableTimer)
            {
                label2.Paint += Label2_Paint;
                // This "(60)"-style suffix stays until the first tick replaces the whole text with
                // the "秒" form.
                label2.Text += string.Format("({0})", countdown);
                timer1.Interval = 1000;
                timer1.Tick += Timer1_Tick;
                timer1.Start();
            }

            this.Focus();
            //线路切换
            if (ShowSwitchLine == true)
            {
                // button3 takes button1's slot, button1 moves to button2's slot, and button2 goes
                // to the left; CheckLocation below then overrides button2's X.
                this.button3.Visible = true;
                this.button3.Location = button1.Location;
                this.button1.Location = this.button2.Location;
                this.button2.Location = new Point((button1.Location.X - button3.Width - 19), button1.Location.Y);
                this.button1.BackColor = Color.White;
                this.button1.ForeColor = Color.Black;
                this.button3.Focus();
            }
            CheckLocation();
        }

        /// <summary>
        /// Keeps button2 25 px left of button1 on the same row. With the designer values (button1
        /// at 395, width 72) it lands at 298.
        /// </summary>
        private void CheckLocation()
        {
            this.button2.Location = new Point((button1.Location.X - 25 - button2.Width), button1.Location.Y);
        }

        private void ClientForm_SizeChanged(object? sender, EventArgs e)
        {
            //弹框已从窗体移除，不再跟随窗体大小
            if (this.Parent == null)
            {
                clientForm.SizeChanged -= ClientForm_SizeChanged;
                return;
            }
            // Re-applies the named placement, so any position set by dragging is replaced on
            // resize.
            this.PopPostion(position);
        }


        /// <summary>
        /// button1 is the right (confirm) button and button2 the left (cancel) one. An empty label
        /// hides a button, and nothing here makes it visible again on a later call.
        /// </summary>
        public void SetContent(string title, string content, string btnleft, string btnright)
        {
            this.label1.Text = title;
            this.label2.Text = content;
            this.button1.Text = btnright;
            this.button2.Text = btnleft;
            if (btnright == string.Empty)
            {
                this.button1.Visible = false;
            }
            if (btnleft == string.Empty)
            {
                this.button2.Visible = false;
            }
            this.button2.TextAlign = ContentAlignment.MiddleCenter;
            this.button1.TextAlign = ContentAlignment.MiddleCenter;
            this.Refresh();
        }

        /// <summary>
        /// The timer is disabled first so the countdown cannot expire mid-click. When CloseMethod
        /// is set, the return skips the removal at the end, which leaves removing the popup to that
        /// delegate.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                if (EnableTimer)
                {
                    timer1.Enabled = false;
                }
                if (CloseMethod != null)
                {
                    this.CloseMethod();
                    return;
                }
                // Only flag "1" does anything for the left button: it sends a pipe message with an
                // empty JObject and the form's VpsId. If this throws, the error is logged and the
                // popup is still removed.
                if (leftbtnCall != null)
                {
                    if (leftbtnCall?.Count > 0)
                    {
                        var module = leftbtnCall[0].ToString();
                        var action = leftbtnCall[1].ToString();
                        if (leftbtnCall[2].ToString().Equals("1"))    //1是管道信息
                        {
                            //发送左边按钮
                            ClientPipeChannel.BuildResponseMessage(action, module, new JObject(), clientForm.VpsId).Send();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(TAG, "btn_left", ex.Message);
            }
            //清空
            clientForm.Controls.Remove(this);
        }

        /// <summary>
        /// With ConfimMethond set, RemoveByKey removes the first child named "FormMsg", which may
        /// be a different popup. This instance is then disposed.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                if (EnableTimer)
                {
                    timer1.Enabled = false;
                }
                if (this.ConfimMethond != null)
                {
                    this.ConfimMethond();
                    clientForm.Controls.RemoveByKey("FormMsg");
                    this.Dispose();
                    return;
                }
                if (rightbtnCall != null)
                {
                    if (rightbtnCall?.Count > 0)
                    {
                        var module = rightbtnCall[0].ToString();
                        var action = rightbtnCall[1].ToString();
                        // Here any flag other than "1" closes the whole host form.
                        if (rightbtnCall[2].ToString().Equals("1"))   //1是管道信息，0是调用关闭事件
                        {
                            //根据发送右边按钮
                            ClientPipeChannel.BuildResponseMessage(action, module, new JObject(), clientForm.VpsId).Send();
                        }
                        else
                        {
                            clientForm.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception(TAG, "btn_right", ex.Message);
            }
            //清空
            clientForm.Controls.Remove(this);
        }

        //切换线路
        private void button3_Click(object sender, EventArgs e)
        {
            // Steps to the next line and wraps to 0. With 3 lines and "2" stored, 3 > 2 gives 0.
            // With nothing stored, GetSeletedLine returns 2, so the first click also selects 0.
            int currentLine = GetSeletedLine() + 1;
            if (currentLine > clientForm.clientRdpConfig.linesInfo.Count - 1)
            {
                currentLine = 0;
            }
            // Stored before reconnecting so the next click continues from this line.
            LocalStorageModel.SetLocalStorage(clientForm.VpsId + "_Line", currentLine.ToString(), true);
            List<LineInfo> lists = clientForm.clientRdpConfig.linesInfo;
            // The chosen host and port are written into the shared config before Reconnect, which
            // connects using that config.
            clientForm.clientRdpConfig.Hostname = lists[currentLine].HostName;
            clientForm.clientRdpConfig.Port = lists[currentLine].Port;
            this.clientForm.axMsRdpc.Reconnect("", "线路切换中，将重新为您连接服务器");
            clientForm.Controls.Remove(this);
            this.Dispose();
        }
        /// <summary>
        /// Reads the line index saved under VpsId + "_Line"; Convert.ToInt32 throws on a
        /// non-numeric stored value.
        /// </summary>
        private int GetSeletedLine()
        {
            var line = LocalStorageModel.GetLocalStorage(clientForm.VpsId + "_Line", true);
            if (string.IsNullOrEmpty(line))
            {
                return clientForm.clientRdpConfig.linesInfo.Count - 1;
            }
            return Convert.ToInt32(line);
        }

        private System.ComponentModel.IContainer components = null;
        private Button button1;
        private Label label1;
        private PictureBox pictureBox1;
        private Label label2;
        private Button button2;
        private System.Windows.Forms.Timer timer1;
        private Button button3;

        /// <summary>
        /// timer1 was created inside the components container, so disposing components disposes the
        /// timer too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Name "FormMsg" set here is the key PopPostion and button1_Click search by. The
        /// 489x214 size feeds the placement arithmetic.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMsg));
            this.button1 = new Button();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.label2 = new Label();
            this.button2 = new Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.button3 = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(50, 103, 253);
            this.button1.FlatAppearance.BorderColor = Color.FromArgb(217, 217, 217);
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("微软雅黑", 13F, FontStyle.Regular, GraphicsUnit.Point);
            this.button1.ForeColor = SystemColors.ControlLightLight;
            this.button1.Location = new Point(395, 160);
            this.button1.Name = "button1";
            this.button1.Size = new Size(72, 32);
            this.button1.TabIndex = 0;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("微软雅黑", 16F, FontStyle.Bold, GraphicsUnit.Point);
            this.label1.Location = new Point(21, 18);
            this.label1.Name = "label1";
            this.label1.Size = new Size(106, 22);
            this.label1.TabIndex = 1;
            this.label1.Text = "远程服务提示";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(21, 51);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(26, 24);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = SystemColors.Control;
            this.label2.Font = new Font("微软雅黑", 13F, FontStyle.Regular, GraphicsUnit.Point);
            this.label2.ForeColor = SystemColors.ControlDarkDark;
            this.label2.Location = new Point(53, 56);
            this.label2.MaximumSize = new Size(400, 100);
            this.label2.Name = "label2";
            this.label2.Size = new Size(35, 19);
            this.label2.TabIndex = 3;
            this.label2.Text = "测试";
            // 
            // button2
            // 
            this.button2.AutoSize = true;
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
            // button3
            // 
            this.button3.BackColor = Color.FromArgb(50, 103, 253);
            this.button3.FlatAppearance.BorderColor = Color.FromArgb(217, 217, 217);
            this.button3.FlatAppearance.BorderSize = 0;
            this.button3.FlatStyle = FlatStyle.Flat;
            this.button3.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point);
            this.button3.ForeColor = SystemColors.ControlLightLight;
            this.button3.Location = new Point(213, 160);
            this.button3.Name = "button3";
            this.button3.Size = new Size(72, 32);
            this.button3.TabIndex = 5;
            this.button3.Text = "切换线路";
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Visible = false;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // FormMsg
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Name = "FormMsg";
            this.Size = new Size(489, 214);
            this.Load += new EventHandler(this.FormMsg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
