/*
 * Answers GetCurrentTime with TimeModel.CurTime as a string, resolved with code 0 through the
 * promise.
 */
using CalneVan.Model;
using CalneVan.Module.Base;
using CalneVan.Utils.Helpers;
using Newtonsoft.Json.Linq;

namespace CalneVan.Module
{
    public class TimeModule : BaseNativeModule
    {
        [NativeMethod]
        public void GetCurrentTime(IPromise promise)
        {
            promise.Resolve(0, TimeModel.CurTime.ToString());
        }
    }
}
