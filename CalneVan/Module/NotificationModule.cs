/*
 * Sends notification events about a remote session to the web side through Emit.
 * ForceUploadPackage, on the UI thread, swaps the session form's event log path for a new file and
 * then emits an upload of the old file.
 */
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Module.Base;
using CalneVan.Utils;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace CalneVan.Module
{
    public class NotificationModule : BaseNativeModule
    {
        [NativeMethod]
        public void UploadPackage(string vpsId, string path)
        {
            // The payload repeats vpsId next to the file path, so the receiver gets both in one
            // object.
            this.Emit("UploadPackage", vpsId, new JObject
            {
                { "filepath", path},
                {"vpsId",vpsId }
            });
        }
        [NativeMethod]
        public void Confirm(string vpsId)
        {
            this.Emit("Confirm", vpsId);
        }
        [NativeMethod]
        public void Cancle(string vpsId)
        {
            this.Emit("Cancle", vpsId);
        }

        [NativeMethod]
        public void ForceUploadPackage(string vpsId, IPromise promise)
        {
            // The existence check runs on the UI thread through RDPUIHelper.InvokeMethod. The
            // form's own work is then queued with BeginInvoke.
            RDPUIHelper.InvokeMethod(new Action(() =>
            {
                if (RDPUIHelper.ContainVps(vpsId))
                {
                    RemoteClientForm form = RDPUIHelper.mRDPControllerMap[vpsId];
                    form.BeginInvoke(new Action(() =>
                            {
                                // The current path must be read before it is replaced on the next
                                // line; otherwise the new, empty log would be uploaded instead.
                                var tempLogFilePath = RDPUIHelper.mRDPControllerMap[vpsId].EventLogPath;
                                // The new log name is built as vpsId_sessionId_currentTime inside
                                // the work log folder.
                                RDPUIHelper.mRDPControllerMap[vpsId].EventLogPath = Path.Combine(AppHanderHolder.WorkLogPath, $"{vpsId}_{form.sessionId}_{TimeModel.CurTime}");
                                this.UploadPackage(vpsId, tempLogFilePath);
                                // Resolves with code 0 only after the swap and the upload event
                                // have run.
                                promise.Resolve(0, null);
                            }
                    ));
                }
                else
                {
                    // Code 1 means no form is open for this vpsId.
                    promise.Resolve(1, null);
                }
            }));
        }
    }
}
