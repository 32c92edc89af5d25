/*
 * xUnit tests that drive the program through its real entry point. Each test sends controller
 * commands over the shared pipe, waits for the program's replies, and inspects the remote windows
 * and their private controls on the UI thread. Every test starts at least one Host as the fake
 * remote machine, so Host.Accepted and Host.ClosedByClient show when the stub RDP control
 * connected or dropped. Helpers find the newest child control of a type, find a FormMsg by the
 * start of its text, press a dialog button by its field name and join a container's child texts.
 * The program, its local storage and the pipe are shared across all tests, so nearly every test
 * uses its own vpsIds and closes its windows before its Host is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalneVan.Controls;
using CalneVan.Enums;
using CalneVan.Forms;
using CalneVan.Model;
using CalneVan.Utils.Helpers;
using CalneVan.View;
using CalneVan.View.Controls;
using CalneVan.View.Tip;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// 控制端的每个命令、远程窗口的每个控件，都从程序自己的入口走一遍
/// </summary>
public class CalneVanJobTests
{
    static PipeController Controller => App.Controller;

    /// <summary>
    /// Unix time in milliseconds, the unit of hangUpExpireTs and nowTs in the hang-up replies
    /// below.
    /// </summary>
    static long Now => DateTimeOffset.Now.ToUnixTimeMilliseconds();

    static T Find<T>(Control parent) where T : Control
    {
        // LastOrDefault takes the child of that type added most recently, or null when there is
        // none.
        return App.OnUi(() => parent.Controls.OfType<T>().LastOrDefault());
    }

    static FormMsg FindMsg(RemoteClientForm window, string content)
    {
        // Matching on the start of label2 still finds a countdown dialog after its text gains a
        // suffix, as in "即将断开(1秒)".
        return App.OnUi(() => window.Controls.OfType<FormMsg>().LastOrDefault(m => App.Field<Label>(m, "label2").Text.StartsWith(content)));
    }

    static void Press(Control dialog, string button)
    {
        App.OnUi(() => App.Field<Button>(dialog, button).PerformClick());
    }

    static string Texts(Control control)
    {
        // Child texts joined with "|" let a single Contains check look for a phrase in any child.
        return App.OnUi(() => string.Join("|", control.Controls.Cast<Control>().Select(c => c.Text)));
    }

    [Fact]
    public void LoadingThenShowRDPControlConnectsAndReopeningReusesTheWindow()
    {
        using (var host = new Host())
        {
            var session = App.Session("load", host.Port);
            // Loading names only the vpsId, so the window exists and shows a Loading control
            // before any session is given.
            Controller.Send("RDPControllerManagerModule", "Loading", "load", "load");
            Assert.True(TestUtil.Until(() => App.Window("load") != null && Find<Loading>(App.Window("load")) != null));
            var window = App.Window("load");

            Controller.Send("RDPControllerManagerModule", "ShowRDPControl", "load", session, "load");
            Controller.WaitFor("LoginSuccess", "load");
            Assert.Null(Find<Loading>(window));
            // The title ends with the session's vpsName and vpsIp tags from App.Session.
            Assert.Equal("飞鹰云服务器(vps) - 出海企业专用云服务器 - 测试机 - 10.0.0.8", App.OnUi(() => window.Text));

            // A repeated StartRDPController for an open window is answered with StartRDPController
            // and reuses the window. Accepted staying at 1 shows the control did not connect
            // again.
            Controller.Send("RDPControllerManagerModule", "StartRDPController", "load", session, "load");
            Controller.WaitFor("StartRDPController", "load");
            Assert.Same(window, App.Window("load"));
            Assert.Equal(1, host.Accepted);

            Controller.Send("RDPControllerManagerModule", "Loading", "load", "load");
            // Loading can be shown again on the window that is already connected.
            Assert.True(TestUtil.Until(() => Find<Loading>(window) != null));
            App.Close("load");
        }
    }

    [Fact]
    public void SetForegroundWindowAnswersWhetherTheWindowIsOpen()
    {
        using (var host = new Host())
        {
            App.Open("front", App.Session("front", host.Port));
            Controller.Send("RDPControllerManagerModule", "SetForegroundWindow", "front", "front");
            // Code 0 means a window for the vpsId exists; "nobody" has none and gets 1.
            Assert.Equal(0, Controller.WaitFor("SetForegroundWindow", "front").Value<int>("code"));
            Controller.Send("RDPControllerManagerModule", "SetForegroundWindow", "nobody", "nobody");
            Assert.Equal(1, Controller.WaitFor("SetForegroundWindow", "nobody").Value<int>("code"));
            App.Close("front");
        }
    }

    [Fact]
    public void CloseCommandsDisconnectOrCloseTheWindows()
    {
        using (var host = new Host())
        {
            var window = App.Open("close1", App.Session("close1", host.Port));
            // CloseRDPConnect drops only the connection. The Host sees it close while the window
            // stays open and its control field becomes null.
            Controller.Send("RDPControllerManagerModule", "CloseRDPConnect", "close1", "close1");
            Assert.True(TestUtil.Until(() => host.ClosedByClient == 1));
            Assert.Same(window, App.Window("close1"));
            Assert.Null(window.axMsRdpc);

            var logPath = window.EventLogPath;
            // This closes at once because the connection is already gone; for a connected window
            // CloseRDPClient asks first, as ClosingAConnectedWindowAsksFirst shows. The reply's
            // data.filepath is the window's event log folder.
            Controller.Send("RDPControllerManagerModule", "CloseRDPClient", "close1", "close1");
            Assert.Equal(logPath, Controller.WaitFor("RDPClientClosed", "close1")["data"].Value<string>("filepath"));
            Assert.Null(App.Window("close1"));

            App.Open("close2", App.Session("close2", host.Port));
            App.Open("close3", App.Session("close3", host.Port, "own"));
            // Sent with vpsId close2, CloseAllClient still closes close3 as well, even though
            // close3 is an own device. ClosedByClient reaches 3: one from close1 plus these two.
            Controller.Send("RDPControllerManagerModule", "CloseAllClient", "close2");
            Controller.WaitFor("RDPClientClosed", "close2");
            Controller.WaitFor("RDPClientClosed", "close3");
            Assert.True(TestUtil.Until(() => App.Window("close2") == null && App.Window("close3") == null && host.ClosedByClient == 3));
        }
    }

    [Fact]
    public void StartWaterMarkTilesTheTextOverTheWindow()
    {
        using (var host = new Host())
        {
            var window = App.Open("mark", App.Session("mark", host.Port));
            Controller.Send("RDPControllerManagerModule", "StartWaterMark", "mark", "mark", "内部资料 禁止外传");
            // The watermark is a separate form in Application.OpenForms, not a child of the
            // window, so the test closes it by itself.
            Assert.True(TestUtil.Until(() => App.OnUi(() => Application.OpenForms.OfType<WaterMarkWin>().Any())));
            var mark = App.OnUi(() => Application.OpenForms.OfType<WaterMarkWin>().Last());
            Assert.Equal("内部资料 禁止外传", window.watermarkContent);
            // The picture box gets its background image only once the tiled text has been drawn,
            // so this waits for the drawing.
            Assert.True(TestUtil.Until(() => App.OnUi(() => App.Field<PictureBox>(mark, "pictureBox1").BackgroundImage != null)));
            App.OnUi(() => mark.Close());
            App.Close("mark");
        }
    }

    [Fact]
    public void OpenDialogShowsAFormMsgWhoseButtonsAnswerTheController()
    {
        using (var host = new Host())
        {
            var window = App.Open("dialog", App.Session("dialog", host.Port));
            // Each callback is [module, action, argument]. "top_right" places the dialog 50 pixels
            // in from the window's right edge, as checked below.
            var config = new JObject
            {
                { "title", "续费提醒" }, { "content", "服务即将到期" }, { "leftbtn", "稍后" }, { "rightbtn", "续费" },
                { "leftBtnCallback", new JArray("NotificationModule", "Cancle", "1") },
                { "rightBtnCallback", new JArray("NotificationModule", "Confirm", "1") },
                { "position", "top_right" }
            };
            Controller.Send("DialogModule", "OpenDialog", "dialog", config);
            Assert.True(TestUtil.Until(() => FindMsg(window, "服务即将到期") != null));
            var dialog = FindMsg(window, "服务即将到期");
            Assert.Equal("续费提醒", App.Field<Label>(dialog, "label1").Text);
            Assert.Equal(App.OnUi(() => window.Width - dialog.Width - 50), App.OnUi(() => dialog.Location.X));
            // button1 is the right button, so the program replies with rightBtnCallback's module
            // and action, Confirm from NotificationModule, and then removes the dialog.
            Press(dialog, "button1");
            Assert.Equal("NotificationModule", Controller.WaitFor("Confirm", "dialog").Value<string>("module"));
            Assert.Null(FindMsg(window, "服务即将到期"));

            Controller.Send("DialogModule", "OpenDialog", "dialog", new JObject { { "content", "左边" }, { "leftbtn", "否" }, { "leftBtnCallback", new JArray("NotificationModule", "Cancle", "1") } });
            Assert.True(TestUtil.Until(() => FindMsg(window, "左边") != null));
            // button2 is the left button, answered with leftBtnCallback's Cancle.
            Press(FindMsg(window, "左边"), "button2");
            Controller.WaitFor("Cancle", "dialog");

            // 左键取消后倒计时停下，会话不断开
            Controller.Send("DialogModule", "OpenDialog", "dialog", new JObject { { "content", "取消倒计时" }, { "leftbtn", "取消" }, { "enabletimer", true }, { "countdown", 1 } });
            Assert.True(TestUtil.Until(() => FindMsg(window, "取消倒计时") != null));
            Press(FindMsg(window, "取消倒计时"), "button2");
            // Three seconds is well past the 1-second countdown, so a countdown still running
            // would have dropped the connection by now.
            Thread.Sleep(3000);
            Assert.Equal(0, host.ClosedByClient);

            // 倒计时到 0 时断开会话
            Controller.Send("DialogModule", "OpenDialog", "dialog", new JObject { { "content", "即将断开" }, { "enabletimer", true }, { "countdown", 2 } });
            Assert.True(TestUtil.Until(() => FindMsg(window, "即将断开") != null));
            // Two seconds in, the text has become "即将断开(1秒)" one tick later; at 0 the Host sees
            // the close and the dialog is gone.
            Assert.True(TestUtil.Until(() => FindMsg(window, "即将断开(1秒)") != null));
            Assert.True(TestUtil.Until(() => host.ClosedByClient == 1 && FindMsg(window, "即将断开") == null));

            // 右键回调为 "0" 时关闭窗口
            Controller.Send("DialogModule", "OpenDialog", "dialog", new JObject { { "content", "关闭窗口" }, { "rightbtn", "关闭" }, { "rightBtnCallback", new JArray("", "", "0") } });
            Assert.True(TestUtil.Until(() => FindMsg(window, "关闭窗口") != null));
            // A right callback whose third element is "0" closes the whole window, shown by
            // RDPClientClosed, even with an empty module and action.
            Press(FindMsg(window, "关闭窗口"), "button1");
            Controller.WaitFor("RDPClientClosed", "dialog");

            Controller.Send("DialogModule", "OpenDialog", "nobody", config);
            // The short sleep gives the program time to act. No window may appear for a vpsId it
            // does not know.
            Thread.Sleep(300);
            Assert.Null(App.Window("nobody"));
        }
    }

    [Fact]
    public void NotificationAndLoginEventsReachTheController()
    {
        using (var host = new Host())
        {
            // These commands need no window. The program passes each one on to the controller, and
            // UploadPackage carries its argument back as data.filepath.
            Controller.Send("NotificationModule", "UploadPackage", "note", "note", "/tmp/package");
            Assert.Equal("/tmp/package", Controller.WaitFor("UploadPackage", "note")["data"].Value<string>("filepath"));
            Controller.Send("NotificationModule", "Confirm", "note", "note");
            Controller.WaitFor("Confirm", "note");
            Controller.Send("NotificationModule", "Cancle", "note", "note");
            Controller.WaitFor("Cancle", "note");
            Controller.Send("LoginModule", "LoginFail", "note", "note");
            Assert.Equal("LoginModule", Controller.WaitFor("LoginFail", "note").Value<string>("module"));
            Controller.Send("LoginModule", "LoginSuccess", "note", "note");
            Controller.WaitFor("LoginSuccess", "note");

            var window = App.Open("force", App.Session("force", host.Port));
            var before = window.EventLogPath;
            // ForceUploadPackage uploads the current log folder, answers with code 0 and switches
            // the window to a new folder. An unknown vpsId gets code 1.
            Controller.Send("NotificationModule", "ForceUploadPackage", "force", "force");
            Assert.Equal(before, Controller.WaitFor("UploadPackage", "force")["data"].Value<string>("filepath"));
            Assert.Equal(0, Controller.WaitFor("ForceUploadPackage", "force").Value<int>("code"));
            Assert.NotEqual(before, window.EventLogPath);
            Controller.Send("NotificationModule", "ForceUploadPackage", "nobody", "nobody");
            Assert.Equal(1, Controller.WaitFor("ForceUploadPackage", "nobody").Value<int>("code"));
            App.Close("force");
        }
    }

    [Fact]
    public void VpsManagerCommandsAskTheControllerAndUpdateTheHangUpSwitch()
    {
        using (var host = new Host())
        {
            // The device is "own" and hangUpMinutes is 120, which gives the bar its hang-up
            // switch.
            var window = App.Open("vps", App.Session("vps", host.Port, "own", 120));
            var bar = window.pinConnectionForm.pinConnectionBar;
            // The command is spelled SetHandUpTime but goes out as SetHangUpTime. The string "60"
            // arrives as the number 60, and the program then asks GetHangUpTime.
            Controller.Send("VpsManagerModule", "SetHandUpTime", "vps", "vps", "60");
            Assert.Equal(new JArray("vps", 60), Controller.WaitFor("SetHangUpTime", "vps")["data"]);
            Assert.Equal(new JArray("vps"), Controller.WaitFor("GetHangUpTime", "vps")["data"]);

            Controller.Send("VpsManagerModule", "ReturnGetHangUpTime", "vps", new JObject { { "vpsId", "vps" }, { "hangUpMinutes", 120 }, { "hangUpExpireTs", Now + 3600000 }, { "nowTs", Now } });
            // Both Now calls give about an hour, 3600000 ms minus the few ms between them, so the
            // first tick already shows 00:59:59.
            Assert.True(TestUtil.Until(() => App.OnUi(() => bar.handupTitle.Text.StartsWith("00:59:"))));
            Assert.True(window.settings.IsOpenHandUp);
            Controller.Send("VpsManagerModule", "ReturnGetHangUpTime", "vps", new JObject { { "vpsId", "vps" }, { "hangUpExpireTs", Now + 30000 }, { "nowTs", Now } });
            // With no hangUpMinutes and 30 seconds left, the bar shows plain "挂机" and hang-up
            // counts as off.
            Assert.True(TestUtil.Until(() => App.OnUi(() => bar.handupTitle.Text == "挂机")));
            Assert.False(window.settings.IsOpenHandUp);

            Controller.Send("VpsManagerModule", "SyncHandupTime", "vps", "vps");
            Assert.Equal(new JArray("vps"), Controller.WaitFor("SyncHangUpTime", "vps")["data"]);
            Controller.Send("VpsManagerModule", "ReturnSyncHangUpTime", "vps", new JObject { { "vpsId", "vps" }, { "isUsingByOther", true }, { "hangUpMinutes", 120 }, { "hangUpExpireTs", Now + 3600000 }, { "nowTs", Now } });
            // isUsingByOther true adds a handUpWaring control with the sync notice and is kept in
            // devicesInfos.
            Assert.True(TestUtil.Until(() => App.OnUi(() => window.Controls["handUpWaring"] != null && Texts(window.Controls["handUpWaring"]).Contains("正在为您同步挂机状态"))));
            Assert.True(window.devicesInfos.isUsingByOther);

            Controller.Send("VpsManagerModule", "GetVpsUsingState", "vps", "vps");
            // Both requests reach the controller with the vpsId first in data and, for
            // SetVpsState, the new state after it.
            Assert.Equal(new JArray("vps"), Controller.WaitFor("GetVpsUsingState", "vps")["data"]);
            Controller.Send("VpsManagerModule", "SetVpsState", "vps", "vps", "restart");
            Assert.Equal(new JArray("vps", "restart"), Controller.WaitFor("SetVpsState", "vps")["data"]);
            App.Close("vps");
        }
    }

    [Fact]
    public void ConnectionBarButtonsDriveTheWindow()
    {
        using (var host = new Host())
        {
            var window = App.Open("bar", App.Session("bar", host.Port));
            var pinForm = window.pinConnectionForm;
            var bar = pinForm.pinConnectionBar;
            // The bar's centre label is built from the session's vpsName and vpsIp tags.
            Assert.Equal("测试机 - 10.0.0.8", App.OnUi(() => bar.centerBox.Controls.OfType<Label>().First(l => l.Text.Contains(" - ")).Text));

            // 最大化、最小化要有窗口管理器才有状态，Xvfb 下没有，只在手动运行时看
            // 固定后顶部条不再定时隐藏
            App.Click(bar.pinBox);
            // While pinned, the hide timer is stopped.
            Assert.False(App.OnUi(() => pinForm.timer.Enabled));
            // A second click unpins and restarts the timer.
            App.Click(bar.pinBox);
            Assert.True(App.OnUi(() => pinForm.timer.Enabled));

            // 收起后点顶部的细条再拉出来
            App.Click(bar.retract);
            Assert.False(App.OnUi(() => pinForm.Visible));
            // hideBox reacts to a mouse click, not to Click, so OnMouseClick is called with a
            // left-button event to pull the bar back.
            App.OnUi(() => typeof(Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(window.hideBox, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) }));
            Assert.True(App.OnUi(() => pinForm.Visible && bar.Visible));

            App.Click(App.Field<PictureBox>(bar, "closeBox"));
            // For this third-party device the close button only asks for confirmation and does not
            // disconnect yet.
            Assert.True(TestUtil.Until(() => FindMsg(window, "确定要断开当前远程连接？") != null));
            App.Close("bar");
        }
    }

    [Fact]
    public void HangUpSwitchOpensTheSettingAndClosesWithAConfirmation()
    {
        using (var host = new Host())
        {
            var window = App.Open("hang", App.Session("hang", host.Port, "own", 120));
            var bar = window.pinConnectionForm.pinConnectionBar;
            var icon = App.Field<PictureBox>(bar, "handupIcon");
            // 每次 Tick 减 1000 毫秒，定时器就得每秒一次
            Assert.Equal(1000, App.OnUi(() => App.Field<System.Windows.Forms.Timer>(bar, "handupTimer").Interval));

            // 关着时：先同步挂机状态，再选挂机时长
            App.Click(icon);
            // With hang-up off, a click first asks the controller to sync the hang-up state. The
            // HangupSetting dialog opens only after the reply.
            Controller.WaitFor("SyncHangUpTime", "hang");
            Controller.Send("VpsManagerModule", "ReturnSyncHangUpTime", "hang", new JObject { { "vpsId", "hang" }, { "hangUpMinutes", 120 } });
            Assert.True(TestUtil.Until(() => Find<HangupSetting>(window) != null));
            Press(Find<HangupSetting>(window), "button1");
            // button1 chooses 30 minutes. The program then asks whether to close the window, and
            // button2 keeps it open.
            Assert.Equal(new JArray("hang", 30), Controller.WaitFor("SetHangUpTime", "hang")["data"]);
            Assert.True(TestUtil.Until(() => FindMsg(window, "执行挂机后是否要关闭当前远程窗口") != null));
            Press(FindMsg(window, "执行挂机后是否要关闭当前远程窗口"), "button2");
            Assert.NotNull(App.Window("hang"));

            // 开着时：确认“关闭挂机”后关掉
            Controller.Send("VpsManagerModule", "ReturnGetHangUpTime", "hang", new JObject { { "vpsId", "hang" }, { "hangUpMinutes", 120 }, { "hangUpExpireTs", Now + 1800000 }, { "nowTs", Now } });
            // A reply with 30 minutes left switches hang-up on.
            Assert.True(TestUtil.Until(() => window.settings.IsOpenHandUp));
            App.Click(icon);
            Assert.True(TestUtil.Until(() => FindMsg(window, "是否确认结束当前挂机状态？") != null));
            Press(FindMsg(window, "是否确认结束当前挂机状态？"), "button1");
            // Confirming the end of hang-up is sent as a 1-minute hang-up, and the bar title goes
            // back to "挂机" at once.
            Assert.Equal(new JArray("hang", 1), Controller.WaitFor("SetHangUpTime", "hang")["data"]);
            Assert.False(window.settings.IsOpenHandUp);
            Assert.Equal("挂机", App.OnUi(() => bar.handupTitle.Text));

            // 倒计时到 0 自己结束并提示
            Controller.Send("VpsManagerModule", "ReturnGetHangUpTime", "hang", new JObject { { "vpsId", "hang" }, { "hangUpMinutes", 120 }, { "hangUpExpireTs", 1800500 }, { "nowTs", 0 } });
            // nowTs 0 and expiry 1800500 give 1800500 ms. Ticks of 1000 keep the remainder at 500,
            // which values from earlier replies would only match by chance.
            Assert.True(TestUtil.Until(() => App.OnUi(() => bar.remainingMilliseconds % 1000 == 500))); // 界面已按这次应答刷新
            // With 1000 ms left the next tick reaches 0, which ends hang-up and shows the "挂机状态结束"
            // warning.
            App.OnUi(() => bar.remainingMilliseconds = 1000);
            Assert.True(TestUtil.Until(() => App.OnUi(() => window.Controls["handUpWaring"] != null && Texts(window.Controls["handUpWaring"]).Contains("挂机状态结束"))));
            Assert.False(window.settings.IsOpenHandUp);
            App.Close("hang");
        }
    }

    [Fact]
    public void SwitchLinesReconnectsToTheChosenLine()
    {
        using (var first = new Host())
        using (var second = new Host())
        {
            // Two lines, first then second, with the main port on the first line.
            var window = App.Open("line", App.Session("line", first.Port, null, 0, first.Port, second.Port));
            var bar = window.pinConnectionForm.pinConnectionBar;
            Assert.True(App.OnUi(() => bar.accelerate.Controls.Contains(bar.accelerateSwitch)));
            App.Click(bar.accelerateSwitch);
            var dialog = Find<SwitchLines>(window);
            var radios = App.OnUi(() => dialog.Controls.Find("radioButton1", true).Cast<RadioButton>().ToList());
            // The first line, index 0, is checked when the dialog opens.
            Assert.Equal(new[] { first.Port }, App.OnUi(() => radios.Where(r => r.Checked).Select(r => ((CustomRadioButtonList)r.Parent).Line.Port).ToArray()));
            App.OnUi(() => radios.Single(r => ((CustomRadioButtonList)r.Parent).Line.Port == second.Port).PerformClick());
            App.OnUi(() => dialog.button1.PerformClick());
            // Confirming the second line reconnects there. Its index, 1, is stored under vpsId
            // plus "_Line", which here is "line_Line".
            Controller.WaitFor("LoginSuccess", "line");
            Assert.Equal(1, second.Accepted);
            Assert.Equal("1", LocalStorageModel.GetLocalStorage("line_Line"));
            App.Close("line");
        }
    }

    [Fact]
    public void AFailedLineIsSwitchedBeforeTheRetry()
    {
        using (var host = new Host())
        {
            int dead;
            using (var closed = new Host())
            {
                // Disposing the Host at once leaves a port with no listener, so connecting to it
                // fails.
                dead = closed.Port;
            }
            // 上次用的是最后一条线路，它连不上
            LocalStorageModel.SetLocalStorage("failover_Line", "1");
            App.Open("failover", App.Session("failover", dead, null, 0, host.Port, dead));
            Assert.Equal("0", LocalStorageModel.GetLocalStorage("failover_Line"));
            Assert.False(Controller.Has("RDPConnectionClosed", "failover"));
            App.Close("failover");
        }
    }

    [Fact]
    public void DisplaySettingStoresTheResolutionForTheNextConnection()
    {
        using (var host = new Host())
        {
            var session = App.Session("display", host.Port);
            var window = App.Open("display", session);
            var bar = window.pinConnectionForm.pinConnectionBar;
            App.Click(App.Field<PictureBox>(bar, "settingBox"));
            var setting = Find<DisplaySetting>(window);
            App.OnUi(() => setting.comboBox1.SelectedItem = "1280");
            App.OnUi(() => setting.button1.PerformClick());
            var screen = RemoteClientForm.GetMaxScreenRect();
            // The height keeps the screen's aspect ratio: on a 1920×1080 screen, (int)(1280.0 /
            // 1920 * 1080) = 720, so the value is "1280,720".
            Assert.Equal("1280," + (int)(1280.0 / screen.Width * screen.Height), LocalStorageModel.GetLocalStorage("resolution_ratio"));
            Assert.NotNull(Find<TipForm>(window));

            Controller.Send("RDPControllerManagerModule", "ShowRDPControl", "display", session, "display");
            Controller.WaitFor("LoginSuccess", "display");
            // The window holds either the version 7 or the version 9 control, so the check reads
            // whichever one exists.
            Assert.Equal(1280, App.OnUi(() => window.axMsRdpc7?.DesktopWidth ?? window.axMsRdpc9.DesktopWidth));

            App.Click(App.Field<PictureBox>(bar, "settingBox"));
            setting = Find<DisplaySetting>(window);
            // The dialog preselects the stored width. "原始" clears the stored value to an empty
            // string.
            Assert.Equal("1280", App.OnUi(() => setting.comboBox1.SelectedItem));
            App.OnUi(() => setting.comboBox1.SelectedItem = "原始");
            App.OnUi(() => setting.button1.PerformClick());
            Assert.Equal("", LocalStorageModel.GetLocalStorage("resolution_ratio"));
            App.Close("display");
        }
    }

    [Fact]
    public void ClosingAConnectedWindowAsksFirst()
    {
        using (var host = new Host())
        {
            // 第三方设备：确认断开
            var third = App.Open("third", App.Session("third", host.Port));
            Controller.Send("RDPControllerManagerModule", "CloseRDPClient", "third", "third");
            Assert.True(TestUtil.Until(() => FindMsg(third, "确定要断开当前远程连接？") != null));
            // button2 cancels the close and leaves the window open; button1 in the next dialog
            // closes it.
            Press(FindMsg(third, "确定要断开当前远程连接？"), "button2");
            Assert.False(third.IsClosing);
            Controller.Send("RDPControllerManagerModule", "CloseRDPClient", "third", "third");
            Assert.True(TestUtil.Until(() => FindMsg(third, "确定要断开当前远程连接？") != null));
            Press(FindMsg(third, "确定要断开当前远程连接？"), "button1");
            Controller.WaitFor("RDPClientClosed", "third");

            // 自有设备且可挂机：先选挂机
            var own = App.Open("hangup", App.Session("hangup", host.Port, "own", 120));
            Controller.Send("RDPControllerManagerModule", "CloseRDPClient", "hangup", "hangup");
            Assert.True(TestUtil.Until(() => Find<HangupSetting>(own) != null));
            // For an own device that can hang up, closing offers HangupSetting first. button2
            // sends a 1-minute hang-up and keeps the window.
            Press(Find<HangupSetting>(own), "button2");
            Assert.Equal(new JArray("hangup", 1), Controller.WaitFor("SetHangUpTime", "hangup")["data"]);
            Assert.NotNull(App.Window("hangup"));
            App.Close("hangup");

            // 自有设备：ExitRemote，能刷新设备状态，确定时带上选择的操作
            var exit = App.Open("exit", App.Session("exit", host.Port, "own"));
            Controller.Send("RDPControllerManagerModule", "CloseRDPClient", "exit", "exit");
            Assert.True(TestUtil.Until(() => Find<ExitRemote>(exit) != null));
            // Opening ExitRemote asks the controller for the device's usage state, and the reply
            // with isUsingByOther adds the in-use notice.
            Controller.WaitFor("GetVpsUsingState", "exit");
            Controller.Send("VpsManagerModule", "ReturnGetVpsUsingState", "exit", new JObject { { "vpsId", "exit" }, { "isUsingByOther", true } });
            Assert.True(TestUtil.Until(() => Texts(Find<ExitRemote>(exit)).Contains("该服务器正在被其他用户使用")));
            Press(Find<ExitRemote>(exit), "button2");
            Assert.Null(Find<ExitRemote>(exit));
            Controller.Send("RDPControllerManagerModule", "CloseRDPClient", "exit", "exit");
            Assert.True(TestUtil.Until(() => Find<ExitRemote>(exit) != null));
            App.OnUi(() => App.Field<RadioButton>(Find<ExitRemote>(exit), "radioButton2").Checked = true);
            // With radioButton2 checked, confirming sends the "restart" state before closing. The
            // count of 3 covers the third, hangup and exit connections.
            Press(Find<ExitRemote>(exit), "button1");
            Assert.Equal(new JArray("exit", "restart"), Controller.WaitFor("SetVpsState", "exit")["data"]);
            Controller.WaitFor("RDPClientClosed", "exit");
            Assert.True(TestUtil.Until(() => App.Window("exit") == null && host.ClosedByClient == 3));
        }
    }

    static Event Policy(SecurityPolicy effect)
    {
        // The effect name goes into the event name so a CSV row can be matched to the call that
        // wrote it, as with "复制 INTERCEPT".
        return new Event { id = 7, name = "复制 " + effect, behavior = Behavior.KEYBOARD_INPUT, target = "ctrl+c", effect = effect };
    }

    [Fact]
    public void SecurityPoliciesRecordTheEventAndWarn()
    {
        using (var host = new Host())
        {
            var window = App.Open("policy", App.Session("policy", host.Port));
            // Each log folder starts with info.json holding the vpsId and the session id, which
            // App.Session builds as "s-" plus the vpsId.
            var info = JObject.Parse(File.ReadAllText(Path.Combine(window.EventLogPath, "info.json")));
            Assert.Equal("policy", info.Value<string>("vpsId"));
            Assert.Equal("s-policy", info.Value<string>("sessionId"));

            // 允许和未设置不记录；记录、警告、拦截都截图并记一行，拦截不放行
            Assert.True(RDPUIHelper.ProcessSecurityPolicy(SecurityPolicy.ALLOW, window, Policy(SecurityPolicy.ALLOW)));
            Assert.True(RDPUIHelper.ProcessSecurityPolicy(SecurityPolicy.NONE, window, Policy(SecurityPolicy.NONE)));
            Assert.False(Directory.Exists(Path.Combine(window.EventLogPath, "resource")));
            Assert.True(RDPUIHelper.ProcessSecurityPolicy(SecurityPolicy.RECORD, window, Policy(SecurityPolicy.RECORD)));
            Assert.Null(window.waringForm);
            Assert.True(RDPUIHelper.ProcessSecurityPolicy(SecurityPolicy.WARN, window, Policy(SecurityPolicy.WARN)));
            Assert.True(TestUtil.Until(() => window.waringForm != null && App.OnUi(() => window.waringForm.Visible && Texts(window.waringForm).Contains("警告"))));
            Assert.False(RDPUIHelper.ProcessSecurityPolicy(SecurityPolicy.INTERCEPT, window, Policy(SecurityPolicy.INTERCEPT)));
            Assert.True(TestUtil.Until(() => App.OnUi(() => Texts(window.waringForm).Contains("禁止"))));
            // Three screenshots for RECORD, WARN and INTERCEPT. The CSV has four rows for those
            // three events, and the last row is the INTERCEPT one.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(window.EventLogPath, "resource"), "*.jpg").Length);
            var rows = File.ReadAllLines(Path.Combine(window.EventLogPath, window.clientcsvpath));
            Assert.Equal(4, rows.Length);
            Assert.Contains("\"复制 INTERCEPT\"", rows[3]);

            // 提示框过一会儿自己隐藏
            Assert.True(TestUtil.Until(() => App.OnUi(() => !window.waringForm.Visible)));

            // 日志包超过 19MB 时上传并换新的
            var full = window.EventLogPath;
            // 20 MB of padding pushes the folder past 19 MB. The next recorded event uploads the
            // full folder and moves the window to a new one with its own info.json.
            File.WriteAllBytes(Path.Combine(full, "big.bin"), new byte[20 * 1024 * 1024]);
            RDPUIHelper.ProcessSecurityPolicy(SecurityPolicy.RECORD, window, Policy(SecurityPolicy.RECORD));
            Assert.Equal(full, Controller.WaitFor("UploadPackage", "policy")["data"].Value<string>("filepath"));
            Assert.NotEqual(full, window.EventLogPath);
            Assert.True(File.Exists(Path.Combine(window.EventLogPath, "info.json")));

            Controller.Send("RDPControllerManagerModule", "CloseRDPConnect", "policy", "policy");
            // Dropping the connection writes endTime into the current folder's info.json.
            Assert.True(TestUtil.Until(() => JObject.Parse(File.ReadAllText(Path.Combine(window.EventLogPath, "info.json")))["endTime"] != null));
            App.Close("policy");
        }
    }
}
