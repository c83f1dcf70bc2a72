/*
 * Builds and syncs a property-inspector panel for the widgets currently selected in the editor.
 * DisplayInspector collects the attributes that every selected widget shares, notes whether their
 * values agree, and creates one prefab row per inspectable attribute, chosen by attribute type.
 * UpdateFields then copies values between those rows and the widgets in either direction, using
 * the static `fields`, `commonAttribs` and `sameAttriValues` lists, which must stay in the same
 * order the rows were built in. Other code never calls these directly. It sets the static dirty
 * flags and `keyBinding`, and Update acts on them once per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Battlehub.UIControls;
using TMPro;

/// <summary>
/// Unity component that owns the inspector rows. The static flags and lists make it behave as a
/// single shared inspector, so a second instance would rebuild and clear the same lists.
/// </summary>
public class AlrotecInspector : MonoBehaviour {
    /// <summary>
    /// Source of the icon panel and of the LoadInIcons component used by image-toggle rows.
    /// </summary>
    public PanelManager panelManager;
    /// <summary>
    /// Background and border panels, shown only while rows exist. DisplayInspector sizes them to
    /// 300 pixels wide by the full screen height.
    /// </summary>
    public GameObject fillImage, boarderImage;

    /// <summary>
    /// Filled in by the atMenu case from the newly created tree-view row, then given one item per
    /// menu option.
    /// </summary>
    public Battlehub.UIControls.TreeViewMenu treeViewMenu;

    /// <summary>
    /// Fetched lazily in Update from the panel manager. DisplayInspector's image-toggle case reads
    /// it, so Update must have run at least once before a widget with such an attribute is shown.
    /// </summary>
    private LoadInIcons loadInIcons;

    //UI element path
    private string prefabPathInputField = "Medialon/Prefabs/Inspector/InspectorObjectInputField";
    /// <summary>
    /// Each path is a Resources-relative prefab path given to Resources.Load. A wrong path makes
    /// Load return null, and the cast-and-Instantiate then throws inside DisplayInspector's try
    /// block.
    /// </summary>
    private string prefabPathBool = "Medialon/Prefabs/Inspector/InspectorObjectTickBox";
    private string prefabPathTaskDropDown = "Medialon/Prefabs/Inspector/InspectorObjectTaskDropDown";
    private string prefabPathColourPicker = "Medialon/Prefabs/Inspector/MedialonColourPicker";
    private string prefabPathEmptyDropDown = "Medialon/Prefabs/Inspector/InspectorObjectEmptyDropDown";
    private string prefabPathEmptySearchableDropDown = "Medialon/Prefabs/Inspector/InspectorObjectEmptySearchableDropDown";
    private string prefabPathMenu = "ExternalResources/Battlehub/UIControls/Prefabs/TreeViewInspector";

    //hold gameobject in inspector, used to find references to common attribs
    public static List<GameObject> fields;

    // icon clicking activates set of images
    public static bool isIconClicked;

    // used to check against similar values when multiple widgets are selcted
    private List<bool> sameAttriValues;

    // contains the values of all commom attribs objects found in widget
    private static List<XmlAttrib> commonAttribs;

    // if a change has been made to the inspector
    [NonSerialized]
    public static bool isDirty, isDirtyToInspector, rebuildInspector;

    // keyBinding object
    [NonSerialized]
    public static string keyBinding;

    // panel for creating preffered variables
    private GameObject medialonVars;
    /// <summary>
    /// Resets the shared static state when the component wakes, so rows from an earlier scene are
    /// not reused.
    /// </summary>
    private void Awake()
    {
        isDirty = false;
        fields = new List<GameObject>();
        commonAttribs = new List<XmlAttrib>();
        sameAttriValues = new List<bool>();
    }

    /// <summary>
    /// Polls the static flags once per frame. Each flag is cleared before it is acted on, so a
    /// request raised during the frame is handled exactly once.
    /// </summary>
    void Update()
    {
        if (loadInIcons == null)
        {
            loadInIcons = panelManager.gameObject.GetComponent<LoadInIcons>();
        }

        // Inspector to widgets: reads the edited rows named in keyBinding and writes them into
        // every selected widget.
        if (isDirty)
        {
            isDirty = false;
            UpdateFields(true);
        }

        // Widgets to inspector: pushes the current attribute values back into the existing rows
        // without rebuilding them. This runs after the inspector-to-widget pass when both flags
        // are set in the same frame.
        if (isDirtyToInspector)
        {
            isDirtyToInspector = false;
            UpdateFields(false);
        }

        // Full rebuild, for example after the selection changes. This runs after both sync passes
        // in the same frame.
        if (rebuildInspector)
        {
            rebuildInspector = false;
            SetUpInspector();
        }

        // With nothing selected, the panel is torn down every frame. Once `fields` is empty this
        // only re-hides the two background images.
        if (Widget.selectedWidgets.Count == 0)
        {
            DeleteInspector();
        }

    }

    //checks if the passed in widget is selected
    public bool IsWidgetSelected(Widget _widget)
    {
        // A null selection list counts as nothing selected. Otherwise this is a linear scan using
        // the `==` of the Widget type.
        if (Widget.selectedWidgets == null)
        {
            return false;
        }

        foreach (Widget w in Widget.selectedWidgets)
        {
            if (w == _widget)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Always clears the old rows first, so a rebuild with an empty selection leaves the panel
    /// hidden rather than stale.
    /// </summary>
    public void SetUpInspector()
    {
        DeleteInspector();

        if (Widget.selectedWidgets.Count > 0)
        {
            DisplayInspector();
        }
    }

    //displays the inspector
    private void DisplayInspector()
    {
        // Any exception stops row creation and is only logged. Rows already added to `fields` stay
        // on screen and can still be removed by DeleteInspector.
        try
        {
            fillImage.SetActive(true);
            boarderImage.SetActive(true);
            // Both panels take the current screen height at build time and are not resized later
            // if the screen changes.
            fillImage.GetComponent<RectTransform>().sizeDelta = new Vector2(300.0f, Screen.height);
            boarderImage.GetComponent<RectTransform>().sizeDelta = new Vector2(300.0f, Screen.height);

            // These three lists are rebuilt together. `commonAttribs[k]` and `sameAttriValues[k]`
            // describe the same attribute, and `fields` holds one row per inspectable entry in
            // that same order.
            fields.Clear();
            commonAttribs.Clear();
            sameAttriValues.Clear();
            medialonVars = null;
            // Running vertical position for the next row. It moves downward by each row's height,
            // and menus add a further 400.
            float offset = 0;

            GameObject obj = null;

            // Holds the previous widget's value for the same attribute during the inner loop. The
            // `i > 0` test stops a value left over from the previous attribute from being
            // compared.
            string prevAttrib = "";

            // check for common attribs
            foreach (XmlAttrib attrib in Widget.selectedWidgets[0].attributes)
            {
                // For example, with three selected widgets whose width is 100, 100 and 120, the
                // attribute is added as common with allValuesSame false.
                bool allValuesSame = true;
                for (int i = 0; i < Widget.selectedWidgets.Count; i++)
                {
                    // One widget lacking the key drops the attribute entirely. Nothing is added to
                    // commonAttribs or sameAttriValues, so the two lists stay aligned.
                    if (Widget.selectedWidgets[i].ContainsAttrib(attrib.name.key) == false)
                    {
                        break;
                    }

                    if (Widget.selectedWidgets[i].GetAttrib(attrib.name.key) != prevAttrib && i > 0)
                    {
                        allValuesSame = false;
                    }

                    // The add happens on the last iteration, so a single selected widget adds
                    // every attribute it has, each marked as all-same.
                    if (i == Widget.selectedWidgets.Count - 1)
                    {
                        commonAttribs.Add(attrib);
                        sameAttriValues.Add(allValuesSame);
                    }

                    prevAttrib = Widget.selectedWidgets[i].GetAttrib(attrib.name.key);
                }
            }

            // Walks sameAttriValues alongside commonAttribs. It advances for skipped
            // non-inspectable attributes too, so the two indices stay matched.
            int valueIndex = 0;

            //check for each attrib type
            foreach (XmlAttrib attrib in commonAttribs)
            {
                // Attributes marked not to be inspected get no row and no entry in `fields`.
                // UpdateFields skips them the same way, which keeps row indices aligned.
                if (attrib.inspect == false)
                {
                    valueIndex++;
                    continue;
                }
                switch (attrib.type)
                {
                    case XmlAttrib.eType.atInt: //widget integer values (e,g, priority, width, height)

                    case XmlAttrib.eType.atFloat: //widget decimal

                    case XmlAttrib.eType.atString: //widget string /text

                        // Int, float and string attributes share one free-text input row. The
                        // value is shown as raw text and not checked against the type here.
                        obj = (GameObject)Instantiate(Resources.Load(prefabPathInputField), new Vector3(0, offset, 0), Quaternion.identity);
                        string s = attrib.value;
                        // Differing values across the selection show "---" in place of the first
                        // widget's value.
                        if (sameAttriValues[valueIndex] == false)
                        {
                            s = "---";
                        }
                        obj.transform.GetChild(1).GetComponent<InputField>().text = s;
                        obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;

                        break;

                    case XmlAttrib.eType.atBool: //widget true false

                        obj = (GameObject)Instantiate(Resources.Load(prefabPathBool), new Vector3(0, offset, 0), Quaternion.identity);
                        obj.transform.GetChild(1).GetComponent<Toggle>().isOn = WidgetHelper.StringToBool(attrib.value);
                        obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;
                        // Mixed bool values swap the checkmark for a BlackLine indicator.
                        // UpdateFields restores the checkmark when widget values are pushed back.
                        if (sameAttriValues[valueIndex] == false)
                        {
                            obj.transform.GetChild(1).Find("Background").Find("Checkmark").gameObject.SetActive(false);
                            obj.transform.GetChild(1).Find("Background").Find("BlackLine").gameObject.SetActive(true);
                        }
                        break;

                    case XmlAttrib.eType.atColour: //hex colour color.name = F2BB7B40
                        obj = (GameObject)Instantiate(Resources.Load(prefabPathColourPicker), new Vector3(0, offset, 0), Quaternion.identity);

                        // The picker gets the stored colour both as its current and its starting
                        // colour.
                        obj.transform.GetChild(1).GetComponent<FlexibleColorPicker>().color = WidgetHelper.StringToColour(attrib.value);
                        obj.transform.GetChild(1).GetComponent<FlexibleColorPicker>().startingColor = WidgetHelper.StringToColour(attrib.value);

                        //hide unused objects
                        obj.transform.GetChild(1).Find("AttribName").GetComponent<TextMeshProUGUI>().text = attrib.name.key;
                        // Every child of the picker object is deactivated, including the
                        // AttribName label just set, so only the row's other parts stay visible.
                        foreach (Transform child in obj.transform.GetChild(1))
                        {
                            child.gameObject.SetActive(false);
                        }
                        obj.transform.GetChild(1).GetComponent<ColourPickerCallBack>().keyBinding = attrib.name.key;

                        obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;

                        // Mixed colours are shown by a grey overlay. UpdateFields hides it on the
                        // next widget-to-inspector sync.
                        if (sameAttriValues[valueIndex] == false)
                        {
                            obj.transform.Find("GreyOverlay").gameObject.SetActive(true);
                        }

                        break;

                    case XmlAttrib.eType.atActionDropDown: //Actions list (MarqueeActionList enum.cs)

                        // Action values are stored as "action;page". Only the first part goes into
                        // the search field, and the optional second part chooses a page in
                        // PageDropdown.
                        string[] split = attrib.value.Split(';');

                        obj = (GameObject)Instantiate(Resources.Load(prefabPathTaskDropDown), new Vector3(0, offset, 0), Quaternion.identity);
                        // An empty action leaves the search field with the prefab's default text.
                        if (split[0] != "")
                        {
                            obj.transform.Find("Value").GetComponent<SearchListControl2>().inputField.text = split[0];
                        }

                        obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;
                        if (sameAttriValues[valueIndex] == false)
                        {
                            obj.transform.Find("Value").gameObject.GetComponent<SearchListControl2>().inputField.text = "...";
                        }

                        List<TMP_Dropdown.OptionData> pageList = new List<TMP_Dropdown.OptionData>();
                        // The page list is rebuilt from every page's name attribute each time, so
                        // it matches the pages that exist at build time.
                        foreach (WidgetPage page in WidgetPage.allPages)
                        {
                            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData();
                            optionData.text = page.GetAttrib(XmlAttrib.nameKey.key);
                            pageList.Add(optionData);
                        }
                        obj.transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().options = pageList;

                        // The page picker is revealed only for the go-to-page action, and only if
                        // the search list already holds items.
                        if (obj.transform.Find("Value").GetComponent<SearchListControl2>().allItems.Count > 0 &&
                            split[0] == "Marquee.GoToPage")
                        {
                            obj.transform.Find("PageDropdown").gameObject.SetActive(true);
                        }

                        // Only a value with exactly two parts selects a page. If several pages
                        // share a name, the last match wins, and SetValueWithoutNotify avoids
                        // firing the dropdown's change handler.
                        if (split.Length == 2)
                        {
                            for (int i = 0; i < obj.transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().options.Count; i++)
                            {
                                if (obj.transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().options[i].text == split[1])
                                {
                                    obj.transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().SetValueWithoutNotify(i);
                                }
                            }
                        }
                        break;

                    case XmlAttrib.eType.atImageBool: //toggle sprite in list (MarqueeCommon.cs)

                        obj = (GameObject)Instantiate(Resources.Load(prefabPathBool), new Vector3(0, offset, 0), Quaternion.identity);
                        // The value is an icon name. The row shows the sprite of the last loaded
                        // icon object with that name, or the prefab's default if none matches.
                        if (loadInIcons.IconObjs.Count > 0)
                        {
                            foreach (GameObject iconObj in loadInIcons.IconObjs)
                            {
                                if (iconObj.name == attrib.value)
                                {
                                    obj.transform.GetChild(1).Find("Background").gameObject.GetComponent<Image>().sprite = iconObj.GetComponent<UnityEngine.UI.Image>().sprite;
                                }
                            }
                        }

                        obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;

                        // For a button widget, the up and down state rows show the sprites
                        // currently on its OffImage and OnImage children, replacing the icon
                        // chosen above.
                        if (Widget.selectedWidgets[0].boundObject.GetComponent<AlrotecTypeButton>())
                        {
                            if (attrib.name.key == XmlAttrib.upStateKey.key)
                            {
                                obj.transform.GetChild(1).Find("Background").gameObject.GetComponent<Image>().sprite =
                                    Widget.selectedWidgets[0].boundObject.transform.Find("OffImage").GetComponent<Image>().sprite;
                            }
                            else if (attrib.name.key == XmlAttrib.downStateKey.key)
                            {
                                obj.transform.GetChild(1).Find("Background").gameObject.GetComponent<Image>().sprite =
                                    Widget.selectedWidgets[0].boundObject.transform.Find("OnImage").GetComponent<Image>().sprite;
                            }
                        }
                        break;

                    case XmlAttrib.eType.atEmptyDropDown: //Functions in UnityActionFunc.cs
                        {
                            // Enabled and visible attributes list every user level and preselect
                            // the one equal to the stored value. If several levels are equal the
                            // last one wins, and if none matches it falls back to index 0.
                            string[] split2 = new string[Widget.allUserLevels.Count];
                            int index = 0;
                            int i = 0;
                            if (attrib.name.key == XmlAttrib.enabledKey.key || attrib.name.key == XmlAttrib.visibleKey.key)
                            {
                                string attribValue = attrib.value;
                                for (int j = 0; j < Widget.allUserLevels.Count; j++)
                                {
                                    if (Widget.allUserLevels[j] == attribValue)
                                    {
                                        index = j;
                                    }
                                    split2[j] = Widget.allUserLevels[j];
                                }
                            }
                            else
                            {
                                // Other dropdowns store "selectedIndex;option1;option2;…". For
                                // example, "2;Low;Mid;High" gives options Low, Mid and High with
                                // index 2 (High) selected.
                                split2 = attrib.value.Split(';');
                                if (split2.Length != 0)
                                {
                                    index = WidgetHelper.StringToInt(split2[0]);
                                }
                                // Starting at 1 skips the leading index so it does not become an
                                // option. For user levels, i stays 0 and every level is listed.
                                i = 1;
                            }

                            obj = (GameObject)Instantiate(Resources.Load(prefabPathEmptyDropDown), new Vector3(0, offset, 0), Quaternion.identity);
                            obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;

                            List<TMP_Dropdown.OptionData> dropDownList = new List<TMP_Dropdown.OptionData>();
                            for (; i < split2.Length; i++)
                            {
                                TMP_Dropdown.OptionData newData = new TMP_Dropdown.OptionData(split2[i]);
                                dropDownList.Add(newData);
                            }
                            obj.transform.GetChild(1).GetComponent<TMP_Dropdown>().options = dropDownList;
                            // Set without notify so building the row does not trigger its callback
                            // as if the user had picked a value.
                            obj.transform.GetChild(1).GetComponent<TMP_Dropdown>().SetValueWithoutNotify(index);
                            break;
                        }
                    case XmlAttrib.eType.atEmptySearchableDropDown:

                        obj = (GameObject)Instantiate(Resources.Load(prefabPathEmptySearchableDropDown), new Vector3(0, offset, 0), Quaternion.identity);
                        obj.GetComponent<InspectorCallBack>().keyBinding = attrib.name.key;
                        // The searchable list is seeded with a single fixed "Test" entry, and the
                        // field shows the stored value as text.
                        obj.transform.GetChild(1).GetComponent<SearchListControl2>().allItems.Add("Test");
                        obj.transform.GetChild(1).GetComponent<SearchListControl2>().inputField.text = attrib.value;
                        break;

                    case XmlAttrib.eType.atMenu:

                        // The menu row is parented and sized straight away so its tree view exists
                        // under the inspector. The extra 400 reserves space for its fixed height
                        // on top of the generic offset step below.
                        obj = (GameObject)Instantiate(Resources.Load(prefabPathMenu), new Vector3(0, offset, 0), Quaternion.identity);
                        obj.transform.SetParent((PanelManager.inspector).gameObject.transform, false);
                        obj.GetComponent<RectTransform>().sizeDelta = new Vector2(obj.GetComponent<RectTransform>().rect.width, 400);
                        offset -= 400;

                        Widget menu = null;
                        // Picks the first selected widget bound to a menu object. If none is,
                        // `menu` stays null and the button listeners below would fail when
                        // clicked.
                        foreach (Widget widget in Widget.selectedWidgets)
                        {
                            if (widget.boundObject.GetComponent<AlrotecTypeMenu>())
                            {
                                menu = widget;
                                break;
                            }
                        }

                        // Searches this component's own children for the new instance, so
                        // treeViewMenu is updated only when the inspector object is this one.
                        // Otherwise the previous value is kept.
                        foreach (Transform child in transform)
                        {
                            if (child.gameObject == obj && child.GetComponent<TreeViewMenu>())
                            {
                                treeViewMenu = child.GetComponent<TreeViewMenu>();
                                break;
                            }
                        }

                        // Options without a bound object are left out of the tree.
                        foreach (MenuOption menuOption in WidgetMenu.allOptions)
                        {
                            if (menuOption.boundObject == null)
                            {
                                continue;
                            }
                            treeViewMenu.AddTreeViewItem(menuOption);
                        }


                        // Both listeners are on the same plus button and run in the order added:
                        // first a new option is added, then all attributes are applied.
                        obj.transform.Find("b_plus").GetComponent<Button>().onClick.AddListener(delegate { ((WidgetMenu)menu).AddNewMenuOption(); });
                        obj.transform.Find("b_plus").GetComponent<Button>().onClick.AddListener(delegate { ((WidgetMenu)menu).ApplyAllAttribs(); });
                        break;

                    default:
                        Debug.LogError("Inspector::DisplayInspector -> no case for attrib type");
                        break;
                }

                // Optional shared-variable field. The name attribute never gets one, and other
                // rows show the bound shared variable with a colour showing its status.
                if (obj.transform.Find("FilteredInputField") != null)
                {
                    GameObject filteredFieldObj = obj.transform.Find("FilteredInputField").gameObject;
                    if (attrib.name.key == XmlAttrib.nameKey.key)
                    {
                        filteredFieldObj.SetActive(false);
                    }
                    else if (filteredFieldObj.transform.GetComponent<TMP_InputField>() && attrib.sharedVar != null)
                    {
                        TMP_InputField filteredField = filteredFieldObj.transform.GetComponent<TMP_InputField>();
                        if (filteredField)
                        {
                            filteredField.text = attrib.sharedVar;
                        }

                        // Names containing "~" are always shown white, without checking the
                        // shared-variable table.
                        if (attrib.sharedVar.Contains("~"))
                        {
                            filteredFieldObj.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        }

                        else if (AlrotecUnity.allSharedVars.ContainsKey(attrib.sharedVar) || attrib.name.key == XmlAttrib.actionKey.key || attrib.name.key == XmlAttrib.actionTwoKey.key)
                        {
                            // For a known shared variable, or an action attribute, white means its
                            // type fits the attribute. Dark red means it does not fit and is not
                            // empty.
                            if (XmlAttrib.IsValidType(attrib.sharedVar, attrib) != false)
                            {
                                filteredFieldObj.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                            }
                            else if (attrib.sharedVar != "")
                            {
                                filteredFieldObj.GetComponent<Image>().color = new Color(0.7f, 0.0f, 0.0f, 1.0f);
                            }
                        }

                        else if (attrib.sharedVar != "")
                        {
                            // A non-empty name that matches no known shared variable is shown in
                            // orange.
                            filteredFieldObj.GetComponent<Image>().color = new Color(0.7f, 0.2f, 0.0f, 1.0f);
                        }

                    }
                }

                // Child 1 is the value control in every row prefab. Its height sets how far the
                // next row moves down.
                offset -= obj.transform.GetChild(1).GetComponent<RectTransform>().rect.height;

                // With worldPositionStays false, the instantiation position becomes the row's
                // local position inside the inspector.
                obj.transform.SetParent((PanelManager.inspector).gameObject.transform, false);

                // Tree views keep the 400 height set above. All other rows are fitted to the panel
                // width minus 20 and given a height of 100.
                if (obj.GetComponent<TreeView>() == false)
                {
                    obj.GetComponent<RectTransform>().sizeDelta =
                    new Vector2(fillImage.GetComponent<RectTransform>().rect.width - 20, 100.0f);
                }

                // Child 0 is the label when it carries text. It shows the raw attribute key, which
                // UpdateFields later reads back for image rows.
                if (obj.transform.GetChild(0) && obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>())
                {
                    obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = attrib.name.key;
                }

                // Every inspectable attribute appends exactly one entry, so `fields[n]` is the
                // n-th inspectable common attribute.
                fields.Add(obj);
                valueIndex++;
            }

            if (medialonVars)
            {
                medialonVars.transform.SetParent(PanelManager.inspector.gameObject.transform, false);
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("MedialonInspector::DisplayInspector -> Failed to display inspector");
        }
    }

    //Update common attribs referenced
    public void UpdateFields(bool _fromInspector)
    {
        // Without a selection there is nothing to write to and the rows are about to be deleted.
        if (Widget.selectedWidgets.Count == 0) { return; }

        int x = 0;
        int fieldIndex = 0;
        // Walks the same commonAttribs order used to build the rows. fieldIndex moves only for
        // inspectable attributes, matching the order of `fields`.
        foreach (XmlAttrib attrib in commonAttribs)
        {
            if (attrib.inspect == false)
            {
                x++;
                continue;
            }
            // keyBinding is a ';'-separated list of attribute keys. Only rows named there are
            // synced, and every other row just advances fieldIndex.
            if (keyBinding != null)
            {
                if (keyBinding.Split(';').Contains(attrib.name.key))
                {
                    string newValue = "";

                    switch (attrib.type)
                    {
                        case XmlAttrib.eType.atInt:

                        case XmlAttrib.eType.atFloat:

                        case XmlAttrib.eType.atString:

                            // For text rows, the inspector direction reads the input text. The
                            // other direction overwrites the text with the first widget's stored
                            // value, which also replaces any "---".
                            if (_fromInspector)
                            {
                                newValue = fields[fieldIndex].transform.GetChild(1).GetComponent<InputField>().text;
                            }

                            else
                            {
                                fields[fieldIndex].transform.GetChild(1).GetComponent<InputField>().text = attrib.value;
                            }
                            break;

                        case XmlAttrib.eType.atColour:

                            if (_fromInspector)
                            {
                                // Colour is turned back into its string form for storage.
                                newValue = WidgetHelper.ColourToString(fields[fieldIndex].transform.GetChild(1).GetComponent<FlexibleColorPicker>().color);
                            }

                            else
                            {
                                // Only the starting colour is refreshed here, and the mixed-value
                                // overlay is cleared because the values are now being pushed from
                                // the widget.
                                fields[fieldIndex].transform.GetChild(1).GetComponent<FlexibleColorPicker>().startingColor = WidgetHelper.StringToColour(attrib.value);
                                fields[fieldIndex].transform.Find("GreyOverlay").gameObject.SetActive(false);
                            }
                            break;

                        case XmlAttrib.eType.atBool:

                            if (_fromInspector)
                            {
                                bool value = fields[fieldIndex].transform.GetChild(1).GetComponent<Toggle>().isOn;
                                newValue = value.ToString();
                            }

                            else
                            {
                                fields[fieldIndex].transform.GetChild(1).GetComponent<Toggle>().isOn = WidgetHelper.StringToBool(attrib.value);
                                // Clears the mixed-value marker left by DisplayInspector so the
                                // toggle shows a normal checkmark again.
                                if (fields[fieldIndex].transform.
                                    GetChild(1).Find("Background").Find("Checkmark").gameObject.activeSelf == false)
                                {
                                    fields[fieldIndex].transform.GetChild(1).Find("Background").Find("Checkmark").gameObject.SetActive(true);
                                    fields[fieldIndex].transform.GetChild(1).Find("Background").Find("BlackLine").gameObject.SetActive(false);
                                }
                            }
                            break;

                        case XmlAttrib.eType.atActionDropDown:

                            if (_fromInspector)
                            {
                                newValue = fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().inputField.text;
                                // Always writes "action;page" using the selected page text, even
                                // for actions that do not use a page. DisplayInspector and the
                                // lines below split this format on ';'.
                                newValue += ";" + fields[fieldIndex].transform.Find("PageDropdown").GetComponent<TMP_Dropdown>().options[fields[fieldIndex].transform.Find("PageDropdown").GetComponent<TMP_Dropdown>().value].text;
                            }

                            else
                            {
                                // Guards against a rebuild having left fewer rows than the index
                                // expects.
                                if (fieldIndex < fields.Count)
                                {
                                    int lastIndex = fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().allItems.Count - 1;

                                    // Removes a trailing "..." entry from the search list before
                                    // the real value is shown.
                                    if (fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().allItems.Count > 0 && fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().allItems[lastIndex] == "...")
                                    {
                                        fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().allItems.RemoveAt(lastIndex);
                                    }

                                    string[] split2 = attrib.value.Split(';');
                                    // With an empty search list the field is cleared rather than
                                    // showing an action that cannot be selected.
                                    fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().inputField.text = fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().allItems.Count > 0 ? split2[0] : "";

                                    // The page picker is shown only for the go-to-page action and
                                    // hidden for every other action, matching the rule used when
                                    // the row was built.
                                    if (fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().allItems.Count > 0 && split2[0] == "Marquee.GoToPage")
                                    {
                                        fields[fieldIndex].transform.Find("PageDropdown").gameObject.SetActive(true);

                                        for (int i = 0; i < fields[fieldIndex].transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().options.Count; i++)
                                        {
                                            if (split2.Length > 1 && fields[fieldIndex].transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().options[i].text == split2[1])
                                            {
                                                fields[fieldIndex].transform.Find("PageDropdown").gameObject.GetComponent<TMP_Dropdown>().SetValueWithoutNotify(i);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fields[fieldIndex].transform.Find("PageDropdown").gameObject.SetActive(false);
                                    }

                                }
                            }
                            // Runs for both directions and stays outside the guard above, so it
                            // still indexes `fields[fieldIndex]`.
                            fields[fieldIndex].transform.Find("Value").GetComponent<SearchListControl2>().deactivateList = true;
                            break;

                        case XmlAttrib.eType.atEmptyDropDown:
                            TMP_Dropdown dropdown = fields[fieldIndex].transform.GetChild(1).GetComponent<TMP_Dropdown>();
                            if (_fromInspector)
                            {
                                if (attrib.name.key == XmlAttrib.enabledKey.key || attrib.name.key == XmlAttrib.visibleKey.key)
                                {
                                    // User-level dropdowns store the selected level's text, not
                                    // its index.
                                    newValue = dropdown.options[dropdown.value].text;
                                    break;
                                }
                                // Rebuilds the "index;option;option" format that DisplayInspector
                                // parses, for example "1;Low;Mid;High".
                                newValue = dropdown.value.ToString();
                                foreach (TMP_Dropdown.OptionData data in dropdown.options)
                                {
                                    newValue += ";" + data.text;
                                }
                            }

                            else
                            {
                                if (attrib.name.key == XmlAttrib.enabledKey.key || attrib.name.key == XmlAttrib.visibleKey.key)
                                {
                                    // Selects the level whose text equals the stored value. If
                                    // none matches, the current selection is left unchanged.
                                    for (int i = 0; i < Widget.allUserLevels.Count; i++)
                                    {
                                        if (Widget.allUserLevels[i] == attrib.value)
                                        {
                                            dropdown.SetValueWithoutNotify(i);
                                        }
                                    }
                                    break;
                                }
                                // Only the leading index is used on the way back. The option list
                                // itself is not rebuilt from the stored value.
                                string[] split = attrib.value.Split(';');
                                dropdown.SetValueWithoutNotify(WidgetHelper.StringToInt(split[0]));
                            }
                            break;

                        case XmlAttrib.eType.atImageBool:

                            if (_fromInspector)
                            {
                                // isIconClicked makes sure repeated syncs open the icon panel only
                                // once until other code resets the flag.
                                if (isIconClicked == false)
                                {
                                    panelManager.iconPanel.SetActive(true);
                                    isIconClicked = true;
                                }
                            }

                            // only the ticked row's image takes the next pick
                            panelManager.GetComponent<LoadInIcons>().upSpriteChange = false;
                            panelManager.GetComponent<LoadInIcons>().downSpriteChange = false;
                            panelManager.GetComponent<LoadInIcons>().highlightImageChange = false;

                            // Up and down states are matched on the row's label text, which
                            // DisplayInspector set to the attribute key. Other image kinds are
                            // matched on the attribute key.
                            if (fields[fieldIndex].transform.Find("Text (TMP)").gameObject.GetComponent<TextMeshProUGUI>().text == XmlAttrib.upStateKey.key)
                            {
                                panelManager.GetComponent<LoadInIcons>().upSpriteChange = true;
                            }

                            else if (fields[fieldIndex].transform.Find("Text (TMP)").gameObject.GetComponent<TextMeshProUGUI>().text == XmlAttrib.downStateKey.key)
                            {
                                panelManager.GetComponent<LoadInIcons>().downSpriteChange = true;
                            }

                            else if (attrib.name.key == XmlAttrib.highlightImage.key)
                            {
                                panelManager.GetComponent<LoadInIcons>().highlightImageChange = true;
                            }

                            else if (attrib.name.key == XmlAttrib.shadowImageKey.key)
                            {
                                // The shadow flag is set for shadow images and cleared for sprite
                                // images. It is not among the flags reset above.
                                panelManager.GetComponent<LoadInIcons>().isShadowImageChange = true;
                            }

                            else if (attrib.name.key == XmlAttrib.spriteImageKey.key)
                            {
                                panelManager.GetComponent<LoadInIcons>().isShadowImageChange = false;
                            }

                            // Finds the icon named by the stored value. If a loaded image with
                            // that name exists, the sprite is taken from the Resources sprites
                            // folder by the same name. Otherwise the icon object's own sprite is
                            // used.
                            if (loadInIcons.IconObjs.Count > 0)
                            {
                                foreach (GameObject iconObj in loadInIcons.IconObjs)
                                {
                                    if (iconObj.name == attrib.value)
                                    {
                                        foreach (Sprite sprite in loadInIcons.loadedImages)
                                        {
                                            if (sprite.name == iconObj.name)
                                            {
                                                foreach (Sprite resourceSprite in Resources.LoadAll("ExternalResources/Sprites", typeof(Sprite)).Cast<Sprite>().ToArray())
                                                {
                                                    if (resourceSprite.name == sprite.name)
                                                    {
                                                        fields[fieldIndex].transform.GetChild(1).Find("Background").gameObject.GetComponent<Image>().sprite = resourceSprite;
                                                        newValue = resourceSprite.name;
                                                    }
                                                }
                                                break;
                                            }
                                            // Runs for each loaded image checked before a name
                                            // match, so with no match the row ends up with the
                                            // icon object's sprite and name.
                                            fields[fieldIndex].transform.GetChild(1).Find("Background").gameObject.GetComponent<Image>().sprite = iconObj.GetComponent<UnityEngine.UI.Image>().sprite;
                                            newValue = iconObj.name;
                                        }
                                    }
                                }
                            }

                            break;

                        case XmlAttrib.eType.atEmptySearchableDropDown:
                            if (_fromInspector)
                            {
                                newValue = fields[fieldIndex].transform.GetChild(1).GetComponent<SearchListControl2>().inputField.text;
                            }

                            else
                            {
                                fields[fieldIndex].transform.GetChild(1).GetComponent<SearchListControl2>().inputField.text = attrib.value;
                            }
                            break;

                        case XmlAttrib.eType.atMenu:
                            break;

                        default:
                            Debug.LogError("Inspector::DisplayInspector -> no case for attrib type");
                            break;
                    }

                    // Only the inspector direction writes to widgets. The widget-to-inspector pass
                    // has already updated the rows above.
                    if (_fromInspector)
                    {
                        // attrib.value comes from the first selected widget. With several widgets
                        // selected, the write happens even when it matches, because the others may
                        // differ.
                        if (attrib.value != newValue || Widget.selectedWidgets.Count > 1)
                        {
                            // Image rows are never written from here. Their change goes through
                            // the icon panel and the LoadInIcons flags set above.
                            if (attrib.type != XmlAttrib.eType.atImageBool)
                            {
                                // Several selected widgets never get their name overwritten
                                // together. fieldIndex is still advanced before skipping so later
                                // rows stay aligned.
                                if (attrib.name.key == XmlAttrib.nameKey.key && Widget.selectedWidgets.Count > 1)
                                {
                                    fieldIndex++;
                                    continue;
                                }

                                // Collects each widget's old and new value so one undo step can
                                // restore every widget in the selection.
                                Dictionary<Widget, string> singleAttribUndo = new Dictionary<Widget, string>();
                                Dictionary<Widget, string> singleAttribRedo = new Dictionary<Widget, string>();

                                foreach (Widget widget in Widget.selectedWidgets)
                                {
                                    singleAttribUndo.Add(widget, widget.GetAttrib(attrib.name.key));
                                    singleAttribRedo.Add(widget, newValue);

                                    // Each widget gets the same value and is marked for sync on
                                    // this key. A widget listed twice in the selection would make
                                    // the dictionary Add throw.
                                    widget.UpdateAttrib(attrib.name.key, newValue, true);
                                    widget.SetSyncToManager(attrib.name.key, true);
                                }

                                // One stack entry covers the whole multi-widget change, keyed by
                                // the attribute name.
                                StackContainer.StackItem stackItem = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, attrib.name.key, singleAttribUndo, singleAttribRedo);
                                PanelManager.alrotecStack.AddItem(stackItem);
                            }
                        }
                    }
                    fieldIndex++;
                    x++;
                }
                else
                {
                    // Inspectable rows not named in keyBinding still take up a slot in `fields`,
                    // so the index moves on.
                    fieldIndex++;
                }
            }
            else
            {
                fieldIndex++;
            }
        }
    }

    //Delete inspector
    public void DeleteInspector()
    {
        // Hides the panel background, then destroys each row object.
        fillImage.SetActive(false);
        boarderImage.SetActive(false);

        // Entries already destroyed elsewhere read as null and are skipped. Destroy takes effect
        // at the end of the frame, while the list is cleared at once.
        for (int i = 0; i < fields.Count; i++)
        {
            if (fields[i] != null)
            {
                Destroy(fields[i]);
            }
        }
        // Clearing here keeps later `fields[n]` lookups from reaching destroyed rows before
        // DisplayInspector refills the list.
        fields.Clear();
    }
}
