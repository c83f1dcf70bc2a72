/*
 * Drives the designer's file, preference, page and view-mode features end to end through its menu
 * callbacks, key presses and the file browser, then checks the widgets, the settings and the .mrq
 * XML written to disk. The constructor starts every test from Designer.NewProject. Dispose puts
 * the preference fields, user levels, shared group and view back to their defaults, because the
 * designer is static state that all tests share. Each test saves its projects under its own
 * temporary folder and reads them back with XPath through Saved. Most steps that change the UI are
 * followed by Designer.Frames, so queued work has run before anything is asserted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using MedialonManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using FileBrowser = SimpleFileBrowser.FileBrowser;

// Issue 9: project files (new, save, save as, save+, open), preferences, pages, and the editor / run switch.
public class ProjectTests : IDisposable
{
    /// <summary>
    /// Each test gets a different folder because xUnit builds a new instance per test. SaveAs puts
    /// each project folder inside it, and Dispose deletes the whole tree.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "alrotec-project-" + Guid.NewGuid().ToString("N"));
    public ProjectTests() { Designer.NewProject(); }

    /// <summary>
    /// Restores state in this order: the edit canvas and loading flag first, then each preference
    /// field through onEndEdit so the designer applies the default, then every user-level row
    /// except the first, then the shared group, the editor view and a fresh project.
    /// </summary>
    public void Dispose()
    {
        PanelManager.communicator.panelManager.editCanvas.SetActive(true); // a failed open leaves these on and off
        PanelManager.isLoadingFile = false;
        Designer.Type(Pref("Width_Input"), "1920");
        Designer.Type(Pref("Height_Input"), "1080");
        Designer.Type(Pref("GridSpacing_Input"), "10");
        Designer.Type(Pref("IP_Input"), "127.0.0.1");
        Designer.Type(Pref("Port_Input"), "9255");
        while (Rows(PanelManager.menu.userLevelsList).childCount > 1) RemoveRow(PanelManager.menu.userLevelsList, 1);
        // Empties the first shared-group row, which the Manager tests fill with "Group1".
        Type(Rows(PanelManager.menu.sharedGroupList).GetChild(0), "");
        PanelManager.menu.OnClickView();
        Designer.NewProject();
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    [Fact]
    public void NewProjectReplacesTheOpenOneWithOnePageThePluginsAndTheSettings()
    {
        // An empty shared-variable name makes AddButton bind nothing.
        AddButton("10", "");
        PanelManager.pageManager.AddPage();
        SaveAs("Show");

        // Uses the menu's NewProject rather than Designer.NewProject, so the menu path itself is
        // what gets checked, one frame later.
        PanelManager.menu.NewProject();
        Designer.Frames();

        Assert.Equal("Page_1", Assert.Single(WidgetPage.allPages).GetAttrib(XmlAttrib.nameKey.key));
        // Plugin widgets are filtered out. What remains is the AllPages root and its single page,
        // in that order.
        Assert.Equal(new[] { "AllPages", "Page_1" }, Widget.allWidgets.Where(w => !w.isPlugin).Select(w => w.GetAttrib(XmlAttrib.nameKey.key)));
        Assert.Single(AlrotecXmlNode.allNodes, n => n.nodeName == AlrotecXmlNode.pluginNodeName);
        Assert.Single(AlrotecXmlNode.allNodes, n => n.nodeName == AlrotecXmlNode.marqueePluginNodeName);
        Assert.Equal("1920", NodeSettings.GetSettingsNode(AlrotecXmlNode.screenWidthNodeName).GetSettingsValue());
        // The "Show" name from the earlier save is gone.
        Assert.Equal("", PanelManager.alrotecMemory.projectName);
    }

    [Fact]
    public void SaveAsWritesTheProjectFolderWidgetsBindingsSettingsAndPluginData()
    {
        AddButton("120", "Volume");

        string project = SaveAs("Show");

        // The second argument labels a failing assertion with the name of the missing folder.
        foreach (string sub in new[] { "Images", "Icons", "BackUps", "Plugins" }) Assert.True(Directory.Exists(Path.Combine(project, sub)), sub);
        // Saved reads <project>/Show.mrq. The XPath follows the nesting Marquee, AllPages, Page,
        // Button.
        XmlElement saved = Saved(project, "/Marquee/AllPages/Page/Button");
        Assert.Equal("120", saved.GetAttribute("XPosition"));
        // A shared-variable binding is saved as the attribute's name with an "sv" prefix, next to
        // the plain value.
        Assert.Equal("Volume", saved.GetAttribute("svXPosition"));
        Assert.Equal("1920", Saved(project, "/Marquee/Settings/Width").GetAttribute("value"));
        Assert.True(File.Exists(Path.Combine(project, "Plugins", "MarqueePlugin", "MarqueePlugin.xml")));
    }

    [Fact]
    public void CtrlSSavesTheChangesAndSavePlusWritesATimestampedBackup()
    {
        Widget button = AddButton("120", "");
        string project = SaveAs("Show");
        // The change comes after the save, so the file only shows 300 if Ctrl+S wrote it again.
        button.UpdateAttrib(XmlAttrib.xPosKey.key, "300");

        Designer.Key(KeyCode.S, KeyCode.LeftControl);
        PanelManager.menu.OnClickFileSavePlus();

        Assert.Equal("300", Saved(project, "/Marquee/AllPages/Page/Button").GetAttribute("XPosition"));
        // Assert.Single also proves that neither SaveAs nor Ctrl+S left a file in BackUps; only
        // Save+ did.
        string backup = Assert.Single(Directory.GetFiles(Path.Combine(project, "BackUps")));
        // The backup name is the project name, then a four-digit group and five two-digit groups
        // separated by commas in brackets, then .mrq.
        Assert.Matches(@"Show\(\d{4},\d\d,\d\d,\d\d,\d\d,\d\d\)\.mrq$", backup);
    }

    [Fact]
    public void SaveWithoutAProjectAsksWhereAndACancelledDialogWritesNothing()
    {
        // No project is open after the constructor's NewProject, so plain Save has to ask where to
        // save.
        PanelManager.menu.OnClickFileSave();
        Assert.True(FileBrowser.IsVisible());

        // Answering null cancels the dialog.
        FileBrowser.Answer(null);
        Designer.Frames();

        Assert.False(FileBrowser.IsVisible());
        // Nothing in this test creates dir, so its absence shows that no folder was written.
        Assert.False(Directory.Exists(dir));
        Assert.Equal("", PanelManager.alrotecMemory.projectName);
    }

    [Fact]
    public void OpenFromTheFileDialogBringsBackWidgetsBindingsPagesAndSettings()
    {
        // The button goes inside a group on the first page, so the test can check that parenting
        // survives the round trip.
        Widget group = WidgetHelper.CreateFromType("Group", null, WidgetPage.allPages[0], "StandardGroup");
        AddButton("120", "Volume").SetParent(group);
        PanelManager.pageManager.AddPage();
        // Width is set to 1280 before saving and back to 1920 afterwards, so a 1280 after opening
        // can only come from the file.
        Designer.Type(Pref("Width_Input"), "1280");
        string project = SaveAs("Show");
        Designer.Type(Pref("Width_Input"), "1920");
        Designer.NewProject();

        PanelManager.menu.OnClickFileOpen();
        FileBrowser.Answer(Path.Combine(project, "Show.mrq"));
        Designer.Frames(2);

        Widget button = Widget.allWidgets.Single(w => w.nodeName == "Button");
        Assert.Equal("120", button.GetAttrib(XmlAttrib.xPosKey.key));
        Assert.Equal("Volume", button.GetSharedVar(XmlAttrib.xPosKey.key));
        Assert.Equal("Group", button.parent.nodeName);
        Assert.Equal(new[] { "Page_1", "Page_2" }, WidgetPage.allPages.Select(p => p.GetAttrib(XmlAttrib.nameKey.key)));
        Assert.Equal("1280", Designer.Get<TMP_InputField>(Pref("Width_Input")).text);
        // The loaded width is applied to the size of the pages root, not only to the preference
        // field.
        Assert.Equal(1280, PanelManager.allPagesObj.GetComponent<RectTransform>().sizeDelta.x);
        Assert.Equal("Show", PanelManager.alrotecMemory.projectName);
        // Ctrl+S after opening writes back to the same file. The rewritten file must still carry
        // its Plugins section.
        Designer.Key(KeyCode.S, KeyCode.LeftControl);
        Assert.NotNull(Saved(project, "/Marquee/Plugins"));
    }

    [Fact]
    public void AFileThatIsNoProjectOpensNothingAndTheDesignerCarriesOn()
    {
        // Builds dir/Show/Show.mrq, the same layout a saved project has, but fills it with text
        // that is not XML.
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Show")).FullName, "Show.mrq");
        File.WriteAllText(file, "not a project");
        PanelManager.menu.OnClickFileOpen();
        FileBrowser.Answer(file);
        Designer.Frames(2);
        // The steps after the failed open only show that the designer still responds: a new
        // project can be made and the juggler plugin toggle still works.
        PanelManager.menu.NewProject();
        Toggle juggler = PanelManager.menu.mwPreferences.jugglerToggle;
        juggler.isOn = true;
        try
        {
            Assert.NotNull(JugglerPlugin.juggler);
        }
        finally
        {
            // Turned off in finally so the plugin does not stay on for later tests.
            juggler.isOn = false;
            Designer.Frames();
        }
    }

    [Fact]
    public void ACommandLineProjectLoadsThroughTheProjectDetailsAndTheLoader()
    {
        AddButton("77", "Level");
        string project = SaveAs("Show");
        Designer.NewProject();

        // what PanelManager.LateUpdate does with -projectmrq="<file>"
        string file = Path.Combine(project, "Show.mrq");
        // Clears every node before loading, in the same order as the command-line path.
        AlrotecXmlNode.RemoveAll();
        PanelManager.alrotecMemory.ExtractProjectDetails(file);
        AlrotecXmlNode.Load(file);
        PanelManager.pageManager.GoToFirstPage();
        Designer.Frames();

        Assert.Equal("Show", PanelManager.alrotecMemory.projectName);
        // The project path is the folder that holds the project folder, with a trailing separator:
        // for dir/Show/Show.mrq it is dir/.
        Assert.Equal(dir + Path.DirectorySeparatorChar, PanelManager.alrotecMemory.projectPath);
        Widget button = Widget.allWidgets.Single(w => w.nodeName == "Button");
        Assert.Equal("77", button.GetAttrib(XmlAttrib.xPosKey.key));
        Assert.Equal("Level", button.GetSharedVar(XmlAttrib.xPosKey.key));
        // GoToFirstPage leaves the first page as the visible one.
        Assert.True(WidgetPage.allPages[0].boundObject.activeSelf);
    }

    [Fact]
    public void TheRuntimeBuildWithoutAProjectAsksForOneAndRuns()
    {
        // The PanelManager instance on the editor's screen panel, needed to reach its private
        // field.
        var panel = Designer.Get<PanelManager>("EditCanvas/Panel-Screen");
        PanelManager.buildManager.currentBuildType = BuildManager.buildType.bt_MARQUEERUNTIME;
        // Clears the private isLoadedFile flag by reflection, so the next frame behaves as a
        // runtime start with nothing loaded.
        typeof(PanelManager).GetField("isLoadedFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(panel, false);
        try
        {
            Designer.Frames();

            // One frame is enough for the runtime build to open the file browser, retitle the open
            // button and switch to run mode.
            Assert.True(FileBrowser.IsVisible());
            Assert.Equal("Open Project", PanelManager.menu.txt_openPro.GetComponent<Text>().text);
            Assert.Equal(StateManager.eViewMode.vmRun, PanelManager.stateManagerStatic.viewMode);
        }
        finally
        {
            // Cancels the dialog, restores the editor build type and view mode, then runs two
            // frames so later tests start in the editor.
            FileBrowser.Answer(null);
            PanelManager.buildManager.currentBuildType = BuildManager.buildType.bt_MARQUEE;
            PanelManager.stateManagerStatic.setViewMode(StateManager.eViewMode.vmEditor);
            Designer.Frames(2);
        }
    }

    [Fact]
    public void APanelLoadsFromAnXmlString()
    {
        // A whole panel given as a string: two pages, one button with a plain XPosition and a
        // shared variable on YPosition, and a Settings node holding only Width.
        AlrotecXmlNode.LoadXmlString("<Marquee><AllPages Name='AllPages'><Page Name='Lobby'><Button Name='Go' PrefabName='Blue_Basic' XPosition='40' svYPosition='Volume'/></Page><Page Name='Stalls'/></AllPages>"
            + "<Settings value=''><Width value='1024'/></Settings></Marquee>");
        Designer.Frames();

        // Only the first page is shown after loading.
        Assert.Equal(new[] { ("Lobby", true), ("Stalls", false) }, WidgetPage.allPages.Select(p => (p.GetAttrib(XmlAttrib.nameKey.key), p.boundObject.activeSelf)));
        Assert.Equal(1024, WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().sizeDelta.x);
        Widget go = Widget.GetWidget("Go");
        Assert.Equal("40", go.GetAttrib(XmlAttrib.xPosKey.key));
        Assert.Equal("Volume", go.GetSharedVar(XmlAttrib.yPosKey.key));
        // The button's object sits directly under the first page's object.
        Assert.Same(WidgetPage.allPages[0].boundObject.transform, go.boundObject.transform.parent);
    }

    [Fact]
    public void PreferencesApplyAtOnceAndAreSavedInSettings()
    {
        // Each Designer.Type ends with onEndEdit, so the designer applies the value just as it
        // does when a user leaves the field.
        Designer.Type(Pref("Height_Input"), "720");
        Designer.Type(Pref("GridSpacing_Input"), "25");
        Designer.Type(Pref("IP_Input"), "127.0.0.2");
        Designer.Get<FlexibleColorPicker>(Pref("Grid-Colour_Picker")).color = Color.red;
        // Return is pressed with the settings window open, and the checks follow.
        PanelManager.menu.OnClickSettings();
        Designer.Key(KeyCode.Return);

        GridControl grid = PanelManager.allPagesObj.GetComponent<GridControl>();
        Assert.Equal(720, PanelManager.allPagesObj.GetComponent<RectTransform>().sizeDelta.y);
        // The new height reaches both the pages root and each page.
        Assert.Equal(720, WidgetPage.allPages[0].boundObject.GetComponent<RectTransform>().sizeDelta.y);
        Assert.Equal(25, grid.gridSize);
        Assert.Equal(Color.red, grid.grid.transform.GetChild(0).GetComponent<Image>().color);
        Assert.Equal("127.0.0.2", PanelManager.communicator.ipAddress);
        string project = SaveAs("Show");
        Assert.Equal("720", Saved(project, "/Marquee/Settings/Height").GetAttribute("value"));
        Assert.Equal("25", Saved(project, "/Marquee/Settings/GridSpacing").GetAttribute("value"));
        Assert.Equal("127.0.0.2", Saved(project, "/Marquee/Settings/IP").GetAttribute("value"));
        // Colours are saved as four comma-separated channels from 0 to 255, so red is 255,0,0,255.
        Assert.Equal("255,0,0,255", Saved(project, "/Marquee/Settings/Grid-Colour").GetAttribute("value"));
        // Puts the grid colour back, because Dispose does not reset it.
        Designer.Get<FlexibleColorPicker>(Pref("Grid-Colour_Picker")).color = Color.white;
        Designer.Key(KeyCode.Return);
    }

    [Fact]
    public void UserLevelNamesAreAddedMovedAndRemoved()
    {
        Menu menu = PanelManager.menu;
        AddUserLevel("Operator");
        AddUserLevel("Admin");
        // "All" is the fixed first row. Added levels follow in the order they were added.
        Assert.Equal(new[] { "All", "Operator", "Admin" }, Widget.allUserLevels);

        // settingsFieldToDelete also selects the row that MoveUserLevelUp and MoveUserLevelDown
        // act on. Index 2 is "Admin".
        menu.settingsFieldToDelete = Rows(menu.userLevelsList).GetChild(2).gameObject;
        menu.MoveUserLevelUp();
        Assert.Equal(new[] { "All", "Admin", "Operator" }, Widget.allUserLevels);
        // The setting holds the level names joined by semicolons, in list order.
        Assert.Equal("All;Admin;Operator", NodeSettings.GetSettingsNode(AlrotecXmlNode.userLevel).GetSettingsValue());
        // The selected row is still Admin, now at index 1, so moving it down restores the first
        // order.
        menu.MoveUserLevelDown();
        Assert.Equal(new[] { "All", "Operator", "Admin" }, Widget.allUserLevels);
        // Row 1 is "Operator".
        RemoveRow(menu.userLevelsList, 1);

        Assert.Equal(new[] { "All", "Admin" }, Widget.allUserLevels);
        Assert.Equal("All;Admin", NodeSettings.GetSettingsNode(AlrotecXmlNode.userLevel).GetSettingsValue());
    }

    [Fact]
    public void ThePortFieldConnectsToTheManagerWhoseVariablesAndTasksAreListed()
    {
        // Uses the stub's example model with Volume renamed to Gain and Show2 to Encore, so the
        // lists can only show those names if they came from this server.
        string example = File.ReadAllText(Path.Combine(Designer.Root, "stubs/MedialonManager/example.xml"));
        var server = new ManagerServer(ManagerModel.Parse(example.Replace("Volume", "Gain").Replace("Show2", "Encore"))) { Log = _ => { } };
        server.Start(0, -1);
        try
        {
            // Joins Group1 first, then points the port at the stub server.
            Type(Rows(PanelManager.menu.sharedGroupList).GetChild(0), "Group1");
            Designer.Type(Pref("Port_Input"), server.TcpPort.ToString());
            // Polls up to 300 frames, sleeping 10 ms after each one, until a task whose name
            // contains Encore arrives.
            for (int i = 0; i < 300 && !AlrotecUnity.allSharedTasks.Exists(t => t[0].Contains("Encore")); i++) { Designer.Frames(); Thread.Sleep(10); }
            Designer.Frames();

            // A variable row shows the name, with the value 10 in its description field.
            Assert.Contains(Rows(PanelManager.menu.sharedVarDataList).Cast<Transform>(), r => Text(r, "name") == "Gain" && Text(r, "description") == "10");
            Assert.Contains(Rows(PanelManager.menu.sharedTasksDataList).Cast<Transform>(), r => Text(r, "name").Contains("Encore"));
            // The shared group typed into the first row is stored in the settings node.
            Assert.Equal("Group1", NodeSettings.GetSettingsNode(AlrotecXmlNode.sharedGroupNodeName).GetSettingsValue());
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void PagesAreAddedAndNavigatedAndOnlyTheCurrentOneShowsInItsColour()
    {
        // Ctrl+N twice adds two pages, giving three.
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        Designer.Key(KeyCode.N, KeyCode.LeftControl);
        // Only Page_2 gets a red background, so the pages root is red only while Page_2 is
        // current.
        WidgetPage.allPages[1].UpdateAttrib(XmlAttrib.backgroundColourKey.key, "255,0,0,255");
        Menu menu = PanelManager.menu;
        Assert.Equal(new[] { "Page_1", "Page_2", "Page_3" }, menu.currentPageDropDown.options.Select(o => o.text));

        menu.OnClickViewPageNext();
        AssertPage(1);
        Assert.Equal(Color.red, PanelManager.allPagesObj.GetComponent<Image>().color);
        menu.OnClickViewLast();
        AssertPage(2);
        menu.OnClickViewPrevious();
        AssertPage(1);
        menu.OnClickViewFirst();
        AssertPage(0);
        // Setting the dropdown's value moves to that page, as picking it from the menu would.
        menu.currentPageDropDown.value = 2;
        AssertPage(2);
    }

    [Fact]
    public void TheManagersNavigationVariableChangesThePage()
    {
        var server = new ManagerServer(Path.Combine(Designer.Root, "stubs/MedialonManager/example.xml")) { Log = _ => { } };
        server.Start(0, -1);
        Toggle live = Designer.Get<Toggle>("Panel-Status/Live");
        try
        {
            PanelManager.pageManager.AddPage();
            Type(Rows(PanelManager.menu.sharedGroupList).GetChild(0), "Group1");
            Designer.Type(Pref("Port_Input"), server.TcpPort.ToString());
            // Waits until the stub's NAVIGATION variable has reached the designer before going
            // live.
            for (int i = 0; i < 300 && !AlrotecUnity.allSharedVars.ContainsKey("NAVIGATION"); i++) { Designer.Frames(); Thread.Sleep(10); }
            // Live is turned on before the Manager sends navigation, and turned off again in
            // finally.
            live.isOn = true;

            // "NextPage" moves one page on. "GoToPage;Page_1" names the target page after a
            // semicolon.
            server.SetVariable("NAVIGATION", "NextPage");
            for (int i = 0; i < 100 && PanelManager.pageManager.currentPageName != "Page_2"; i++) { Designer.Frames(); Thread.Sleep(10); }
            AssertPage(1);
            server.SetVariable("NAVIGATION", "GoToPage;Page_1");
            for (int i = 0; i < 100 && PanelManager.pageManager.currentPageName != "Page_1"; i++) { Designer.Frames(); Thread.Sleep(10); }
            AssertPage(0);
        }
        finally
        {
            live.isOn = false;
            server.Stop();
        }
    }

    [Fact]
    public void EscapeRunsThePanelFittedToTheScreenWithUserLevelsAndF5GoesBackToTheEditor()
    {
        var panel = Designer.Get<PanelManager>("EditCanvas/Panel-Screen");
        AddUserLevel("Admin");
        Widget adminOnly = AddButton("0", "");
        // Visible only to Admin, which is not the current user level.
        adminOnly.UpdateAttrib(XmlAttrib.visibleKey.key, "Admin");
        Transform grid = PanelManager.allPagesObj.GetComponent<GridControl>().grid.transform;
        Vector3 editorScale = PanelManager.allPagesObj.transform.localScale;
        // 960 by 600 against the 1920 by 1080 panel: 960/1920 is 0.5 and 600/1080 is about 0.56.
        // The expected scale of 0.5 is the smaller of the two ratios.
        Screen.width = 960; Screen.height = 600;
        try
        {
            Designer.Key(KeyCode.Escape);

            Assert.Equal(StateManager.eViewMode.vmRun, PanelManager.stateManagerStatic.viewMode);
            Assert.False(panel.treePanel.activeSelf || panel.inspectorPanel.activeSelf || panel.menuPanel.activeSelf || panel.statusPanel.activeSelf);
            // The grid's children are gone in run mode and come back in the editor.
            Assert.Equal(0, grid.childCount);
            Assert.Equal(new Vector2(0.5f, 0.5f), (Vector2)PanelManager.allPagesObj.transform.localScale);
            Assert.False(adminOnly.boundObject.activeSelf);

            Designer.Key(KeyCode.F5);

            Assert.Equal(StateManager.eViewMode.vmEditor, PanelManager.stateManagerStatic.viewMode);
            Assert.True(panel.treePanel.activeSelf && panel.inspectorPanel.activeSelf && panel.menuPanel.activeSelf && panel.statusPanel.activeSelf);
            Assert.NotEqual(0, grid.childCount);
            Assert.Equal(editorScale, PanelManager.allPagesObj.transform.localScale);
            Assert.True(adminOnly.boundObject.activeSelf);
        }
        finally
        {
            // Restores the screen size and editor mode whatever the assertions did.
            Screen.width = 1920; Screen.height = 1080;
            PanelManager.stateManagerStatic.setViewMode(StateManager.eViewMode.vmEditor);
        }
    }

    [Fact]
    public void AScreenOfUnknownDensityKeepsTheEditorAtItsOwnScale()
    {
        try
        {
            Screen.dpi = 0; // a platform that can't tell
            Designer.Frames();
            Vector3 icons = PanelManager.communicator.panelManager.iconPanel.transform.localScale;
            // Reads the canvas scale factor and the icon panel's x and y scale as one tuple, so a
            // single assertion compares all three against 1.
            Assert.Equal((1f, 1f, 1f), (Designer.Get<CanvasScaler>("EditCanvas").scaleFactor, icons.x, icons.y));
        }
        finally
        {
            Screen.dpi = 96;
            Designer.Frames();
        }
    }

    [Fact]
    public void TheLegacyLoaderRebuildsAWidgetFromOldXml()
    {
        var doc = new XmlDocument();
        // An old-style widget element, using the XPos, YPos, XScale and MedialonObject attribute
        // names and a BOOL_ prefix on the flag.
        doc.LoadXml("<Widget Name='Old' Type='Button' PrefabName='Blue_Basic' XPos='30' YPos='-40' Width='200' Height='50' XScale='2' YScale='2' MedialonObject='Group1.Volume' BOOL_isStatic='True'/>");

        // Built directly through the loader component on the Save/Load object, onto the first
        // page.
        Designer.Get<WidgetMemoryManager>("Save/Load").addWidgetComponents(doc.DocumentElement, WidgetPage.allPages[0], true);
        Designer.Frames();

        GameObject old = WidgetPage.allPages[0].boundObject.transform.Find("Old").gameObject;
        Assert.Equal(new Vector2(200, 50), old.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(new Vector3(2, 2, 1), old.transform.localScale);
        Assert.Equal("Group1.Volume", old.GetComponent<AlrotecConnector>().alrotecObject);
        Assert.True(old.GetComponent<XMLData>().isStatic);
        // The overlay image child takes the widget's size as well.
        Assert.Equal(new Vector2(200, 50), old.transform.Find("AlrotecOverlayImage").GetComponent<RectTransform>().sizeDelta);
        // Destroyed so the page is clear for later tests.
        UnityEngine.Object.Destroy(old);
    }

    [Fact]
    public void TheLegacyLoaderReadsDecimalsAlikeInEveryLocale()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma for the decimal separator
        try
        {
            var doc = new XmlDocument();
            // XScale is written with a point. Under de-DE, a culture-dependent parse would not
            // give 1.5.
            doc.LoadXml("<Widget Name='Old' Type='Button' PrefabName='Blue_Basic' XPos='30' YPos='-40' Width='200' Height='50' XScale='1.5' YScale='1.5' MedialonObject='' BOOL_isStatic='False'/>");
            Designer.Get<WidgetMemoryManager>("Save/Load").addWidgetComponents(doc.DocumentElement, WidgetPage.allPages[0], true);
            GameObject old = WidgetPage.allPages[0].boundObject.transform.Find("Old").gameObject;
            Assert.Equal(new Vector3(1.5f, 1.5f, 1), old.transform.localScale);
            UnityEngine.Object.Destroy(old);
        }
        finally
        {
            // Restored in finally because CurrentCulture belongs to the thread and would otherwise
            // carry into later tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    // --- helpers ---
    static string Pref(string control) => "EditCanvas/Panel-Screen/Preferences/Content/" + control;
    /// <summary>
    /// Every settings list keeps its rows under "Scroll Area/List".
    /// </summary>
    static Transform Rows(GameObject list) => list.transform.Find("Scroll Area/List");
    static string Text(Transform row, string child) => row.Find(child).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Sets the text and then raises onEndEdit by hand, because setting text does not raise that
    /// event and the designer reacts to the end of an edit.
    /// </summary>
    static void Type(Transform field, string text)
    {
        field.GetComponent<TMP_InputField>().text = text;
        field.GetComponent<TMP_InputField>().onEndEdit.Invoke(text);
    }

    static void AddUserLevel(string name)
    {
        // AddInputFieldToList appends an empty row at the end, which is then filled in.
        PanelManager.menu.AddInputFieldToList(PanelManager.menu.userLevelsList);
        Transform list = Rows(PanelManager.menu.userLevelsList);
        Type(list.GetChild(list.childCount - 1), name);
    }

    static void RemoveRow(GameObject list, int row)
    {
        // The menu removes whichever row settingsFieldToDelete points to. The frame afterwards
        // lets the removal take effect.
        PanelManager.menu.settingsFieldToDelete = Rows(list).GetChild(row).gameObject;
        PanelManager.menu.RemoveInputFieldFromList(list);
        Designer.Frames();
    }

    void AssertPage(int index)
    {
        // Exactly the page at index is active, and every other page is hidden.
        for (int i = 0; i < WidgetPage.allPages.Count; i++) Assert.Equal(i == index, WidgetPage.allPages[i].boundObject.activeSelf);
        Assert.Equal(WidgetPage.allPages[index].GetAttrib(XmlAttrib.nameKey.key), PanelManager.pageManager.currentPageName);
    }

    static Widget AddButton(string x, string sharedVar)
    {
        Widget button = WidgetHelper.CreateFromType("Button", null, PanelManager.pageManager.GetCurrentPage(), "Blue_Basic");
        button.UpdateAttrib(XmlAttrib.xPosKey.key, x);
        // Binds only when a variable name is given.
        if (sharedVar != "") button.UpdateAttribSharedVar(XmlAttrib.xPosKey.key, sharedVar);
        Designer.Frames();
        return button;
    }

    string SaveAs(string name)
    {
        PanelManager.menu.OnClickFileSaveAs();
        // The browser's answer is the project folder. The save writes <dir>/<name>/<name>.mrq.
        FileBrowser.Answer(Path.Combine(dir, name));
        Designer.Frames(2);
        return Path.Combine(dir, name);
    }

    static XmlElement Saved(string project, string path)
    {
        var doc = new XmlDocument();
        // The .mrq file inside a project folder carries the folder's name.
        doc.Load(Path.Combine(project, Path.GetFileName(project) + ".mrq"));
        // When nothing matches the path, the cast yields null.
        return (XmlElement)doc.SelectSingleNode(path);
    }
}
