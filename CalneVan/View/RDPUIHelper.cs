/*
 * Static helpers that tie remote-session windows to the main form's UI thread: a map from VPS id
 * to RemoteClientForm, creation of those forms and of message controls inside them, clipboard
 * access, and screenshot-based handling of security policies. ProcessSecurityPolicy decides
 * whether an operation may proceed. For recorded, warned or intercepted operations it calls
 * ScreamCapterEvent, which saves a screenshot through ScreamCapter into the session's log
 * directory and then shows a notice in the session window.
 */
using CalneVan.Forms;
using CalneVan.Controls;
using Newtonsoft.Json.Linq;
using CalneVan.Utils.Helpers;
using CalneVan.Model;
using CalneVan.Enums;
using CalneVan.Module.Base;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CalneVan.View;

public static class RDPUIHelper
{
    private static readonly string TAG = "RDPUIHelper";
    /// <summary>
    /// Main window whose thread runs map additions and clipboard reads; it must be set before the
    /// methods that marshal through it are used.
    /// </summary>
    public static MainForm form;
    /// <summary>
    /// Sessions keyed by VPS id; entries are added only by CreateForm.
    /// </summary>
    public static Dictionary<string, RemoteClientForm> mRDPControllerMap = new();

    public static void CreateForm<T>(JObject jo, string id) where T : Form
    {
        // The id is checked on the calling thread before marshalling, so an id already present
        // skips creation instead of making Add throw.
        if (!ContainVps(id))
        {
            // BeginInvoke followed by EndInvoke makes creation synchronous for the caller: it
            // returns once the form exists, is registered and shown, and an exception in the
            // lambda surfaces through EndInvoke.
            var ar = form.BeginInvoke(new Action(() =>
            {
                RemoteClientForm sc = new(jo,id);
                mRDPControllerMap.Add(id, sc);
                sc.Show();
            }));

            form.EndInvoke(ar);
        }
    }

    public static void CreateForm<T>(string id) where T : Form
    {
        // Without a ContainVps check, an id already in the map makes Add throw after Show has run,
        // and EndInvoke rethrows it to the caller.
        var ar = form.BeginInvoke(new Action(() =>
        {
            RemoteClientForm sc = new(id);
            sc.Show();
            mRDPControllerMap.Add(id, sc);
        }));

        form.EndInvoke(ar);
    }

    public static void CreateControl<T>(JObject jo, string id) where T : Control
    {
        if (ContainVps(id))
        {
            // Nothing waits for the control to appear; the try covers only the lookup and the
            // queuing, while the inner lambda runs later on the session form's thread.
            form.BeginInvoke(new Action(() =>
            {
                try
                {

                    RemoteClientForm sc = mRDPControllerMap[id];
                    sc.BeginInvoke(new Action(() =>
                    {
                        FormMsg formMsg = new(jo, mRDPControllerMap[id]);
                        sc.Controls.Add(formMsg);
                        formMsg.Show();
                    }));

                }
                catch (Exception e)
                {
                    LogHelper.Exception(TAG, "CreateControl", e.Message);
                }
            }));
        }
    }

    /// <summary>
    /// Key lookup only; it reads the map on the calling thread, while additions happen on the main
    /// form's thread.
    /// </summary>
    public static bool ContainVps(string vpsId)
    {
        if (mRDPControllerMap.ContainsKey(vpsId))
        {
            return true;
        }

        return false;
    }

