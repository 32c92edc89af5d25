/*
 * Lays a semi-transparent, always-on-top, borderless window over a RemoteClientForm and fills it
 * with a tiled image of that form's watermarkContent text, drawn at an angle. The constructor
 * subscribes to the client form's SizeChanged, so the overlay keeps the same width and stays 30
 * pixels shorter. On Load the window is placed 30 pixels below the client form's top edge and
 * sized the same way. CreateImage then builds the tile once, and it becomes the PictureBox
 * background.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using CalneVan.Utils.Helpers;

namespace CalneVan.Forms;

public class WaterMarkWin : Form
{
    /// <summary>
    /// The client form this overlay follows; its size, location and watermark text are read from
    /// it.
    /// </summary>
    private RemoteClientForm _sc;
    private System.ComponentModel.IContainer components;
    private PictureBox pictureBox1;

    public WaterMarkWin(RemoteClientForm sc)
    {
        _sc = sc;
        // InitializeComponent sets BackColor to Gainsboro; the constructor runs after it, so the
        // Lime values below win.
        InitializeComponent();
        ShowInTaskbar = false;
        ControlBox = false;
        _sc.SizeChanged += _sc_SizeChanged;
        // Lime is both the transparency key and the back colour (the PictureBox's too), so every
        // uncovered pixel is see-through and only the gray text shows, further faded by the 0.2
        // Opacity.
        TransparencyKey = Color.Lime;
        BackColor = Color.Lime;
        TopMost = true;
    }

    private void _sc_SizeChanged(object? sender, System.EventArgs e)
    {
        // Only the size follows the client form here; the location is set once, in
        // WaterMarkWin_Load.
        Size = new(_sc.Width, _sc.Height - 30);
    }

    /// <summary>
    /// 水印主窗体
    /// 围绕主窗体铺满渲染文字
    /// 使文本循环填充主窗体大小
    /// </summary>
    private void CreateWatermark()
    {
        pictureBox1.Controls.Clear();
        // 将图片铺满
        pictureBox1.BackgroundImageLayout = ImageLayout.Tile;
        string text = _sc.watermarkContent;
        Image image = CreateImage(text, 11);
        pictureBox1.BackgroundImage = image;
        // 手动清理内存
        GC.Collect();
    }

    /// <summary>
    /// 创建文字图片
    /// </summary>
    /// <param name="text"></param>
    /// <param name="fontSize"></param>
    /// <returns></returns>
    public Image CreateImage(string text, int fontSize = 12)
    {
        // 根据不同的视图分辨率设置字号
        int screenWidth = Screen.PrimaryScreen.WorkingArea.Width;
        // 默认图片宽高
        var width = 320; var height = 200;
        // The tile size depends on the primary screen's working-area width: 320x200 by default,
        // 650x300 above 1200 pixels.
        if (screenWidth > 1200)
        {
            // 对较大的视图分辨率进行调节
            width = 650; height = 300;
            fontSize = 20;
        }

        // 设置文本格式
        Font f = new(@"微软雅黑", 25.3f, FontStyle.Regular, GraphicsUnit.Pixel);
        SolidBrush sb = new(Color.Gray);
        StringFormat format = new(StringFormatFlags.LineLimit)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Near,
        };

        /////////////////////////////////////////
        // 创建一个空白图以计算文字长度
        Bitmap bm = new(1, 1);
        Graphics graph1 = Graphics.FromImage(bm);
        graph1.Clear(BackColor);

        /////////////////////////////////////////
        // 创建一个图片铺底
        Bitmap bitmap = new(width, height);
        // The three transforms combine in prepend order, so the last translation applies in the
        // rotated frame; for a 320-wide tile it is (320 - (int)(160*1.7), -(int)((320 - 224)/2)) =
        // (48, -48), for 650 it is (98, -97).
        Graphics graph = Graphics.FromImage(bitmap);
        // 将y轴移动，文本直接旋转会超出图片范围
        graph.TranslateTransform(0, 200);
        // 开始旋转
        graph.RotateTransform(-16);
        // 将文本绘制从图的外部绘制，将文本绘制到可显示的长度平铺图的上面部分，经测试刚好和窗口平铺满
        graph.TranslateTransform(
            bitmap.Width - (int)(bitmap.Width / 2 * 1.7),
            -(int)((bitmap.Width - (bitmap.Width / 2 * 1.4)) / 2));

        // 文字渲染方式
        graph.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

        // 字符串表示的对象要转换成Bitmap对象，测量并返回新字符串的大小
        SizeF fSize = graph.MeasureString(text, f);
        // width and height are reused for the measured text size; the bitmap already exists, so
        // they only shape the square layout rectangle, and text beyond the tile is clipped.
        width = Convert.ToInt32(fSize.Width);
        height = Convert.ToInt32(fSize.Height);

        // 比较起来旋转取较大值可以构建正方形的水印
        int size = height > width ? height : width;

        // 创建水印字符串
        // RectangleF对象引用一个矩形区域
        RectangleF rectf = new(0, 0, size, size);

        // 进行打图
        graph.DrawString(text, f, sb, rectf, format);

        // Each GDI+ object made here is released; only bitmap survives, and the caller owns it.
        graph.Dispose();
        graph1.Dispose();
        bm.Dispose();
        f.Dispose();
        sb.Dispose();
        format.Dispose();

        return bitmap;
    }

    /// <summary>
    /// Runs on first show: the overlay sits 30 pixels below the client form's top-left, with its
    /// width, before the watermark is built.
    /// </summary>
    private void WaterMarkWin_Load(object? sender, System.EventArgs e)
    {
        Location = new(_sc.Location.X, _sc.Location.Y + 30);
        Size = new(_sc.Width, _sc.Height - 30);
        CreateWatermark();
    }

    /// <summary>
    /// 按进程名获取目标进程
    /// </summary>
    /// <returns></returns>
    private static Process? GetTargetProcess()
    {
        // Returns the first process with that name, or null when none runs.
        Process[] processes = Process.GetProcessesByName("YourProcessName");
        return processes.Length > 0 ? processes[0] : null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        pictureBox1 = new();
        ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
        SuspendLayout();
        // 
        // pictureBox1
        // 
        pictureBox1.BackColor = Color.Lime;
        pictureBox1.Dock = DockStyle.Fill;
        pictureBox1.Location = new(0, 0);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new(370, 162);
        pictureBox1.TabIndex = 0;
        pictureBox1.TabStop = false;
        // 
        // WaterMarkWin
        // 
        AutoScaleDimensions = new(7F, 17F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.Gainsboro;
        ClientSize = new(370, 162);
        Controls.Add(pictureBox1);
        FormBorderStyle = FormBorderStyle.None;
        Margin = new(4);
        Name = "WaterMarkWin";
        Opacity = 0.2D;
        ShowIcon = false;
        ShowInTaskbar = false;
        Load += WaterMarkWin_Load;
        ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
        ResumeLayout(false);
    }
}
