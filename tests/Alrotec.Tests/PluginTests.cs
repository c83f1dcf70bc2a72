/*
 * Runs the designer's user interface from xUnit to check the Marquee page actions, the Juggler
 * wall editor and the preference toggle that starts and stops Juggler. Every action goes through a
 * real button or menu option whose action attribute holds "Plugin.Action[;argument]". Pointer
 * input is fed through Input and advanced with Designer.Frames. The Wall helper builds the Juggler
 * panel on a fresh project and can start a local ManagerServer. WaitFor polls until values shared
 * with that server arrive. Static state such as PanelManager, JugglerPlugin and PluginAPI is
 * shared by all tests, so each test undoes what it changes: Wall.Dispose, the finally blocks and
 * the trailing NewProject calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using MedialonManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 12: the Marquee plugin's actions, the Juggler video-wall editor, the plugin toggle.
public class PluginTests
{
    // --- Marquee actions ---

    [Theory]
    [InlineData("Marquee.FirstPage", false, "Page_1")]
    [InlineData("Marquee.PrevPage", true, "Page_1")]
    [InlineData("Marquee.NextPage", false, "Page_3")]
    [InlineData("Marquee.LastPage", true, "Page_3")]
    [InlineData("Marquee.GoToPage;Page_3", false, "Page_3")]
    [InlineData("Marquee.GoToPage", true, "Page_2")] // a menu option passes no page
    [InlineData("Manager.PauseTask", true, "Page_2")] // nor a task
    public void MarqueePageActionsRunFromAButtonOrAMenuOption(string action, bool menuOption, string page)
    {
        // Three pages, with Page_2 current, so a jump to either end or a one-step move gives a
        // different page than staying. PrevPage and FirstPage both give Page_1; NextPage and
        // LastPage both give Page_3.
        Designer.NewProject();
        PanelManager.pageManager.AddPage();
        PanelManager.pageManager.AddPage();
        PanelManager.pageManager.GoToPage("Page_2", true);
        Button clicked;
        if (menuOption)
        {
            // The menu option takes its action through menuActionKey, not actionKey, and the
            // button of the newest option in allOptions is the one that gets clicked.
            var menu = (WidgetMenu)WidgetHelper.CreateFromType("Menu", null, PanelManager.pageManager.GetCurrentPage(), "Menu");
            menu.AddNewMenuOption();
            MenuOption option = WidgetMenu.allOptions.Last();
            option.UpdateAttrib(XmlAttrib.menuActionKey.key, action);
            clicked = option.boundObject.GetComponent<Button>();
        }
        else clicked = AddButton(action).boundObject.GetComponent<Button>();
        // Escape before the click and F5 at the end bracket the action. Wall's constructor and
        // Dispose pair the same two keys.
        Designer.Key(KeyCode.Escape);

        clicked.onClick.Invoke();
        // Two frames let a page change started by the click finish before the current page is
        // read.
        Designer.Frames(2);

        // The GoToPage and PauseTask menu cases expect Page_2: without an argument the action
        // leaves the current page as it was.
        Assert.Equal(page, PanelManager.pageManager.GetCurrentPage().GetAttrib(XmlAttrib.nameKey.key));
        Designer.Key(KeyCode.F5);
    }

    [Fact]
    public void TheInspectorsActionListOffersThePluginActionsAndSetsTheButtonsActionDown()
    {
        Designer.NewProject();
        Widget button = AddButton("");
        // The click lands 15 units right of and 15 below the button's transform position. Screen y
        // points up, so -15 is downward. This selects the button and fills the inspector.
        Click(button.boundObject.transform.position + new Vector3(15, -15, 0));
        // Finds the inspector field bound to actionKey; its "Value" child holds the searchable
        // list of action names.
        SearchListControl2 list = AlrotecInspector.fields.First(f => f && f.GetComponent<InspectorCallBack>().keyBinding == XmlAttrib.actionKey.key).transform.Find("Value").GetComponent<SearchListControl2>();

        list.inputField.Select();
        Designer.Frames(2);
        // Subset, not Equal, so other actions in the list do not fail the test.
        Assert.Subset(list.allText.Select(t => t.name).ToHashSet(), new HashSet<string> { "Manager.StartTask", "Manager.PauseTask", "Manager.StopTask", "Marquee.FirstPage", "Marquee.PrevPage", "Marquee.NextPage", "Marquee.LastPage", "Marquee.GoToPage" });
        Click(list.allText.First(t => t.name == "Marquee.NextPage").transform.position + new Vector3(10, -5, 0));
        // Deactivating the input field commits the pick to the button.
        list.inputField.DeactivateInputField();
        Designer.Frames(2);
        // The stored value gains ";Page_1", the new project's only page, after the picked action
        // name.
        Assert.Equal("Marquee.NextPage;Page_1", button.GetAttrib(XmlAttrib.actionKey.key));
    }

    // --- Juggler: windows on the canvas ---

    [Fact]
    public void AnInputDroppedOnThePannedCanvasLandsWhereDroppedClaimedByThisMachine()
    {
        using var wall = new Wall();
        NewPreset("Show A");
        // CanvasDragOn makes a drag on the canvas pan it instead of moving a window.
        Press("Juggler.1To1View");
        Press("Juggler.CanvasDragOn");
        Vector3 grab = wall.At(wall.canvas, 600, 300);
        Drag(grab, grab + new Vector3(-100, 40, 0));
        Press("Juggler.CanvasDragOff");
        // The expected -100,10 matches a start at 0,50 (a 500-high canvas centred in the 600-high
        // view) moved 100 left and 40 up. Widget y grows downward, so the upward drag of 40 lowers
        // y from 50 to 10.
        Assert.Equal(("-100", "10"), (wall.canvas.GetAttrib(XmlAttrib.xPosKey.key), wall.canvas.GetAttrib(XmlAttrib.yPosKey.key)));

        // Drop takes canvas coordinates, so the panned offset must not change where the window
        // lands.
        Widget input = wall.Drop(2, 300, 120);

        Assert.Same(wall.canvas, input.parent);
        Assert.Equal(("300", "120"), (input.GetAttrib(XmlAttrib.xPosKey.key), input.GetAttrib(XmlAttrib.yPosKey.key)));
        Assert.Equal(JugglerPlugin.myIP, input.GetAttrib(XmlAttrib.ownerKey.key));
        // A window owned by this machine gets this blue shadow; a window owned by another client
        // turns red in the sync test.
        Assert.Equal("0,0,255,255", input.GetAttrib(XmlAttrib.shadowColourKey.key));
        Assert.True(input.children.All(c => c.boundObject.activeSelf));
        // The selected-window fields show x, y, width and height; window 2 starts at 100x75.
        Assert.Equal(new[] { "300", "120", "100", "75" }, wall.display.Select(d => d.GetAttrib(XmlAttrib.textKey.key)));
    }

    [Fact]
    public void AWallWithoutTheSelectedWindowsFieldsSelectsAndMovesItsWindowsWithoutErrors()
    {
        // Without the four selected-window fields, display is empty and the plugin has nowhere to
        // write the selection.
        using var wall = new Wall(fields: false);
        var errors = new List<string>();
        // Only LogType.Exception entries are collected, so warnings and errors logged as text do
        // not fail the test.
        Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            NewPreset("Show A");
            Widget input = wall.Drop(1, 100, 50);
            // Grabbing the window at 50,30 and releasing at 150,60 moves it by 100,30: from 100,50
            // to 200,80.
            Drag(wall.At(input, 50, 30), wall.At(input, 150, 60));
            Assert.Equal("200,80", Pos(input));
        }
        finally { Application.logMessageReceived -= log; }
        Assert.Empty(errors);
    }

    [Fact]
    public void TypedValuesPlaceAndSizeTheSelectedWindowAndItsCornerHandleResizesItKeepingItsAspect()
    {
        using var wall = new Wall();
        NewPreset("Show A");
        Widget input = wall.Drop(1, 100, 100);
        // The fields are zipped in order x, y, width, height, and each is typed and committed in
        // turn.
        foreach ((Widget display, string value) in wall.display.Zip(new[] { "210", "95", "320", "180" })) Type(display, value);
        // The height is read from the window's first child, while the width is read from the
        // window itself.
        Assert.Equal(("210,95", "320", "180"), (Pos(input), input.GetAttrib(XmlAttrib.widthKey.key), ((Widget)input.children[0]).GetAttrib(XmlAttrib.heightKey.key)));

        // children[2] is the corner handle; grabbing 5,5 inside it starts the resize.
        Vector3 handle = wall.At((Widget)input.children[2], 5, 5);
        Drag(handle, handle + new Vector3(160, 0, 0));

        // 320x180 is 16:9. Dragging 160 to the right makes the width 480, and the height follows
        // at 480*9/16 = 270.
        Assert.Equal(("480", "270"), (input.GetAttrib(XmlAttrib.widthKey.key), input.GetAttrib(XmlAttrib.heightKey.key)));
        // The handle ends 30 in from the new corner: 480-30 = 450 and 270-30 = 240.
        Assert.Equal("450,240", Pos((Widget)input.children[2]));
    }

    // window 1 (selected first: the reference) at 400,120 sized 200x150; window 2 at 100,50 sized 100x75; canvas 1150x500
    [Theory]
    [InlineData("Juggler.AlignTop", "400,120", "100,120")]
    [InlineData("Juggler.AlignBottom", "400,120", "100,195")]
    [InlineData("Juggler.AlignLeft", "400,120", "400,50")]
    [InlineData("Juggler.AlignRight", "400,120", "500,50")]
    [InlineData("Juggler.AlignCentreX", "250,120", "250,50")]
    [InlineData("Juggler.AlignCentreY", "400,85", "100,85")]
    [InlineData("Juggler.CanvasAlignLeft", "0,120", "0,50")]
    [InlineData("Juggler.CanvasAlignRight", "950,120", "1050,50")]
    [InlineData("Juggler.CanvasAlignTop", "400,0", "100,0")]
    [InlineData("Juggler.CanvasAlignBottom", "400,350", "100,425")]
    public void AlignAndSnapMoveTheMultiSelectedWindows(string action, string first, string second)
    {
        using var wall = new Wall();
        NewPreset("Show A");
        // Window 2 is dropped first and window 1 last, so window 1 is selected when its size is
        // typed. MultiSelect then adds window 2, making window 1 the reference.
        Widget w2 = wall.Drop(2, 100, 50), w1 = wall.Drop(1, 400, 120);
        // display[2] and display[3] are the width and height fields, giving window 1 its 200x150
        // size.
        Type(wall.display[2], "200");
        Type(wall.display[3], "150");
        Press("Juggler.MultiSelect");
        Click(wall.At(w2, 10, 10));
        // Order matters here: the first entry of selected is the one the other windows align to.
        Assert.Equal(new[] { w1, w2 }, JugglerPlugin.selected);

        Press(action);

        // Bottom: 120+150-75 = 195. Right: 400+200-100 = 500. CentreX puts both at (400+100)/2 =
        // 250, and CentreY at (120+50)/2 = 85. Canvas right: 1150-200 = 950 and 1150-100 = 1050.
        // Canvas bottom: 500-150 = 350 and 500-75 = 425.
        Assert.Equal((first, second), (Pos(w1), Pos(w2)));
    }

    [Theory]
    [InlineData("Juggler.SendToBack", 1, 0)]
    [InlineData("Juggler.DecrementLayer", 1, 0)]
    [InlineData("Juggler.SendToFront", 0, 1)]
    [InlineData("Juggler.IncrementLayer", 0, 1)]
    public void LayerActionsReorderTheSelectedWindow(string action, int window, int layer)
    {
        using var wall = new Wall();
        NewPreset("Show A");
        // Window 2, dropped last, is the one selected unless window 0 is clicked.
        Widget[] windows = { wall.Drop(1, 100, 50), wall.Drop(2, 300, 50) };
        // Clicking window 0 selects it so the action moves window 0 forward. For the back cases,
        // window 1 is already selected.
        if (window == 0) Click(wall.At(windows[0], 10, 10));

        Press(action);

        // The sibling index and the layer attribute must agree, and the other window takes the
        // remaining index, 1 - layer.
        Assert.Equal(layer, windows[window].GetSiblingIndex());
        Assert.Equal(1 - layer, windows[1 - window].GetSiblingIndex());
        Assert.Equal(layer.ToString(), windows[window].GetAttrib(XmlAttrib.layerKey.key));
    }

    [Fact]
    public void FullViewFitsTheCanvasToTheManagersCanvasSizeAndZoomScalesIt()
    {
        using var wall = new Wall(manager: true);
        wall.server.SetVariable("canvas_width", "2300");
        wall.server.SetVariable("canvas_height", "1000");
        // Waits until the designer has taken the new canvas height from the server, so FullView
        // reads 2300x1000 and not the starting 1150x500.
        Assert.True(WaitFor(() => AlrotecUnity.GetAlrotecObject("canvas_height") == "1000"));

        Press("Juggler.FullView");
        Assert.Equal(("2300", "1000"), (wall.canvas.GetAttrib(XmlAttrib.widthKey.key), wall.canvas.GetAttrib(XmlAttrib.heightKey.key)));
        // 1150/2300 = 0.5 and 600/1000 = 0.6, and the smaller ratio fits both sides.
        Assert.Equal(new Vector3(0.5f, 0.5f, 0), wall.canvas.boundObject.transform.localScale);
        // At 0.5 the canvas is 1150x500 on screen, centred in the 600-high view at y (600-500)/2 =
        // 50.
        Assert.Equal(("0", "50"), (wall.canvas.GetAttrib(XmlAttrib.xPosKey.key), wall.canvas.GetAttrib(XmlAttrib.yPosKey.key)));

        Press("Juggler.ZoomIn");
        // One ZoomIn step adds 0.1 to the scale; 4 is the number of decimal places compared.
        Assert.Equal(0.6f, wall.canvas.boundObject.transform.localScale.x, 4);
        Press("Juggler.ZoomOut");
        Assert.Equal(0.5f, wall.canvas.boundObject.transform.localScale.x, 4);
    }

    // --- Juggler: templates, presets, erase ---

    [Fact]
    public void TemplatesAreCreatedListedLoadedAndRemovedFromTheirListAndTheTemplatesPanel()
    {
        using var wall = new Wall();
        // Quad's two windows split the 1150-wide canvas into halves at x 0 and 575, each 575x250.
        NewTemplate(() => Press("Juggler.CreateTemplate"), "Quad", "0,0,575,250", "575,0,575,250");
        Assert.Equal("Quad", wall.templates.GetAttrib(XmlAttrib.dropdownItemsKey.key));

        Designer.Key(KeyCode.F5); // a group named "templates" becomes Juggler's templates panel: list, + and trash buttons
        Widget panel = Wall.Add("Group", "", 1250, 400);
        panel.UpdateAttrib(XmlAttrib.nameKey.key, "templates");
        Designer.Key(KeyCode.Escape);
        // The panel's first child is the list; its second child holds the + and trash buttons as
        // its second and third children.
        Widget list = (Widget)panel.children[0];
        Button add = panel.children[1].children[1].boundObject.GetComponent<Button>(), remove = panel.children[1].children[2].boundObject.GetComponent<Button>();
        NewTemplate(() => add.onClick.Invoke(), "Solo", "100,100,950,300");
        Assert.Equal("Quad;Solo", list.GetAttrib(XmlAttrib.dropdownItemsKey.key));

        Pick(list, "Quad");
        // Only active canvas children count, as windows of templates that are not loaded stay on
        // the canvas but inactive.
        Assert.Equal(new[] { "0,0", "575,0" }, wall.canvas.children.Where(c => c.boundObject.activeSelf).Select(c => Pos((Widget)c)));

        // Trash removes the template that is loaded, here Quad, from the panel's list, from
        // allTemplates and from the canvas.
        remove.onClick.Invoke();
        Designer.Frames();
        Assert.Equal("Solo", list.GetAttrib(XmlAttrib.dropdownItemsKey.key));
        Assert.Equal(new[] { "Solo" }, JugglerPlugin.allTemplates.Select(t => t.name));
        Assert.Equal(new[] { "100,100" }, wall.canvas.children.Select(c => Pos((Widget)c)));
    }

    [Fact]
    public void PresetsAreListedPickedSavedWithTheProjectLoadedBackAndRemoved()
    {
        using var wall = new Wall();
        NewPreset("Show A");
        // The window dropped into Show A is kept to check later that picking the preset shows it
        // alone.
        Widget a = wall.Drop(2, 100, 50);
        NewPreset("Show B");
        wall.Drop(1, 300, 200);
        wall.Drop(2, 600, 20);
        Assert.Equal("Show A;Show B", wall.presets.GetAttrib(XmlAttrib.dropdownItemsKey.key));
        Pick(wall.presets, "Show A");
        Assert.Equal(new[] { a }, wall.canvas.children.Where(c => c.boundObject.activeSelf));

        // Without a saved project, Save must leave the file at this path untouched, so its write
        // time is compared before and after.
        DateTime unsaved = File.GetLastWriteTimeUtc("/Plugins/JugglerPlugin/JugglerPlugin.xml"); // the path without a project
        Press("Juggler.Save");
        Assert.Equal(unsaved, File.GetLastWriteTimeUtc("/Plugins/JugglerPlugin/JugglerPlugin.xml"));
        Press("Juggler.Load"); // nothing there to load: the presets stay
        Assert.Equal(new[] { "Show A=1", "Show B=2" }, JugglerPlugin.allPresets.Select(p => p.name + "=" + p.template.windows.Count));
        Assert.Equal(new[] { a }, wall.canvas.children.Where(c => c.boundObject.activeSelf));
        // SaveAs gives the project a folder; Save then writes the plugin file under it.
        string dir = SaveAs("Wall");
        Press("Juggler.Save");
        Designer.Key(KeyCode.S, KeyCode.LeftControl); // the project save keeps them
        var doc = new XmlDocument();
        doc.Load(Path.Combine(dir, "Plugins/JugglerPlugin/JugglerPlugin.xml"));
        // Each Preset element holds one child per window, with its Name, XPosition and YPosition;
        // the expected strings join them as name@x,y.
        Assert.Equal(new[] { "Show A:Input_-_2@100,50", "Show B:Input_-_1@300,200 Input_-_2@600,20" }, doc.SelectNodes("/JugglerPlugin/PresetList/Preset").Cast<XmlElement>()
            .Select(p => p.GetAttribute("Name") + ":" + string.Join(" ", p.ChildNodes.Cast<XmlElement>().Select(g => $"{g.GetAttribute("Name")}@{g.GetAttribute("XPosition")},{g.GetAttribute("YPosition")}"))));

        Press("Juggler.Load");
        Assert.Equal(new[] { "Show A=1", "Show B=2" }, JugglerPlugin.allPresets.Select(p => p.name + "=" + p.template.windows.Count));
        // After Load the window is looked up again rather than reusing a, since the load may
        // rebuild the canvas children.
        a = (Widget)Assert.Single(wall.canvas.children, c => c.boundObject.activeSelf);
        Assert.Equal("100,50", Pos(a));
        Pick(wall.presets, "Show B"); // each preset has its row again
        Assert.Equal(2, wall.canvas.children.Count(c => c.boundObject.activeSelf));

        Pick(wall.presets, "Show A");
        Press("Juggler.RemovePreset");
        Assert.Equal("Show B", wall.presets.GetAttrib(XmlAttrib.dropdownItemsKey.key));
        // Removing the preset sends its window back to its ribbon slot, the second slot for input
        // 2, at 0,0.
        Assert.Equal((wall.ribbon.children[1], "0,0"), (a.parent, Pos(a)));
        // The parent of dir is the unique folder from SaveAs, so it and the project both go.
        Directory.Delete(Path.GetDirectoryName(dir), true);
    }

    [Fact]
    public void EraseAllWindowsClearsTheCanvasOnlyAfterYes()
    {
        using var wall = new Wall();
        Transform modal = JugglerPlugin.eraseCheckWindow.transform;
        Press("Juggler.EraseAllWindows");
        // With no preset yet, Yes still closes the modal.
        modal.Find("Content/Bttns/Yes").GetComponent<Button>().onClick.Invoke(); // no preset yet: nothing to erase
        Assert.False(modal.gameObject.activeSelf);
        NewPreset("Show A");
        Widget kept = wall.Drop(1, 100, 50);
        NewPreset("Show B");
        wall.Drop(1, 100, 50);
        wall.Drop(2, 300, 50);

        Press("Juggler.EraseAllWindows");
        Assert.True(modal.gameObject.activeSelf);
        modal.Find("Content/Bttns/No").GetComponent<Button>().onClick.Invoke();
        // A's window stays on the canvas, hidden, next to B's two windows: three children, which
        // No leaves in place.
        Assert.Equal(3, wall.canvas.children.Count);
        Press("Juggler.EraseAllWindows");
        modal.Find("Content/Bttns/Yes").GetComponent<Button>().onClick.Invoke();
        Designer.Frames();

        Assert.False(modal.gameObject.activeSelf);
        // Only the current preset (B) is erased; A's window stays on the canvas.
        Assert.Equal(new[] { kept }, wall.canvas.children); // Show A's window stays, hidden
        Assert.Empty(JugglerData.Preset.current.template.windows);
        // Each ribbon slot again holds a window for its input, one per input up to MaxInputs 2.
        Assert.Equal(new[] { "Input_-_1", "Input_-_2" }, wall.ribbon.children.Select(s => ((Widget)s.children[0]).GetAttrib(XmlAttrib.nameKey.key)));
    }

    // --- Juggler: undo/redo, touch keyboard ---

    [Fact]
    public void JugglerUndoAndRedoItsMoveAndResize()
    {
        using var wall = new Wall();
        NewPreset("Show A");
        Widget input = wall.Drop(1, 100, 50);
        // The move from 100,50 to 200,80 and the resize from 100 to 200 wide are two steps; each
        // Undo reverts the newer one first.
        Drag(wall.At(input, 50, 30), wall.At(input, 150, 60));
        Assert.Equal("200,80", Pos(input));
        Vector3 handle = wall.At((Widget)input.children[2], 5, 5);
        Drag(handle, handle + new Vector3(100, 0, 0));
        Assert.Equal("200", input.GetAttrib(XmlAttrib.widthKey.key));

        Press("Juggler.Undo");
        Assert.Equal("100", input.GetAttrib(XmlAttrib.widthKey.key));
        Press("Juggler.Undo");
        Assert.Equal("100,50", Pos(input));
        Press("Juggler.Redo");
        Press("Juggler.Redo");
        Assert.Equal(("200,80", "200"), (Pos(input), input.GetAttrib(XmlAttrib.widthKey.key)));
    }

    [Fact]
    public void TouchModeShowsTheOnScreenKeyboardForTheModalsNameField()
    {
        using var wall = new Wall();
        GameObject keyboard = GameObject.Find("OnScreenKeyboard");
        Press("Juggler.CreatePreset");
        TMP_InputField name = JugglerPlugin.createTemplatePresetWindow.transform.Find("Content/Name/InputField (TMP)").GetComponent<TMP_InputField>();
        // onSelect is invoked by hand, since no pointer event focuses the field.
        name.onSelect.Invoke("");
        // Before touch mode the keyboard's layout child stays hidden when the field is selected.
        Assert.False(keyboard.transform.Find("kb_eng_sml").gameObject.activeSelf);

        Press("Juggler.ToggleTouchMode");
        name.onSelect.Invoke("");

        Assert.Equal("True", JugglerPlugin.juggler.GetAttrib(XmlAttrib.toggleTouchKey.key));
        Assert.True(keyboard.transform.Find("kb_eng_sml").gameObject.activeSelf);
        // The keyboard must type into the modal's name field.
        Assert.Same(name, keyboard.GetComponent<KeyboardScript>().TextField);
        // Hiding the layout again keeps the keyboard from carrying over into later tests.
        keyboard.transform.Find("kb_eng_sml").gameObject.SetActive(false);
    }

    // --- Juggler: sync through the Manager; the toggle that stops sending ---

    [Fact]
    public void WindowChangesGoToTheManagerAnotherClientsChangesMoveTheWindowsAndCommsToggleKeepsChangesLocal()
    {
        using var wall = new Wall(manager: true);
        NewPreset("Show A");
        // Window 2 takes layer 7 while still in the ribbon; the drop must replace it with the
        // layer it sends, 0.
        wall.server.SetVariable("window_02_layer", "7"); // a stale layer: the drop sets and sends its own
        Assert.True(WaitFor(() => wall.Window(2).GetAttrib(XmlAttrib.layerKey.key) == "7"));
        Widget w2 = wall.Drop(2, 100, 50);
        Type(wall.display[2], "400");
        var expected = new Dictionary<string, string> { ["x"] = "100", ["y"] = "50", ["width"] = "400", ["height"] = "180", ["enabled"] = "1",
            ["layer"] = "0", ["owner"] = JugglerPlugin.myIP, ["added"] = "1", ["removed"] = "0", ["input"] = "NDI-HOST.example (Test Pattern)" };
        // Height 180 comes from the server's starting value, width 400 is the typed one, and
        // added=1 marks the drop. Describe() becomes the failure message.
        Assert.True(WaitFor(() => expected.All(e => wall.server.GetValue("window_02_" + e.Key) == e.Value)), wall.server.Describe());

        Widget w1 = wall.Window(1);
        // The source name is listed only while the remote client's variables are set; the
        // receiver's sourceName checked below takes the same name.
        Klak.Ndi.NdiManager.SourceNames.Add("CAM-1 (Stage)");
        foreach ((string v, string value) in new[] { ("x", "300"), ("y", "200"), ("owner", "10.0.0.9"), ("input", "CAM-1 (Stage)"), ("added", "1") }) wall.server.SetVariable("window_01_" + v, value);
        Klak.Ndi.NdiManager.SourceNames.Clear();
        Assert.True(WaitFor(() => w1.parent == wall.canvas && Pos(w1) == "300,200"));
        Assert.Equal("255,0,0,255", w1.GetAttrib(XmlAttrib.shadowColourKey.key));
        // A window owned by another client cannot be dragged here, as its movable-group component
        // is off.
        Assert.False(w1.boundObject.GetComponent<rtMovableGroup>().enabled);
        Assert.Equal("CAM-1 (Stage)", w1.children[1].boundObject.GetComponent<Klak.Ndi.NdiReceiver>().sourceName);

        wall.server.SetVariable("window_02_x", "700");
        Assert.True(WaitFor(() => w2.GetAttrib(XmlAttrib.xPosKey.key) == "700"));
        wall.server.SetVariable("window_01_removed", "1");
        // removed=1 sends window 1 back to its ribbon slot, at 0,0 and with no owner.
        Assert.True(WaitFor(() => w1.parent == wall.ribbon.children[0]));
        Assert.Equal(("0,0", ""), (Pos(w1), w1.GetAttrib(XmlAttrib.ownerKey.key)));

        Press("Juggler.CommsToggle"); // this tablet's changes stay here
        try
        {
            // display[0] is the x field and window 2 is still selected, so this retypes window 2's
            // x.
            Type(wall.display[0], "250");
            // The sleep and frames give a send time to reach the server, so a still-unchanged 700
            // shows that none was made.
            Thread.Sleep(300);
            Designer.Frames(3);
            Assert.Equal(("250", "700"), (w2.GetAttrib(XmlAttrib.xPosKey.key), wall.server.GetValue("window_02_x")));
        }
        finally { Press("Juggler.CommsToggle"); }
        Type(wall.display[0], "260");
        Assert.True(WaitFor(() => wall.server.GetValue("window_02_x") == "260"));
    }

    // --- the plugin toggle ---

    [Fact]
    public void ThePluginToggleStopsJugglerAndStartsItAgainOnce()
    {
        using var wall = new Wall();
        Toggle toggle = PanelManager.menu.mwPreferences.jugglerToggle;
        NewPreset("Show A");
        JugglerPlugin first = JugglerPlugin.juggler;
        // Wall switches Juggler on, and that choice is stored as "True" in the settings node.
        Assert.Equal("True", NodeSettings.GetSettingsNode(AlrotecXmlNode.jugglerPluginToggle).GetSettingsValue());

        toggle.isOn = false;
        Designer.Frames();
        Assert.Null(JugglerPlugin.juggler);
        Assert.DoesNotContain(first, PluginAPI.allPlugins);
        Assert.DoesNotContain("Juggler.CreatePreset", PluginAPI.GetAllActionsNames());
        // Unity's bool test on a destroyed object is false, so this checks that the modal was
        // destroyed along with the plugin.
        Assert.False(JugglerPlugin.createTemplatePresetWindow);

        toggle.isOn = true;
        Designer.Frames();
        // Turning the toggle on again must not add a second Juggler node or plugin, and it starts
        // with no presets.
        Assert.Single(AlrotecXmlNode.allNodes, n => n.nodeName == AlrotecXmlNode.jugglerPluginNodeName);
        Assert.Single(PluginAPI.allPlugins, p => p is JugglerPlugin);
        Assert.Empty(JugglerPlugin.allPresets);
        NewPreset("Show B");
        Assert.Equal("Show B", wall.presets.GetAttrib(XmlAttrib.dropdownItemsKey.key));

        Designer.Key(KeyCode.F5);
        Designer.NewProject(); // the toggle stays on, without a Juggler
        toggle.isOn = false;
        // With no Juggler after NewProject, switching the toggle off still leaves juggler null.
        Assert.Null(JugglerPlugin.juggler);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AProjectThatHoldsJugglerOpensWithOneJuggler(bool olderProject)
    {
        string dir;
        // Wall's Dispose runs after SaveAs, so the file on disk holds the Juggler set up by the
        // constructor.
        using (new Wall()) dir = SaveAs("Wall");
        string file = Path.Combine(dir, "Wall.mrq");
        // This case moves the plugin's content into the project file and deletes the plugin
        // folder, so both layouts are loaded.
        if (olderProject) // its Juggler in the project file, under <Plugins>
        {
            var doc = new XmlDocument();
            doc.Load(file);
            var plugin = new XmlDocument();
            plugin.Load(Path.Combine(dir, "Plugins/JugglerPlugin/JugglerPlugin.xml"));
            // FirstChild of the plugin document's root is imported with its subtree, and the
            // imported copy is appended under /Marquee/Plugins.
            doc.SelectSingleNode("/Marquee/Plugins").AppendChild(doc.ImportNode(plugin.DocumentElement.FirstChild, true));
            doc.Save(file);
            Directory.Delete(Path.Combine(dir, "Plugins/JugglerPlugin"), true);
        }

        AlrotecXmlNode.RemoveAll(); // what PanelManager does with -projectmrq="<file>"
        PanelManager.alrotecMemory.ExtractProjectDetails(file);
        AlrotecXmlNode.Load(file);
        // Two frames let the loaded nodes build their widgets before the asserts.
        Designer.Frames(2);

        Assert.Single(AlrotecXmlNode.allNodes, n => n.nodeName == AlrotecXmlNode.jugglerPluginNodeName);
        Assert.True(PanelManager.menu.mwPreferences.jugglerToggle.isOn);
        // MaxInputs 2, as Wall set it, shows that the saved settings were read and not the
        // defaults.
        Assert.Equal("2", JugglerPlugin.juggler.GetAttrib(XmlAttrib.maxInputKey.key));
        Assert.Equal("juggler.canvas", JugglerPlugin.canvas.GetAttrib(XmlAttrib.behaviourKey.key));
        Assert.Contains(JugglerPlugin.canvas, Widget.allWidgets);
        // Turning Juggler off and starting a new project keeps the loaded plugin out of the next
        // test.
        PanelManager.menu.mwPreferences.jugglerToggle.isOn = false;
        Designer.NewProject();
        Directory.Delete(Path.GetDirectoryName(dir), true);
    }

    // --- helpers ---

    // A Juggler panel on a new project's page: a view group holding the canvas, the input ribbon, the presets and
    // templates lists, the state label and (unless left out) the selected window's X/Y/width/height fields (their
    // "juggler.*" behaviours); then Juggler switched on in the preferences (MaxInputs 2), run mode and Full view. With the Manager
    // stand-in in this process: its shared group "Juggler" holds canvas_width/height and the window_01/02 variables.
    sealed class Wall : IDisposable
    {
        /// <summary>
        /// Null unless the Wall was built with manager; StopManager skips a null server.
        /// </summary>
        public readonly ManagerServer server;
        public readonly Widget canvas, ribbon, presets, templates, state;
        /// <summary>
        /// The x, y, width and height input fields in that order, or empty when fields is false.
        /// </summary>
        public readonly Widget[] display;

        public Wall(bool manager = false, bool fields = true)
        {
            Designer.NewProject();
            if (manager)
            {
                string xml = Path.Combine(Path.GetTempPath(), "pjobs-manager.xml");
                // In each window spec, "width=320".Split('=') gives a default of 320, while "x"
                // has no '=' and gets 0. owner and input are empty strings.
                File.WriteAllText(xml, "<manager><group name='Juggler'><variable name='canvas_width' type='IntegerData' value='1150'/>"
                    + "<variable name='canvas_height' type='IntegerData' value='500'/>" + string.Concat(new[] { "01", "02" }.SelectMany(n =>
                    new[] { "x", "y", "width=320", "height=180", "enabled", "layer", "added", "removed" }.Select(v => v.Split('='))
                    .Select(v => $"<variable name='window_{n}_{v[0]}' type='IntegerData' value='{(v.Length > 1 ? v[1] : "0")}'/>")
                    .Concat(new[] { "owner", "input" }.Select(v => $"<variable name='window_{n}_{v}' type='StringData' value=''/>")))) + "</group></manager>");
                server = StartManager(xml, "Juggler");
            }
            // The view is 1150x600 and holds the canvas at 0,0; the canvas's 1150x500 size sets
            // the fits and alignments the tests expect.
            Widget view = Add("Group", "", 50, 100);
            view.UpdateAttrib(XmlAttrib.widthKey.key, "1150");
            view.UpdateAttrib(XmlAttrib.heightKey.key, "600");
            canvas = Add("Group", "canvas", 0, 0, view);
            ribbon = Add("Group", "window-ribbon", 50, 750);
            presets = Add("List", "presets", 1250, 100);
            templates = Add("List", "templates", 1250, 400);
            state = Add("InputField", "state", 1250, 700);
            // The fields stack 45 apart from y 750: 750, 795, 840, 885.
            display = (fields ? new[] { "x-pos", "y-pos", "width", "height" } : new string[0]).Select((b, i) => Add("InputField", "selected-" + b, 1250, 750 + 45 * i)).ToArray();
            PanelManager.menu.mwPreferences.jugglerToggle.isOn = true;
            // Two inputs mean two ribbon slots, input 1 and input 2, and the window_01 and
            // window_02 variables.
            JugglerPlugin.juggler.UpdateAttrib(XmlAttrib.maxInputKey.key, "2");
            Designer.Key(KeyCode.Escape);
            // FullView must not run before the canvas size has come from the server.
            if (manager) Assert.True(WaitFor(() => AlrotecUnity.allSharedVars.ContainsKey("canvas_width")), "no link to the Manager");
            Press("Juggler.FullView");
        }

        // the ribbon's input N window (the slots side by side, as the ribbon's grid shows them)
        public Widget Window(int n)
        {
            // Slot i is put at x 110*i (0, 110, ...), so the windows in different slots are
            // grabbed at different points.
            for (int i = 0; i < ribbon.children.Count; i++) ((Widget)ribbon.children[i]).UpdateAttrib(XmlAttrib.xPosKey.key, (110 * i).ToString());
            return (Widget)ribbon.children[n - 1].children[0];
        }

        // drags input N from the ribbon to canvas point (x, y)
        public Widget Drop(int n, float x, float y)
        {
            Widget w = Window(n);
            // The drag starts at the window's transform position and ends at the canvas point.
            Drag(w.boundObject.transform.position, At(canvas, x, y));
            return w;
        }

        // the screen point of point (x, y) inside a widget
        public Vector3 At(Widget w, float x, float y)
        {
            Vector3 s = w.boundObject.transform.lossyScale;
            // lossyScale follows the zoom, and y is negated because widget y grows downward. At
            // scale 0.5, point 100,40 is 50 right and 20 down of the widget's position.
            return w.boundObject.transform.position + new Vector3(x * s.x, -y * s.y, 0);
        }

        public void Dispose()
        {
            // F5 first, then Juggler off, then the server stopped, whichever test used the Wall.
            Designer.Key(KeyCode.F5);
            PanelManager.menu.mwPreferences.jugglerToggle.isOn = false;
            StopManager(server);
        }

        public static Widget Add(string type, string behaviour, int x, int y, Widget parent = null)
        {
            // "state" is created as an InputField with the Label_1 prefab. Groups use
            // StandardGroup, lists use List View, and every other type gets InputField.
            string prefab = type == "Group" ? "StandardGroup" : type == "List" ? "List View" : behaviour == "state" ? "Label_1" : "InputField";
            Widget w = WidgetHelper.CreateFromType(type, null, parent ?? PanelManager.pageManager.GetCurrentPage(), prefab);
            w.UpdateAttrib(XmlAttrib.xPosKey.key, x.ToString());
            w.UpdateAttrib(XmlAttrib.yPosKey.key, y.ToString());
            // An empty behaviour leaves the widget without one; any other name is prefixed with
            // "juggler.".
            if (behaviour != "") w.UpdateAttrib(XmlAttrib.behaviourKey.key, "juggler." + behaviour);
            return w;
        }
    }

    // the Manager stand-in, the designer pointed at it through the preferences (shared group, port)
    static ManagerServer StartManager(string xml, string group)
    {
        bool listed = false;
        // listed turns true once the server logs a getobjectlist request for this group, the sign
        // that the designer has connected.
        var server = new ManagerServer(xml) { Log = line => listed |= line.Contains("getobjectlist parentobject='" + group) };
        server.Start(0, -1);
        // The group is set before the port so the designer asks for that group when it links to
        // the new port.
        Type(SharedGroup, group);
        // The port is read from TcpPort after Start, not passed in.
        Type(PanelManager.menu.mwPreferences.if_Port, server.TcpPort.ToString());
        Assert.True(WaitFor(() => listed), "no link to the Manager");
        return server;
    }

    static void StopManager(ManagerServer server)
    {
        if (server == null) return;
        server.Stop();
        // Without this reset the next test would still see this server's shared values.
        AlrotecUnity.ResetAlrotecObjects(); // the Manager's values stay known after it goes: not for the next test
        Type(SharedGroup, "");
        // Clears the shared group and puts the port field back to 9255.
        Type(PanelManager.menu.mwPreferences.if_Port, "9255");
        Designer.Frames(2);
    }

    /// <summary>
    /// The first entry of the preferences' shared-groups list.
    /// </summary>
    static TMP_InputField SharedGroup => PanelManager.menu.mwPreferences.l_sharedGroups.transform.Find("Scroll Area/List").GetChild(0).GetComponent<TMP_InputField>();

    static Widget AddButton(string action)
    {
        Widget button = WidgetHelper.CreateFromType("Button", null, PanelManager.pageManager.GetCurrentPage(), "Blue_Basic");
        button.UpdateAttrib(XmlAttrib.actionKey.key, action);
        // Two frames let the button pick up its action before it is clicked.
        Designer.Frames(2);
        return button;
    }

    // a button with that ActionDown ("Plugin.Action[;argument]"), clicked
    static void Press(string action)
    {
        // Each press adds another button to the current page; none are removed.
        AddButton(action).boundObject.GetComponent<Button>().onClick.Invoke();
        Designer.Frames();
    }

    static void NewPreset(string name)
    {
        Press("Juggler.CreatePreset");
        Transform modal = JugglerPlugin.createTemplatePresetWindow.transform;
        modal.Find("Content/Name/InputField (TMP)").GetComponent<TMP_InputField>().text = name;
        // Yes commits the typed name as the new preset.
        modal.Find("Content/Bttns/Yes").GetComponent<Button>().onClick.Invoke();
        Designer.Frames();
    }

    static void NewTemplate(Action add, string name, params string[] windows)
    {
        add();
        // Templates use a different modal from presets.
        Transform modal = JugglerPlugin.createTemplateModalWindow.transform;
        modal.Find("Content/Name/InputField (TMP)").GetComponent<TMP_InputField>().text = name;
        modal.Find("Content/Bttns/Yes").GetComponent<Button>().onClick.Invoke();
        // Windows are added after Yes, so each AddWindow;x,y,w,h lands in the new template.
        foreach (string xywh in windows) Press("Juggler.AddWindow;" + xywh);
    }

    static void Pick(Widget list, string item)
    {
        // Only rows with a Button whose text, searched among inactive children too, equals the
        // item are clicked; First throws when no row matches.
        list.boundObject.transform.Find("Scroll Area/List").Cast<Transform>().First(r => r.GetComponent<Button>() && r.GetComponentInChildren<TextMeshProUGUI>(true).text == item).GetComponent<Button>().onClick.Invoke();
        Designer.Frames();
    }

    static string SaveAs(string name)
    {
        // A new GUID folder per call keeps saves apart. Callers delete that parent folder, not
        // just dir.
        string dir = Path.Combine(Path.GetTempPath(), "pjobs-" + Guid.NewGuid().ToString("N"), name);
        PanelManager.menu.OnClickFileSaveAs();
        SimpleFileBrowser.FileBrowser.Answer(dir);
        Designer.Frames(2);
        return dir;
    }

    static string Pos(Widget w) => w.GetAttrib(XmlAttrib.xPosKey.key) + "," + w.GetAttrib(XmlAttrib.yPosKey.key);

    static void Type(Widget field, string text) => Type(field.boundObject.GetComponent<TMP_InputField>(), text);
    /// <summary>
    /// onEndEdit commits the value as ending the edit would; setting text alone does not.
    /// </summary>
    static void Type(TMP_InputField field, string text) { field.text = text; field.onEndEdit.Invoke(text); Designer.Frames(); }

    static void Drag(Vector3 from, Vector3 to)
    {
        Input.SetMouseButton(0, true);
        // Pressed at the start, moved through the midpoint, and released at the end, one frame
        // each.
        foreach (Vector3 at in new[] { from, (from + to) / 2, to }) { Input.mousePosition = at; Designer.Frames(); }
        Input.SetMouseButton(0, false);
        Designer.Frames();
    }

    static void Click(Vector3 at) => Drag(at, at);

    static bool WaitFor(Func<bool> done)
    {
        // Up to 300 tries, each a frame and a 10 ms sleep, so roughly three seconds plus frame
        // time before giving up.
        for (int i = 0; i < 300 && !done(); i++) { Designer.Frames(); Thread.Sleep(10); }
        // A last check after the loop, so a condition met on the final try still counts.
        return done();
    }
}
