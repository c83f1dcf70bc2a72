using System;
using System.IO;
using System.Linq;
using Battlehub.UIControls;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Editing a panel in the designer: the palette, selection, moving, resizing, duplicating, deleting, undo/redo,
// the inspector and its bindings, the hierarchy tree, icons, colours and the view, all through mouse and keys.
public class EditingTests
{
    /// <summary>
    /// Each row gives the palette entry's name, the nodeName the new widget must have, and its
    /// prefab attribute. For example, Switch and Toggle both give OnOff nodes that differ only by
    /// prefab.
    /// </summary>
    public static TheoryData<string, string, string> PaletteItems = new TheoryData<string, string, string> {
        { "Button", "Button", "Blue_Basic" }, { "LED", "LED", "LEDOutlineSquareWhite" }, { "Slider", "Slider", "Slider" }, { "Switch", "OnOff", "Switch" },
        { "Toggle", "OnOff", "Toggle" }, { "List", "List", "List View" }, { "Group", "Group", "StandardGroup" }, { "ProgressBar", "ProgressBar", "ProgressBar" },
        { "Notification", "Notification", "Notification" }, { "InputField", "InputField", "InputField" }, { "Keypad", "Keypad", "Keypad" },
        { "HorizontalSelector", "HorizontalSelector", "HorizontalSelector" }, { "NDIRx", "NDIRx", "NDIRx" }, { "Device", "Device", "Device" },
        { "Window", "Window", "Panel" }, { "Menu", "Menu", "Menu" } };

    [Theory, MemberData(nameof(PaletteItems))]
    public void CtrlClickOnAPaletteItemAddsThatWidgetToTheCurrentPage(string item, string nodeName, string prefab)
    {
        Designer.NewProject();
        Widget added = Add(item);
        Assert.Equal((nodeName, prefab), (added.nodeName, added.GetAttrib(XmlAttrib.prefabNameKey.key)));
        Assert.Same(Page, added.parent);
        // Devices are parented under the scene's Devices object; every other item is parented
        // under the page's object.
        Assert.Same(nodeName == "Device" ? GameObject.Find("Devices") : Page.boundObject, added.boundObject.transform.parent.gameObject);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // One Ctrl+Z removes the widget, so adding it is a single undo step.
        Assert.DoesNotContain(added, Widget.allWidgets);
    }

    [Fact]
    public void CtrlClickWithAGroupSelectedAddsIntoTheGroup()
    {
        Designer.NewProject();
        Widget group = Add("Group");
        Click(On(group));
        Widget button = Add("Button");
        Assert.Same(group, button.parent);
        // Inside a group, children hang under its Mask/Contents transform, not under the group's
        // root.
        Assert.Same(group.boundObject.transform.Find("Mask/Contents"), button.boundObject.transform.parent);
    }

    [Theory, InlineData(typeof(AlrotecTypeModalWindow)), InlineData(typeof(AlrotecTypeMovableWindow)), InlineData(typeof(AlrotecTypeTooltip)), InlineData(typeof(AlrotecTypeText))]
    public void APaletteItemOfATypeNothingCreatesLeavesTheUndoStackWorking(Type marker)
    {
        Designer.NewProject();
        Widget led = Add("LED");
        // The BoxCollider2D lets the Ctrl-click at (150, 300) hit this object, whose marker type
        // matches nothing the palette can create.
        var item = new GameObject("Odd", typeof(BoxCollider2D), marker);
        item.transform.position = new Vector3(150, 300);
        int widgets = Widget.allWidgets.Count;
        CtrlClick(item.transform.position);
        UnityEngine.Object.Destroy(item);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // The undo must remove exactly the LED. That holds only if the click on the odd item
        // pushed no empty or broken step onto the undo stack.
        Assert.Equal(widgets - 1, Widget.allWidgets.Count);
        Assert.DoesNotContain(led, Widget.allWidgets);
    }

