namespace CalneVan.Enums
{
    /// <summary>
    /// 弹框位置，FormMsg.PopPostion 按名字匹配
    /// </summary>
    public enum Position
    {
        top_left,
        top_right,
        bottom_left,
        bottom_right,
        center
    }
}
