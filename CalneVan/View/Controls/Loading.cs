/*
 * A UserControl that shows a single resource image. On Load it docks to fill its parent, and Init
 * centres the picture within the control's current size, so Init should run once the control has
 * its final size.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalneVan.View.Controls
{
    public class Loading : UserControl
    {
        private IContainer components;

        private PictureBox pictureBox1;

        public Loading()
        {
            InitializeComponent();
        }
        public void Init()
        {
            // Anchor is None, so after this centring the picture keeps its relative position when
            // the control is resized.
            this.pictureBox1.Left = (this.Width - this.pictureBox1.Width) / 2;
            this.pictureBox1.Top = (this.Height - this.pictureBox1.Height) / 2;
            this.pictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
        }

        private void Loading_Load(object sender, EventArgs e)
        {
            this.Dock = DockStyle.Fill;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Loading));
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = AnchorStyles.None;
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(191, 113);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(167, 129);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // Loading
            // 
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.pictureBox1);
            this.Name = "Loading";
            this.Size = new Size(618, 374);
            this.Load += new EventHandler(this.Loading_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.ResumeLayout(false);
        }
    }
}
