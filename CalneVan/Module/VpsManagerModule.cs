/*
 * Tracks hang-up time and usage state for VPS sessions. Request methods pack the vpsId, plus any
 * value, into a JArray and pass it to Emit under an event name. The Return handlers read JObject
 * payloads and look up the RemoteClientForm registered for that vpsId in
 * RDPUIHelper.mRDPControllerMap. They store the values in its settings and devicesInfos, then
 * refresh its pin connection bar on the UI thread through BeginInvoke. Payloads whose vpsId has no
 * registered form are ignored. SetHandUpTime and ReturnGetVpsUsingState chain into GetHandUpTime,
 * whose payload is interpreted by ReturnGetHangUpTime.
 */
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Module.Base;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using CalneVan.View.Controls;
using CalneVan.View.Tip;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace CalneVan.Module
{
    public class VpsManagerModule : BaseNativeModule
    {
        private readonly string TAG = "VpsManagerModule";
        public VpsManagerModule()
        {

        }
        #region 本地方法
        /// <summary>
        /// timespan must parse as a 64-bit integer. Convert.ToInt64 throws FormatException before
        /// anything is emitted, and turns a null string into 0.
        /// </summary>
        [NativeMethod]
        public void SetHandUpTime(string vpsId,string timespan)
        {
            var parameters = new JArray();
            parameters.Add(vpsId);
            parameters.Add(Convert.ToInt64(timespan));

            Emit("SetHangUpTime", vpsId, parameters);

            // After a 200 ms pause on a pool thread, the value is requested again so the bar can
            // be refreshed from the new reading.
            Task.Run(() =>
            {
                Thread.Sleep(200);
                this.GetHandUpTime(vpsId);
            });
        }
        /// <summary>
        /// Sends vpsId and action as a two-element array under the SetVpsState event.
        /// </summary>
        [NativeMethod]
        public void SetVpsState(string vpsId,string action)
        {
            var parameters = new JArray();
            parameters.Add(vpsId);
            parameters.Add(action);
            var jo = new JObject();
            jo["action"] = action;
            jo["vpsId"] = vpsId;
            Emit("SetVpsState", vpsId, parameters);
        }
        [NativeMethod]
        public void ReturnGetVpsUsingState(JObject jo)
        {
            // Missing flags in the payload default to false.
            string vpsId = jo.Value("vpsId", string.Empty);
            if (RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
            {
                RemoteClientForm remote = RDPUIHelper.mRDPControllerMap[vpsId];
                // Searches only the form's direct children (searchAllChildren is false) for an
                // ExitRemote control. If one is shown, it is refreshed on the UI thread; otherwise
                // a VPS used by another party triggers a fresh hang-up time request.
                Control tip = remote.Controls.Find("ExitRemote", false).FirstOrDefault();
                // Both flags are written before the refresh is posted, so the queued GetDeviceInfo
                // call runs after they are in place.
                remote.devicesInfos.isOver10Hours = jo.Value("isOver10Hours", false);
                remote.devicesInfos.isUsingByOther = jo.Value("isUsingByOther", false);
                if (tip != null)
                {
                    remote.BeginInvoke(() =>
                    {
                        (tip as ExitRemote).GetDeviceInfo();
                    });
                }
                else 
                {
                    if (jo.Value("isUsingByOther", false))
                    {
                        this.GetHandUpTime(vpsId);
                    }
                }
            }
        }

        /// <summary>
        /// This overload only emits; the overload below that takes a RemoteClientForm is the one
        /// that updates the bar.
        /// </summary>
        [NativeMethod]
        public void SyncHandupTime(string vpsId)
        {
            var parameters = new JArray();
            parameters.Add(vpsId);
            Emit("SyncHangUpTime",vpsId,parameters);
        }

        [NativeMethod]
        public void ReturnSyncHangUpTime(JObject data)
        {
            bool uingbyother = data.Value("isUsingByOther", false);
            bool isOver10Hours = data.Value("isOver10Hours", false);
            string vpsId = data.Value("vpsId", string.Empty);
            // Missing numeric fields become 0, so a payload without timestamps gives cha = 0 and
            // is treated as expired.
            long hangUpMinutes = data.Value<long?>("hangUpMinutes", null) ?? 0L;
            long hangUpExpireTs = data.Value<long?>("hangUpExpireTs", null) ?? 0L;
            long nowTs = data.Value<long?>("nowTs", null) ?? 0L;
            // cha is the time left, in the timestamps' units. For example, hangUpExpireTs
            // 1,000,000 and nowTs 900,000 give 100,000, which is above 60,000 and turns hang-up
            // on; 1,050,000 against 1,000,000 gives 50,000 and turns it off.
            long cha = hangUpExpireTs - nowTs;
            if (RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
            {
                RemoteClientForm target = RDPUIHelper.mRDPControllerMap[vpsId];
                // Captured before any field changes, so the closed-to-open transition can be
                // detected below.
                var lastIsopen = target.settings.IsOpenHandUp;
                target.settings.HangUpMinutes = hangUpMinutes;
                target.settings.HangUpExpireTs = hangUpExpireTs;
                target.settings.NowTs = nowTs;
                target.devicesInfos.isOver10Hours = isOver10Hours;
                target.devicesInfos.isUsingByOther = uingbyother;
                // IsOpenHandUp changes here only for a VPS used by another party. Otherwise the
                // previous flag is kept, while the timing fields above are still overwritten.
                if (uingbyother)
                {
                    if (cha > 60 * 1000)
                    {
                        target.settings.IsOpenHandUp = true;
                        // The warning pop-up appears only on the false-to-true transition, so
                        // repeated syncs while already open stay silent. The open style is still
                        // reapplied every time.
                        if(lastIsopen!=target.settings.IsOpenHandUp && uingbyother)
                        {
                            target.BeginInvoke(() =>
                            {
                                target.pinConnectionForm.pinConnectionBar.PopWaring("挂机设置", "正在为您同步挂机状态...", "pictureBox1.Image");
                            });
                        }
                        target.BeginInvoke(() =>
                        {
                            this.SyncHandupTime(target, Properties.Resources.switch_open);
                        });
                    }
                    else
                    {
                        target.settings.IsOpenHandUp = false;
                    }
                }
                // The SyncHandupTime tag fires unless the bar was already open and the VPS is not
                // used by another party.
                if(!lastIsopen||uingbyother)
                {
                    TaskHelpers.FireTag("SyncHandupTime");
                }
            }
        }
        [NativeMethod]
        public void GetVpsUsingState(string vpsId)
        {
            var parameters = new JArray();
            parameters.Add(vpsId);
            Emit("GetVpsUsingState",vpsId,parameters);
        }

        [NativeMethod]
        public void GetHandUpTime(string vpsId)
        {
            var parameters = new JArray();
            parameters.Add(vpsId);
            Emit("GetHangUpTime", vpsId, parameters);

        }

        #endregion
        #region 外部回调
        /// <summary>
        /// Unlike ReturnSyncHangUpTime, this decides open or closed from the timestamps alone,
        /// ignoring the usage flags. It stores the timing fields only in the open case. For
        /// example, expire 200,000 and now 100,000 leave 100,000 &gt; 60,000, so it opens.
        /// </summary>
        [NativeMethod]
        public void ReturnGetHangUpTime(JObject data)
        {
            string vpsId = data.Value("vpsId", string.Empty);
            long hangUpMinutes = data.Value<long?>("hangUpMinutes", null) ?? 0L;
            long hangUpExpireTs = data.Value<long?>("hangUpExpireTs", null) ?? 0L;
            long nowTs = data.Value<long?>("nowTs", null) ?? 0L;
            if (RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
            {
                RemoteClientForm target = RDPUIHelper.mRDPControllerMap[vpsId];
                if ((hangUpExpireTs - nowTs) > 60 * 1000)
                {
                    target.settings.IsOpenHandUp = true;
                    target.settings.HangUpMinutes = hangUpMinutes;
                    target.settings.HangUpExpireTs = hangUpExpireTs;
                    target.settings.NowTs = nowTs;
                    this.SyncHandupTime(target, Properties.Resources.switch_open);
                }
                else
                {
                    target.settings.IsOpenHandUp = false;
                    // The closed state uses the close image, the 挂机 label and stoptimer true.
                    this.SyncHandupTime(target, Properties.Resources.switch_close, "挂机",true);
                }
            }
        }
        #endregion

        #region 界面刷新
        /// <summary>
        /// BeginInvoke queues the work on the form's UI thread and returns at once. When called
        /// from a delegate that was already posted, as ReturnSyncHangUpTime does, the refresh runs
        /// in a later message. UpdateHandTime runs before UpdateHandUpStyle. text and stoptimer
        /// default to null and false, which is the open-state call.
        /// </summary>
        public void SyncHandupTime(RemoteClientForm target,Image image,string text=null,bool stoptimer=false)
        {
            target.BeginInvoke(() =>
            {
                target.pinConnectionForm.pinConnectionBar.UpdateHandTime();
                target.pinConnectionForm.pinConnectionBar.UpdateHandUpStyle(image, text, stoptimer);

            });
        }
        #endregion
    }
}
