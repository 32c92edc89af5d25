/*
 * A borderless form that hosts a PinConnectionBar and is clipped to a trapezoid. A 5-second timer
 * hides the form and bar. Moving the mouse over the bar's centre area stops the timer, and leaving
 * that area restarts it unless the bar is pinned. The pin box toggles pinning and swaps its icon.
 * hideBox is a small strip, not added to this form here, whose click or mouse move shows the form
 * again. CleanUp stops and disposes the timer before disposing the form.
 */
using CalneVan.Forms;
using CalneVan.Properties;
using CalneVan.Utils.Helpers;
using CalneVan.View.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalneVan.View.Forms
{
    public class PinConnectionForm : Form
    {


        #region 自定义属性

        public PinConnectionBar pinConnectionBar;


        private RemoteClientForm parent;

        private bool pin;

        private IContainer components;

        private PictureBox pictureBox1;

        public PictureBox hideBox;

        public Timer timer;
        #endregion

        public PinConnectionForm(RemoteClientForm form)
        {
            InitializeComponent();
            pinConnectionBar = new PinConnectionBar(form);
            this.Controls.Add(pinConnectionBar);
            pinConnectionBar.Show();

            // 972x52 matches the form size set below and the outer edges of the trapezoid region.
            pinConnectionBar.Height = 52;
            pinConnectionBar.Width = 972;

            this.parent = form;

            this.hideBox = new PictureBox();
            this.timer = new Timer();

            this.timer.Interval = 5000;

            // 定时隐藏顶部条
            this.timer.Tick += Timer_Tick;


            this.timer.Start();

            hideBox.Width = 100;
            hideBox.Height = 8;
            // win7系统切换到其他窗口就会导致顶部条隐藏
            if (Environment.OSVersion.Version < new Version(6, 2))
            {
                // Versions from 6.2 up keep an 8-pixel strip; anything below gets 10.
                hideBox.Height = 10;
            }
            hideBox.BackColor = Color.FromArgb(58, 67, 79);
            hideBox.MouseClick += HideBox_MouseClick;
            // MouseMove shares the click handler, so just hovering over the strip reveals the bar.
            hideBox.MouseMove += HideBox_MouseClick;

            pinConnectionBar.centerBox.MouseMove += CenterBox_MouseMove;

            pinConnectionBar.centerBox.MouseLeave += CenterBox_MouseLeave;

            pinConnectionBar.pinBox.Click += PinBox_Click;

            this.Width = pinConnectionBar.Width;
            this.Height = pinConnectionBar.Height;
            // With equal widths this yields x = 0.
            pinConnectionBar.Location = new Point((this.Width - pinConnectionBar.Width) / 2, 0);

            GraphicsPath path = new GraphicsPath();

            //顶部972，底部868
            int cutWidth = 104 / 2;
            // With cutWidth 52 the corners are (0,0), (972,0), (920,52) and (52,52). Pixels
            // outside the region are neither drawn nor receive mouse input.
            Point point1 = new Point(0, 0);
            Point point2 = new Point(972, 0);
            Point point3 = new Point(cutWidth, 52);
            Point point4 = new Point(cutWidth + 868, 52);

            path.AddLine(point1, point2);
            path.AddLine(point2, point4);
            path.AddLine(point4, point3);
            path.AddLine(point3, point1);

            Region region = new Region(path);

            this.Region = region;
        }

        public int GetCurrentSysVersion()
        {

            // Only the major part is returned, so 6.1 and 6.2 both give 6, unlike the full
            // comparison in the constructor.
            return Environment.OSVersion.Version.Major;
        }

        private void PinBox_Click(object sender, EventArgs e)
        {
            // Pinned stops the hide timer so the bar stays; unpinned restarts the 5-second
            // countdown.
            pin = !pin;
            if (pin)
            {
                this.pinConnectionBar.pinBox.Image = PinConnectionBar.ReSizeImage(Resources.icon_fix_active, new System.Drawing.Size(18, 18));

                this.timer.Stop();
            }
            else
            {
                this.pinConnectionBar.pinBox.Image = PinConnectionBar.ReSizeImage(Resources.icon_fix, new System.Drawing.Size(18, 18));
                this.timer.Start();
            }
        }

        private void CenterBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Any movement over the centre area stops the countdown, so the bar cannot hide while
            // in use.
            this.timer.Stop();
        }
        private void CenterBox_MouseLeave(object sender, EventArgs e)
        {
            if (!pin)
            {
                this.timer.Start();
            }
        }

        public void HideBox_MouseLeave(object sender, EventArgs e)
        {
            // Restarts the hide countdown unless pinned.
            if (!pin)
            {
                this.timer.Start();
            }
        }

        public void HideBox_MouseClick(object sender, MouseEventArgs e)
        {
            // Stopping the timer keeps the revealed bar up until a leave handler restarts it.
            timer.Stop();
            this.pinConnectionBar.Enabled = true;
            this.pinConnectionBar.Visible = true;
            this.Visible = true;
            this.pinConnectionBar.BringToFront();
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer is not stopped here, so it keeps ticking every 5 seconds and re-hides an
            // already hidden form until something stops it.
            this.Enabled = true;
            this.pinConnectionBar.Enabled = true;
            this.pinConnectionBar.Visible = false;
            this.Visible = false;
            this.Refresh();
        }

        public void CleanUp()
        {
            // The null-conditional calls let CleanUp run a second time without failing on the
            // timer.
            this.timer?.Stop();
            this.timer?.Dispose();
            this.timer = null;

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
            this.SuspendLayout();
            // 
            // PinConnectionForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(375, 157);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "PinConnectionForm";
            this.Text = "PinConnectionForm";
            this.ResumeLayout(false);
        }
    }
}
