/*
 * Integration tests drive the designer's link to a Medialon Manager against an in-process
 * ManagerServer loaded from an example XML. They steer it only through the preferences fields, the
 * Live toggle and widget components, as a user would. Link.Open resets the project, starts the
 * server on an ephemeral TCP port or WebSocket port 8765, enters the port and shared group, and
 * waits until the group's tasks and variables arrive. Most tests then bind widgets, call Run to
 * tick Live, and poll with WaitFor, which pumps frames and sleeps so the link's thread can
 * progress. Link.Dispose restores the default preferences and clears the shared variables, because
 * every test shares the static PanelManager state. WebFolder serves fixed bytes over HttpListener
 * for the HTTP loading test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MedialonManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static AlrotecCommunicator.ConnectionType;
using Selector = Michsky.UI.ModernUIPack.HorizontalSelector;

// Issue 8: the Manager link (AlrotecCommunicator, AlrotecUnity, AlrotecConnector) against the Manager stand-in,
// pointed at it through the preferences fields a user fills in.
public class ManagerLinkTests
{
    /// <summary>
    /// Expected colours of the status, rx and tx LED images: Green when connected or just after
    /// traffic, Grey when idle, Red when the Manager is gone.
    /// </summary>
    static readonly Color Green = new Color(0, 1, 0, 1), Grey = new Color(0.5f, 0.5f, 0.5f, 1), Red = new Color(1, 0, 0, 1);

    /// <summary>
    /// Read through PanelManager on each access, so every test reaches the communicator that is
    /// current when the line runs.
    /// </summary>
    static AlrotecCommunicator C => PanelManager.communicator;

    [Theory]
    [InlineData(TCP)]
    [InlineData(WEBSOCKET)]
    public void ConnectRegistersTheGroupAndFillsTheCatalogue(AlrotecCommunicator.ConnectionType via)
    {
        using Link m = Link.Open(via);

        // The arrays are compared in order, so the catalogue must keep the order in which the
        // server lists the objects.
        Assert.Equal(new[] { "Show1", "Show2" }, AlrotecUnity.GetAllTaskNames());
        Assert.Equal(new[] { "Volume", "Level", "Mode", "Title", "Duration", "ShowDate", "MarqueeCommand", "NAVIGATION" },
            AlrotecUnity.GetAllAlrotecObjectNames());
        Assert.Equal(AlrotecUnity.SharedVarType.INT, AlrotecUnity.allSharedVars["Volume"].GetVarType());
        Assert.Equal("10", AlrotecUnity.GetAlrotecObject("Volume"));
        AlrotecUnity.SharedVar mode = AlrotecUnity.allSharedVars["Mode"];
        Assert.Equal(AlrotecUnity.SharedVarType.ENUM, mode.GetVarType());
        // Each item is a name and value pair, joined as name=value, so Mode's items must come out
        // as Off, On, Auto with values 0, 1, 2.
        Assert.Equal("Off=0 On=1 Auto=2", string.Join(" ", mode.GetItems().Select(i => i[0] + "=" + i[1])));
        // Log lines come from the server's Log callback, which Link collects.
        Assert.Contains(m.Log, l => l.Contains("registergroup sharedgroup='Group1' acceptevents='1' => Success"));
    }

    [Fact]
    public void ManagerChangeReachesEveryBoundWidgetEnumsIncluded()
    {
        using Link m = Link.Open(TCP);
        // Two sliders on the same variable check that one event fans out to every widget bound to
        // it.
        Widget a = Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume");
        Widget b = Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume");
        Widget selector = Bound(WidgetHelper.WidgetTypes.wtHORIZONTALSELECTOR, "HorizontalSelector", XmlAttrib.currentSelectionKey.key, "Mode");
        m.Run();

        m.server.SetVariable("Volume", "42");
        m.server.SetVariable("Mode", "2");

        // Both conditions sit in one poll because the two events may arrive in either order.
        Assert.True(m.WaitFor(() => SliderOf(b).value == 42 && selector.boundObject.GetComponent<Selector>().index == 2));
        Assert.Equal(42, SliderOf(a).value);
        // Index 2 is the enum value; the label must show the item name that Mode's items pair with
        // 2.
        Assert.Equal("Auto", selector.boundObject.GetComponent<Selector>().label.text);
    }

    [Fact]
    public void ManagerChangeReachesEachAttributeOfAWidgetBoundToIt()
    {
        using Link m = Link.Open(TCP);
        // One slider with two attributes, x position and current value, both bound to Volume.
        Widget slider = Bind(Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.xPosKey.key, "Volume"), XmlAttrib.currentValueKey.key, "Volume");
        m.Run();

        SliderOf(slider).value = 50;
        Assert.True(m.WaitFor(() => m.server.GetValue("Volume") == "50"));
        m.server.SetVariable("Volume", "10");     // back to where the position already is

        // The event must still reach currentValue even if the x position, bound to the same
        // variable, already holds 10.
        Assert.True(m.WaitFor(() => SliderOf(slider).value == 10));
    }

    [Fact]
    public void ALongManagerTextArrivesWholeOverTheWebSocket()
    {
        using Link m = Link.Open(WEBSOCKET);
        string title = new string('é', 1500);   // its event takes several reads, and a character falls across two of them

        m.server.SetVariable("Title", title);

        // Waits until Title leaves its starting text, then compares the whole string. Each 'é' is
        // two bytes in UTF-8, so 1500 of them make 3000 bytes.
        Assert.True(m.WaitFor(() => AlrotecUnity.GetAlrotecObject("Title") != "Hello & welcome"));
        Assert.Equal(title, AlrotecUnity.GetAlrotecObject("Title"));
    }

    [Theory]
    [InlineData(TCP)]
    [InlineData(WEBSOCKET)]
    public void BoundWidgetChangeGoesToManagerOnceWithTheEnumsValue(AlrotecCommunicator.ConnectionType via)
    {
        using Link m = Link.Open(via);
        Widget a = Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume");
        Widget b = Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume");
        // An input field bound to the enum Mode, so typing the item name "Auto" must send its
        // value 2.
        Widget field = Bound(WidgetHelper.WidgetTypes.wtINPUT_FIELD, "InputField", XmlAttrib.textKey.key, "Mode");
        m.Run();

        SliderOf(a).value = 77;
        Enter(field.boundObject.GetComponent<TMP_InputField>(), "Auto");

        Assert.True(m.WaitFor(() => m.server.GetValue("Volume") == "77" && m.server.GetValue("Mode") == "2"));
        // Extra frames give any duplicate send time to appear before the log is counted.
        Designer.Frames(5);
        // Two sliders are bound to Volume, yet exactly one setproperty must go out; b is expected
        // to follow a locally (last line).
        Assert.Single(m.Log, l => l.Contains("setproperty object='Volume'"));
        Assert.Contains(m.Log, l => l.Contains("setproperty object='Mode' property='value' value='2'"));
        Assert.Equal(77, SliderOf(b).value);
    }

    [Theory]
    [InlineData(TCP)]
    [InlineData(WEBSOCKET)]
    public void ManagersLateEchoOfASentValueDoesNotMoveTheWidgetBack(AlrotecCommunicator.ConnectionType via)
    {
        using Link m = Link.Open(via);
        Slider slider = SliderOf(Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume"));
        m.Run();

        slider.value = 55;
        slider.value = 57;
        Designer.Frames();          // 55 and 57 in one frame: only 57 goes out
        slider.value = 60;
        Designer.Frames();
        // Waits without frames: only the server has to catch up here.
        Assert.True(Link.Until(() => m.server.GetValue("Volume") == "60"));
        m.server.SetVariable("Volume", "57");   // the Manager's event for 57 arrives late
        // The late echo does reach the shared variable; the check below is that the widget ignores
        // it.
        Assert.True(m.WaitFor(() => AlrotecUnity.GetAlrotecObject("Volume") == "57"));
        Designer.Frames(2);

        // The slider keeps 60, the last value it sent, not the echoed 57.
        Assert.Equal(60, slider.value);
    }

    [Fact]
    public void ButtonActionsStartPauseAndStopTheManagerTask()
    {
        using Link m = Link.Open(TCP);
        // The button's action attribute is bound to the task Show1; the loop then changes only
        // which Manager action it performs.
        Widget button = Add(WidgetHelper.WidgetTypes.wtBUTTON, "Blue_Basic");
        button.UpdateAttribSharedVar(XmlAttrib.actionKey.key, "Show1");
        m.Run();

        foreach ((string action, string state) in new[] { ("Manager.StartTask", "running"), ("Manager.PauseTask", "paused"), ("Manager.StopTask", "stopped") })
        {
            button.UpdateAttrib(XmlAttrib.actionKey.key, action);
            button.boundObject.GetComponent<Button>().onClick.Invoke();
            // The action name is the failure message, so a failing step names itself.
            Assert.True(m.WaitFor(() => m.server.GetTaskState("Show1") == state), action);
        }
        // One perform per click, three clicks in all.
        Assert.Equal(3, m.Log.Count(l => l.Contains("perform object='Show1'")));
    }

    [Fact]
    public void MarqueeVariableSetsAWidgetAttributeAndATildeBindingPassesItOn()
    {
        using Link m = Link.Open(TCP);
        Widget a = Add(WidgetHelper.WidgetTypes.wtSLIDER, "Slider");
        Widget b = Add(WidgetHelper.WidgetTypes.wtSLIDER, "Slider");
        // The tilde binding ties b's current value to a's x position attribute, written as
        // ~Name.key.
        b.UpdateAttribSharedVar(XmlAttrib.currentValueKey.key, "~" + a.GetAttrib(XmlAttrib.nameKey.key) + "." + XmlAttrib.xPosKey.key);
        m.Run();

        // A Marquee command of the form Name.CurrentValue=66 sets b directly; the tilde binding
        // must then carry 66 on to a.
        m.server.SetVariable("MarqueeCommand", b.GetAttrib(XmlAttrib.nameKey.key) + ".CurrentValue=66");

        Assert.True(m.WaitFor(() => SliderOf(b).value == 66));
        Assert.Equal("66", a.GetAttrib(XmlAttrib.xPosKey.key));
        // The attribute change must also move a's transform, not only its stored text.
        Assert.Equal(66, a.boundObject.transform.localPosition.x);
    }

    [Fact]
    public void MarqueeWildcardSetsOnlyTheWidgetsWhoseNamesItSpells()
    {
        using Link m = Link.Open(TCP);
        Widget a = Add(WidgetHelper.WidgetTypes.wtSLIDER, "Slider");
        Widget b = Add(WidgetHelper.WidgetTypes.wtSLIDER, "Slider");
        string name = a.GetAttrib(XmlAttrib.nameKey.key);
        m.Run();

        // The pattern keeps the name's length with '?' as its last character. For a name of length
        // n, the first pattern has length n, the second n-1 and the third n+1, so only the first
        // matches and both sliders stay at 40.
        foreach (string command in new[] { name.Remove(name.Length - 1) + "?.CurrentValue=40",   // both names
                                           name.Remove(name.Length - 2) + "?.CurrentValue=20",   // one letter short of them
                                           name + "?.CurrentValue=30" })                         // one letter more than them
        {
            m.server.SetVariable("MarqueeCommand", command);
            // Waiting until the variable holds this command keeps each command from being
            // overwritten by the next before it is handled.
            Assert.True(m.WaitFor(() => AlrotecUnity.GetAlrotecObject("MarqueeCommand") == command));
            Designer.Frames(2);
        }

        Assert.Equal((40f, 40f), (SliderOf(a).value, SliderOf(b).value));
    }

    [Fact]
    public void LiveToggleGatesTheWidgetsAndTheTraffic()
    {
        using Link m = Link.Open(TCP);
        Slider slider = SliderOf(Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume"));
        // The Live tickbox in the status bar gates both directions of traffic.
        Toggle live = C.tickbox.GetComponent<Toggle>();
        live.isOn = true;
        Assert.True(slider.enabled);
        live.isOn = false;
        Assert.False(slider.enabled);

        // While Live is off, a local change must not be sent, and an incoming value updates the
        // shared variable but not the widget.
        slider.value = 20;
        m.server.SetVariable("Volume", "30");
        Assert.True(m.WaitFor(() => AlrotecUnity.GetAlrotecObject("Volume") == "30"));
        Designer.Frames(3);
        Assert.Equal(20, slider.value);
        Assert.DoesNotContain(m.Log, l => l.Contains("setproperty"));

        // Ticking Live again restores both directions.
        live.isOn = true;
        slider.value = 25;
        Assert.True(m.WaitFor(() => m.server.GetValue("Volume") == "25"));
        m.server.SetVariable("Volume", "35");
        Assert.True(m.WaitFor(() => slider.value == 35));
    }

    [Fact]
    public void LedsAndCountersShowTheTrafficAndTheConnectionState()
    {
        using Link m = Link.Open(TCP);
        Image rx = C.rxMsgLED.GetComponent<Image>(), tx = C.txMsgLED.GetComponent<Image>(), status = C.connectionStatusLED.GetComponent<Image>();
        Slider slider = SliderOf(Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume"));
        m.Run();
        // Twenty frames give the LEDs time to return to Grey after the connection's own messages.
        Designer.Frames(20);
        Assert.Equal((Green, Grey, Grey), (status.color, rx.color, tx.color));
        // Count takes the second space-separated word of a counter label as its number.
        int rxCount = Count(C.rxMsgLabel), txCount = Count(C.txMsgLabel);

        m.server.SetVariable("Volume", "71");
        Assert.True(Link.Until(() => AlrotecUnity.GetAlrotecObject("Volume") == "71"));
        Designer.Frames();
        // One incoming event turns rx Green and adds exactly one to the rx counter.
        Assert.Equal((Green, rxCount + 1), (rx.color, Count(C.rxMsgLabel)));
        slider.value = 70;
        Designer.Frames();
        Assert.Equal((Green, txCount + 1), (tx.color, Count(C.txMsgLabel)));

        // The port is kept so the new server can take it again and the link needs no new
        // preferences.
        int port = m.server.TcpPort;
        m.server.Stop();
        Assert.True(m.WaitFor(() => status.color == Red, 900));
        m.Restart(port);
        // Restart keeps the same log list, so a count of 2 proves the link registered Group1 a
        // second time after reconnecting.
        Assert.True(m.WaitFor(() => status.color == Green && m.Log.Count(l => l.Contains("registergroup sharedgroup='Group1'")) == 2, 900));
    }

    [Fact]
    public void WebSocketLinkShowsTheManagerGoneAndConnectsAgain()
    {
        using Link m = Link.Open(WEBSOCKET);
        Image status = C.connectionStatusLED.GetComponent<Image>();
        Assert.True(m.WaitFor(() => status.color == Green));

        m.server.Stop();
        Assert.True(m.WaitFor(() => status.color == Red));
        // The WebSocket server returns on the same port 8765 that Link.Open used.
        m.Restart(-1, 8765);
        Assert.True(m.WaitFor(() => status.color == Green && m.Log.Count(l => l.Contains("registergroup sharedgroup='Group1'")) == 2, 900));
    }

    [Fact]
    public void AValueChangedWhileTheLinkIsConnectingDoesNotHoldTheFrame()
    {
        using Link m = Link.Open(TCP);
        Slider slider = SliderOf(Bound(WidgetHelper.WidgetTypes.wtSLIDER, "Slider", XmlAttrib.currentValueKey.key, "Volume"));
        m.Run();
        var busy = new TcpListener(IPAddress.Loopback, 0);   // a Manager host whose queue is full: connecting to it waits
        busy.Start(0);
        // With a backlog of 0 and one client already connected, a further connect to this port
        // waits.
        int port = ((IPEndPoint)busy.LocalEndpoint).Port;
        using var first = new TcpClient();
        first.Connect(IPAddress.Loopback, port);
        using var givesUp = new Timer(_ => busy.Stop(), null, 5000, Timeout.Infinite);   // the host refuses in the end: a held frame ends too
        // Entering the busy port makes the link reconnect to it.
        Enter(PanelManager.menu.mwPreferences.if_Port, port.ToString());
        Designer.Frames();
        // Gives the link's thread time to be inside its pending connect.
        Thread.Sleep(200);

        // A frame that carries a changed value must finish within 2 seconds while the connect is
        // still pending.
        slider.value = 80;
        var clock = Stopwatch.StartNew();
        Designer.Frames();
        long ms = clock.ElapsedMilliseconds;
        busy.Stop();

        Assert.True(ms < 2000, ms + " ms");
    }

    [Theory]
    [InlineData(TCP)]
    [InlineData(WEBSOCKET)]
    public void NewPreferencesReconnectAndRegisterTheGroupsAgain(AlrotecCommunicator.ConnectionType via)
    {
        using Link m = Link.Open(via);

        // Entering Group2 swaps the registered group, and the catalogue must follow it.
        Link.Group("Group2");
        Assert.True(m.WaitFor(() => AlrotecUnity.allSharedVars.ContainsKey("Brightness")));
        Assert.DoesNotContain("Volume", AlrotecUnity.GetAllAlrotecObjectNames());
        Assert.Empty(AlrotecUnity.allSharedTasks);   // Group2 has none: Group1's went with it
        // Two connects: the one from Link.Open and the reconnect after the group changed.
        Assert.Equal(2, m.Log.Count(l => l.Contains("] connect ")));
        if (via == WEBSOCKET) return;   // the WebSocket address is fixed in the code: no IP or port applies to it

        // Only the address text changes, yet the link must reconnect and register Group2 again.
        Enter(PanelManager.menu.mwPreferences.if_IpAddress.GetComponent<TMP_InputField>(), "localhost");
        Assert.True(m.WaitFor(() => m.Log.Count(l => l.Contains("registergroup sharedgroup='Group2'")) == 2));
        // A second server with its own log proves that the next port change moves the link to a
        // different host.
        var other = new ManagerServer(Path.Combine(Designer.Root, "stubs/MedialonManager/example.xml"));
        var otherLog = new List<string>();
        other.Log = l => { lock (otherLog) otherLog.Add(l); };
        // Port 0 picks a free TCP port; -1 starts no WebSocket.
        other.Start(0, -1);
        try
        {
            Enter(PanelManager.menu.mwPreferences.if_Port, other.TcpPort.ToString());
            Assert.True(m.WaitFor(() => { lock (otherLog) return otherLog.Any(l => l.Contains("registergroup sharedgroup='Group2' acceptevents='1' => Success")); }));
        }
        finally { other.Stop(); }
    }

    [Fact]
    public void HttpModeLoadsThePanelAndItsIconsFromTheWebFolder()
    {
        // This test uses no Link, so it starts its own clean project.
        Designer.NewProject();
        // Any PNG bytes serve as the icon file.
        byte[] png = File.ReadAllBytes(Path.Combine(Designer.Root, "src/Assets/Resources/ExternalResources/Images/failedImage.png"));
        // A one-page panel whose button names play.png as its OffImage, so loading it must also
        // fetch the icon.
        string panel = "<Marquee><AllPages Name='AllPages'><Page Name='Page_1'><Button Name='Play' PrefabName='Blue_Basic' OffImage='play.png' /></Page></AllPages></Marquee>";
        using var web = new WebFolder(new Dictionary<string, byte[]> { ["/Show.mrq"] = Encoding.UTF8.GetBytes(panel), ["/Icons/play.png"] = png });
        // The HTTP settings are saved here and restored in finally.
        string folder = C.domainFolderHttpGet, project = C.projectNameHttpGet;
        try
        {
            C.domainFolderHttpGet = web.Url;
            C.projectNameHttpGet = "Show.mrq";
            PanelManager.isExternal = true;        // what PanelManager.Awake sets from isHttpGet
            C.StartCoroutine(C.OnResponse());      // what the communicator's Start then runs

            // The null-conditionals cover the frames before the widget or its sprite exist.
            Assert.True(Link.Until(() => Widget.GetWidget("Play")?.boundObject.transform.Find("OffImage").GetComponent<Image>().sprite?.name == "play.png", true));
            // The panel is fetched first and the icon after it.
            Assert.Equal(new[] { "/Show.mrq", "/Icons/play.png" }, web.Served);
            Assert.Contains(PanelManager.loadInIcons.allSprites, s => s.name == "play.png");
        }
        finally
        {
            C.domainFolderHttpGet = folder;
            C.projectNameHttpGet = project;
            PanelManager.isExternal = false;
            // The icon loaded into the static lists is removed so later tests do not see it.
            GameObject icon = PanelManager.loadInIcons.IconObjs.Find(g => g.name == "play.png");
            PanelManager.loadInIcons.IconObjs.Remove(icon);
            UnityEngine.Object.Destroy(icon);
            PanelManager.loadInIcons.allSprites.RemoveAll(s => s.name == "play.png");
        }
    }

    // --- helpers ---
    static Widget Add(WidgetHelper.WidgetTypes type, string prefab)
    {
        // The widget is created on the current page; two frames let it finish setting up before it
        // is used.
        Widget w = WidgetHelper.CreateFromType(type, null, PanelManager.pageManager.GetCurrentPage(), prefab);
        Designer.Frames(2);
        return w;
    }

    // A widget with one attribute bound to a shared variable (Bind: one more of its attributes), as the inspector binds it (InspectorCallBack.OnUpdateSharedVar).
    static Widget Bound(WidgetHelper.WidgetTypes type, string prefab, string key, string sharedVar) => Bind(Add(type, prefab), key, sharedVar);
    static Widget Bind(Widget w, string key, string sharedVar)
    {
        // Binds the attribute, records the variable's type on it, then hands it the variable
        // itself, so an enum attribute knows its items before any value arrives.
        w.UpdateAttribSharedVar(key, sharedVar);
        w.UpdateSharedVarType(key, AlrotecUnity.allSharedVars[sharedVar].GetVarType());
        w.SmartUpdateAttrib(key, AlrotecUnity.allSharedVars[sharedVar]);
        Designer.Frames();
        return w;
    }

    static Slider SliderOf(Widget w) => w.boundObject.GetComponent<Slider>();
    /// <summary>
    /// Throws if the label's second word is not a number.
    /// </summary>
    static int Count(GameObject label) => int.Parse(label.GetComponent<Text>().text.Split(' ')[1]);

    static void Enter(TMP_InputField field, string text)
    {
        // Setting the text alone does not raise onEndEdit, so it is raised as when the user leaves
        // the field; the frame lets the handlers run.
        field.text = text;
        field.onEndEdit.Invoke(text);
        Designer.Frames();
    }

    // The Manager stand-in in this process; the designer pointed at it through the preferences (Port, SharedGroup list).
    sealed class Link : IDisposable
    {
        /// <summary>
        /// Replaced by Restart; the log list below outlives each server.
        /// </summary>
        public ManagerServer server;
        readonly List<string> log = new List<string>();
        /// <summary>
        /// The server threads add lines, so readers get a copy taken under the lock.
        /// </summary>
        public string[] Log { get { lock (log) return log.ToArray(); } }

        public static Link Open(AlrotecCommunicator.ConnectionType via)
        {
            // Every link starts from a new project, so widgets and bindings from earlier tests are
            // gone.
            Designer.NewProject();
            var m = new Link();
            if (via == WEBSOCKET)
            {
                // WebSocket only, on port 8765, with no TCP port.
                m.Restart(-1, 8765);
                C.choosenConnection = WEBSOCKET;
            }
            else
            {
                // Port 0 gives an ephemeral TCP port, which is then typed into the preferences.
                m.Restart(0);
                Enter(PanelManager.menu.mwPreferences.if_Port, m.server.TcpPort.ToString());
            }
            Group("Group1");
            // Ready once Group1's objects were requested, both tasks arrived and Volume is known.
            Assert.True(m.WaitFor(() => m.Log.Any(l => l.Contains("getobjectlist parentobject='Group1'")) && AlrotecUnity.allSharedTasks.Count == 2 && AlrotecUnity.allSharedVars.ContainsKey("Volume")), "not registered");
            return m;
        }

        public void Restart(int tcpPort, int wsPort = -1)
        {
            server = new ManagerServer(Path.Combine(Designer.Root, "stubs/MedialonManager/example.xml"));
            server.Log = l => { lock (log) log.Add(l); };
            server.Start(tcpPort, wsPort);
        }

        // The status bar's Live box, as the user ticks it (AlrotecCommunicator.ConnectionTickBox).
        public void Run()
        {
            C.tickbox.GetComponent<Toggle>().isOn = true;
            Designer.Frames(2);
        }

        /// <summary>
        /// 300 rounds of a frame and a 10 ms sleep give at least about 3 seconds.
        /// </summary>
        public bool WaitFor(Func<bool> done, int frames = 300) => Until(done, true, frames);

        // Real time for the link's thread, with or without frames between.
        public static bool Until(Func<bool> done, bool frames = false, int n = 300)
        {
            for (int i = 0; i < n && !done(); i++)
            {
                if (frames) Designer.Frames();
                Thread.Sleep(10);
            }
            // The condition is checked once more, so one met during the last sleep still counts.
            return done();
        }

        public static void Group(string name) =>
            Enter(PanelManager.menu.mwPreferences.l_sharedGroups.transform.Find("Scroll Area").Find("List").GetChild(0).GetComponent<TMP_InputField>(), name);

        public void Dispose()
        {
            C.tickbox.GetComponent<Toggle>().isOn = false;
            server.Stop();
            C.choosenConnection = TCP;
            Group("");
            Enter(PanelManager.menu.mwPreferences.if_IpAddress.GetComponent<TMP_InputField>(), "127.0.0.1");
            Enter(PanelManager.menu.mwPreferences.if_Port, "9255");
            AlrotecUnity.allSharedVars.Clear();      // as a designer that never reached a Manager
        }
    }

    // A web folder on 127.0.0.1 serving fixed files (the HTTP mode's domainFolderHttpGet).
    sealed class WebFolder : IDisposable
    {
        readonly HttpListener http = new HttpListener();
        readonly List<string> served = new List<string>();
        public readonly string Url;
        public string[] Served { get { lock (served) return served.ToArray(); } }

        public WebFolder(Dictionary<string, byte[]> files)
        {
            // A listener on port 0 finds a free port and releases it so HttpListener can bind that
            // port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            http.Prefixes.Add(Url + "/");
            http.Start();
            // A background thread does not keep the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // After Stop, GetContext throws, the catch swallows it, and the loop ends.
                        HttpListenerContext ctx = http.GetContext();
                        string path = ctx.Request.Url.AbsolutePath;
                        // Every requested path is recorded, found or not; unknown paths get 404.
                        lock (served) served.Add(path);
                        if (files.TryGetValue(path, out byte[] body)) ctx.Response.OutputStream.Write(body);
                        else ctx.Response.StatusCode = 404;
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stopping the listener also ends the serving thread.
        /// </summary>
        public void Dispose() => http.Stop();
    }
}
