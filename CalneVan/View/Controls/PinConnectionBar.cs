/*
 * Builds, in code, the title strip of a remote-desktop client window (RemoteClientForm, driven
 * through the MSTSCLib ActiveX interfaces) and handles its buttons. The constructor stores the
 * owning form, reads the hang-up expiry from its settings, and then calls Init. Init creates every
 * child control, and InitUI then sizes, styles, nests and positions them. InitControlLocation lays
 * out the buttons right to left from the close button and runs again on every parent resize. A
 * one-second WinForms timer counts down the hang-up time into handupTitle; clicking the hang-up
 * switch syncs state on a worker thread and then opens a confirm or settings dialog on the UI
 * thread. The other buttons minimize, maximize or restore, close, or hide the bar, and the
 * settings button opens a resolution dialog that resizes the RDP session display.
 */
using CalneVan.Controls;
using CalneVan.Enums;
using CalneVan.Forms;
using CalneVan.Module.Base;
using CalneVan.Module;
using CalneVan.Properties;
using CalneVan.Utils.Helpers;
using CalneVan.View.Tip;
using MSTSCLib;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using static CalneVan.Controls.FormMsg;

namespace CalneVan.View.Controls
{
    public partial class PinConnectionBar : UserControl
    {
        /// <summary>
        /// leftBox and rightBox are black boxes docked to the two ends of panel. Left_Paint and
        /// Right_Paint fill a triangle in the bar colour on each, which slants the ends of the
        /// strip.
        /// </summary>
        private PictureBox leftBox;
        private PictureBox rightBox;
        /// <summary>
        /// Docked to Fill between leftBox and rightBox, this box is the container for every button,
        /// label and separator on the bar, so their Locations are in its coordinates.
        /// </summary>
        public PictureBox centerBox;
        private PictureBox settingBox;
        public PictureBox pinBox;
        private PictureBox hideBox;
        private PictureBox minBox;
        private PictureBox maxBox;
        private PictureBox closeBox;
        /// <summary>
        /// segBox and segBoxII are 1-pixel-wide white vertical separators between button groups.
        /// </summary>
        private PictureBox segBox;
        private PictureBox handupIcon;
        /// <summary>
        /// Runs on the UI thread and ticks every 1000 ms once started. Each tick removes one second
        /// from remainingMilliseconds.
        /// </summary>
        private System.Windows.Forms.Timer handupTimer;
        private Panel panel;
        private Panel handUpBox;
        /// <summary>
        /// The hosting form. Its settings object holds the hang-up flag and timestamps that this
        /// control reads and writes, so the form and the bar share that state.
        /// </summary>
        private RemoteClientForm parent;
        private Label title;
        public Label handupTitle;
        /// <summary>
        /// Holds the only resolution dialog that this bar keeps. SettingBox_Click disposes any live
        /// one before it creates the next.
        /// </summary>
        private DisplaySetting displaySetting;
        public PictureBox retract;
        public Panel accelerate;
        public PictureBox accelerateIcon;
        public Label accelerateTitle;
        public PictureBox accelerateSwitch;
        public PictureBox segBoxII;
        /// <summary>
        /// Target session resolution, filled in by Button1_Click1 and then passed to the RDP
        /// control.
        /// </summary>
        private int DesktopWidth;
        private int DesktopHeight;
        /// <summary>
        /// Log category used by every LogHelper.Exception call in this class.
        /// </summary>
        public static string Tag = "PinConnectionBar";
        /// <summary>
        /// Text of the hang-up label. In the constructor it is first set to the raw millisecond
        /// difference as a string. UpdateCountdownTitle and UpdateHandTime replace that with the
        /// hh:mm:ss form.
        /// </summary>
        public string handUpTime;
        /// <summary>
        /// The initial value is overwritten in the constructor and again in UpdateHandTime with
        /// expiry minus now.
        /// </summary>
        public long totalMilliseconds = 4346929000;
        /// <summary>
        /// Counted down by HandupTimer_Tick. The countdown ends when this reaches under one second.
        /// </summary>
        public long remainingMilliseconds;

        /// <summary>
        /// Proxies the hang-up flag stored in parent.settings rather than keeping a local copy, so
        /// changes made by the form are seen here.
        /// </summary>
        private bool IsOpenHandUp
        {
            get { return parent.settings.IsOpenHandUp; }
            set { parent.settings.IsOpenHandUp = value; }
        }

        public PinConnectionBar(RemoteClientForm form)
        {
            InitializeComponent();
            parent = form;
            // Both timestamps are treated as milliseconds. For example, HangUpExpireTs - NowTs =
            // 90000 gives a 90-second countdown.
            handUpTime = (form.settings.HangUpExpireTs - form.settings.NowTs).ToString();
            totalMilliseconds = remainingMilliseconds = form.settings.HangUpExpireTs - form.settings.NowTs;
            // Must run after parent is assigned, because InitUI reads parent.VpsDeviceType,
            // parent.config and the line list.
            Init();
            SetStyle(ControlStyles.DoubleBuffer, true); // 启用双缓冲
            // Re-runs the layout whenever the owning form is resized, because button positions
            // depend on centerBox's current width.
            parent.Resize += PinConnectionBar_Resize;
            Enabled = true;
            // With more than 60000 ms left, the hang-up flag is turned on. With a minute or less,
            // the flag keeps whatever value settings already had.
            if (totalMilliseconds > (1000 * 60))
            {
                parent.settings.IsOpenHandUp = true;
            }
        }

        private void PinConnectionBar_Resize(object? sender, EventArgs e)
        {
            InitControlLocation();
        }

