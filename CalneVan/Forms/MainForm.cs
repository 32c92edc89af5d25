namespace CalneVan.Forms;

/// <summary>
/// 隐藏的主窗口：所有远程窗口都在它的线程上创建
/// </summary>
public class MainForm : Form
{
    public MainForm()
    {
        ShowInTaskbar = false;
        Opacity = 0;
        Text = "CalneVan";
    }

    /// <summary>
    /// 消息循环起来后隐藏自己
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        Hide();
    }
}