    public static IDataObject GetClipBoadData()
    {
        var ar = form.BeginInvoke(() =>
        {
            // Clipboard access needs an STA thread, so it runs on the main form's thread. The loop
            // retries on the ExternalException raised while the clipboard is busy, at most 5 tries
            // 100 ms apart, blocking that thread meanwhile; it yields null if every try fails.
            IDataObject clipboardData = null;
            int tries = 5;
            while (tries > 0)
            {
                try
                {
                    clipboardData = Clipboard.GetDataObject();
                }
                catch (ExternalException)
                {
                    tries--;
                    Task.Delay(100).Wait();

                    continue;
                }
                break;
            }
            return clipboardData;
        });

        // EndInvoke returns the lambda's return value, cast back to IDataObject.
        return ((IDataObject)form.EndInvoke(ar));
    }
    public static void SetClipBoadData()
    {
        // Replaces the clipboard text with a fixed refusal message on a new STA thread; the task
        // is not awaited, so the call returns at once.
        StartSTATask(() =>
        {
            Clipboard.SetText("抱歉,您无权限操作");
        });
    }
    /// <summary>
    /// Runs func on a dedicated STA thread and surfaces its result or exception through the task,
    /// since clipboard APIs need STA and thread-pool threads are MTA.
    /// </summary>
    public static Task<T> StartSTATask<T>(Func<T> func)
    {
        var tcs = new TaskCompletionSource<T>();
        Thread thread = new Thread(() =>
        {
            try
            {
                T result = func();
                tcs.SetResult(result);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        // Apartment state must be set before Start; it cannot change once the thread runs.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tcs.Task;
    }
    /// <summary>
    /// Same as the generic overload, for work without a result.
    /// </summary>
    public static Task StartSTATask(Action func)
    {
        var tcs = new TaskCompletionSource();
        Thread thread = new Thread(() =>
        {
            try
            {
                func();
                tcs.SetResult();
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tcs.Task;
    }

    #region 截图
    public static void ScreamCapter(Event eventmodel, RemoteClientForm current, Action action = null)
    {
        // A GUID without dashes gives a 32-character unique file name.
        string imageName = Guid.NewGuid().ToString().Replace("-", "");

        var dirSize = FileHelpers.GetFileSize(current.EventLogPath);
        var size = dirSize / 1024 /1024;
        var dirName = Path.Combine(current.EventLogPath, "resource");
        var fileName = Path.Combine(dirName, imageName + ".jpg");

        // Once the log directory's size, divided twice by 1024, exceeds 19, that directory goes to
        // the notification module for upload and a new one named from VpsId, sessionId and the
        // current time replaces it; fileName is rebuilt so the screenshot lands there.
        if (size > 19)
        {
            //开启线程异步上传，重新生成本地压缩日志记录
            NativeModuleManager.GetModule<CalneVan.Module.NotificationModule>().UploadPackage(current.VpsId,current.EventLogPath);

            current.EventLogPath = Path.Combine(AppHanderHolder.WorkLogPath, current.VpsId + "_"+current.sessionId+"_" + TimeModel.CurTime);
            current.WriteInfoFile();
            //重置
            dirName = Path.Combine(current.EventLogPath, "resource");
            fileName = Path.Combine(dirName, imageName + ".jpg");
        }
        if (!Directory.Exists(dirName))
        {
            Directory.CreateDirectory(dirName);
        }
        //当前屏幕的大小
        Rectangle area = new(
            current.Location.X,
            current.Location.Y,
             current.ClientSize.Width,
                current.ClientSize.Height);

        //获取该进程的窗口句柄，用来截图！
        IntPtr windowsHandler = current.axmsRdpHandler;

        // The capture rectangle pairs the form's outer location with its client size, and the
        // session's RDP handle is passed with it.
        ScreenCapture.SaveCapture(ScreenCapture.CaptureScreen(area, windowsHandler), fileName, eventmodel, current);

        // The callback runs after SaveCapture returns, on the caller's thread.
        action?.Invoke();
    }
    #endregion


    #region 策略执行
    /// <summary>
    /// 策略流程
    /// </summary>
    /// <param name="securityPolicy"></param>
    /// <returns>允许写入事件，false不允许</returns>
    public static bool ProcessSecurityPolicy(SecurityPolicy securityPolicy, RemoteClientForm current, Event eventmodel)
    {
        try
        {
            // INTERCEPT, WARN and RECORD all take a screenshot, and only INTERCEPT then returns
            // false; for example RECORD captures, breaks and returns true, while ALLOW or any
            // unlisted value returns true with no capture.
            switch (securityPolicy)
            {
                case SecurityPolicy.INTERCEPT:
                case SecurityPolicy.WARN:
                case SecurityPolicy.RECORD:
                    ScreamCapterEvent(securityPolicy, current, eventmodel);

                    if (securityPolicy == SecurityPolicy.INTERCEPT)
                    {
                        return false;
                    }

                    break;
                case SecurityPolicy.ALLOW:
                default:
                    //允许操作
                    return true;
            }
        }
        catch (Exception e)
        {
            LogHelper.Exception(TAG, MethodBase.GetCurrentMethod().Name, e.Message);
            //拦截策略不允许操作，其余允许操作
            return securityPolicy != SecurityPolicy.INTERCEPT;
        }

        return true;
    }

    private static void ScreamCapterEvent(SecurityPolicy securityPolicy, RemoteClientForm current, Event eventmodel)
    {
        // Hiding is queued on the session's thread, not awaited, before the capture starts.
        current.BeginInvoke(new Action(() =>
        {
            if (current.waringForm != null)
                current.waringForm.Visible = false;
        }));

        ScreamCapter(eventmodel, current, new Action(() =>
        {
            // After the capture, WARN shows a notice and INTERCEPT a refusal, both queued on the
            // session's thread; RECORD shows nothing.
            if (SecurityPolicy.WARN == securityPolicy && current != null)
                current.BeginInvoke(new Action(() =>
                {
                    current.PopWaringMsg("警告", "此操作将会记录操作日志，请确保操作的安全", "pictureBox1.Image");
                }));
            else if (SecurityPolicy.INTERCEPT == securityPolicy)
                current.BeginInvoke(new Action(() =>
                {
                    current.PopWaringMsg("禁止", "很抱歉，您没有权限进行此操作", "prohibit");
                }));
        }));
    }
    #endregion

    public static void InvokeMethod(Action method)
    {
        // Queues method on the main form's thread without waiting for it.
        form.BeginInvoke(method);
    }

    public static RemoteClientForm GetRemoteFormByVpsId(string vpsId)
    {
        try
        {
            // Returns null for an unknown id; any exception is swallowed and also yields null.
            if (mRDPControllerMap.ContainsKey(vpsId))
            {
                return mRDPControllerMap[vpsId];
            }
        }
        catch (Exception)
        {
        }

        return null;
    }
}
