namespace CalneVan.Model
{
    /// <summary>
    /// 事件日志包信息
    /// </summary>
    public class PackageInfo
    {
    }
}