        /// <summary>
        /// Every child control is created before InitUI, since InitUI sets sizes, styles and
        /// parents for all of them. Event handlers are attached only after the layout is done.
        /// </summary>
        private void Init()
        {
            leftBox = new PictureBox();
            rightBox = new PictureBox();
            centerBox = new PictureBox();
            panel = new Panel();
            title = new Label();
            handupTitle = new Label();
            minBox = new PictureBox();
            maxBox = new PictureBox();
            closeBox = new PictureBox();
            settingBox = new PictureBox();
            segBox = new PictureBox();
            segBoxII = new PictureBox();
            pinBox = new PictureBox();
            hideBox = new PictureBox();
            retract = new PictureBox();
            handupIcon = new PictureBox();
            handUpBox = new Panel();
            handupTimer = new System.Windows.Forms.Timer();
            accelerate = new Panel();
            accelerateIcon = new PictureBox();
            accelerateTitle = new Label();
            accelerateSwitch = new PictureBox();
            Controls.Add(panel);
            InitUI();
            InitEvent();
        }

        private void Panel_Paint(object sender, PaintEventArgs e)
        {
            CenterBox_Paint(sender, e);
        }

        /// <summary>
        /// 根据指定的宽、高缩放图片，并处理图片的失真问题
        /// </summary>
        /// <param name="img">原始图片</param>
        /// <param name="size">指定的宽和高</param>
        /// <returns></returns>
        public static Image ReSizeImage(Image img, Size size)
        {
            // Draws the whole source image into a new bitmap of the requested size with bicubic
            // filtering, so it stretches to fit without keeping the aspect ratio. The caller owns
            // the returned bitmap, and the source image is left as it was.
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(img, 0, 0, bitmap.Width, bitmap.Height);
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitUI()
        {
            InitControlSize();
            InitControlStyle();
            AddControls();
            // The third device type has no hang-up feature, so its box is hidden. When that type
            // also has just one line, the accelerate badge and its separator are hidden too.
            if (parent.VpsDeviceType.Equals("third"))
            {
                handUpBox.Hide();
                if (parent.settings.clientRdpConfig.linesInfo.Count == 1)
                {
                    accelerate.Hide();
                    segBoxII.Hide();
                }
            }
            // Layout runs last because every position is derived from the sizes set above.
            InitControlLocation();
        }

        /// <summary>
        /// 鼠标离开加速
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Accelerate_MouseLeave(object? sender, EventArgs e)
        {
            accelerate.BackColor = ColorTranslator.FromHtml("#7E8791");
            accelerateIcon.BackColor = ColorTranslator.FromHtml("#7E8791");
            accelerateTitle.BackColor = ColorTranslator.FromHtml("#7E8791");
        }

        /// <summary>
        /// 鼠标在加速上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Accelerate_MouseHover(object? sender, EventArgs e)
        {
            accelerate.BackColor = ColorTranslator.FromHtml("#949CA5");
            accelerateIcon.BackColor = ColorTranslator.FromHtml("#949CA5");
            accelerateTitle.BackColor = ColorTranslator.FromHtml("#949CA5");
        }

        /// <summary>
        /// 初始化控件的大小
        /// </summary>
        private void InitControlSize()
        {
            // Fixed pixel sizes, from which InitControlLocation computes all positions. Because
            // centerBox is later docked to Fill, its real width is panel width minus the two end
            // boxes: 980 - 52 - 60 = 868, not the 900 set here.
            title.Width = 400;
            title.Height = 20;
            handupTitle.Width = 72;
            handupTitle.Height = 20;
            panel.Width = 980;
            panel.Height = 52;
            leftBox.Width = 52;
            leftBox.Height = 52;
            rightBox.Width = 60;
            rightBox.Height = 52;
            centerBox.Height = 52;
            centerBox.Width = 900;
            closeBox.Height = 30;
            closeBox.Width = 30;
            maxBox.Height = 30;
            maxBox.Width = 30;
            minBox.Width = 30;
            minBox.Height = 30;
            segBox.Width = 1;
            segBox.Height = 20;
            segBoxII.Width = 1;
            segBoxII.Height = 20;
            pinBox.Height = 30;
            pinBox.Width = 30;
            settingBox.Height = 30;
            settingBox.Width = 30;
            hideBox.Width = 100;
            hideBox.Height = 8;
            retract.Width = 30;
            retract.Height = 30;
            handUpBox.Width = 120;
            handUpBox.Height = 20;
            handupIcon.Width = 32;
            handupIcon.Height = 20;
            accelerate.Width = 113;
            accelerate.Height = 32;
            accelerateIcon.Width = 20;
            accelerateIcon.Height = 20;
            accelerateTitle.Width = 50;
            accelerateTitle.Height = 22;
            accelerateSwitch.Width = 28;
            accelerateSwitch.Height = 24;
        }

        /// <summary>
        /// 初始化控件样式
        /// </summary>
        private void InitControlStyle()
        {
            // Button icons are scaled to 18x18 and then stretched back up to the 30x30 boxes by
            // StretchImage below.
            closeBox.Image = ReSizeImage(Resources.closep, new Size(18, 18));
            maxBox.Image = ReSizeImage(Resources.WindowRestore, new Size(18, 18));
            minBox.Image = ReSizeImage(Resources.min, new Size(18, 18));
            pinBox.Image = ReSizeImage(Resources.icon_fix, new Size(18, 18));
            retract.Image = ReSizeImage(Resources.retract, new Size(18, 18));
            settingBox.Image = ReSizeImage(Resources.setting, new Size(18, 18));
            // The hang-up switch starts with the closed image. It is swapped for the open image
            // further down when more than a minute of hang-up time remains.
            handupIcon.Image = ReSizeImage(Resources.switch_close, new Size(32, 24));
            accelerateIcon.Image = ReSizeImage(Resources.accelerate, new Size(20, 20));
            accelerateSwitch.Image = ReSizeImage(Resources.switch_acceleration_icon, new Size(16, 16));
            rightBox.Paint += Right_Paint;
            leftBox.Paint += Left_Paint;
            hideBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            rightBox.SizeMode = PictureBoxSizeMode.StretchImage;
            leftBox.SizeMode = PictureBoxSizeMode.StretchImage;
            closeBox.SizeMode = PictureBoxSizeMode.StretchImage;
            maxBox.SizeMode = PictureBoxSizeMode.StretchImage;
            minBox.SizeMode = PictureBoxSizeMode.StretchImage;
            pinBox.SizeMode = PictureBoxSizeMode.StretchImage;
            settingBox.SizeMode = PictureBoxSizeMode.StretchImage;
            retract.SizeMode = PictureBoxSizeMode.StretchImage;
            accelerateSwitch.SizeMode = PictureBoxSizeMode.StretchImage;
            accelerateIcon.SizeMode = PictureBoxSizeMode.StretchImage;
            title.AutoEllipsis = true;
            title.TextAlign = ContentAlignment.MiddleLeft;
            segBox.BackColor = Color.White;
            segBoxII.BackColor = Color.White;
            // Docking follows the order the controls are added in AddControls: leftBox takes the
            // left 52 px, rightBox the right 60 px, and centerBox fills what is left of panel.
            leftBox.Dock = DockStyle.Left;
            leftBox.BackColor = Color.Black;
            centerBox.Dock = DockStyle.Fill;
            rightBox.Dock = DockStyle.Right;
            rightBox.BackColor = Color.Black;
            centerBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            title.BackColor = ColorTranslator.FromHtml("#3A434F");
            title.ForeColor = Color.White;
            closeBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            minBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            maxBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            settingBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            pinBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            retract.BackColor = ColorTranslator.FromHtml("#3A434F");
            accelerateIcon.BackColor = ColorTranslator.FromHtml("#00B42A");
            accelerateTitle.BackColor = ColorTranslator.FromHtml("#00B42A");
            accelerateTitle.ForeColor = Color.White;
            accelerateTitle.TextAlign = ContentAlignment.MiddleLeft;
            accelerate.BackColor = ColorTranslator.FromHtml("#00B42A");
            accelerateSwitch.BackColor = Color.White;
            // Centres the icon vertically in handUpBox. With both heights at 20 the offset is (20
            // - 20) / 2 = 0. The title uses the icon's height for its own offset as well.
            handupIcon.Location = new Point(0, (handUpBox.Height - handupIcon.Height) / 2);
            handupTitle.TextAlign = ContentAlignment.MiddleLeft;
            handupTitle.BackColor = ColorTranslator.FromHtml("#3A434F");
            handupTitle.ForeColor = Color.White;
            handupTitle.Location = new Point(handupIcon.Width, (handUpBox.Height - handupIcon.Height) / 2);
            // The tick handler is wired here but the timer only starts when the condition below
            // holds, or later through UpdateHandUpStyle.
            handupTimer.Tick += HandupTimer_Tick;
            handupTimer.Interval = 1000;


            // Uses the same one-minute threshold as the constructor. It also starts the countdown
            // and shows the open switch image.
            if (totalMilliseconds > (1000 * 60))
            {
                IsOpenHandUp = true;
                handupTimer.Start();
                handupIcon.Image = ReSizeImage(Resources.switch_open, new Size(32, 24));
            }
            // 32 + 72 + 10 = 114 px. HandUpBox_SizeChanged is attached later in InitEvent, so this
            // resize does not move the title; InitControlLocation places it instead.
            handUpBox.Width = handupIcon.Width + handupTitle.Width + 10;
            title.Font = new Font("微软雅黑", 13.3F, FontStyle.Regular, GraphicsUnit.Pixel);
            // Reads the proxy IP from the session config. An empty or missing value is replaced
            // with a fixed placeholder text.
            string ipContent = parent.config.Value("session.tags.vpsIp", string.Empty);
            if (string.IsNullOrEmpty(ipContent))
            {
                ipContent = "未绑定代理";
            }

            title.Text = $"{parent.VpsName} - {ipContent}";
            accelerateTitle.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            handupTitle.Font = new Font("微软雅黑", 13.3F, FontStyle.Regular, GraphicsUnit.Pixel);
            handupTitle.Text = "挂机";
            accelerateTitle.Text = "加速中";
        }

        /// <summary>
        /// 每隔1秒 更新挂机时间title
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandupTimer_Tick(object? sender, EventArgs e)
        {
            // Subtracts a fixed second per tick instead of reading the clock, so the display
            // follows the timer's own pacing.
            remainingMilliseconds -= 1000;
            UpdateCountdownTitle();
        }

        /// <summary>
        /// 渲染中心区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CenterBox_Paint(object? sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            int radius = 100; // 圆角半径
            Rectangle rect = new Rectangle(0, 0, panel.Width, panel.Height);
            var graphicsPath = new System.Drawing.Drawing2D.GraphicsPath();
            graphicsPath.StartFigure();
            graphicsPath.AddArc(new Rectangle(new Point(rect.X, rect.Y), new Size(radius * 2, radius * 2)), 180, 90);//左上角圆弧   
            graphicsPath.AddArc(new Rectangle(new Point(rect.Right - radius * 2, rect.Y), new Size(radius * 2, radius * 2)), 270, 90);//右上角圆弧  
            graphicsPath.AddArc(new Rectangle(new Point(rect.Right - radius * 2, rect.Bottom - radius * 2), new Size(radius * 2, radius * 2)), 0, 90);//右下角圆弧  
            graphicsPath.AddArc(new Rectangle(new Point(rect.X, rect.Bottom - radius * 2), new Size(radius * 2, radius * 2)), 90, 90);//左下角圆弧  
            graphicsPath.CloseFigure();//闭合曲线           
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (Brush bs = new SolidBrush(ColorTranslator.FromHtml("#3A434F")))
            {
                graphics.FillPath(bs, graphicsPath);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // WS_EX_COMPOSITED，减少闪烁
                createParams.ExStyle |= 0x02000000;
                return createParams;
            }
        }

