namespace CalneVan.Enums
{
    /// <summary>
    /// 安全策略，按名字从会话配置 securityPolicyConfig 解析
    /// </summary>
    public enum SecurityPolicy
    {
        NONE,
        ALLOW,
        MARK,
        RECORD,
        WARN,
        INTERCEPT
    }
}
