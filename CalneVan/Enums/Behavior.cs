namespace CalneVan.Enums
{
    /// <summary>
    /// 安全策略事件的行为：鼠标点击、键盘输入
    /// </summary>
    public enum Behavior
    {
        CLICK,
        KEYBOARD_INPUT
    }
}