        /// <summary>
        /// 初始化控件位置
        /// </summary>
        private void InitControlLocation()
        {
            // Positions are chained right to left from the close button. With centerBox 868 wide:
            // close 838, max 808, min 778, segBox 768, hideBox 758, retract 728, pin 698, setting
            // 668, segBoxII 658, and accelerate 658 - 10 - 113 = 535. Each 30-px button sits at y
            // = (52 - 30) / 2 = 11.
            try
            {
                title.BringToFront();
                title.BorderStyle = BorderStyle.None;
                int spaceWidth = 10;
                // The hang-up box starts just after the slanted left end (x = 52). The title
                // follows it 50 px later, at 114 + 50 = 164.
                handUpBox.Location = new Point(52, (centerBox.Height - handUpBox.Height) / 2);
                title.Location = new Point(handUpBox.Width + 5 * spaceWidth, (centerBox.Height - title.Height) / 2);
                closeBox.Location = new Point(centerBox.Width - closeBox.Width, (centerBox.Height - closeBox.Height) / 2);
                maxBox.Location = new Point(closeBox.Location.X - closeBox.Width, (centerBox.Height - maxBox.Height) / 2);
                minBox.Location = new Point(maxBox.Location.X - minBox.Width, (centerBox.Height - minBox.Height) / 2);
                segBox.Location = new Point(minBox.Location.X - spaceWidth, (centerBox.Height - segBox.Height) / 2);
                hideBox.Location = new Point(segBox.Location.X - spaceWidth, 0);
                retract.Location = new Point(hideBox.Location.X - retract.Width, (centerBox.Height - retract.Height) / 2);
                pinBox.Location = new Point(retract.Location.X - pinBox.Width, (centerBox.Height - pinBox.Height) / 2);
                settingBox.Location = new Point(pinBox.Location.X - settingBox.Width, (centerBox.Height - settingBox.Height) / 2);
                segBoxII.Location = new Point(settingBox.Location.X - spaceWidth, (centerBox.Height - segBoxII.Height) / 2);
                accelerate.Location = new Point(segBoxII.Location.X - spaceWidth - accelerate.Width, (centerBox.Height - accelerate.Height) / 2);
                // These coordinates are inside the accelerate panel: icon at x = 5, title at 5 +
                // 20 = 25, switch at 113 - 28 - 7 = 78.
                accelerateIcon.Location = new Point(5, (accelerate.Height - accelerateIcon.Height) / 2);
                accelerateTitle.Location = new Point(accelerateIcon.Width + accelerateIcon.Location.X, (accelerate.Height - accelerateTitle.Height) / 2);
                accelerateSwitch.Location = new Point(accelerate.Width - accelerateSwitch.Width - 7, (accelerate.Height - accelerateSwitch.Height) / 2);
                // With one line or none, AddControls leaves out the switch, so the badge shrinks
                // to end at its title: 25 + 50 = 75 wide. It is then re-anchored left of segBoxII,
                // at 658 - 10 - 75 = 573.
                if (parent.clientRdpConfig.linesInfo.Count <= 1)
                {
                    accelerate.Width = accelerateTitle.Width + accelerateTitle.Location.X;
                    accelerate.Location = new Point(segBoxII.Location.X - spaceWidth - accelerate.Width, (centerBox.Height - accelerate.Height) / 2);
                    accelerateIcon.Location = new Point(5, (accelerate.Height - accelerateIcon.Height) / 2);
                    accelerateTitle.Location = new Point(accelerateIcon.Width + accelerateIcon.Location.X, (accelerate.Height - accelerateTitle.Height) / 2);
                }
                // For the third device type the hang-up box is hidden, so the title moves left to
                // the right edge of leftBox. leftBox is docked at x = 0 in panel, so the title
                // lands at x = 52.
                if (parent.VpsDeviceType.Equals("third"))
                {
                    title.Location = new Point(leftBox.Location.X + leftBox.Width, (centerBox.Height - title.Height) / 2);
                }
            }
            catch (Exception err)
            {
                // Any layout error is logged and the rest of the layout for that pass is skipped,
                // leaving earlier positions in place.
                LogHelper.Exception(Tag, "PinConnectionBar_Resize", err.Message);
            }
        }

