/*
 * Drives the editor's top menu bar and its preferences window. Menu clicks show one submenu panel
 * at a time, move between pages, start, open and save projects, and open help documents. Values
 * typed into the preferences window are read back in UpdateSettingsData, applied to the page
 * canvas, grid and communicator, and written into a settings node tree whose child keys come from
 * the preferences objects' names. Awake builds that tree and Start fills the lists with their
 * first entries; Update then applies all settings once, rescales the preferences content each
 * frame and rebuilds the shared variable and task lists when flagged. The user level input fields
 * are kept in the same order as the static userLevelNames list so the move methods can swap both
 * by one index.
 */
using System.Collections.Generic;
using UnityEngine;
using static AlrotecUnity;
using TMPro;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using System;
using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;

public class Menu : MonoBehaviour
{
    // Menu header
    public TextMeshProUGUI fileItem;
    public TextMeshProUGUI editItem;
    public TextMeshProUGUI viewItem;
    public TextMeshProUGUI aboutItem;

    public GameObject FileMenu;
    public GameObject ViewMenu;
    public GameObject SettingsMenu;
    public GameObject AboutMenu;

    public GameObject rxLED;
    public GameObject txLED;
    public GameObject statusLED;

    public GameObject sharedGroupList;
    public GameObject userLevelsList;

    public GameObject inputfieldPrefab;
    public GameObject sharedVardataPrefab;

    public GameObject sharedVarDataList;
    public GameObject sharedTasksDataList;

    /// <summary>
    /// The field currently selected in a settings list; remove, move up and move down all act on it
    /// and do nothing while it is null.
    /// </summary>
    public GameObject settingsFieldToDelete;

    public GameObject mwSharedVars;//modal thatopens if a shared var has been created

    int totalNumberOfSettings = 9;

    public GameObject bt_openDir;
    public GameObject txt_openPro;

    public PreferencesModalWindow mwPreferences;
    public PanelManager panelManager;

    public OpenFileBrowser fileBrowser;

    public GameObject modalWindow;

    public TMP_Dropdown currentPageDropDown;

    /// <summary>
    /// Set to request one rebuild of the shared variable and task lists; the rebuild happens on the
    /// next Update, which then clears the flag.
    /// </summary>
    [HideInInspector]
    public bool updateSharedList = false;

    /// <summary>
    /// Holds the preferences objects found by the latest CreateSettingsNode scan.
    /// </summary>
    List<GameObject> settingsNodesObjects;
    public string inputfeildSettingTag = "Inputfield_Settings";

    /// <summary>
    /// Static, so every instance reads the same list; index 0 holds "All", added in Start before
    /// any user level input field.
    /// </summary>
    public static List<string> userLevelNames;
    List<string> sharedTaskName;
    List<string> sharedVarName;

    Vector3 lastClicked;
    bool isRotatingAround;
    GameObject hitObject;
    /// <summary>
    /// Stays false until the first Update has pushed every preference into the scene.
    /// </summary>
    bool sceneSetUp = false;

    private void Awake()
    {
        settingsNodesObjects = new List<GameObject>();
        userLevelNames = new List<string>();
        sharedTaskName = new List<string>();
        sharedVarName = new List<string>();

        if (currentPageDropDown == null)
        {
            Debug.LogWarning("Menu:: Forgot to drop CurrentPage dropdown on object.");
        }
        // Building the settings node ends by opening the File submenu; Start later switches to
        // View, so View is what shows on the first frame.
        CreateSettingsNode();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Opening View also refreshes the page dropdown from the current pages.
        OnClickView();

        lastClicked = Vector3.zero;

        // Seeds the shared group list with one empty input field and the user level list with the
        // fixed "All" entry.
        AddInputFieldToList(sharedGroupList);
        AddButtonToList(userLevelsList, "All", "", "");
        userLevelNames.Add("All");
        // The "All" row is renamed "Item" so UpdateSettingsData counts it, through its button
        // branch.
        userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(0).gameObject.name = "Item";

        //dp this to get the inputfield back in the scale of 1,1,1
        //--------------------------
        mwPreferences.transform.Find("ScaleContent").Find("Content").SetParent(mwPreferences.transform);
        //--------------------------
    }

