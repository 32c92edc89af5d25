using System;

namespace CalneVan.Module.Base
{
    /// <summary>
    /// 本地方法的异步应答
    /// </summary>
    public interface IPromise
    {
        string VpsId { get; }

        int Duplicate { get; }

        void Reject(string code, string message);

        void Reject(string code, Exception exception);

        void Reject(Exception exception);

        void Resolve(int code, object value);
    }
}