        /// <summary>
        /// 添加控件
        /// </summary>
        private void AddControls()
        {
            panel.Controls.Add(leftBox);
            panel.Controls.Add(centerBox);
            accelerate.Controls.Add(accelerateIcon);
            accelerate.Controls.Add(accelerateTitle);
            // The line-switch button is only added when there is more than one line to choose
            // from, so its click handler can only fire in that case.
            if (parent.clientRdpConfig.linesInfo.Count > 1)
            {
                accelerate.Controls.Add(accelerateSwitch);
            }
            panel.Controls.Add(rightBox);
            handUpBox.Controls.Add(handupIcon);
            handUpBox.Controls.Add(handupTitle);
            centerBox.Controls.Add(handUpBox);
            centerBox.Controls.Add(title);
            centerBox.Controls.Add(maxBox);
            centerBox.Controls.Add(closeBox);
            centerBox.Controls.Add(minBox);
            centerBox.Controls.Add(segBox);
            centerBox.Controls.Add(pinBox);
            centerBox.Controls.Add(settingBox);
            centerBox.Controls.Add(retract);
            centerBox.Controls.Add(segBoxII);
            centerBox.Controls.Add(accelerate);
        }

        /// <summary>
        /// 绑定事件
        /// </summary>
        private void InitEvent()
        {
            settingBox.Click += SettingBox_Click;
            minBox.Click += MinBox_Click;
            maxBox.Click += MaxBox_Click;
            closeBox.Click += CloseBox_Click;
            retract.Click += Retract_Click;
            settingBox.MouseHover += SettingBox_MouseHover;
            settingBox.MouseLeave += SettingBox_MouseLeave;
            pinBox.MouseHover += PinBox_MouseHover;
            pinBox.MouseLeave += PinBox_MouseLeave;
            retract.MouseLeave += Retract_MouseLeave;
            retract.MouseHover += Retract_MouseHover;
            closeBox.MouseHover += CloseBox_MouseHover;
            closeBox.MouseLeave += CloseBox_MouseLeave;
            maxBox.MouseLeave += MaxBox_MouseLeave;
            maxBox.MouseHover += MaxBox_MouseHover;
            minBox.MouseLeave += MinBox_MouseLeave;
            minBox.MouseHover += MinBox_MouseHover;
            handupIcon.Click += HandupIcon_Click;
            // Keeps the title beside the hang-up box whenever that box's width changes, for
            // example after UpdateHandUpStyle.
            this.handUpBox.SizeChanged += HandUpBox_SizeChanged;
            accelerateSwitch.Click += AccelerateSwitch_Click;
        }

