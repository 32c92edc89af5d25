/*
 * Exposes two IPC-callable methods that echo a login outcome back as an event named after the
 * method and tagged with the given vpsId.
 */
using CalneVan.Model;
using CalneVan.Module.Base;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using Newtonsoft.Json.Linq;

namespace CalneVan.Module
{
    public class LoginModule : BaseNativeModule

    {
        [NativeMethod]
        public void LoginFail(string vpsId)
        {
            Emit("LoginFail", vpsId);
        }

        [NativeMethod]
        public void LoginSuccess(string vpsId)
        {
            Emit("LoginSuccess", vpsId);
        }

        /// <summary>
        /// Has no NativeMethod attribute, so IPC messages cannot reach it.
        /// </summary>
        public void NoticeVpsEventLog(string path)
        {
        }
    }
}