    // Update is called once per frame
    void Update()
    {
        // Operator precedence groups the first three tests with &&, so this runs on the first
        // frame whatever is pressed and afterwards only when Return is pressed while the Settings
        // menu is shown.
        if (Input.GetKeyDown(KeyCode.Return) && SettingsMenu && SettingsMenu.activeSelf || !sceneSetUp)
        {
            UpdateSettingsData(true);
            sceneSetUp = true;
        }

        // Scales the preferences content by screen size over page root size, e.g. a 1920 wide
        // screen and a 960 wide root give scaleX 2; the Find below works only because Start moved
        // Content directly under the preferences window.
        float scaleX = Screen.width / PanelManager.allPagesObj.GetComponent<RectTransform>().rect.width;
        float scaleY = Screen.height / PanelManager.allPagesObj.GetComponent<RectTransform>().rect.height;
        mwPreferences.transform.Find("Content").GetComponent<RectTransform>().localScale = new Vector2(scaleX, scaleY);

        if (updateSharedList)
        {
            BuildSharedVarsList();
            updateSharedList = false;
        }
    }

    /// <summary>
    /// Hides each submenu that is assigned; unassigned ones are skipped.
    /// </summary>
    private void DisableAllSubMenus()
    {
        if (FileMenu != null)
        {
            FileMenu.SetActive(false);
        }
        if (ViewMenu != null)
        {
            ViewMenu.SetActive(false);
        }
        if (SettingsMenu != null)
        {
            SettingsMenu.SetActive(false);

        }
        if (AboutMenu != null)
        {
            AboutMenu.SetActive(false);
        }
    }

    public void OnClickFile()
    {
        DisableAllSubMenus();
        if (FileMenu != null)
        {
            FileMenu.SetActive(true);
        }
    }

    public void OnClickView()
    {
        DisableAllSubMenus();
        if (ViewMenu != null)
        {
            ViewMenu.SetActive(true);
        }
        UpdateDropDownValues();
    }
    public void OnClickSettings()
    {
        DisableAllSubMenus();
        if (SettingsMenu != null)
        {
            SettingsMenu.SetActive(true);
        }

    }
    /// <summary>
    /// Works as a toggle: a click while About is open hides every submenu, while a click when it is
    /// closed opens About without hiding the others.
    /// </summary>
    public void OnClickAbout()
    {
        if (AboutMenu != null)
        {
            if (AboutMenu.activeSelf)
            {
                DisableAllSubMenus();
                return;
            }
            AboutMenu.SetActive(true);
        }
    }