        /// <summary>
        /// 点击加速切换按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AccelerateSwitch_Click(object? sender, EventArgs e)
        {
            try
            {
                // Allows only one line-switch dialog at a time, found by its control name. If one
                // exists, it is brought forward instead of creating another.
                if (parent.Controls.ContainsKey("switchLines"))
                {
                    var dialog = parent.Controls.OfType<SwitchLines>().First();
                    dialog.Focus();
                    dialog.BringToFront();
                    return;
                }

                // The new dialog gets the VPS id and the available lines, and is centred over the
                // owning form.
                SwitchLines form = new SwitchLines(parent.VpsId, parent.clientRdpConfig.linesInfo);
                form.Name = "switchLines";
                parent.Controls.Add(form);
                form.BringToFront();
                form.Location = new Point((parent.Width - form.Width) / 2, (parent.Height - form.Height) / 2);
                form.Show();
                form.button1.Focus();
            }
            catch (Exception err)
            {
                LogHelper.Exception(Tag, "AccelerateSwitch_Click", err.Message);
            }
        }

        /// <summary>
        /// 更新挂机的title
        /// </summary>
        private void UpdateCountdownTitle()
        {
            // 将毫秒数转换为 TimeSpan ，转换为 00:00:00 格式
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(remainingMilliseconds);
            // Shows total hours instead of wrapping at 24. For example, 90,061,000 ms is 1 day, 1
            // h, 1 min and 1 s, which gives 1 * 24 + 1 = 25 and the text 25:01:01.
            int days = timeSpan.Hours;
            if (timeSpan.Days > 0)
            {
                days = timeSpan.Days * 24 + timeSpan.Hours;
            }
            handUpTime = $"{days:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";

            // Milliseconds are ignored, so any remainder under one second, and any negative value,
            // counts as expired. For example, 500 ms left ends the countdown.
            if (timeSpan.Seconds <= 0 && timeSpan.Minutes <= 0 && timeSpan.Hours <= 0 && timeSpan.Days <= 0)
            {
                // On expiry the flag is cleared, the switch shows closed, the timer stops, a
                // warning pops up, and the VPS module is sent "1". The stored minutes are reset as
                // well.
                IsOpenHandUp = false;
                handupIcon.Image = ReSizeImage(Resources.switch_close, new Size(32, 24));
                handupTimer.Stop();
                PopWaring("警告", "挂机状态结束并关闭挂机开关。", "pictureBox1.Image");
                NativeModuleManager.GetModule<VpsManagerModule>().SetHandUpTime(parent.VpsId, "1");
                parent.settings.HangUpMinutes = 0;
                parent.settings.IsOpenHandUp = false;
                handupTitle.Text = "挂机";
            }
            else
            {
                // Refresh repaints the label at once instead of waiting for the next paint cycle.
                handupTitle.Text = handUpTime;
                handupTitle.Refresh();
            }
        }

        /// <summary>
        /// 挂机面板大小改变，重新渲染位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandUpBox_SizeChanged(object? sender, EventArgs e)
        {
            // Places the title 30 px right of the hang-up box, vertically centred in the bar.
            title.Location = new Point(handUpBox.Width + 30, (centerBox.Height - title.Height) / 2);
        }

        /// <summary>
        /// 弹出警报窗
        /// </summary>
        public void PopWaring(string title, string content, string icon)
        {
            try
            {
                // Only one warning popup is kept. An existing one with the same name is removed
                // from the form before the new one is added.
                if (parent.Controls.ContainsKey("handUpWaring"))
                {
                    parent.Controls.RemoveByKey("handUpWaring");
                }
                WaringForm form = new WaringForm();
                form.Name = "handUpWaring";
                parent.Controls.Add(form);
                // Reparents the warning window to the form's native handle, then starts its timer,
                // shows it and fills in its texts.
                SysApiHelpers.SetParent(form.Handle, parent.Handle);
                form.StartTimer();
                form.Visible = true;
                form.Init(title, content, icon);
                // Pinned near the top-right corner: 50 px in from the right edge and 10 px down.
                form.Location = new Point(parent.Width - form.Width - 50, 10);
                form.BringToFront();
            }
            catch (Exception e)
            {
                LogHelper.Exception(Tag, "PopWaring", e.Message);
            }
        }

        public void PopWaringForm(string title, string content, string icon)
        {
            // When called off the UI thread, the popup is posted to the form with BeginInvoke. The
            // method then returns before the popup exists.
            if (InvokeRequired)
            {
                parent.BeginInvoke(new Action(() =>
                {
                    PopWaring(title, content, icon);

                }));
            }
            else
            {
                PopWaring(title, content, icon);
            }
        }

        /// <summary>
        /// 弹出对话框
        /// </summary>
        /// <param name="formMsgStruct"></param>
        /// <param name="close"></param>
        /// <param name="confirm"></param>
        public FormMsg PopMsg(FormMsgStruct formMsgStruct, Action close, Action confirm)
        {
            // Packs the message fields into a JObject for FormMsg. The logo name is fixed and the
            // position enum is passed as its name.
            var para = new JObject();
            para.Add("title", formMsgStruct.Title);
            para.Add("content", formMsgStruct.Content);
            para.Add("logo", "warn.png");
            para.Add("rightbtn", formMsgStruct.RightBtn);
            para.Add("leftbtn", formMsgStruct.LeftBtn);
            para.Add("position", formMsgStruct.Position.ToString());
            FormMsg formMsg = null;
            // Invoke blocks the calling thread until the UI thread has built and added the dialog,
            // so formMsg is assigned when it is returned. The control name falls back to FormMsg
            // when none is given.
            parent.Invoke(new Action(() =>
            {
                formMsg = new FormMsg(para, parent, close, confirm, null, false);
                formMsg.Name = formMsgStruct.Name ?? "FormMsg";
                formMsg.Location = new Point((parent.Width - formMsg.Width) / 2, (parent.Height - formMsg.Height) / 2);
                parent.Controls.Add(formMsg);
            }));
            return formMsg;
        }

