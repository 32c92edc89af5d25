namespace ZXCommonUtils
{
    public interface IRetryable
    {
        bool Retry { get; set; }
    }
}