    public void OnClickFileNew()
    {
        modalWindow.SetActive(true);
        modalWindow.GetComponent<ModalWindowManager>().OpenWindow();
    }
    /// <summary>
    /// Resets to an empty project: the inspector, selection and flash target are cleared, the
    /// project name and path emptied and every XML node removed. Pages, the plugin node, the
    /// settings node and the plugin widget are then created again in that order, so the new project
    /// starts with them.
    /// </summary>
    public void NewProject()
    {
        PanelManager.inspector.DeleteInspector();

        Widget.selectedWidgets.Clear();

        AlrotecUserInputReader.widgetClickedToFlash = null;

        //Clear current project details
        PanelManager.alrotecMemory.projectName = "";
        PanelManager.alrotecMemory.projectPath = "";

        AlrotecXmlNode.RemoveAll();

        //assert in pages
        PanelManager.pageManager.InitPages();

        //Assert in settings node
        CreatePluginNode();
        CreateSettingsNode();

        //Recreate the plugin widget
        WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtMarqueePlugin);
    }
    /// <summary>
    /// Moves to the first page and sets the communicator live before the browser opens, filtered to
    /// .mrq files.
    /// </summary>
    public void OnClickFileOpen()
    {
        PanelManager.pageManager.GoToFirstPage();
        PanelManager.communicator.SetIsLive(true);
        PanelManager.communicator.ConnectionTickBox();
        fileBrowser.OpenFileBrow("Load Project", ".mrq");
    }
    public void OnClickFileSave()
    {
        PanelManager.alrotecMemory.Save();
    }
    public void OnClickFileSaveAs()
    {
        fileBrowser.OpenFileBrow("Save Project", ".mrq");

    }
    public void OnClickFileSavePlus()
    {
        PanelManager.alrotecMemory.SavePlus();

    }

    public void OnClickViewFirst()
    {
        PanelManager.pageManager.GoToFirstPage();
        PanelManager.communicator.ConnectionTickBox();
    }
    public void OnClickViewPrevious()
    {
        PanelManager.pageManager.PrevPage();
        PanelManager.communicator.ConnectionTickBox();
    }
    public void OnClickViewPage()
    {

        // Takes the selected option's text as the page name and skips navigation when it is
        // already the current page.
        string pageName = currentPageDropDown.options[currentPageDropDown.value].text;

        if (PanelManager.pageManager.currentPageName == pageName)
        {
            return;
        }
        PanelManager.pageManager.GoToPage(pageName, true);
        PanelManager.communicator.ConnectionTickBox();
    }
    public void OnClickViewPageNext()
    {

        PanelManager.pageManager.NextPage();
        PanelManager.communicator.ConnectionTickBox();
    }
    public void OnClickViewPagePrev()
    {

        PanelManager.pageManager.PrevPage();
        PanelManager.communicator.ConnectionTickBox();
    }
    public void OnClickViewPageFirst()
    {
        // Goes by the order of WidgetPage.allPages and does nothing when no pages exist; the same
        // holds for the last-page action below.
        if (WidgetPage.allPages.Count > 0)
        {
            PanelManager.pageManager.GoToPage(WidgetPage.allPages[0].GetAttrib(XmlAttrib.nameKey.key), true);
        }
    }
    public void OnClickViewPageLast()
    {
        if (WidgetPage.allPages.Count > 0)
        {
            PanelManager.pageManager.GoToPage(WidgetPage.allPages[WidgetPage.allPages.Count - 1].GetAttrib(XmlAttrib.nameKey.key), true);
        }
    }
    public void OnClickViewNext()
    {
        PanelManager.pageManager.NextPage();
        // Unlike the other page moves, this one refreshes the dropdown rather than calling
        // ConnectionTickBox.
        UpdateDropDownValues();
    }
    public void OnClickViewLast()
    {
        PanelManager.pageManager.GoToLastPage();

    }

    /// <summary>
    /// With _all true every section below runs; otherwise only the section whose node name equals
    /// _key does. Each section reads its preferences control, applies the value and writes it into
    /// the matching settings node's "value" attribute. One catch covers the whole method, so once a
    /// section throws, the sections after it and the final page size update are skipped and only a
    /// warning is logged.
    /// </summary>
    public void UpdateSettingsData(bool _all, string _key = "")
    {

        try
        {

            if (_key == AlrotecXmlNode.screenWidthNodeName || _all)
            {
                int width = WidgetHelper.StringToInt(mwPreferences.if_PageWidth.GetComponent<TMP_InputField>().text);
                // Only the width changes; the height is carried over from the current rect.
                WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().rect.height);
                NodeSettings.GetSettingsNode(mwPreferences.if_PageWidth).UpdateAttrib("value", width.ToString());
            }

            if (_key == AlrotecXmlNode.screenHeightNodeName || _all)
            {
                int height = WidgetHelper.StringToInt(mwPreferences.if_PageHeight.GetComponent<TMP_InputField>().text);
                WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().rect.width, height);
                NodeSettings.GetSettingsNode(mwPreferences.if_PageHeight).UpdateAttrib("value", height.ToString());
            }

            if (_key == AlrotecXmlNode.gridSpacingNodeName || _all)
            {
                // A parsed value of 0 becomes 1 so the grid is never given a zero size.
                float gridSpacing = WidgetHelper.StringToInt(mwPreferences.if_GridSpacing.GetComponent<TMP_InputField>().text);
                if (gridSpacing == 0)
                {
                    gridSpacing = 1;
                }
                WidgetPagesRoot.pages.boundObject.GetComponent<GridControl>().gridSize = gridSpacing;
                WidgetPagesRoot.pages.boundObject.GetComponent<GridControl>().UpdateGrid();
                NodeSettings.GetSettingsNode(mwPreferences.if_GridSpacing.gameObject).UpdateAttrib("value", mwPreferences.if_GridSpacing.GetComponent<TMP_InputField>().text);
            }

            if (_key == AlrotecXmlNode.ipNodeName || _all)
            {
                string ipinput = mwPreferences.if_IpAddress.GetComponent<TMP_InputField>().text.Trim();
                // The client is closed and the node rewritten only when the trimmed address
                // differs, so repeated full updates leave the connection alone.
                if (PanelManager.communicator.ipAddress != ipinput)
                {
                    PanelManager.communicator.ipAddress = ipinput;
                    PanelManager.communicator.CloseClient();
                    NodeSettings.GetSettingsNode(mwPreferences.if_IpAddress).UpdateAttrib("value", ipinput);
                }
            }


            if (_key == AlrotecXmlNode.sharedGroupNodeName || _all)
            {
                // The old groups are copied before clearing so the order-sensitive SequenceEqual
                // below can tell whether anything changed.
                List<string> oldSharedGroups = new List<string>(PanelManager.communicator.sharedGroups);
                PanelManager.communicator.sharedGroups.Clear();
                foreach (Transform child in mwPreferences.l_sharedGroups.transform.Find("Scroll Area").Find("List"))
                {
                    // Only children named "Item" count, which is the name AddInputFieldToList
                    // gives each field.
                    if (child.name == "Item")
                    {
                        PanelManager.communicator.sharedGroups.Add(child.GetComponent<TMP_InputField>().text);
                    }

                }

                if (!oldSharedGroups.SequenceEqual(PanelManager.communicator.sharedGroups))
                {
                    // A change closes the TCP client or the websocket according to the chosen
                    // connection type; other types close nothing.
                    switch (PanelManager.communicator.choosenConnection)
                    {
                        case AlrotecCommunicator.ConnectionType.TCP:
                            PanelManager.communicator.CloseClient();
                            break;
                        case AlrotecCommunicator.ConnectionType.WEBSOCKET:
                            PanelManager.communicator.CLoseWebsockset();
                            break;

                    }
                }

                NodeSettings ns = NodeSettings.GetSettingsNode(mwPreferences.l_sharedGroups);
                string text = "";
                // A separator is added only when both the text so far and the item are non-empty,
                // so ["a", "", "b"] gives "a;b" and ["", "a"] gives "a".
                foreach (string item in PanelManager.communicator.sharedGroups)
                {
                    if (text != "" && item != "")
                    {
                        text += ";";
                    }
                    text += item;
                }
                ns.UpdateAttrib("value", text);
            }

            if (_key == AlrotecXmlNode.userLevel || _all)
            {
                userLevelNames.Clear();
                foreach (Transform child in mwPreferences.l_userLevelNames.transform.Find("Scroll Area").Find("List"))
                {
                    if (child.name == "Item")
                    {
                        // The "All" entry is a button rather than an input field, so its name is
                        // added directly.
                        if (child.gameObject.GetComponent<TMP_InputField>())
                        {
                            userLevelNames.Add(child.gameObject.GetComponent<TMP_InputField>().text);
                        }
                        else if (child.gameObject.GetComponent<Button>())
                        {
                            userLevelNames.Add("All");
                        }
                    }

                }
                NodeSettings ns = NodeSettings.GetSettingsNode(mwPreferences.l_userLevelNames);
                string text = "";
                foreach (string item in userLevelNames)
                {
                    // Names are joined with ";" and no separator follows the last one, e.g. [All,
                    // Admin] gives "All;Admin".
                    text += item;
                    if (item != userLevelNames[userLevelNames.Count - 1])
                    {
                        text += ";";
                    }
                }
                // Widget.allUserLevels now refers to this same list object, so later changes to
                // userLevelNames are seen through it too.
                Widget.allUserLevels = userLevelNames;
                ns.UpdateAttrib("value", text);
                // Asks the inspector to rebuild so it shows the new user levels.
                AlrotecInspector.rebuildInspector = true;
            }

            if (_key == AlrotecXmlNode.portNodeName || _all)
            {
                string portStr = mwPreferences.if_Port.GetComponent<TMP_InputField>().text.Trim();
                // The port is compared as an integer, while the trimmed text is what gets stored
                // in the node.
                if (PanelManager.communicator.port != WidgetHelper.StringToInt(portStr))
                {
                    PanelManager.communicator.port = WidgetHelper.StringToInt(mwPreferences.if_Port.GetComponent<TMP_InputField>().text);
                    PanelManager.communicator.CloseClient();
                    NodeSettings.GetSettingsNode(mwPreferences.if_Port.gameObject).UpdateAttrib("value", portStr);
                }

            }

            if (_key == AlrotecXmlNode.gridColourName || _all)
            {
                Color c = mwPreferences.c_GridColour.GetComponent<FlexibleColorPicker>().color;
                // Storing the chosen colour as the starting colour makes the picker reopen on it.
                mwPreferences.c_GridColour.GetComponent<FlexibleColorPicker>().startingColor = c;

                // Each child of the grid object takes the colour through its Image.
                foreach (Transform item in WidgetPagesRoot.pages.boundObject.GetComponent<GridControl>().grid.transform)
                {
                    item.GetComponent<Image>().color = c;
                }

                NodeSettings ns = NodeSettings.GetSettingsNode(mwPreferences.c_GridColour);
                if (ns != null)
                {
                    ns.UpdateAttrib("value", WidgetHelper.ColourToString(c));
                }

            }

            if (_key == AlrotecXmlNode.jugglerPluginToggle || _all)
            {
                NodeSettings ns = NodeSettings.GetSettingsNode(mwPreferences.jugglerToggle.gameObject);
                if (ns != null)
                {
                    // Stored through bool.ToString, so as "True" or "False".
                    ns.UpdateAttrib("value", mwPreferences.jugglerToggle.isOn.ToString());
                }
            }

            // Runs after the sections, whichever keys were handled.
            PanelManager.pageManager.UpdateAllPageSize();

        }
        catch
        {
            Debug.LogWarning("Menu::UpdateSettingsData() - Failed");
        }
    }

    /// <summary>
    /// Rebuilds the options from every page in allPages order and selects the one whose name
    /// matches the current page; idx stays -1 when no name matches.
    /// </summary>
    public void UpdateDropDownValues(bool sceneSetUp = true)
    {
        currentPageDropDown.options.Clear();
        int idx = -1;
        int count = 0;
        foreach (var item in WidgetPage.allPages)
        {
            var op = new TMP_Dropdown.OptionData();
            op.text = item.GetAttrib(XmlAttrib.nameKey.key);
            currentPageDropDown.options.Add(op);
            if (PanelManager.pageManager.currentPageName == item.GetAttrib(XmlAttrib.nameKey.key))
            {
                idx = count;
            }
            count++;
        }
        currentPageDropDown.value = idx;
        currentPageDropDown.RefreshShownValue();
    }
    /// <summary>
    /// Replaces the options with a single entry taken from the page's bound object name, leaving
    /// the selected value as it was.
    /// </summary>
    public void UpdateDropDownValues(WidgetPage _page)
    {
        currentPageDropDown.options.Clear();
        var op = new TMP_Dropdown.OptionData();
        op.text = _page.boundObject.name;
        currentPageDropDown.options.Add(op);
    }
    public void UpdatePageDropDown()
    {
        // Selects the option whose text matches the current page name.
        currentPageDropDown.value = GetDropDownIndexFromText(PanelManager.pageManager.currentPageName);
    }

    public void CreatePluginNode()
    {
        //Assert in the plugin node
        PluginAPI.pluginNode = new AlrotecXmlNode(AlrotecXmlNode.pluginNodeName, null);

    }

    /// <summary>
    /// A settings node with no parent is the root, and each preferences object found gets a child
    /// keyed by its name up to the first underscore, e.g. "Port_Field" becomes "Port". The Settings
    /// submenu is shown during the scan and the File submenu afterwards.
    /// </summary>
    public void CreateSettingsNode()
    {
        //First Build a settings node from all the name tags
        NodeSettings settingsNode = new NodeSettings("Settings", null);//parent node

        OnClickSettings();
        settingsNodesObjects = NodeSettings.FindSettings(mwPreferences.gameObject);
        foreach (var item in settingsNodesObjects)
        {
            string key = item.name.Split('_')[0];
            new NodeSettings(key, settingsNode);
        }
        OnClickFile();
    }

    /// <summary>
    /// Walks the options in order and returns the position of the first whose text equals the page
    /// manager's current page name, or 0 with a warning when none does.
    /// </summary>
    int GetDropDownIndexFromText(string _text)
    {
        int idx = 0;
        foreach (var item in currentPageDropDown.options)
        {
            if (item.text == PanelManager.pageManager.currentPageName)
            {
                return idx;
            }
            else
            {
                idx += 1;
            }
        }
        Debug.LogWarning("Menu::GetDropDownIndexFromText() -> no page found for text put in");
        return 0;
    }
    public void AddInputFieldToList(GameObject _go)
    {
        GameObject newinfield = Instantiate(inputfieldPrefab);
        // The name "Item" is what UpdateSettingsData filters list children on.
        newinfield.name = "Item";
        newinfield.tag = "Inputfield_Settings";
        newinfield.transform.SetParent(_go.transform.Find("Scroll Area").Find("List"));
        // SetParent keeps world scale by default, so the local scale is reset to 1 under the list.
        newinfield.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        newinfield.AddComponent<BoxCollider2D>();
        // The 2D collider is sized to the field's rect so it covers the whole field.
        newinfield.GetComponent<BoxCollider2D>().size = new Vector2(newinfield.GetComponent<RectTransform>().rect.width, newinfield.GetComponent<RectTransform>().rect.height);
        // Ending an edit pushes the list's setting through its SettingsCallBack.
        newinfield.GetComponent<TMP_InputField>().onEndEdit.AddListener(delegate {
            _go.GetComponent<SettingsCallBack>().UpdateSetings();
        });
    }
    public void RemoveInputFieldFromList(GameObject _go)
    {

        if (settingsFieldToDelete != null)
        {

            settingsFieldToDelete.GetComponent<TMP_InputField>().text = ""; //just in case cs does not delete it ... so there will be an empty cs if other functions use the string
            settingsFieldToDelete.transform.SetParent(null); // out of the list before it is read, Destroy waits for the end of the frame

            // The setting is updated while the field is out of the list, so the new value no
            // longer contains it.
            _go.GetComponent<SettingsCallBack>().UpdateSetings();

            Destroy(settingsFieldToDelete);
        }
    }

    public void AddButtonToList(GameObject _go, string name, string type, string description)
    {
        // Fills a prefab row with three text children: the name, the type with every "Task"
        // substring removed (e.g. "IntTask" gives "Int"), and the description.
        GameObject newButton = Instantiate(sharedVardataPrefab);

        newButton.transform.SetParent(_go.transform.Find("Scroll Area").Find("List"));
        newButton.GetComponent<RectTransform>().localScale = new Vector2(1, 1);

        newButton.transform.Find("name").GetComponent<TextMeshProUGUI>().text = name;
        newButton.transform.Find("type").GetComponent<TextMeshProUGUI>().text = type.Replace("Task", "");
        newButton.transform.Find("description").GetComponent<TextMeshProUGUI>().text = description;
    }

    public void MoveUserLevelDown()
    {

        if (settingsFieldToDelete != null)
        {
            string userlevelname = settingsFieldToDelete.GetComponent<TMP_InputField>().text;

            // The selected field is found in userLevelNames by its text and that index is reused
            // for the list's children, so both must stay in the same order; nothing happens when
            // the entry is already last.
            int usindex = userLevelNames.IndexOf(userlevelname);
            if (usindex == userLevelNames.Count - 1)
            {
                return;
            }

            //set current GO back to white
            settingsFieldToDelete.GetComponent<Image>().color = Color.white;

            // Swaps the entry with the next one in the list and in the two input fields, e.g.
            // [All, A, B] with A selected becomes [All, B, A].
            userLevelNames[usindex] = userLevelNames[usindex + 1];
            userLevelNames[usindex + 1] = userlevelname;

            //change the text of the input fields
            userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex).GetComponent<TMP_InputField>().text
                = userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex + 1).GetComponent<TMP_InputField>().text;
            userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex + 1).GetComponent<TMP_InputField>().text = userlevelname;

            //Update the game object
            userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex + 1).GetComponent<Image>().color = new Color32(244, 146, 0, 255);
            settingsFieldToDelete = userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex + 1).gameObject;
            userLevelsList.GetComponent<SettingsCallBack>().UpdateSetings(); // the new order is the setting

        }

    }

    public void MoveUserLevelUp()
    {

        if (settingsFieldToDelete != null)
        {
            string userlevelname = settingsFieldToDelete.GetComponent<TMP_InputField>().text;

            int usindex = userLevelNames.IndexOf(userlevelname);

            // Returning at index 1 keeps every name below the "All" entry at index 0.
            if (usindex == 1)
            {
                return;
            }

            //set current GO back to white
            settingsFieldToDelete.GetComponent<Image>().color = Color.white;

            // Swaps with the previous entry, e.g. [All, A, B] with B selected becomes [All, B, A]
            // and the highlight moves to index 1.
            userLevelNames[usindex] = userLevelNames[usindex - 1];
            userLevelNames[usindex - 1] = userlevelname;

            //change the text of the input fields
            userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex).GetComponent<TMP_InputField>().text
                = userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex - 1).GetComponent<TMP_InputField>().text;
            userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex - 1).GetComponent<TMP_InputField>().text = userlevelname;

            //Update the game object
            userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex - 1).GetComponent<Image>().color = new Color32(244, 146, 0, 255);
            settingsFieldToDelete = userLevelsList.transform.Find("Scroll Area").Find("List").GetChild(usindex - 1).gameObject;
            userLevelsList.GetComponent<SettingsCallBack>().UpdateSetings(); // the new order is the setting
        }

    }


    public void BuildSharedVarsList()
    {

        //first clear the existing lists
        if (sharedVarDataList != null && sharedVarDataList.transform.Find("Scroll Area").Find("List").childCount > 0)//clear the game objects
        {
            // Destroy takes effect at the end of the frame, so the old rows still exist while the
            // new ones are being added.
            foreach (Transform child in sharedVarDataList.transform.Find("Scroll Area").Find("List"))
            {
                Destroy(child.gameObject);
            }
        }
        if (sharedTasksDataList != null)
        {
            foreach (Transform child in sharedTasksDataList.transform.Find("Scroll Area").Find("List"))
            {
                Destroy(child.gameObject);
            }
        }

        // Each shared variable gives one row showing its key, its type name and its current value
        // in the description column.
        foreach (KeyValuePair<string, SharedVar> item in AlrotecUnity.allSharedVars)
        {
            var sv = item.Value;
            string name = item.Key;
            SharedVarType sharedType = sv.GetVarType();
            string type = sharedType.ToString();
            string value = sv.GetValue();
            sharedVarName.Add(name);
            AddButtonToList(sharedVarDataList, name, type, value);
        }

        // Each shared task entry is read as an array whose first three items are name, type and
        // description.
        for (int i = 0; i < AlrotecUnity.allSharedTasks.Count; i++)
        {
            sharedTaskName.Add(AlrotecUnity.allSharedTasks[i][0]);
            AddButtonToList(sharedTasksDataList, AlrotecUnity.allSharedTasks[i][0], AlrotecUnity.allSharedTasks[i][1], AlrotecUnity.allSharedTasks[i][2]);

        }
    }

    /// <summary>
    /// Sets the Image colour of each direct child that has one to white, which clears the orange
    /// highlight set when user levels are moved.
    /// </summary>
    public void SetColoursInChildren(GameObject _list)
    {
        foreach (Transform child in _list.transform)
        {
            if (child.GetComponent<Image>())
            {
                child.GetComponent<Image>().color = Color.white;
            }
        }


    }


    /// <summary>
    /// Applies every section of the preferences at once.
    /// </summary>
    public void ApplySettings()
    {
        UpdateSettingsData(true);
    }

    public void OpenManagerHelp()
    {
        try
        {
            // Starts the guide file found under the docs path; any exception is swallowed, so a
            // missing file shows nothing.
            Process.Start(AlrotecUserInputReader.pathToDocs + @"\M616-1 Alrotec Marquee User Guide-ad3.pdf");
        }
        catch { }
    }

    public void OpenCLCommandsDoc()
    {
        try
        {
            // Same as the guide above, for the command line document.
            Process.Start(AlrotecUserInputReader.pathToDocs + @"\M616-1b Marquee Run Time Command Line.pdf");
        }
        catch { }
    }
}
