/*
 * Native methods that open, show, reset, watermark and close remote desktop forms. The forms are
 * kept in RDPUIHelper.mRDPControllerMap, keyed by session id. Work on a form is marshalled to its
 * UI thread with BeginInvoke or RDPUIHelper.InvokeMethod. The create-or-reuse paths in
 * StartRDPController and Loading take a per-id lock from LockHelpers, so calls for the same id do
 * not both create a form. Other methods check the map without that lock and do nothing when the id
 * is absent. The remaining methods emit session events back to the web side.
 */
using CalneVan.Enums;
using CalneVan.Forms;
using CalneVan.Module.Base;
using CalneVan.Util;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalneVan.Module
{
    public class RDPControllerManagerModule : BaseNativeModule
    {
        readonly string TAG = "RDPControllerManagerModel";
        private static readonly Object locker = new Object();
        [NativeMethod]
        public void StartRDPController(JObject jo, string id)
        {
            // The per-id lock makes the ContainsKey check and CreateForm one step for this id, so
            // two concurrent starts cannot both create a form.
            lock (LockHelpers.GetBrowserLock(id))
            {
                LogHelper.Info(this.TAG, "StartRDPController", id, null);
                if (!RDPUIHelper.mRDPControllerMap.ContainsKey(id))
                {
                    RDPUIHelper.CreateForm<RemoteClientForm>(jo, id);
                }
                else
                {
                    RemoteClientForm rdp = RDPUIHelper.mRDPControllerMap[id];
                    // An existing form is only brought to the front; jo is not applied to it.
                    rdp.BeginInvoke(new Action(() =>
                    {
                        rdp.SetForegroundWindow(rdp.Handle);
                    }
                    ));
                }
            }
        }

        [NativeMethod]
        public void SetForegroundWindow(string id, IPromise promise)
        {
            try
            {
                if (RDPUIHelper.mRDPControllerMap.ContainsKey(id))
                {
                    RemoteClientForm rdp = RDPUIHelper.mRDPControllerMap[id];
                    rdp.BeginInvoke(new Action(() =>
                    {
                        rdp.SetForegroundWindow(rdp.Handle);
                    }
                    ));
                    // Resolves as soon as the call is queued: 0 with "0" if the form exists, 1
                    // with "1" if not.
                    promise.Resolve(0, "0");
                }
                else
                {
                    promise.Resolve(1, "1");
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from the lookup or from queueing reach this point. Anything
                // thrown later inside the queued action is not caught here.
                promise.Reject(ex);
            }
        }

        [NativeMethod]
        public void RDPClientClosed(string vpsId, string filepath)
        {
            Emit("RDPClientClosed", vpsId, new JObject
            {
                { "filepath",filepath}
            });
        }

        [NativeMethod]
        public void CloseRDPClient(string vpsId)
        {
            if (RDPUIHelper.ContainVps(vpsId))
            {
                RemoteClientForm client = RDPUIHelper.mRDPControllerMap[vpsId];
                client.BeginInvoke(new Action(() =>
                {
                    client.Close();
                }
                    ));
            }
        }

        /// <summary>
        /// 关闭所有客户端连接
        /// </summary>
        [NativeMethod]
        public void CloseAllClient()
        {
            // ToList takes a snapshot, so the loop does not walk the live dictionary while closing
            // forms.
            foreach (var item in RDPUIHelper.mRDPControllerMap.ToList())
            {
                item.Value.BeginInvoke(new Action(() =>
                    {
                        // IsClosing is set before Close, so it is already true while Close runs.
                        item.Value.IsClosing = true;
                        item.Value.Close();
                    }
                ));
            }
        }

        [NativeMethod]
        public void Loading(string vpsId)
        {
            // This is the same per-id lock as StartRDPController, so Loading and Start cannot both
            // create a form for one vpsId.
            lock (LockHelpers.GetBrowserLock(vpsId))
            {
                if (!RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
                {
                    RDPUIHelper.CreateForm<RemoteClientForm>(vpsId);
                }
                else
                {
                    RemoteClientForm rdp = RDPUIHelper.mRDPControllerMap[vpsId];
                    RDPUIHelper.InvokeMethod(new Action(() =>
                    {
                        // Resetting an existing form: drop the pin form, clear all controls, show
                        // the form, and restart the loading connection.
                        rdp.pinConnectionForm?.Dispose();
                        rdp.pinConnectionForm = null;
                        rdp.Controls.Clear();
                        rdp.Visible = true;
                        rdp.LoadingConnect();
                    }
                    ));

                    // Queued after the reset, so the form is brought forward once it is visible
                    // again.
                    rdp.BeginInvoke(new Action(() =>
                    {
                        rdp.SetForegroundWindow(rdp.Handle);
                    }
                    ));
                }
            }
        }

        [NativeMethod]
        public void ShowRDPControl(JObject jo, string vpsId)
        {
            // If the id has no form, the call does nothing and jo is ignored.
            if (RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
            {
                RDPUIHelper.InvokeMethod(new Action(() =>
                {
                    RDPUIHelper.mRDPControllerMap[vpsId].Init(jo);
                })
                );
            }
        }

        [NativeMethod]
        public void StartWaterMark(string vpsId, string msg)
        {
            if (RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
            {
                var remoteClient = RDPUIHelper.mRDPControllerMap[vpsId];
                remoteClient.BeginInvoke(new Action(() =>
                {
                    // The content is stored before StartWaterMark runs, so it draws this message.
                    remoteClient.watermarkContent = msg;
                    remoteClient.StartWaterMark();
                }));
            }
        }

        [NativeMethod]
        public void CloseRDPConnect(string vpsId)
        {
            if (RDPUIHelper.mRDPControllerMap.ContainsKey(vpsId))
            {
                RemoteClientForm remoteClient = RDPUIHelper.mRDPControllerMap[vpsId];
                RDPUIHelper.InvokeMethod(new Action(() =>
                {
                    remoteClient.DisposeRemote();
                }
                    ));
            }
        }

        /// <summary>
        /// Runs func on a new single-threaded-apartment thread, as COM and many WinForms components
        /// need. The returned task completes when func returns, or carries its exception; it never
        /// throws to the caller directly.
        /// </summary>
        public static Task StartSTATask(Action func)
        {
            var tcs = new TaskCompletionSource();
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    func();
                    tcs.SetResult();
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        /// <summary>
        /// 重连通知购物端
        /// </summary>
        /// <param name="vpsId"></param>
        [NativeMethod]
        public void RestartConnect(string vpsId)
        {
            // Here the payload is the vpsId string itself, not an object.
            Emit("RestartConnect", vpsId, vpsId);
        }

        [NativeMethod]
        public void RDPConnectionClosed(string vpsId, int code, string msg, string path)
        {
            // The close code and message are forwarded together with vpsId and the log file path
            // in one object.
            Emit("RDPConnectionClosed", vpsId, new JObject
            {
                { "code",code},
                { "msg",msg},
                {"vpsId",vpsId },
                { "filepath",path}
            });
        }

    }

}