        /// <summary>
        /// 点击挂机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandupIcon_Click(object? sender, EventArgs e)
        {
            // The work runs on a thread-pool task that is not awaited, so the click handler
            // returns at once. Every UI change inside goes through PopWaringForm or PopHangUpForm,
            // which marshal to the UI thread.
            var task = Task.Run(() =>
            {
                // The status is captured before SyncHandupTime, so a change brought in by the sync
                // can be detected by comparing against it.
                var oldStatus = parent.settings.IsOpenHandUp;
                bool isContinue = true;
                NativeModuleManager.GetModule<VpsManagerModule>().SyncHandupTime(parent.VpsId);
                if (!oldStatus)
                {
                    // Only when hang-up was off: the registered callback checks whether the sync
                    // turned it on. If so, it waits 2 s, tells the user the state was synced, and
                    // stops the flow when the device is being used elsewhere.
                    var syncTask = TaskHelpers.AddEvent("SyncHandupTime", () =>
                           {
                               if (oldStatus != IsOpenHandUp)
                               {
                                   Thread.Sleep(2000);
                                   PopWaringForm("挂机设置", "已为您同步挂机状态", "pictureBox1.Image");
                                   if (parent.devicesInfos.isUsingByOther)
                                   {
                                       isContinue = false;
                                       return;
                                   }
                               }
                           });

                    // The wait is capped at 3000 ms, so the flow goes on even if the callback has
                    // not finished. isContinue is only read after this point.
                    syncTask.Wait(3000);
                }

                if (!isContinue)
                {
                    return;
                }

                // The lock is static, so it is shared by every bar in the process. It guards the
                // check for an already open hang-up dialog, found by either of two control names.
                lock (lockHangUpTime)
                {
                    if (parent.Controls.ContainsKey("HangupSetting") || parent.Controls.ContainsKey("HandUpForm"))
                    {
                        return;
                    }

                    PopHangUpForm();
                }

            });
        }

        /// <summary>
        /// 弹窗挂机选择配置框
        /// </summary>
        private void PopHangUpForm()
        {
            // Everything runs inside BeginInvoke on the form's UI thread. When hang-up is on, the
            // user is asked to end it; otherwise the form's hang-up settings dialog is shown.
            Image image = null;
            parent.BeginInvoke(new Action(() =>
            {
                if (parent.settings.IsOpenHandUp)
                {
                    var msgStruct = new FormMsgStruct()
                    {
                        Position = Position.center,
                        Title = "关闭挂机",
                        Content = "是否确认结束当前挂机状态？",
                        RightBtn = "是",
                        LeftBtn = "否",
                        Name = "HandUpForm"
                    };

                    // If the end-hang-up confirm is already open, it is focused instead of being
                    // opened a second time.
                    if (parent.Controls.ContainsKey(msgStruct.Name))
                    {
                        parent.Controls.Find(msgStruct.Name, false).First().Focus();
                        return;
                    }

                    // 弹窗关闭挂机
                    PopMsg(msgStruct, () =>
                    {
                        parent.Controls.RemoveByKey(msgStruct.Name);
                    }, () =>
                    {
                        // Confirming clears the flag, timer, timestamps and minutes. handUpTime is
                        // set to the plain label text so UpdateHandUpStyle shows it, and the timer
                        // stays stopped through stoptimer = true. The VPS module is then sent "1".
                        parent.settings.IsOpenHandUp = false;
                        handupTimer?.Stop();
                        handUpTime = "挂机";
                        parent.settings.HangUpExpireTs = 0;
                        parent.settings.NowTs = 0;
                        parent.settings.HangUpMinutes = 0;
                        image = ReSizeImage(Resources.switch_close, new Size(32, 24));

                        UpdateHandUpStyle(image, null, true);
                        NativeModuleManager.GetModule<VpsManagerModule>().SetHandUpTime(parent.VpsId, "1");
                    });
                }
                else
                {
                    image = ReSizeImage(Resources.switch_open, new Size(32, 24));
                    // 弹窗打开挂机配置
                    parent.PopHandUpSetting((val) =>
                    {
                        // 选择是，关闭远程
                        parent.PopMsg("挂机设置", "执行挂机后是否要关闭当前远程窗口", () =>
                        {
                            // IsClosing is set before Close so the form can tell this close apart
                            // from a user close.
                            parent.IsClosing = true;
                            parent.Close();
                        }, () =>
                        {
                            // 选择否，保持挂机
                            Show();
                            // Choosing no keeps the window open: the bar is shown again and the
                            // question dialog is removed by its default name.
                            parent.IsClosing = false;
                            parent.Controls.RemoveByKey("FormMsg");
                        });
                        // Sends the value chosen in the hang-up settings dialog to the VPS module.
                        NativeModuleManager.GetModule<VpsManagerModule>().SetHandUpTime(parent.VpsId, val);
                    }
                    , () =>
                    {
                        // 重试挂机
                        if (parent.settings.HangUpMinutes > 1)
                        {
                            // This second callback sends "1" only when more than one hang-up
                            // minute is stored.
                            NativeModuleManager.GetModule<VpsManagerModule>().SetHandUpTime(parent.VpsId, "1");
                        }
                    });
                }
            }));

        }

