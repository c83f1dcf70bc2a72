/*
 * A type-ahead dropdown for a TMP input field that filters a list of names as the user types. Each
 * frame, Update picks a name source from filteredType and refills allItems from it. It may first
 * change filteredType, based on the label text in the parent's first child or on a "~" in the
 * input. UpdateSearchList matches allItems against the filter and builds one clickable text row
 * per match inside content, then sizes the panel, scroll bar and handle. The field's enter, change
 * and leave handlers set the filter, show or hide the panel, widen and restore it, and tint the
 * field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class SearchListControl2 : MonoBehaviour
{
    /// <summary>
    /// Chooses the source Update reads into allItems. Update also changes this value by itself, so
    /// the Inspector setting is only the starting kind.
    /// </summary>
    public enum FilteredTypes
    {
        slVariables,
        slTasks,
        slVarsAndTasks,
        slActions,
        slNDI,
        slWidgetAttributes,
        slBehaviours,
        slMenuActions,
    }

    public TMP_InputField inputField;
    public GameObject listPanel;
    public GameObject content;
    public GameObject scrollBar;
    public GameObject scrollHandle;
    public GameObject filteredList;
    /// <summary>
    /// True from a mouse-down on the scroll handle until the next mouse-up. While true, Update
    /// moves content by the mouse movement each frame, measured from dragStartY.
    /// </summary>
    bool draggingScrollHandle = false;
    float dragStartY;

    /// <summary>
    /// Row objects built by UpdateSearchList, each named after its item text. They are destroyed
    /// before every rebuild and when the field is left, and Update's click test compares raycast
    /// hits against them.
    /// </summary>
    public List<GameObject> allText;
    /// <summary>
    /// Full candidate list for the current kind. Update refills most kinds only when their count
    /// differs from the source count, so a change that keeps the same count leaves the list as it
    /// was.
    /// </summary>
    public List<string> allItems;
    List<string> filteredItems;
    /// <summary>
    /// Text matched against items. An empty filter matches every item, because every string
    /// contains the empty string.
    /// </summary>
    string filter;
    float maxPanelHeight;
    bool includeSharedTasks;
    public bool deactivateList;
    /// <summary>
    /// True while the panel and filtered list are at double width. Each path that doubles them sets
    /// it first, and OnLeaveInputField halves them and clears it, so the width doubles at most once
    /// per edit.
    /// </summary>
    bool widthIncreased;
    /// <summary>
    /// True once allItems holds the attribute names of the widget typed before the '.'. This stops
    /// the widget-attribute case from reloading them every frame.
    /// </summary>
    bool gotAttribNames;

    /// <summary>
    /// Set back to true by OnLeaveInputField. In widget-attribute mode OnChangeInputField lets the
    /// first change call through without refiltering.
    /// </summary>
    bool firstChange = true;
    int siblingIndex;
    public FilteredTypes filteredType;

    void Awake()
    {
        // Created in Awake so the list exists before any other Start or Update can read it. The
        // panel also starts hidden.
        allItems = new List<string>();
        listPanel.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        filter = "";
        filteredItems = new List<string>();
        // Start replaces any list assigned in the Inspector, so rows only ever come from
        // UpdateSearchList.
        allText = new List<GameObject>();
    
        listPanel.SetActive(false);
        // Panel height cap. Lists taller than this scroll instead of growing the panel.
        maxPanelHeight = 200.0f;
        draggingScrollHandle = false;
    }

    void Update()
    {
        // Runs when the field has focus but the panel is hidden, which is normally the first
        // focused frame, because the panel is then shown. Actions and NDI lists widen to the
        // right. The combined and widget-attribute lists also move left by the panel's width as
        // read after resizing, so they grow leftward.
        if (inputField.isFocused == true && listPanel.activeSelf == false)
        {
            if (widthIncreased == false)
            {
                widthIncreased = true;
                if (filteredType == FilteredTypes.slActions || filteredType == FilteredTypes.slNDI)
                {
                    listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width * 2, listPanel.GetComponent<RectTransform>().rect.height);
                    filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width * 2, filteredList.GetComponent<RectTransform>().rect.height);
                }
                else if (filteredType == FilteredTypes.slVarsAndTasks || filteredType == FilteredTypes.slWidgetAttributes)
                {
                    listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width * 2, listPanel.GetComponent<RectTransform>().rect.height);
                    listPanel.transform.localPosition = new Vector2(-listPanel.GetComponent<RectTransform>().rect.width, listPanel.transform.localPosition.y);
                    filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width * 2, filteredList.GetComponent<RectTransform>().rect.height);
                }
            }
            // Rows are rebuilt with the current filter before the panel becomes visible.
            UpdateSearchList();
            listPanel.SetActive(true);
        }

        if (Input.GetMouseButtonDown(0))
        {
            // A zero-direction 2D raycast at the mouse position acts as a point test against
            // colliders. It can only hit rows and the handle because UpdateSearchList gives each a
            // BoxCollider2D.
            RaycastHit2D[] hits = Physics2D.RaycastAll(Input.mousePosition, Vector2.zero);
            foreach(RaycastHit2D hit2D in hits)
            {
                if (hit2D.transform.gameObject == scrollHandle)
                {
                    Debug.Log("Scroll Drag Started...");

                    draggingScrollHandle = true;
                    dragStartY = Input.mousePosition.y;
                }
                else
                {
                    for (int i=0; i<allText.Count; i++)
                    {
                        if (hit2D.transform.gameObject == allText[i])
                        {
                            // A clicked row puts its item text into the field. Moving the caret to
                            // the line start and then extending to the end selects the whole text.
                            inputField.text = allText[i].name;
                            inputField.Select();
                            inputField.MoveToStartOfLine(false, false);
                            inputField.MoveToEndOfLine(true, false);
                        }
                    }
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (draggingScrollHandle == true)
            {
                draggingScrollHandle = false;
                Debug.Log("Scroll Drag Ended...");
            }
        }

        if (draggingScrollHandle == true)
        {
            // Mouse movement since the last frame is scaled by content height over panel height.
            // For example, content 400 high, panel 200, mouse up 10 gives diffY 20, so content y
            // drops by 20.
            float diffY = Input.mousePosition.y - dragStartY;

            diffY *= content.GetComponent<RectTransform>().rect.height;
            diffY /= listPanel.GetComponent<RectTransform>().rect.height;

            content.GetComponent<RectTransform>().localPosition = new Vector2(content.GetComponent<RectTransform>().localPosition.x, content.GetComponent<RectTransform>().localPosition.y - diffY);

            // Resetting the start point makes each frame apply only new movement, not the total
            // movement since the drag began.
            dragStartY = Input.mousePosition.y;
        }

        // Text of the first child of this object's parent, read every frame as the attribute key.
        // That child must carry a TextMeshProUGUI.
        string parentName = base.gameObject.transform.parent.GetChild(0).GetComponent<TextMeshProUGUI>().text;

        // A variables list becomes the combined variables-and-tasks list under either action key.
        // It becomes the widget-attribute list once the text contains "~". The widget-attribute
        // case switches back to variables when the "~" is removed.
        if (filteredType == FilteredTypes.slVariables)
        {
            if (parentName == XmlAttrib.actionKey.key || parentName == XmlAttrib.actionTwoKey.key)
            {
                filteredType = FilteredTypes.slVarsAndTasks;
            }
            else if (inputField.text.Contains("~"))
            {
                filteredType = FilteredTypes.slWidgetAttributes;
            }
        }

        // Behaviour and menu-action keys override whatever kind was set before.
        if (parentName == XmlAttrib.behaviourKey.key)
        {
            filteredType = FilteredTypes.slBehaviours;
        }

        if (parentName == XmlAttrib.menuActionKey.key)
        {
            filteredType = FilteredTypes.slMenuActions;
        }

        switch (filteredType)
        {
            case FilteredTypes.slVariables:
                {
                    // Compares allItems against the shared variable count. When they differ, it
                    // refills from the full object-name list.
                    int totalShared = AlrotecUnity.allSharedVars.Count;

                    if (allItems.Count != totalShared)
                    {
                        allItems.Clear();

                        List<string> allNames = AlrotecUnity.GetAllAlrotecObjectNames();
                        foreach (string allName in allNames)
                        {
                            allItems.Add(allName);
                        }
                    }
                }
                break;
            case FilteredTypes.slTasks:
                {
                    // Task names, plus the first entry of each shared task when includeSharedTasks
                    // is set.
                    int totaltasks = AlrotecUnity.allSharedTasks.Count;

                    if (allItems.Count != totaltasks)
                    {
                        allItems.Clear();

                        List<string> AllTasks = AlrotecUnity.GetAllTaskNames();
                        if (includeSharedTasks == true)
                        {
                            foreach (string[] allTask in AlrotecUnity.allSharedTasks)
                            {
                                AllTasks.Add(allTask[0]);
                            }
                        }

                        foreach (string allTask in AllTasks)
                        {
                            allItems.Add(allTask);
                        }
                    }
                }
                break;
            case FilteredTypes.slVarsAndTasks:
                {
                    // The expected size is shared variables plus shared tasks, matching the two
                    // sources merged below.
                    int totaltasks = AlrotecUnity.allSharedVars.Count + AlrotecUnity.allSharedTasks.Count;

                    if (allItems.Count != totaltasks)
                    {
                        allItems.Clear();

                        List<string> AllTasks = AlrotecUnity.GetAllAlrotecObjectNames();
                        foreach (string[] allTask in AlrotecUnity.allSharedTasks)
                        {
                            AllTasks.Add(allTask[0]);
                        }

                        foreach (string allTask in AllTasks)
                        {
                            allItems.Add(allTask);
                        }
                    }
                }
                break;
            case FilteredTypes.slActions:
                {
                    // Plugin action names, refilled whenever their count differs from allItems.
                    if (PluginAPI.GetAllActionsNames().Count != allItems.Count)
                    {
                        allItems.Clear();

                        foreach (string actName in PluginAPI.GetAllActionsNames())
                        {
                            allItems.Add(actName);
                        }
                    }
                }
                break;
            case FilteredTypes.slNDI:
                {
                    // NDI source names, refilled whenever the number of sources changes.
                    if (Klak.Ndi.NdiManager.GetSourceNames().Length != allItems.Count)
                    {
                        allItems.Clear();

                        string[] ndiSources = Klak.Ndi.NdiManager.GetSourceNames();

                        for (int i = 0; i < ndiSources.Length; i++)
                        {
                            allItems.Add(ndiSources[i]);
                        }
                    }
                }
                break;
            case FilteredTypes.slWidgetAttributes:
                {
                    // Two stages. Before a '.', items are "~" plus each widget's name. After a
                    // '.', items are the attributes of the named widget. Removing the "~" returns
                    // to the variables kind.
                    if (inputField.text.Contains("~") == false)
                    {
                        gotAttribNames = false;
                        filteredType = FilteredTypes.slVariables;
                    }
                    else if (Widget.allWidgets.Count != allItems.Count && inputField.text.Contains(".") == false)
                    {
                        allItems.Clear();

                        foreach (Widget widget in Widget.allWidgets)
                        {
                            allItems.Add("~" + widget.GetAttrib(XmlAttrib.nameKey.key));
                        }

                        // Refilters and shows the new widget names straight away instead of
                        // waiting for the next text change.
                        OnChangeInputField();
                    }
                    else if (inputField.text.Contains(".") == false && gotAttribNames == true)
                    {
                        // Deleting the '.' clears the flag so that typing a new '.' loads
                        // attributes again.
                        gotAttribNames = false;
                    }
                    else if (gotAttribNames == false && inputField.text.Contains("."))
                    {
                        allItems.Clear();
                        
                        if (inputField.text.Contains("."))
                        {
                            // "~Button1.col" gives "Button1": the text before the first '.', with
                            // every "~" removed. Items then look like "~Button1.<attribute>".
                            string widgetName = inputField.text.Split('.')[0];
                            widgetName = widgetName.Replace("~", "");
                            List<string> attribs = WidgetHelper.GetAttributeNameFromWidget(widgetName);

                            foreach (string attrib in attribs)
                            {
                                allItems.Add("~" + widgetName + "." + attrib);
                            }

                            // This kind is not widened in OnEnterInputField, so it doubles and
                            // shifts left here, once attribute names appear.
                            if (widthIncreased == false)
                            {
                                widthIncreased = true;
                                listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width * 2, listPanel.GetComponent<RectTransform>().rect.height);
                                listPanel.transform.localPosition = new Vector2(-listPanel.GetComponent<RectTransform>().rect.width, listPanel.transform.localPosition.y);
                                filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width * 2, filteredList.GetComponent<RectTransform>().rect.height);
                            }

                            // Refilters only when the text is not already a complete item, so a
                            // finished selection does not reopen the list.
                            if (allItems.Contains(inputField.text) == false)
                            {
                                OnChangeInputField();
                            }

                            gotAttribNames = true;
                        }
                    }
                }
                break;
            case FilteredTypes.slBehaviours:
                {
                    int totalBehaviours = PluginAPI.allBehaviours.Count;

                    if (allItems.Count != totalBehaviours)
                    {
                        allItems.Clear();

                        foreach (string mBehave in PluginAPI.allBehaviours)
                        {
                            allItems.Add(mBehave);
                        }
                    }
                }
                break;
            case FilteredTypes.slMenuActions:
            {
                // Menu actions are rebuilt every frame from the keys of the added actions, without
                // a count check.
                allItems.Clear();

                foreach (var i in PluginAPI.allAddedActions)
                {
                    allItems.Add(i.Key);
                }
            }
            break;
            default:
                Debug.LogWarning("SearchListControl2::Update() -> No filtered list type");
                break;
        }

        // A public one-shot request. When set, the panel is hidden at the end of this Update and
        // the flag clears itself.
        if (deactivateList == true)
        {
            listPanel.SetActive(false);
            deactivateList = false;
        }
    }

    /// <summary>
    /// Maps content position to handle position: y over the overflow height, times the free track
    /// length, negated so the handle moves down as content moves up. Example: content 400, panel
    /// 200, bar 200, handle 100, y 100 gives handleY -50. When content fits the panel, the handle
    /// stays at 0.
    /// </summary>
    public void OnScrollChanged()
    {
        float y = content.GetComponent<RectTransform>().localPosition.y;
        float viewHeightDiff = content.GetComponent<RectTransform>().rect.height - listPanel.GetComponent<RectTransform>().rect.height;
        float barTotalHeight = scrollBar.GetComponent<RectTransform>().rect.height;
        float handleHeight = scrollHandle.GetComponent<RectTransform>().rect.height;

        float handleY = 0;

        if (viewHeightDiff > 0.0f) {
            handleY = -(y / viewHeightDiff) * (barTotalHeight - handleHeight);
        }

        scrollHandle.GetComponent<RectTransform>().localPosition = new Vector2(scrollHandle.GetComponent<RectTransform>().localPosition.x, handleY);
    }

    /// <summary>
    /// Rebuilds every row from scratch. Old rows leave allText at once, while Destroy removes their
    /// objects at the end of the frame.
    /// </summary>
    void UpdateSearchList()
    {
        while (allText.Count > 0)
        {
            Destroy(allText[0]);
            allText.Remove(allText[0]);
        }

        // Covers calls made before Start has created the list.
        filteredItems ??= new List<string>();
        filteredItems.Clear();

        for (int i = 0; i < allItems.Count; i++)
        {
            string itemLow = allItems[i].ToLower();
            string filterLow = filter.ToLower();

            // Case-insensitive substring match, so "pos" matches "Position".
            if (itemLow.Contains(filterLow))
            {
                filteredItems.Add(allItems[i]);
            }
        }

        float y = 0.0f;
        float listWidth = listPanel.GetComponent<RectTransform>().rect.width;
        float contentWidth = listWidth - scrollBar.GetComponent<RectTransform>().rect.width;

        for (int i = 0; i < filteredItems.Count; i++)
        {
            // Rows start 5 units down and are 30 apart, each 20 high and 5 in from the left. Three
            // matches end with y = 5 + 90 = 95.
            if (i == 0)
            {
                y += 5.0f;
            }
            // The row object is named after its item, and Update reads this name back when the row
            // is clicked.
            GameObject textTMP = new GameObject(filteredItems[i]);
            allText.Add(textTMP);
            textTMP.transform.SetParent(content.transform);
            
            TextMeshProUGUI text = textTMP.AddComponent<TextMeshProUGUI>();
            text.text = filteredItems[i];
            text.fontSize = 12;

            textTMP.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidth, 20.0f);
            // Top-left pivot and anchors make each row hang downward from content's top edge by y.
            textTMP.GetComponent<RectTransform>().pivot = new Vector2(0.0f, 1.0f);
            textTMP.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 1.0f);
            textTMP.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 1.0f);
            textTMP.transform.localPosition = new Vector3(5.0f, -y, 0.0f);
            // The collider matches the row rect, and its offset shifts it by half a width right
            // and half a height down to fit the top-left pivot.
            BoxCollider2D collider = textTMP.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(text.rectTransform.rect.width, text.rectTransform.rect.height);
            collider.offset = new Vector2(text.rectTransform.rect.width / 2.0f, -text.rectTransform.rect.height / 2.0f);
            y += 30.0f;
        }

        // Content takes the full height, while the panel and bar stop at maxPanelHeight. Ten
        // matches give y 305, so the panel is 200 high.
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidth, y);
        float listBoundHeight = y > maxPanelHeight ? maxPanelHeight : y;
        
        listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width, listBoundHeight);
        scrollBar.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollBar.GetComponent<RectTransform>().rect.width, listBoundHeight);

        // Handle length is the visible fraction times the track: 200/305*200 ≈ 131. With no
        // matches, y is 0 and every height becomes 0.
        float handleHeight = y > 0.0f ? (listBoundHeight / y) * listBoundHeight : listBoundHeight;
        scrollHandle.GetComponent<RectTransform>().sizeDelta = new Vector2(scrollHandle.GetComponent<RectTransform>().rect.width, handleHeight);
        // The handle collider is resized with the handle so drag hits match what is drawn. This
        // requires a BoxCollider2D on the handle.
        BoxCollider2D handleCollider = scrollHandle.GetComponent<BoxCollider2D>();
        handleCollider.size = new Vector2(scrollHandle.GetComponent<RectTransform>().rect.width, handleHeight);
        handleCollider.offset = new Vector2(scrollHandle.GetComponent<RectTransform>().rect.width / 2.0f, -handleHeight / 2.0f);
    }

    public void OnEnterInputField()
    {
        // Restores the field to opaque white and takes the current text as the filter.
        inputField.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        filter = inputField.text;

        // Moving the parent last among its siblings draws the open list above neighbouring
        // controls.
        gameObject.transform.parent.SetAsLastSibling();

        // Setting widthIncreased here stops Update's focus block from doubling again. The
        // widget-attribute list is left narrow until a '.' is typed.
        if (widthIncreased == false && filteredType != FilteredTypes.slWidgetAttributes)
        {
            widthIncreased = true;
            if (filteredType == FilteredTypes.slActions || filteredType == FilteredTypes.slNDI)
            {
                listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width * 2, listPanel.GetComponent<RectTransform>().rect.height);
                filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width * 2, filteredList.GetComponent<RectTransform>().rect.height);
            }
            else if (filteredType == FilteredTypes.slVarsAndTasks)
            {
                listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width * 2, listPanel.GetComponent<RectTransform>().rect.height);
                listPanel.transform.localPosition = new Vector2(-listPanel.GetComponent<RectTransform>().rect.width, listPanel.transform.localPosition.y);
                filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width * 2, filteredList.GetComponent<RectTransform>().rect.height);
            }
        }
        
        UpdateSearchList();
    }

    /// <summary>
    /// Hides the list and removes its rows, then tints the field by its content. Empty text is half
    /// transparent, widget attributes are white, and known shared names are checked against the
    /// selected widget's attribute type.
    /// </summary>
    public void OnLeaveInputField()
    {
        listPanel.SetActive(false);

        firstChange = true;

        while (allText.Count > 0)
        {
            Destroy(allText[0]);
            allText.Remove(allText[0]);
        }

        if (inputField.text == "")
        {
            inputField.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        }
        else if (filteredType == FilteredTypes.slWidgetAttributes)
        {
            inputField.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        else if ((AlrotecUnity.allSharedVars.ContainsKey(inputField.text) && Widget.selectedWidgets.Count > 0) || includeSharedTasks == true)
        {
            if (includeSharedTasks == true)
            {
                bool found = false;
                foreach (string[] shared in AlrotecUnity.allSharedTasks)
                {
                    if (shared[0] == inputField.text)
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    // Leaves before the width is restored and before the inspector is updated when
                    // the text is not one of the shared tasks.
                    return;
                }
            }
            string parentName = base.gameObject.transform.parent.GetChild(0).GetComponent<TextMeshProUGUI>().text;
            // The first selected widget's attribute is looked up by the parent label and used to
            // check the entered name's type: white when valid, dark red when not.
            XmlAttrib attrib = Widget.selectedWidgets[0].GetFullAttrib(parentName);
            if (XmlAttrib.IsValidType(inputField.text, attrib))
            {
                inputField.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
            else
            {
                inputField.GetComponent<Image>().color = new Color(0.7f, 0.0f, 0.0f, 1.0f);
            }
        }
        else if (filteredType != FilteredTypes.slTasks && filteredType != FilteredTypes.slVarsAndTasks)
        {
            // Text that is not a known shared name turns orange, except for task and combined
            // lists.
            inputField.GetComponent<Image>().color = new Color(0.7f, 0.2f, 0.0f, 1.0f);
        }

        // Undoes the doubling: halves both widths and returns left-shifted lists to x 0. Actions
        // and NDI also reset the tint to white here, overriding the colour chosen above.
        if (widthIncreased == true)
        {
            widthIncreased = false;

            if (filteredType == FilteredTypes.slActions || filteredType == FilteredTypes.slNDI)
            {
                inputField.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width / 2, listPanel.GetComponent<RectTransform>().rect.height);
                filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width / 2, filteredList.GetComponent<RectTransform>().rect.height);
            }
            else if (filteredType == FilteredTypes.slVarsAndTasks || filteredType == FilteredTypes.slWidgetAttributes)
            {
                listPanel.transform.localPosition = new Vector2(0, listPanel.transform.localPosition.y);
                listPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(listPanel.GetComponent<RectTransform>().rect.width / 2, listPanel.GetComponent<RectTransform>().rect.height);
                filteredList.GetComponent<RectTransform>().sizeDelta = new Vector2(filteredList.GetComponent<RectTransform>().rect.width / 2, filteredList.GetComponent<RectTransform>().rect.height);
            }
            listPanel.SetActive(false);
        }
        
        // Points the inspector at the matching key for NDI, behaviour and menu-action fields, and
        // marks it dirty.
        if (filteredType == FilteredTypes.slNDI)
        {
            AlrotecInspector.keyBinding = XmlAttrib.NDISourceKey.key;
            AlrotecInspector.isDirty = true;
        } else if (filteredType == FilteredTypes.slBehaviours)
        {
            AlrotecInspector.keyBinding = XmlAttrib.behaviourKey.key;
            AlrotecInspector.isDirty = true;
        }
        if (filteredType == FilteredTypes.slMenuActions)
        {
            AlrotecInspector.keyBinding = XmlAttrib.menuActionKey.key;
            AlrotecInspector.isDirty = true;
        }
    }

    public void OnChangeInputField()
    {
        //This prevents infinite onChangeEvent loops
        if (firstChange == true)
        {
            // In widget-attribute mode, or when the text contains "~", the first call after
            // leaving only clears the flag and returns without opening or refiltering.
            if (filteredType == FilteredTypes.slWidgetAttributes || inputField.text.Contains("~"))
            {
                firstChange = false;
                return;
            }
        }

        // Any other change shows the panel and refilters on the whole current text. Update also
        // calls this method directly in the widget-attribute case.
        listPanel.SetActive(true);

        filter = inputField.text;
        UpdateSearchList();

        if (inputField.text != "")
        {
            inputField.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Exact, case-sensitive linear search. It returns 0 both for the first item and when nothing
    /// matches, so the two cases look the same to a caller.
    /// </summary>
    public int GetIndexOfSelected()
    {
        for (int i = 0; i < allItems.Count; i++)
        {
            if (allItems[i] == inputField.text)
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Copies the plugin action names in order and puts the one at _index into the field. An index
    /// at or past the end only logs.
    /// </summary>
    public void SetActionIndexSelected(int _index)
    {
        List<string> allActionsList = new List<string>();

        foreach (string allActions in PluginAPI.GetAllActionsNames())
        {
            allActionsList.Add(allActions);
        }

        if (_index < allActionsList.Count)
        {
            inputField.text = allActionsList[_index];
        }
        else
        {
            Debug.Log("SearchListControl2::SetIndexSelected() -> out of range");
        }
    }

    public void OnDropDownSelect()
    {
    }

    public static void PassOverSharedVars()
    {
    }
}
