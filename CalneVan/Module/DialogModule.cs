/*
 * Native-method module for dialogs. OpenDialog builds a FormMsg control from the JSON payload, but
 * only when a remote form is registered under the promise's VpsId; otherwise it does nothing.
 */
using CalneVan.Module.Base;
using CalneVan.View;
using CalneVan.View.Controls;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace CalneVan.Module
{
    public class DialogModule : BaseNativeModule
    {
        [NativeMethod]
        public void SpeedyMaturation(JObject jo)
        {
           
        }

        [NativeMethod]
        public void OpenDialog(JObject jo, IPromise promise)
        {

            if (RDPUIHelper.mRDPControllerMap.ContainsKey(promise.VpsId))
            {
                RDPUIHelper.CreateControl<Controls.FormMsg>(jo, promise.VpsId);
            }
        }
        
    }
}