        /// <summary>
        /// 变更挂机样式
        /// </summary>
        /// <param name="image">切换的图片</param>
        /// <param name="txt">切换的文案</param>
        public void UpdateHandUpStyle(Image image, string? txt = null, bool stoptimer = false)
        {
            // Sets the icon, then the label from handUpTime, then resizes the box, which fires
            // HandUpBox_SizeChanged when the width differs. A non-null txt overrides the label.
            // stoptimer stops the countdown and returns; otherwise the timer is started if it is
            // idle.
            handupIcon.Image = image;
            handupTitle.Text = handUpTime;
            handUpBox.Width = handupIcon.Width + handupTitle.Width + 10;
            if (txt != null)
            {
                handupTitle.Text = txt;
            }
            if (stoptimer)
            {
                handupTimer.Stop();
                return;
            }
            if (!handupTimer.Enabled)
            {
                handupTimer.Start();
            }
        }

        public void UpdateHandTime()
        {
            // Recomputes from the current settings and resets both total and remaining time, so
            // the next tick counts down from the new value. The label itself is not updated here;
            // it picks up handUpTime through UpdateHandUpStyle or the next tick.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(parent.settings.HangUpExpireTs - parent.settings.NowTs);
            int days = timeSpan.Hours;
            if (timeSpan.Days > 0)
            {
                days = timeSpan.Days * 24 + timeSpan.Hours; // 调整小时数
            }

            handUpTime = (parent.settings.HangUpExpireTs - parent.settings.NowTs).ToString();
            handUpTime = $"{days:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
            totalMilliseconds = remainingMilliseconds = parent.settings.HangUpExpireTs - parent.settings.NowTs;
        }

        /// <summary>
        /// 鼠标在最小化按钮上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBox_MouseHover(object? sender, EventArgs e)
        {
            // The hover handlers for min, max, close, retract, pin and settings all switch to a
            // lighter grey. Each leave handler restores the bar colour #3A434F.
            minBox.BackColor = ColorTranslator.FromHtml("#616972");
        }

        /// <summary>
        /// 鼠标离开最小化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBox_MouseLeave(object? sender, EventArgs e)
        {
            minBox.BackColor = ColorTranslator.FromHtml("#3A434F");
        }

        /// <summary>
        /// 鼠标在最大化按钮上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxBox_MouseHover(object? sender, EventArgs e)
        {
            maxBox.BackColor = ColorTranslator.FromHtml("#616972");
        }

        /// <summary>
        /// 鼠标离开最大化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxBox_MouseLeave(object? sender, EventArgs e)
        {
            maxBox.BackColor = ColorTranslator.FromHtml("#3A434F");

        }

        /// <summary>
        /// 鼠标离开关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBox_MouseLeave(object? sender, EventArgs e)
        {
            closeBox.BackColor = ColorTranslator.FromHtml("#3A434F");
        }

        /// <summary>
        /// 鼠标在关闭按钮上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBox_MouseHover(object? sender, EventArgs e)
        {
            closeBox.BackColor = ColorTranslator.FromHtml("#616972");
        }

        /// <summary>
        /// 鼠标在收缩按钮上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Retract_MouseHover(object? sender, EventArgs e)
        {
            retract.BackColor = ColorTranslator.FromHtml("#616972");
        }

        /// <summary>
        /// 鼠标离开收缩按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Retract_MouseLeave(object? sender, EventArgs e)
        {
            retract.BackColor = ColorTranslator.FromHtml("#3A434F");
        }

        /// <summary>
        /// 鼠标离开固定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinBox_MouseLeave(object? sender, EventArgs e)
        {
            pinBox.BackColor = ColorTranslator.FromHtml("#3A434F");
        }

        /// <summary>
        /// 鼠标在固定按钮上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PinBox_MouseHover(object? sender, EventArgs e)
        {
            pinBox.BackColor = ColorTranslator.FromHtml("#616972");
        }

        /// <summary>
        /// 鼠标离开设置按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBox_MouseLeave(object? sender, EventArgs e)
        {
            settingBox.BackColor = ColorTranslator.FromHtml("#3A434F");
        }

        /// <summary>
        /// 鼠标在设置按钮上
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBox_MouseHover(object? sender, EventArgs e)
        {
            settingBox.BackColor = ColorTranslator.FromHtml("#616972");
        }

        /// <summary>
        /// 点击收缩按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Retract_Click(object? sender, EventArgs e)
        {
            // Parent is the WinForms container holding this bar, not the parent form field. The
            // container is hidden together with the bar, while both stay enabled.
            Parent.Visible = false;
            Visible = false;
            Enabled = true;
            this.Refresh();
            Parent.Refresh();
            Parent.Enabled = true;
        }

        /// <summary>
        /// 点击关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBox_Click(object? sender, EventArgs e)
        {
            parent.Close();
        }

