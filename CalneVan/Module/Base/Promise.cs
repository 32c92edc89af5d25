/*
 * A callback-based promise that passes a resolved value, cast to T, or a (code, message) rejection
 * to the delegates given at construction.
 */
using System;

namespace CalneVan.Module.Base
{
    public class Promise<T> : IPromise
    {
        /// <summary>
        /// "Self" survives only with the two-argument constructor; the four-argument one overwrites
        /// it.
        /// </summary>
        public string VpsId { get; } = "Self";

        public int Duplicate { get; }

        private readonly Action<T> resolve;
        private readonly Action<string, string> reject;

        public Promise(string vpsId, string duplicate, Action<T> resolve, Action<string, string> reject = null)
        {
            VpsId = vpsId;
            // Non-numeric text leaves Duplicate at 0. For example, "3" gives 3 and "abc" gives 0.
            if (int.TryParse(duplicate, out var value))
            {
                Duplicate = value;
            }
            this.resolve = resolve;
            this.reject = reject;
        }

        public Promise(Action<T> resolve, Action<string, string> reject = null)
        {
            this.resolve = resolve;
            this.reject = reject;
        }


        public void Reject(string code, string message)
        {
            // When no reject delegate was supplied, rejections are dropped.
            this.reject?.Invoke(code, message);
        }

        public void Reject(string code, Exception exception)
        {
            this.Reject(code, exception?.ToString());
        }

        public void Reject(Exception exception)
        {
            // The exception-only overload uses the code "-1".
            this.Reject("-1", exception?.ToString());
        }

        public void Resolve(object value)
        {
            this.resolve.Invoke((T)(value));
        }

        /// <summary>
        /// The code is ignored; only the value is cast and passed on.
        /// </summary>
        public void Resolve(int code, object value)
        {
            this.resolve.Invoke((T)(value));
        }
    }
}