    [Fact]
    public void TheMenusPlusButtonInTheInspectorAddsOptions()
    {
        Designer.NewProject();
        Widget menu = Add("Menu");
        Click(On(menu));
        TreeViewMenu options = PanelManager.inspector.GetComponentInChildren<TreeViewMenu>();
        options.transform.Find("b_plus").GetComponent<Button>().onClick.Invoke();
        options.transform.Find("b_plus").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, WidgetMenu.allOptions.Count(o => o.parent == menu));
        // Both counts are checked: the options must exist in the model and must also be shown as
        // rows in the inspector's tree.
        Assert.Equal(2, options.TreeView.Items.Cast<object>().Count());
    }

    [Fact]
    public void CtrlNAddsAPageAndCtrlZTakesItAway()
    {
        Designer.NewProject();
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Assert.Equal(new[] { "Page_1", "Page_2" }, WidgetPage.allPages.Select(p => p.GetAttrib(XmlAttrib.nameKey.key)));
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Assert.Equal(new[] { "Page_1" }, WidgetPage.allPages.Select(p => p.GetAttrib(XmlAttrib.nameKey.key)));
    }

    [Fact]
    public void ANewStepAfterAnUndoLeavesNothingToRedo()
    {
        Designer.NewProject();
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Designer.Key(KeyCode.Y, KeyCode.LeftControl);
        // Trace: three Ctrl+N give Page_1 to Page_4, and two undos leave Page_1 and Page_2. The
        // new Ctrl+N then makes Page_3, which clears the redo stack, so the final Ctrl+Y has
        // nothing to redo.
        Assert.Equal(new[] { "Page_1", "Page_2", "Page_3" }, WidgetPage.allPages.Select(p => p.GetAttrib(XmlAttrib.nameKey.key)));
    }

    [Fact]
    public void TheImageItemAddsThePngPickedInTheFileDialog()
    {
        string png = Png(Path.Combine(NewSavedProject(), "Images", "Stage.png"), 200, 100);
        CtrlClick(Item("Image"));
        Assert.True(FileBrowser.IsVisible());
        FileBrowser.Answer(png);
        Designer.Frames(2);
        Widget image = Widget.allWidgets.Last();
        // 200 and 100 come from the size fields of the header written by Png, not from real pixel
        // data.
        Assert.Equal(("Image", "Stage.png", "200", "100"), (image.nodeName, image.GetAttrib(XmlAttrib.prefabNameKey.key), image.GetAttrib(XmlAttrib.widthKey.key), image.GetAttrib(XmlAttrib.heightKey.key)));
        Assert.Same(Page, image.parent);
    }

    [Fact]
    public void ClickAndRubberBandsSelectAndTheTreeAndInspectorFollow()
    {
        Designer.NewProject();
        Widget slider = Add("Slider"), led = Place(Add("LED"), 400, 0);
        Click(On(led));
        AssertSelected(led);
        Assert.Equal("LED_1", Field(XmlAttrib.nameKey.key).transform.GetChild(1).GetComponent<InputField>().text);
        // Drag button 1 draws the rubber band from just above-left of the slider to past the LED's
        // corner, which selects both.
        RubberBand(On(slider, -5, -5), On(led, 100, 100));
        AssertSelected(slider, led);
        // With two widgets whose XPos differ, the row shows "---". A field only one of the types
        // has, such as the flash time, is left out.
        Assert.Equal("---", Field(XmlAttrib.xPosKey.key).transform.GetChild(1).GetComponent<InputField>().text);
        Assert.DoesNotContain(AlrotecInspector.fields, f => f && f.GetComponent<InspectorCallBack>().keyBinding == XmlAttrib.flashTimeKey.key);
        // Shift with a band removes what it covers from the selection; Ctrl adds it back.
        RubberBand(On(led, -5, -5), On(led, 100, 100), KeyCode.LeftShift);
        AssertSelected(slider);
        RubberBand(On(led, -5, -5), On(led, 100, 100), KeyCode.LeftControl);
        AssertSelected(slider, led);
    }

    [Fact]
    public void DraggingMovesTheSelectionOnTheGridOrFreelyWithLeftAltAndUndoPutsItBack()
    {
        Designer.NewProject();
        Widget led = Place(Add("LED"), 100, 100);
        Drag(0, On(led), On(led) + new Vector3(33, -21));
        // The screen delta (33, -21) is page (+33, +21), because screen y runs down while page y
        // runs up. On the grid this lands at 130, 120: 100 + 33 gives 130, and 100 + 21 gives 120.
        Assert.Equal(("130", "120"), Position(led));
        Drag(0, On(led), On(led) + new Vector3(33, -21), KeyCode.LeftAlt);
        // With LeftAlt held there is no snapping: 130 + 33 = 163 and 120 + 21 = 141.
        Assert.Equal(("163", "141"), Position(led));
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // Only the last move is undone, back to the snapped position.
        Assert.Equal(("130", "120"), Position(led));
    }

    [Fact]
    public void AMoveableGroupIsDraggedInRunMode()
    {
        Designer.NewProject();
        Widget group = Place(Add("Group"), 100, 100);
        group.UpdateAttrib(XmlAttrib.moveableKey.key, "True");
        // Escape switches to run mode; isLive confirms it before the drag.
        Designer.Key(KeyCode.Escape);
        try
        {
            Assert.True(AlrotecCommunicator.isLive);
            Drag(0, On(group), On(group) + new Vector3(60, -42));
            // A moveable group in run mode follows the mouse exactly: 100 + 60 = 160 and 100 + 42
            // = 142, with no snapping.
            Assert.Equal(("160", "142"), Position(group));
        }
        finally
        {
            // Returns to the editor even if an assertion failed, so later tests do not start in
            // run mode.
            GameObject.Find("StateManager").GetComponent<StateManager>().setViewMode(StateManager.eViewMode.vmEditor);
            Designer.Frames();
        }
    }

    [Theory]
    [InlineData("BottomRight", 40, 30, "100", "100", "90", "80")]
    [InlineData("TopLeft", -23, -21, "80", "80", "70", "70")]
    public void DraggingAHandleResizesTheWidget(string handle, float dx, float dy, string x, string y, string width, string height)
    {
        Designer.NewProject();
        Widget led = Place(Add("LED"), 100, 100);
        Click(On(led));
        // Handles is a child of the widget's object, and it is present once the widget is
        // selected.
        Vector3 at = led.boundObject.transform.Find("Handles/" + handle).position;
        Drag(0, at, at + new Vector3(dx, -dy));
        // BottomRight (40, 30) keeps 100, 100 and grows the 50x50 LED to 90x80. TopLeft (-23, -21)
        // snaps to -20, so the corner moves to 80, 80 and the size grows by 20 to 70x70.
        Assert.Equal((x, y, width, height), (Position(led).Item1, Position(led).Item2, led.GetAttrib(XmlAttrib.widthKey.key), led.GetAttrib(XmlAttrib.heightKey.key)));
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Assert.Equal(("50", "50"), (led.GetAttrib(XmlAttrib.widthKey.key), led.GetAttrib(XmlAttrib.heightKey.key)));
    }

    [Theory, InlineData("LED"), InlineData("Window")]
    public void CtrlDDuplicatesAndTheUndoAndRedoButtonsTakeTheCopyAwayAndBack(string item)
    {
        Designer.NewProject();
        // A second widget of the same kind lets the test move the selection away from the original
        // and its copy.
        Widget other = Place(Add(item), 600, 300), original = Place(Add(item), 200, 100);
        Click(On(original));
        Designer.Key(KeyCode.D, KeyCode.LeftControl);
        Widget copy = Widget.allWidgets.Last();
        Assert.NotSame(original, copy);
        // The copy lands exactly on the original's position, 200, 100.
        Assert.Equal((original.nodeName, ("200", "100")), (copy.nodeName, Position(copy)));
        Click(On(other));
        int rows = AlrotecInspector.fields.Count;
        Button("Panel-Top-Menu/EditTools/Undo");
        Assert.DoesNotContain(copy, Widget.allWidgets);
        Assert.Contains(original, Widget.allWidgets);
        Button("Panel-Top-Menu/EditTools/Redo");
        Assert.Contains(copy, Widget.allWidgets);
        Assert.Equal(new[] { other }, Widget.selectedWidgets);
        // Undo and redo of the copy must not steal the selection, nor rebuild the inspector of the
        // other widget, which stays selected. Destroyed rows are skipped in the count.
        Assert.Equal(rows, AlrotecInspector.fields.Count(f => f)); // the other's inspector stays
    }

    [Fact]
    public void CtrlDNamesEachCopyOfARenamedWidgetAfterIt()
    {
        Designer.NewProject();
        Widget original = Add("LED");
        Click(On(original));
        Rename("Play");
        Designer.Key(KeyCode.D, KeyCode.LeftControl);
        Designer.Key(KeyCode.D, KeyCode.LeftControl);
        // Copies of a renamed widget take its new name plus a counter starting at 0.
        Assert.Equal(new[] { "Play", "Play_0", "Play_1" }, Widget.allWidgets.Where(w => w.nodeName == "LED").Select(w => w.GetAttrib(XmlAttrib.nameKey.key)));
    }

    [Fact]
    public void CtrlDeleteDeletesTheSelectionAndCtrlZCtrlYUndoAndRedoIt()
    {
        Designer.NewProject();
        Widget led = Add("LED");
        Click(On(led));
        Designer.Key(KeyCode.Delete, KeyCode.LeftControl);
        Assert.DoesNotContain(led, Widget.allWidgets);
        // A deleted widget is leaves the model while its object is only deactivated, which is what
        // lets undo bring the same object back.
        Assert.False(led.boundObject.activeInHierarchy);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Assert.Contains(led, Page.children);
        Assert.True(led.boundObject.activeInHierarchy);
        // Undo also returns the object to the page's transform, not just to the model's child
        // list.
        Assert.Same(Page.boundObject.transform, led.boundObject.transform.parent);
        Designer.Key(KeyCode.Y, KeyCode.LeftControl);
        Assert.DoesNotContain(led, Widget.allWidgets);
    }

    [Fact]
    public void AnInspectorEditSetsEverySelectedWidgetAndUndoRestoresEach()
    {
        Designer.NewProject();
        Widget slider = Add("Slider"), led = Place(Add("LED"), 400, 0);
        RubberBand(On(slider, -5, -5), On(led, 100, 100));
        InputField x = Field(XmlAttrib.xPosKey.key).transform.GetChild(1).GetComponent<InputField>();
        x.text = "120"; x.onEndEdit.Invoke("120");
        Designer.Frames(2);
        Assert.Equal(("120", "120"), (slider.GetAttrib(XmlAttrib.xPosKey.key), led.GetAttrib(XmlAttrib.xPosKey.key)));
        // The page's origin sits at screen x 310 (see the view reset at the end of the pan test),
        // so XPos 120 puts the LED's transform at 310 + 120 = 430.
        Assert.Equal(430, led.boundObject.transform.position.x);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // One undo restores both widgets to their own old values, 0 and 400, so the
        // multi-selection edit is one step.
        Assert.Equal(("0", "400"), (slider.GetAttrib(XmlAttrib.xPosKey.key), led.GetAttrib(XmlAttrib.xPosKey.key)));
    }

    [Fact]
    public void TheActionFieldPicksAGoToPageActionAndThePageDropdownItsTarget()
    {
        Designer.NewProject();
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Widget button = Add("Button");
        Click(On(button));
        SearchListControl2 actions = Field(XmlAttrib.actionKey.key).transform.Find("Value").GetComponent<SearchListControl2>();
        // The search list needs the field focused before the text is set; "GoTo" must leave
        // exactly one match to click.
        actions.inputField.Select(); actions.inputField.text = "GoTo";
        Designer.Frames();
        Click(Assert.Single(actions.allText).transform.position + new Vector3(10, -10));
        // Ending the edit, like a user leaving the field, commits the choice. Its default target
        // is the first page.
        actions.inputField.DeactivateInputField();
        Designer.Frames(2);
        Assert.Equal("Marquee.GoToPage;Page_1", button.GetAttrib(XmlAttrib.actionKey.key));
        Transform pages = Field(XmlAttrib.actionKey.key).transform.Find("PageDropdown");
        Assert.True(pages.gameObject.activeSelf);
        // Setting value through the dropdown raises onValueChanged, so dropdown index 1 rewrites
        // the target to Page_2.
        pages.GetComponent<TMP_Dropdown>().value = 1;
        Designer.Frames(2);
        Assert.Equal("Marquee.GoToPage;Page_2", button.GetAttrib(XmlAttrib.actionKey.key));
    }

    [Fact]
    public void RenamingAPageRewritesTheActionsThatGoToItAndNoOther()
    {
        Designer.NewProject();
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Widget stage = WidgetPage.allPages[0], left = WidgetPage.allPages[1];
        Widget toStage = Add("Button"), toLeft = Place(Add("Button"), 300, 0);
        ExpandPage();
        // Selecting in the tree makes the inspector's name field belong to that page, so Rename
        // renames it.
        Tree.SelectedItems = new object[] { left };
        Rename("Stage_Left");
        Tree.SelectedItems = new object[] { stage };
        Rename("Stage");
        toStage.UpdateAttrib(XmlAttrib.actionKey.key, "Marquee.GoToPage;Stage");
        toLeft.UpdateAttrib(XmlAttrib.actionKey.key, "Marquee.GoToPage;Stage_Left");
        // The first page is still selected. Only the action naming exactly "Stage" is rewritten;
        // "Stage_Left" shares that prefix and must stay.
        Rename("Main");
        Assert.Equal(("Marquee.GoToPage;Main", "Marquee.GoToPage;Stage_Left"), (toStage.GetAttrib(XmlAttrib.actionKey.key), toLeft.GetAttrib(XmlAttrib.actionKey.key)));
    }

    [Fact]
    public void UndoPutsBackAGoToPageActionThatNamesNoPage()
    {
        string mrq = Path.Combine(NewSavedProject(), "Show.mrq");
        Add("Button");
        Designer.Key(KeyCode.S, KeyCode.LeftControl);
        // Saving with Ctrl+S writes Show.mrq next to the project path. The button's empty
        // ActionDown is replaced on disk, and the file is then reopened through File > Open.
        File.WriteAllText(mrq, File.ReadAllText(mrq).Replace("ActionDown=\"\"", "ActionDown=\"Marquee.GoToPage\"")); // a go-to-page action naming no page
        PanelManager.menu.OnClickFileOpen();
        FileBrowser.Answer(mrq);
        Designer.Frames(2);
        Designer.Key(KeyCode.Escape); // the opened project runs; back to editing
        Designer.Key(KeyCode.F5);
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Widget button = Widget.allWidgets.Single(w => w.nodeName == "Button");
        Tree.SelectedItems = new object[] { button };
        Field(XmlAttrib.actionKey.key).transform.Find("PageDropdown").GetComponent<TMP_Dropdown>().value = 1;
        Designer.Frames(2);
        Assert.Equal("Marquee.GoToPage;Page_2", button.GetAttrib(XmlAttrib.actionKey.key));
        string errors = "";
        // The callback collects only exception messages. An undo that fails on the page-less
        // action would leave text here instead of the empty string.
        Application.LogCallback log = (text, stack, type) => errors += type == LogType.Exception ? text : "";
        Application.logMessageReceived += log;
        try { Designer.Key(KeyCode.Z, KeyCode.LeftControl); }
        finally { Application.logMessageReceived -= log; }
        // Undo must log no exception and restore the bare action exactly as it was loaded.
        Assert.Equal(("", "Marquee.GoToPage"), (errors, button.GetAttrib(XmlAttrib.actionKey.key)));
    }

    [Fact]
    public void TheSearchListBindsAManagerVariableAndMarksWhetherItsTypeFits()
    {
        using var manager = new Manager();
        Widget slider = Add("Slider");
        Click(On(slider));
        TMP_InputField bind = SharedVarField(XmlAttrib.currentValueKey.key);
        // Before binding, the shared-variable field is drawn at half alpha.
        Assert.Equal(0.5f, bind.colors.normalColor.a);
        bind.Select(); bind.text = "vol";
        Designer.Frames();
        Click(Assert.Single(bind.GetComponent<SearchListControl2>().allText).transform.position + new Vector3(10, -10));
        bind.DeactivateInputField();
        Designer.Frames(2);
        // Binding stores the variable's name as the shared var and copies its current value, 10,
        // into the attribute.
        Assert.Equal(("Volume", "10"), (slider.GetSharedVar(XmlAttrib.currentValueKey.key), slider.GetAttrib(XmlAttrib.currentValueKey.key)));
        Assert.Equal((Color.white, 1f), (SharedVarField(XmlAttrib.currentValueKey.key).GetComponent<Image>().color, SharedVarField(XmlAttrib.currentValueKey.key).colors.normalColor.a));
        bind = SharedVarField(XmlAttrib.maxValueKey.key);
        Type(bind, "Mode");
        // Mode bound to the maximum is tinted dark red (0.7, 0, 0), while the fitting Volume
        // binding above turned white. Per the test's name, this marks whether the variable's type
        // fits.
        Assert.Equal(new Color(0.7f, 0, 0, 1), bind.GetComponent<Image>().color);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // One undo removes only the last binding, Mode; Volume stays.
        Assert.Equal(("Volume", ""), (slider.GetSharedVar(XmlAttrib.currentValueKey.key), slider.GetSharedVar(XmlAttrib.maxValueKey.key)));
    }

    [Fact]
    public void EachBindingOfSeveralSelectedWidgetsIsOneUndoStep()
    {
        using var manager = new Manager();
        Widget slider = Add("Slider"), other = Place(Add("Slider"), 400, 0);
        // The band runs from just above-left of the first slider to (320, 60) past the second,
        // selecting both.
        RubberBand(On(slider, -5, -5), On(other, 320, 60));
        Type(SharedVarField(XmlAttrib.currentValueKey.key), "Volume");
        Type(SharedVarField(XmlAttrib.currentValueKey.key), "Level");
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // The second binding, Level, is one undo step across both widgets, so both return to
        // Volume.
        Assert.Equal(new[] { "Volume", "Volume" }, new[] { slider, other }.Select(w => w.GetSharedVar(XmlAttrib.currentValueKey.key)));
    }

    [Fact]
    public void DroppingInTheTreeReparentsAndReordersAndUndoRedoFollow()
    {
        Designer.NewProject();
        Widget group = Add("Group"), button = Place(Add("Button"), 400, 0), led = Add("LED");
        ExpandPage();
        // Drop returns whether the tree accepted the move. The model parent and the transform
        // parent are checked separately.
        Assert.True(Tree.Drop(new object[] { button }, group, ItemDropAction.SetLastChild));
        Assert.Same(group, button.parent);
        Assert.Same(group.boundObject.transform.Find("Mask/Contents"), button.boundObject.transform.parent);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Assert.Same(Page.boundObject.transform, button.boundObject.transform.parent);
        Designer.Key(KeyCode.Y, KeyCode.LeftControl);
        Assert.Same(group, button.parent);
        Assert.True(Tree.Drop(new object[] { led }, group, ItemDropAction.SetPrevSibling));
        // SetPrevSibling puts the LED before the group in both the page's node list and its
        // transform order; the button now lives inside the group.
        Assert.Equal(new AlrotecXmlNode[] { led, group }, Page.children);
        Assert.Equal(new[] { led.boundObject.transform, group.boundObject.transform }, Page.boundObject.transform.Cast<Transform>());
        Tree.SelectedItems = new object[] { led };
        AssertSelected(led);
    }

    [Theory]
    [InlineData("page", "group", ItemDropAction.SetLastChild)]
    [InlineData("button", "pages", ItemDropAction.SetLastChild)]
    [InlineData("button", "page", ItemDropAction.SetPrevSibling)]
    public void TheTreeRefusesDropsThatBreakThePageStructure(string dragged, string target, ItemDropAction action)
    {
        Designer.NewProject();
        Widget group = Add("Group"), button = Add("Button");
        ExpandPage();
        // Maps each name in the data rows to a node: "pages" is the root that holds every page.
        Widget Named(string n) => n == "page" ? Page : n == "pages" ? WidgetPagesRoot.pages : n == "group" ? group : button;
        AlrotecXmlNode parent = Named(dragged).parent;
        Assert.False(Tree.Drop(new object[] { Named(dragged) }, Named(target), action));
        // A refused drop leaves the dragged node under the parent it had.
        Assert.Same(parent, Named(dragged).parent);
    }

    [Fact]
    public void TheTreeRefusesADropOntoAPluginNode()
    {
        Designer.NewProject();
        Toggle juggler = PanelManager.menu.mwPreferences.jugglerToggle;
        juggler.isOn = true;
        try
        {
            Widget button = Add("Button");
            // With the Juggler preference on, the plugin's node is in the tree; it is turned off
            // again in the finally block.
            Assert.NotNull(Tree.GetTreeViewItem(JugglerPlugin.juggler));
            Assert.False(Tree.Drop(new object[] { button }, JugglerPlugin.juggler, ItemDropAction.SetLastChild));
            Assert.Same(Page, button.parent);
        }
        finally
        {
            juggler.isOn = false;
            Designer.Frames();
        }
    }

    [Fact]
    public void ThePickerSetsTheTickedImageOfAButtonFromTheProjectsIcons()
    {
        string icons = Path.Combine(NewSavedProject(), "Icons");
        Png(Path.Combine(icons, "Star.png"), 32, 32);
        Png(Path.Combine(icons, "Moon.png"), 32, 32);
        Png(Path.Combine(icons, "Sun.png"), 32, 32);
        Widget button = Add("Button");
        Click(On(button));
        GameObject panel = PanelManager.inspector.panelManager.iconPanel;
        foreach ((XmlAttrib.XmlAttribKey key, string icon) in new[] { (XmlAttrib.upStateKey, "Star.png"), (XmlAttrib.highlightImage, "Moon.png") })
        {
            // Child 1 of the image row is its tick. Toggling it either way opens the icon panel
            // for that attribute.
            Toggle tick = Field(key.key).transform.GetChild(1).GetComponent<Toggle>();
            tick.isOn = !tick.isOn;
            Designer.Frames(2);
            Assert.True(panel.activeSelf);
            Button("IconPanel/Refresh");
            // After Refresh the grid holds one child per icon, named after its file; clicking the
            // cell picks it. The click at (1000, 300) falls outside the panel and closes it.
            Click(panel.transform.Find("Grid/" + icon).position);
            Click(new Vector3(1000, 300));
            Assert.False(panel.activeSelf);
        }
        Assert.Equal(("Star.png", "Moon.png"), (button.GetAttrib(XmlAttrib.upStateKey.key), button.GetAttrib(XmlAttrib.highlightImage.key)));
        Assert.Equal(100, ((RectTransform)panel.transform.Find("Grid")).sizeDelta.y); // nine icons: two rows of eight
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        Designer.Key(KeyCode.Z, KeyCode.LeftControl);
        // The second undo takes the up state back to the value a button has before any icon was
        // picked.
        Assert.Equal("failedImage", button.GetAttrib(XmlAttrib.upStateKey.key));
    }

    [Fact]
    public void TheGalleryShowsTheProjectsImagesAndCtrlClickAddsOne()
    {
        Png(Path.Combine(NewSavedProject(), "Images", "Stage.png"), 200, 100);
        Button("Gallary/Refresh");
        Transform gallery = GameObject.Find("EditCanvas/Panel-Screen/Gallary").transform;
        // The gallery lists each project image with a size label read from its header.
        Assert.Contains(gallery.Cast<Transform>(), t => t.GetComponent<Text>() && t.GetComponent<Text>().text == "Size: 200 x 100");
        CtrlClick(gallery.Cast<Transform>().Single(t => t.GetComponent<AlrotecTypeImage>()).position + new Vector3(10, -10));
        Widget image = Widget.allWidgets.Last();
        Assert.Equal(("Image", "Stage.png", "200"), (image.nodeName, image.GetAttrib(XmlAttrib.prefabNameKey.key), image.GetAttrib(XmlAttrib.widthKey.key)));
        Button("Gallary/Refresh");
        // Refreshing again must not add a second entry for the same image.
        Assert.Single(gallery.Cast<Transform>(), t => t.GetComponent<AlrotecTypeImage>());
    }

    [Fact]
    public void TheColourPickerOpensOnItsSwatchSetsTheColourAndMovesByItsHandle()
    {
        Designer.NewProject();
        Widget other = Place(Add("Button"), 600, 400), button = Add("Button");
        Click(On(button));
        // Child 1 of the colour row is the picker itself. It opens from the row's ColourButton.
        Transform picker = Field(XmlAttrib.offColourKey.key).transform.GetChild(1);
        Click(Field(XmlAttrib.offColourKey.key).transform.Find("ColourButton").position);
        Assert.True(picker.gameObject.activeSelf);
        picker.GetComponent<FlexibleColorPicker>().color = Color.red;
        Designer.Frames(2);
        // The picker's colour is stored as 0-255 red, green, blue and alpha, so red gives
        // 255,0,0,255.
        Assert.Equal("255,0,0,255", button.GetAttrib(XmlAttrib.offColourKey.key));
        Drag(0, picker.Find("ColourPickerHandle").position - new Vector3(0, 10), On(other) + new Vector3(65, 10)); // the handle over the other widget
        // The second drag starts where the picker now covers the other widget. The picker must
        // take it: it lands at (900, 600) and the selection stays on the button.
        Drag(0, On(other), new Vector3(900, 600));
        Assert.Equal(new Vector3(900, 600), picker.position);
        Assert.Equal(new[] { button }, Widget.selectedWidgets);
        Click(new Vector3(1000, 300));
        // A click away from the picker closes it.
        Assert.False(picker.gameObject.activeSelf);
    }

    [Fact]
    public void MiddleDragPansTheWheelZoomsAtTheMouseAndTheLabelShowsPageCoordinates()
    {
        Designer.NewProject();
        var pages = (RectTransform)PanelManager.allPagesObj.transform;
        try
        {
            Drag(2, new Vector3(800, 500), new Vector3(850, 480));
            // A middle drag by (50, -20) moves the pages from the reset position (310, 970) to
            // (360, 950).
            Assert.Equal(new Vector3(360, 950), pages.position);
            Input.mousePosition = new Vector3(800, 500);
            Input.SetAxis("Mouse ScrollWheel", 0.5f);
            Designer.Frames();
            Assert.Equal(1.1f, pages.localScale.x, 3);
            Assert.Equal("x: 440    y: 450", GameObject.Find("EditCanvas/Panel-Screen/Panel-Status/MousePosition").GetComponent<TextMeshProUGUI>().text);
            Button("Panel-Top-Menu/EditTools/ZoomIn");
            // Each ZoomIn multiplies the scale by 1.2, so 1.1 becomes 1.32.
            Assert.Equal(1.32f, pages.localScale.x, 3);
            Button("Panel-Top-Menu/EditTools/FitView");
            Assert.Equal(1300f / 1920, pages.localScale.x, 3);
            Designer.Key(KeyCode.F11);
            Assert.True(Screen.fullScreen);
            Designer.Key(KeyCode.F11);
            Assert.False(Screen.fullScreen);
        }
        finally
        {
            // ResetView runs even on failure, and the check below confirms it restores scale 1 at
            // (310, 970).
            Button("Panel-Top-Menu/EditTools/ResetView");
        }
        Assert.Equal((1f, new Vector3(310, 970)), (pages.localScale.x, pages.position));
    }

    [Fact]
    public void TheOverlayImageKeepsCoveringAWidgetOfTheOldLoader()
    {
        Designer.NewProject();
        var node = new System.Xml.XmlDocument();
        node.LoadXml("<Widget Name='Old' Type='Button' PrefabName='Blue_Basic' XPos='0' YPos='0' Width='120' Height='40' XScale='1' YScale='1' MedialonObject='' BOOL_isStatic='False' />");
        // Loads a widget node through the older loader path, then resizes its object directly, not
        // through the model.
        GameObject.Find("Save/Load").GetComponent<WidgetMemoryManager>().addWidgetComponents(node.DocumentElement, (WidgetPage)Page, true);
        RectTransform old = (RectTransform)Page.boundObject.transform.Find("Old");
        old.sizeDelta = new Vector2(200, 80);
        Designer.Frames();
        // After one frame the overlay must match the widget's new 200x80 size and its position.
        Assert.Equal((new Vector2(200, 80), old.position), (((RectTransform)old.Find("AlrotecOverlayImage")).sizeDelta, old.Find("AlrotecOverlayImage").position));
    }

    // --- the input a user gives, and what the tests look at ---
    static Widget Page => WidgetPage.allPages[0];
    /// <summary>
    /// Shorthand for the designer's tree view and the helpers that turn widgets, palette items and
    /// fields into screen points or objects.
    /// </summary>
    static TreeView Tree => PanelManager.treeView;
    static Vector3 Item(string name) => GameObject.Find("EditCanvas/Panel-Screen/Panel-Left-Tree/WidgetPalette/" + name).transform.position;
    /// <summary>
    /// Relies on the new widget being the last one in allWidgets.
    /// </summary>
    static Widget Add(string item) { CtrlClick(Item(item)); return Widget.allWidgets.Last(); }
    static (string, string) Position(Widget w) => (w.GetAttrib(XmlAttrib.xPosKey.key), w.GetAttrib(XmlAttrib.yPosKey.key));
    /// <summary>
    /// Gives a point dx right and dy down from the widget's transform position; screen y grows
    /// upward, hence -dy.
    /// </summary>
    static Vector3 On(Widget w, float dx = 15, float dy = 15) => w.boundObject.transform.position + new Vector3(dx, -dy);
    /// <summary>
    /// The f &amp;&amp; check skips rows already destroyed. First throws if no row is bound to the
    /// key.
    /// </summary>
    static GameObject Field(string key) => AlrotecInspector.fields.First(f => f && f.GetComponent<InspectorCallBack>().keyBinding == key);
    static TMP_InputField SharedVarField(string key) => Field(key).transform.Find("FilteredInputField").GetComponent<TMP_InputField>();

    /// <summary>
    /// Child 1 of the name row is its InputField. Setting text does not end the edit, so onEndEdit
    /// is invoked as a user's commit would.
    /// </summary>
    static void Rename(string name) { InputField field = Field(XmlAttrib.nameKey.key).transform.GetChild(1).GetComponent<InputField>(); field.text = name; field.onEndEdit.Invoke(name); Designer.Frames(2); }
    /// <summary>
    /// Writes the position attributes directly rather than dragging.
    /// </summary>
    static Widget Place(Widget w, int x, int y) { w.UpdateAttrib(XmlAttrib.xPosKey.key, x.ToString()); w.UpdateAttrib(XmlAttrib.yPosKey.key, y.ToString()); return w; }
    /// <summary>
    /// DeactivateInputField raises onEndEdit only on a focused field, so Select must come first.
    /// </summary>
    static void Type(TMP_InputField field, string text) { field.Select(); field.text = text; field.DeactivateInputField(); Designer.Frames(2); }

    /// <summary>
    /// The button goes down at from for one frame, then the mouse moves in three frames to a third,
    /// two thirds and all of the way. For (0, 0) to (30, -21) that is (10, -7), (20, -14) and (30,
    /// -21). Modifiers are pressed before the button and released only after it, so every frame of
    /// the gesture sees them.
    /// </summary>
    static void Drag(int button, Vector3 from, Vector3 to, params KeyCode[] held)
    {
        foreach (KeyCode k in held) Input.SetKey(k, true);
        Input.mousePosition = from;
        Input.SetMouseButton(button, true);
        Designer.Frames();
        for (int i = 1; i <= 3; i++) { Input.mousePosition = Vector3.Lerp(from, to, i / 3f); Designer.Frames(); }
        Input.SetMouseButton(button, false);
        Designer.Frames();
        foreach (KeyCode k in held) Input.SetKey(k, false);
        Designer.Frames();
    }

    /// <summary>
    /// A click is a drag that does not move with button 0, and a rubber band is a drag with button
    /// 1.
    /// </summary>
    static void Click(Vector3 at, params KeyCode[] held) => Drag(0, at, at, held);
    static void CtrlClick(Vector3 at) => Click(at, KeyCode.LeftControl);
    static void RubberBand(Vector3 from, Vector3 to, params KeyCode[] held) => Drag(1, from, to, held);
    /// <summary>
    /// Invokes the button's onClick directly, without a mouse event at its position.
    /// </summary>
    static void Button(string path) { GameObject.Find("EditCanvas/Panel-Screen/" + path).GetComponent<Button>().onClick.Invoke(); Designer.Frames(); }

    /// <summary>
    /// Both the order of the selection and the tree's selected items must match.
    /// </summary>
    static void AssertSelected(params Widget[] widgets) { Assert.Equal(widgets, Widget.selectedWidgets); Assert.Equal(widgets, Tree.SelectedItems.Cast<Widget>()); }

    static void ExpandPage()
    {
        Designer.Frames();
        // Expands the pages root and the first page in the tree; the tree tests call this before
        // dropping or selecting there.
        Tree.GetTreeViewItem(WidgetPagesRoot.pages).IsExpanded = true;
        Tree.GetTreeViewItem(Page).IsExpanded = true;
    }

    // A new project saved in a fresh folder (with its Images and Icons folders), through File > Save As; the
    // previous test's folder goes.
    static string NewSavedProject()
    {
        Designer.NewProject();
        string root = Path.Combine(Path.GetTempPath(), "alrotec-editing-tests");
        // The whole folder from earlier runs is deleted; each project then gets a fresh GUID
        // folder under it.
        if (Directory.Exists(root)) Directory.Delete(root, true);
        string project = Path.Combine(Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"))).FullName, "Show");
        PanelManager.menu.OnClickFileSaveAs();
        // Answers the Save As dialog with the project path without extension; Show.mrq is saved
        // next to it.
        FileBrowser.Answer(project);
        Designer.Frames(2);
        return project;
    }

    // A PNG header is all the engine reads of an image: its size.
    static string Png(string path, int w, int h)
    {
        // Width and height go big-endian at offsets 16 and 20 (HostToNetworkOrder converts from
        // host order). The remaining bytes stay zero.
        byte[] b = new byte[33];
        new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(b, 0);
        BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(w)).CopyTo(b, 16);
        BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(h)).CopyTo(b, 20);
        File.WriteAllBytes(path, b);
        return path;
    }

    // The Manager stand-in with Group1, the designer's link pointed at it; put back as it was afterwards.
    sealed class Manager : IDisposable
    {
        /// <summary>
        /// The server serves the variables described in the stub's example XML.
        /// </summary>
        readonly MedialonManager.ManagerServer server = new MedialonManager.ManagerServer(Path.Combine(Designer.Root, "stubs/MedialonManager/example.xml"));
        volatile bool registered;
        static TMP_InputField Groups => PanelManager.menu.mwPreferences.l_sharedGroups.transform.Find("Scroll Area/List").GetChild(0).GetComponent<TMP_InputField>();
        static void Pref(TMP_InputField field, string text) { field.text = text; field.onEndEdit.Invoke(text); }
        public Manager()
        {
            Designer.NewProject();
            // Set once the log shows that a group was registered; the wait below polls it.
            server.Log = line => registered |= line.Contains("registergroup");
            // The server's TcpPort, read below, is the port the designer is pointed at.
            server.Start(0, 0);
            Pref(Groups, "Group1");
            Pref(PanelManager.menu.mwPreferences.if_Port, server.TcpPort.ToString());
            // Waits up to 300 frames with 10 ms pauses for the registration and for Volume to
            // arrive; if that never happens it simply continues.
            for (int i = 0; i < 300 && !(registered && AlrotecUnity.allSharedVars.ContainsKey("Volume")); i++) { Designer.Frames(); System.Threading.Thread.Sleep(10); }
        }
        public void Dispose()
        {
            server.Stop();
            // Clears the group and restores the preference port to 9255 as the program's default
            // for later tests.
            Pref(Groups, "");
            Pref(PanelManager.menu.mwPreferences.if_Port, "9255");
            Designer.Frames(2);
        }
    }
}