        /// <summary>
        /// 点击最大化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxBox_Click(object? sender, EventArgs e)
        {
            // Restoring also reapplies the form's Max size as its MaximumSize and clears its
            // FullScreen flag. Maximizing only changes WindowState.
            if (parent.WindowState == FormWindowState.Maximized)
            {
                parent.WindowState = FormWindowState.Normal;
                parent.MaximumSize = parent.Max;
                parent.FullScreen = false;
            }
            else
            {
                parent.WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// 点击最小化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinBox_Click(object? sender, EventArgs e)
        {
            // The hover colour is reset and repainted before minimizing, so the button is not left
            // highlighted when the window comes back.
            minBox.BackColor = ColorTranslator.FromHtml("#3A434F");
            Refresh();
            parent.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// 点击设置按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingBox_Click(object? sender, EventArgs e)
        {
            try
            {
                // A live dialog from an earlier click is removed and disposed first, so only one
                // resolution dialog exists at a time.
                if (displaySetting != null && displaySetting.Created)
                {
                    parent.Controls.Remove(displaySetting);
                    displaySetting.Dispose();
                }

                displaySetting = new DisplaySetting();
                parent.Controls.Add(displaySetting);
                displaySetting.Show();
                displaySetting.Location = new Point((parent.Width - displaySetting.Width) / 2, (parent.Height - displaySetting.Height) / 2);
                displaySetting.BackColor = Color.White;
                // Handlers are attached to the new dialog instance only, so a reopened dialog
                // never gets duplicate subscriptions.
                displaySetting.pictureBox.Click += PictureBox_Click;
                displaySetting.BringToFront();
                displaySetting.button1.Click += Button1_Click1;
                displaySetting.button2.Click += Button2_Click1;
                displaySetting.Focus();
            }
            catch (Exception err)
            {
                LogHelper.Exception(Tag, "SettingBox_Click", err.Message);
            }
        }

        /// <summary>
        /// 设置页面点击取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button2_Click1(object? sender, EventArgs e)
        {
            try
            {
                // Cancel disposes the dialog, which also detaches it from the form. If that
                // throws, the fallback just removes it from the form.
                displaySetting.Dispose();
                displaySetting = null;
            }
            catch (Exception)
            {
                parent.Controls.Remove(displaySetting);
            }
        }

        /// <summary>
        /// 设置页面点击应用按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button1_Click1(object? sender, EventArgs e)
        {
            try
            {
                // The selected item is either the original-size entry or a width in pixels. For
                // example, choosing 1280 on a 1920x1080 screen gives scale 1280 / 1920 ≈ 0.667, so
                // the height is 720 and 1280,720 is stored.
                var selectItem = displaySetting.comboBox1.SelectedItem;
                Rectangle screenRect = RemoteClientForm.GetMaxScreenRect();
                DesktopHeight = screenRect.Height;
                DesktopWidth = screenRect.Width;
                if (selectItem.ToString() != "原始")
                {
                    double scale = Convert.ToInt32(selectItem.ToString()) * 1.00 / screenRect.Width;
                    DesktopWidth = Convert.ToInt32(selectItem.ToString());
                    DesktopHeight = (int)(scale * screenRect.Height);
                    LocalStorageModel.SetLocalStorage("resolution_ratio", string.Format("{0},{1}", DesktopWidth, DesktopHeight), true);
                }
                else
                {
                    // The original-size choice clears the stored resolution and keeps the full
                    // screen rectangle as the target.
                    LocalStorageModel.SetLocalStorage("resolution_ratio", "", true);
                }
                // On Windows 7 the major version is 6, so only later systems reporting a higher
                // major number resize the live session through IMsRdpClient9. It is given the same
                // size for desktop and physical dimensions, orientation 0 and 100% scale. Older
                // systems get a tip popup instead.
                if (GetCurrentSysVersion() > 7)
                {
                    ((IMsRdpClient9)parent.GetOcx()).UpdateSessionDisplaySettings((uint)DesktopWidth, (uint)DesktopHeight, (uint)DesktopWidth, (uint)DesktopHeight, 0, 100, 100);
                    displaySetting?.Dispose();
                }
                else
                {
                    displaySetting?.Dispose();
                    var popup = new TipForm(parent);
                    parent.Controls.Add(popup);
                    popup.Location = new Point((parent.Width - popup.Width) / 2, (parent.Height - popup.Height) / 2);
                    popup.Show();
                    popup.BringToFront();
                }
            }
            catch (Exception err)
            {
                // On any failure the dialog is detached from the form and the error is logged.
                parent.Controls.Remove(displaySetting);
                LogHelper.Exception(Tag, "ChangeResolutionRatio", err.Message);
            }
        }

        /// <summary>
        /// 设置页面点击渐变色区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PictureBox_Click(object? sender, EventArgs e)
        {
            try
            {
                // Clicking the dialog's picture area closes it, in the same way as cancel.
                parent.Controls.Remove(displaySetting);
                displaySetting?.Dispose();
                displaySetting = null;
            }
            catch (Exception err)
            {
                parent.Controls.Remove(displaySetting);
                LogHelper.Exception(Tag, "PictureBox_Click", err.Message);
            }
        }

        /// <summary>
        /// 渲染左边区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Left_Paint(object? sender, PaintEventArgs e)
        {
            // Fills the triangle (0,0), (w,0), (w,h) in the bar colour. This leaves the lower-left
            // half black, giving a 45° slant on the 52x52 box.
            Graphics g = e.Graphics;
            PointF[] points = new PointF[3];// 用于存储三角形三个顶点的数组
            points[0] = new PointF(0, 0);
            points[1] = new PointF(leftBox.Width, 0);
            points[2] = new PointF(leftBox.Width, leftBox.Height);
            SolidBrush myBrush = new SolidBrush(ColorTranslator.FromHtml("#3A434F"));
            g.FillPolygon(myBrush, points);
            myBrush.Dispose();

        }

        /// <summary>
        /// 渲染右边区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Right_Paint(object? sender, PaintEventArgs e)
        {
            // The triangle (0,0), (52,0), (0,52) uses a height as its x extent, so it covers 52 of
            // rightBox's 60 px width. Everything else in that box stays black.
            Graphics g = e.Graphics;
            PointF[] points = new PointF[3];// 用于存储三角形三个顶点的数组
            points[0] = new PointF(0, 0);
            points[1] = new PointF(rightBox.Height, 0);
            points[2] = new PointF(0, leftBox.Height);
            SolidBrush myBrush = new SolidBrush(ColorTranslator.FromHtml("#3A434F"));
            g.FillPolygon(myBrush, points);
            myBrush.Dispose();
        }

        /// <summary>
        /// 获取win版本
        /// </summary>
        /// <returns></returns>
        public int GetCurrentSysVersion()
        {
            // Returns only the major number of the OS version that .NET reports.
            return Environment.OSVersion.Version.Major;
        }

        /// <summary>
        /// One lock object for all instances, used by HandupIcon_Click.
        /// </summary>
        private static object lockHangUpTime = new object();

        /// <summary>
        /// Stops the countdown, disposes the hang-up box and then this control. After this call the
        /// bar cannot be used again.
        /// </summary>
        public void CleanUp()
        {
            handupTimer?.Stop();
            handUpBox?.Dispose();
            handUpBox = null;
            Dispose();
        }
    }
}
