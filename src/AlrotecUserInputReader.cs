/*
 * Reads keyboard and mouse input every frame and turns it into application actions. These include
 * opening the help documents, resizing the window, switching between editor and run view modes,
 * creating, copying, deleting, dragging and box-selecting widgets, panning and zooming the page
 * panel, and passing input to plugins in run mode. Update is the single entry point and branches
 * on the state manager's view mode. Most editing changes are pushed onto the shared undo stack, so
 * Ctrl+Z and Ctrl+Y can step through them. WidgetClicked finds the widget object under the cursor
 * by 2D raycast, and SetTreeViewItemSelected copies selection into the hierarchy tree. Some work
 * is put off by one frame: Update sets the flags waitToGoToPage and turnLiveOff, and on the next
 * frame it consumes and clears them near its start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The inspector-assigned references below must be set in the scene before use; Start reads
/// moveablePanel's RectTransform at once, and Update calls through stateManager, panelManager and
/// the others without null checks.
/// </summary>
public class AlrotecUserInputReader : MonoBehaviour
{
    /// <summary>
    /// Pan position and scale of the all-pages object, captured before a mode switch by the F5 and
    /// Escape handlers; they start at the origin and at unit scale.
    /// </summary>
    public Vector2 allPagesPrevPosition = new Vector2(0, 0);
    public Vector2 allPagesPrevScale = new Vector2(1, 1);

    /// <summary>
    /// Folder that the F1 and F2 handlers prepend to a document file name before starting it as an
    /// external process.
    /// </summary>
    public static string pathToDocs = @"C:\Program Files\Marquee";
    public AlrotecCommunicator communicator;
    public AlrotecInspector inspector;
    public AlrotecWidgetController widgetController;
    public WidgetMemoryManager memoryManager;
    public PageManager pageManager;
    public StateManager stateManager;
    public PanelManager panelManager;
    public Battlehub.UIControls.Hierachy hierachy;
    public GameObject ImageGallary;
    public Michsky.UI.ModernUIPack.NotificationManager noPageNotification;
    public LoadInIcons loadInIcons;
    public Michsky.UI.ModernUIPack.WindowManager windowManager;
    //Cursers
    public Texture2D curserHover;
    /// <summary>
    /// The hover cursor is shown while the pointer is over a scaler handle, and the grab cursor
    /// while isHandledGrabbed is true. Both are drawn as software cursors with the same hotspot
    /// offset.
    /// </summary>
    public Texture2D curserGrab;

    bool draggingScreen = false;
    bool isSelected = false;
    bool modalWindow = false;
    /// <summary>
    /// Update reads this to choose the grab cursor and only ever clears it, on left-button release;
    /// being public, other components can set it.
    /// </summary>
    public bool isHandledGrabbed = false;
    /// <summary>
    /// Fade level that flashWidget writes into colour alphas; it climbs in 0.1 steps and wraps back
    /// to 0 once it passes 1.
    /// </summary>
    float alpha = 0;
    /// <summary>
    /// Time since level load of the last left-click on a widget; flashWidget stops flashing two
    /// seconds after this.
    /// </summary>
    float tSelected = 0;
    private Vector2 mousePosDrag;
    public GameObject PanelToShow;
    private GameObject deviceClicked;
    /// <summary>
    /// Mouse position in the local space of the pages root rectangle, refreshed at the start of
    /// every Update while that root exists; box selection anchors on it.
    /// </summary>
    public static Vector2 mousePosPage;
    public GameObject moveablePanel;
    /// <summary>
    /// Panel size is cached once in Start, so the zoom maths below assumes moveablePanel's rect
    /// size does not change afterwards.
    /// </summary>
    private float panelWidth;
    private float panelHeight;
    public float sensitivity = 10;
    /// <summary>
    /// Divisor for the scroll-wheel axis: a scroll value of 0.1 with zoomSen 5 gives a scale step
    /// of 0.02.
    /// </summary>
    public float zoomSen = 5f;
    private float speed = 0.5f;
    /// <summary>
    /// Length in seconds of the window that Update counts down with currentWait while firstClick is
    /// true.
    /// </summary>
    private float timeDiffSeconds = 0.2f;
    /// <summary>
    /// Set to the chosen widget by WidgetClicked and by the left-click handler, so other code can
    /// find the widget to flash.
    /// </summary>
    public static Widget widgetClickedToFlash;
    private bool turnLiveOff;
    /// <summary>
    /// True only on a frame where the left button was pressed over a widget in editor mode, because
    /// WidgetClicked(0) returns null on every other frame.
    /// </summary>
    public bool uiWidgetHit = false;
    private int liveFrameCount;

    private GameObject clickedObject;
    private bool isRotatingAround;
    private Vector3 lastClicked;
    private Color clickTint;
    private List<Color> copyOfColour;

    public float xRot = 0.0F;
    public float yRot = 0.0F;
    private Vector3 startPos, endPos;
    private bool cameraMoving;
    private float fraction;
    private float currentWait = 0;
    /// <summary>
    /// While this is true, Update adds frame time to currentWait and clears both once
    /// timeDiffSeconds has passed.
    /// </summary>
    private bool firstClick = false;
    private bool doubleClicked = false;
    /// <summary>
    /// Live selection rectangle while the right button is held over the central area; null at all
    /// other times.
    /// </summary>
    private GameObject selectArea = null;
    /// <summary>
    /// Set when F5 switches to editor mode, so GoToPage runs on the following frame instead of the
    /// same one.
    /// </summary>
    bool waitToGoToPage = false;
    /// <summary>
    /// Page-local anchor of the current right-button drag, with z fixed at 1.
    /// </summary>
    private Vector3 clickedPos;


    /// <summary>
    /// Caches the panel size used by scroll zoom and, when PanelManager reports an external launch,
    /// starts in run mode.
    /// </summary>
    private void Start()
    {
        panelWidth = moveablePanel.GetComponent<RectTransform>().rect.width;
        panelHeight = moveablePanel.GetComponent<RectTransform>().rect.height;
        lastClicked = Vector3.zero;
        clickTint = Color.red;
        copyOfColour = new List<Color>();

        if (PanelManager.isExternal)
        {
            stateManager.setViewMode(StateManager.eViewMode.vmRun);            
        }
    }

    /// <summary>
    /// Step order matters: global keys, then the deferred one-frame flags, then mode-specific
    /// handling, then Escape and plugin input. Several early returns (F5 in a runtime build, an
    /// open settings window, icon-panel clicks, a null clicked widget) end the frame before undo,
    /// redo, Escape and plugin input are checked.
    /// </summary>
    private void Update()
    {
            if (Input.GetKeyDown(KeyCode.F1))   // opens the user guide
            {
                try
                {
                    // Any failure to start the viewer is swallowed, so a missing document or
                    // viewer does not break input handling for the frame.
                    System.Diagnostics.Process.Start(pathToDocs+ @"\M616-1 Alrotec Marquee User Guide 1.0.0.pdf");
                }
                catch{}
                
            }
            if (Input.GetKeyDown(KeyCode.F2))  // opens the run time command line guide
            {
                try
                {
                    System.Diagnostics.Process.Start(pathToDocs + @"\M616-1b Marquee Run Time Command Line.pdf");
                }
                catch{}
            }
            if (Input.GetKeyDown(KeyCode.F11))  // goes into full screen kind of
            {
                // F11 first sets a windowed resolution equal to the all-pages rect size in pixels
                // and then flips the fullscreen flag.
                UnityEngine.Rect panelRect = PanelManager.allPagesObj.GetComponent<RectTransform>().rect;
                Screen.SetResolution((int)panelRect.width, (int)PanelManager.allPagesObj.GetComponent<RectTransform>().rect.height, false);
                Screen.fullScreen = !Screen.fullScreen;
            }

            if ((WidgetPagesRoot.pages != null) && (WidgetPagesRoot.pages.boundObject != null))
            {
                // Passing a null camera makes Unity treat the rectangle as lying on a screen-space
                // overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>(), Input.mousePosition, null, out mousePosPage);
            }

            if(waitToGoToPage) // fixes a crash that happens sometimes with thumbnails not getting set up, not very good but it works
            {
                waitToGoToPage = false;
                // Reloads the current page one frame after F5 has switched to editor mode.
                pageManager.GoToPage(pageManager.currentPageName, true);
            }

            // Cleared at the start of every frame, so it can only be true for the rest of the
            // frame in which it is set.
            doubleClicked = false;
            if (firstClick)
            {
                // At 60 frames per second (about 0.0167 s each), currentWait first exceeds 0.2 on
                // roughly the thirteenth frame, and then firstClick drops back to false.
                currentWait += Time.deltaTime;
                if (currentWait > timeDiffSeconds)
                {
                    currentWait = 0;
                    firstClick = false;
                }
            }

        if (turnLiveOff) //fixes a crashy race condition
        {
            turnLiveOff = false;
            // Runs one frame after Escape has put the app into editor mode: it turns live
            // communication off and refreshes the connection tick box.
            communicator.SetIsLive(false);
            communicator.ConnectionTickBox();
        }

        // The else branch covers every mode other than editor; the only thing it handles is F5.
        if(stateManager.viewMode == StateManager.eViewMode.vmEditor)
            {
                if (Input.GetKey(KeyCode.LeftControl))                // all control + x type things, swapping between run and edit
                {
                    // With ignoreClick false this returns an object only on the frame the left
                    // button goes down, so holding Left Ctrl and clicking an item creates one
                    // widget of that item's type.
                    GameObject obj = WidgetClicked(0, false);
                    if (obj != null && WidgetPage.allPages.Count > 0)
                    {
                        string prefabName = "";
                        // The prefab name stays empty unless the clicked object carries a
                        // ReferenceComponent.
                        if (obj.GetComponent<ReferenceComponent>())
                        {
                            prefabName = obj.GetComponent<ReferenceComponent>().prefabName;
                        }

                        Widget currentPage = pageManager.GetCurrentPage();
                        if (Widget.selectedWidgets.Count > 0)
                        {
                            // If the first selected widget is a group, the new widget goes inside
                            // that group instead of the current page.
                            if (Widget.selectedWidgets[0].nodeName == AlrotecXmlNode.groupNodeName)
                            {
                                currentPage = Widget.selectedWidgets[0];
                            }
                        }

                        Widget createdWidget = WidgetHelper.CreateFromType(WidgetHelper.GetWidgetType(obj), null, currentPage, prefabName);

                        // The widget is recorded on the undo stack only when creation returned
                        // one.
                        if (createdWidget != null) // types that nothing creates, and an image still to be picked
                        {
                        List<Widget> createdWidgetList = new List<Widget>();
                        createdWidgetList.Add(createdWidget);
                        // A one-widget created-widget item, so a single undo removes the new
                        // widget.
                        StackContainer.StackItem newWidets = new StackContainer.StackItem(StackContainer.ItemType.itCREATED_WIDGET, createdWidgetList);
                        PanelManager.alrotecStack.AddItem(newWidets);
                        }
                    }
                    else if (obj != null && WidgetPage.allPages.Count == 0)
                    {
                        // With no pages, nothing is created and the no-page notification opens
                        // instead.
                        noPageNotification.OpenNotification();
                    }
                }
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.F5))
                {
                    // Runtime builds ignore F5 and end the frame here, so nothing later in Update
                    // runs this frame.
                    if (PanelManager.buildManager.currentBuildType == BuildManager.buildType.bt_MARQUEERUNTIME)
                    {
                        return;
                    }

                    // Run mode flips to editor; any other mode here becomes run.
                    StateManager.eViewMode viewMode = stateManager.viewMode == StateManager.eViewMode.vmRun ? StateManager.eViewMode.vmEditor : StateManager.eViewMode.vmRun;
                     //saving pan position before going to edit mode, this when goign back to run mode it places which the user had it as
                    if (viewMode == StateManager.eViewMode.vmRun)
                    {
                        // When the target is run mode, the current pan and zoom of the all-pages
                        // object are stored first.
                        allPagesPrevPosition = PanelManager.allPagesObj.GetComponent<RectTransform>().localPosition;
                        allPagesPrevScale = PanelManager.allPagesObj.GetComponent<RectTransform>().localScale;
                    
                        foreach (Widget widget in Widget.selectedWidgets)
                        {
                          // Re-applies every colour attribute of each selected widget from its
                          // stored value, the same way flashWidget restores colours when its
                          // window ends.
                          foreach (XmlAttrib attrib in widget.attributes)
                            {
                                if (attrib.type == XmlAttrib.eType.atColour)
                                {
                                if (attrib.type == XmlAttrib.eType.atColour)
                                    widget.ApplyAttrib(attrib.name.key); //Might Break Vlights
                                  
                                }
                            }
                        }
                    }

                    stateManager.setViewMode(viewMode);
                    if(viewMode == StateManager.eViewMode.vmEditor)
                    {
                        // The flag is false after entering editor mode and true after entering any
                        // other mode.
                        PanelManager.isUserLevelChanged = false;
                    }
                    else
                    {
                        PanelManager.isUserLevelChanged = true;
                    }

                    if (viewMode == StateManager.eViewMode.vmEditor)
                    {
                        // Going to editor mode schedules the page reload for the next frame via
                        // waitToGoToPage.
                        waitToGoToPage = true;
                    }
                        
                }
            }

            // Everything from here until the Escape check runs only in editor mode.
            if (stateManager.viewMode == StateManager.eViewMode.vmEditor)
            {
                bool isHoveringScaler = true;
                if (!isHandledGrabbed)
                {
                    // A 2D ray with zero direction returns every collider under the screen point;
                    // any scaler-handle hit gives the hover cursor, otherwise the default cursor
                    // is restored.
                    RaycastHit2D[] hits = Physics2D.RaycastAll(Input.mousePosition, Vector2.zero);
                    foreach (RaycastHit2D hit in hits)
                    {
                        if (hit.collider.gameObject.tag == MarqueeTags.scalerHandler)
                        {
                            Cursor.SetCursor(curserHover, new Vector2(10, -5), CursorMode.ForceSoftware);
                            isHoveringScaler = true;
                            break;
                        }
                        else
                        {
                            isHoveringScaler = false;
                        }
                    }
                    if (!isHoveringScaler || hits.Length == 0)
                    {
                        Cursor.SetCursor(null, new Vector2(0, 0), CursorMode.Auto);
                    }
                }
                else if (isHandledGrabbed)
                {
                    Cursor.SetCursor(curserGrab, new Vector2(10, -5), CursorMode.ForceSoftware);
                }

                // Both lookups return an object only on the frame their button goes down: left for
                // uiWidget, right for otherWidget.
                GameObject uiWidget = WidgetClicked(0);
                GameObject otherWidget = WidgetClicked(1);
                if (uiWidget != null)
                {
                    uiWidgetHit = true;
                }
                else
                    uiWidgetHit = false;


            // While the preferences or shared-variables window is fully visible (alpha exactly 1),
            // the only input handled is clicking a settings field. The frame then ends, so drag,
            // zoom, delete, undo and Escape are not processed.
            if (panelManager.menuPanel.GetComponent<Menu>().mwPreferences.GetComponent<CanvasGroup>().alpha == 1 || panelManager.menuPanel.GetComponent<Menu>().mwSharedVars.GetComponent<CanvasGroup>().alpha == 1)
                {
                    if (uiWidget != null && uiWidget.tag == MarqueeTags.inputFieldSettings)
                    {
                        foreach (Transform child in uiWidget.transform.parent)
                        {
                            child.gameObject.GetComponent<Image>().color = Color.white;
                        }
                        // Every sibling is reset to white, then the clicked field gets the
                        // highlight colour and becomes the field that the menu's delete acts on.
                        uiWidget.GetComponent<Image>().color = new Color32(0xf4, 0x92, 0x00, 0xff);
                        panelManager.menuPanel.GetComponent<Menu>().settingsFieldToDelete = uiWidget;
                    }
                    return;
                }

                if (panelManager.iconPanel.activeSelf)
                {
                    // modalWindow stays true until an outside click closes the icon panel, and
                    // while it is true scroll zoom is blocked.
                    modalWindow = true;
                    float iconPanelPosX = panelManager.iconPanel.GetComponent<RectTransform>().position.x;
                    float iconPanelPosY = panelManager.iconPanel.GetComponent<RectTransform>().position.y;
                    // Clicks on the blocking layer or the refresh control end the frame with no
                    // change.
                    if (uiWidget != null && (uiWidget.tag == MarqueeTags.blockLayer || uiWidget.tag == MarqueeTags.refresh))
                    {
                        return;
                    }
                    // The panel's position is treated as its top-left corner, so the inside spans
                    // x to x plus width and y minus height to y. A left press outside that area
                    // closes the panel and clears the sprite-change flags.
                    if (Input.GetMouseButtonDown(0) &&
                        (Input.mousePosition.x < iconPanelPosX || Input.mousePosition.x > iconPanelPosX + panelManager.iconPanel.GetComponent<RectTransform>().rect.width || // outside the active state panel have to to things on click of outside otherwise the modal window doesnt go away cause bg is click, now other window can't have multiple click actions
                           Input.mousePosition.y > iconPanelPosY || Input.mousePosition.y < iconPanelPosY - panelManager.iconPanel.GetComponent<RectTransform>().rect.height))
                    {
                            panelManager.GetComponent<LoadInIcons>().upSpriteChange = false;
                            panelManager.GetComponent<LoadInIcons>().downSpriteChange = false;
                            modalWindow = false;
                            panelManager.iconPanel.SetActive(false);
                            AlrotecInspector.isIconClicked = false;
                    }
                    else if (uiWidget != null && uiWidget.tag == MarqueeTags.spritePicker)
                    {
                        Dictionary<Widget, string> startStr = new Dictionary<Widget, string>();
                        Dictionary<Widget, string> endStr = new Dictionary<Widget, string>();
                        Dictionary<Widget, string> ledStartStr = new Dictionary<Widget, string>();
                        Dictionary<Widget, string> ledEndStr = new Dictionary<Widget, string>();


                        // Up-state image by default when upSpriteChange is set, down-state
                        // otherwise, and the highlight image when only highlightImageChange is
                        // set.
                        string currentAttrib = loadInIcons.upSpriteChange ? XmlAttrib.upStateKey.key : XmlAttrib.downStateKey.key;
                        if (loadInIcons.highlightImageChange && !loadInIcons.upSpriteChange && !loadInIcons.downSpriteChange) // as LoadInIcons.ChangeSprite picks
                        {
                            currentAttrib = XmlAttrib.highlightImage.key;
                        }

                        foreach (Widget widget in Widget.selectedWidgets)
                        {
                            if(widget.boundObject != null)
                            { 
                            // LED widgets track the sprite image attribute instead of
                            // currentAttrib, so their before and after values go into separate
                            // dictionaries.
                            if (widget.boundObject.GetComponent<AlrotecTypeLED>())
                            {
                                ledStartStr.Add(widget, widget.GetAttrib(XmlAttrib.spriteImageKey.key));
                                loadInIcons.ChangeSprite(widget, uiWidget);
                                ledEndStr.Add(widget, widget.GetAttrib(XmlAttrib.spriteImageKey.key));
                                continue;
                            }
                            // The attribute is read before and after ChangeSprite, so the undo
                            // item holds the old and new value for each widget.
                            startStr.Add(widget, widget.GetAttrib(currentAttrib));
                            loadInIcons.ChangeSprite(widget, uiWidget);
                            endStr.Add(widget, widget.GetAttrib(currentAttrib));
                        }
                        }


                            // Both items are pushed as one multiple item, so one undo reverts
                            // regular and LED widgets together, even when one dictionary is empty.
                            StackContainer.StackItem attrb = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, currentAttrib, startStr, endStr);
                            StackContainer.StackItem ledAttrb = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.spriteImageKey.key, ledStartStr, ledEndStr);
                            PanelManager.alrotecStack.AddMultipleItem(new List<StackContainer.StackItem> { attrb, ledAttrb });
                    }
            }
                else if (Input.mousePosition.x > 300 && Input.mousePosition.x < Screen.width - 300 && Input.mousePosition.y < Screen.height - 100 && Input.mousePosition.y > 100) // inside the app on the dynamic part of the UI
                { // this is all the left mosue button UI interactions

                    // inside the boundary box and on the widget
                    if (!Input.GetMouseButton(0) || AlrotecCommunicator.isLive)
                    {
                        // Dragging stops whenever the left button is not held or the app is live.
                        widgetController.SetDragWidget(null);
                    }

                    // A right-button drag (not live) draws a rubber-band rectangle in page-local
                    // coordinates.
                    if (Input.GetMouseButton(1) && !AlrotecCommunicator.isLive)
                    {
                        if (selectArea == null) { //right mouse button , drag begin
                            // SetParent keeps world position and world scale by default, so the
                            // local scale is reset to 1 after reparenting under the pages root.
                            selectArea = GameObject.Instantiate(Resources.Load("Alrotec/Prefabs/WidgetScalers/SelectArea") as GameObject, Input.mousePosition, Quaternion.identity);
                            if (selectArea == null) { Debug.LogWarning("AlrotecUserInput::Update() -> cant create selecte area"); }
                            else
                            {
                            // The drag anchor is taken from mousePosPage, which the top of Update
                            // filled for this frame.
                            Vector3 mousePosPageVec = new Vector3(mousePosPage.x, mousePosPage.y, 1f);
                            clickedPos = mousePosPageVec;
                            selectArea.transform.SetParent(WidgetPagesRoot.pages.boundObject.transform);
                            selectArea.transform.localScale = new Vector3(1, 1, 1);
                            }
                        }
                        if (selectArea) //right mouse button drag
                        {
                            Vector3 mousePosPageVec = new Vector3(mousePosPage.x, mousePosPage.y, 1f);
                            if (mousePosPageVec.x != clickedPos.x || mousePosPageVec.y != clickedPos.y)
                            {
                                Vector3 dragDelta = (mousePosPageVec - clickedPos);

                                // The rectangle's local position is always its left-most x and
                                // top-most y. For example, anchor (100,-50) and mouse (60,-20)
                                // give delta (-40,30), position (60,-20) and size (40,30).
                                selectArea.transform.localPosition = (clickedPos + new Vector3((dragDelta.x < 0) ? dragDelta.x : 0, (dragDelta.y > 0) ? dragDelta.y : 0, 0));
                                selectArea.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(dragDelta.x), Mathf.Abs(dragDelta.y));
                            }

                        }
                    }
                    else if (Input.GetMouseButtonUp(1) && selectArea) //mouse drag end
                    {
                        List<Widget> selectedWidgets = new List<Widget>();

                        // The top-left corner is the rectangle's local position, and the
                        // bottom-right corner adds width and subtracts height, each multiplied by
                        // local scale.
                        Vector2 tl = selectArea.transform.localPosition;
                    float xr = selectArea.transform.localPosition.x + selectArea.GetComponent<RectTransform>().rect.width * selectArea.transform.localScale.x;
                    float yr = selectArea.transform.localPosition.y - selectArea.GetComponent<RectTransform>().rect.height * selectArea.transform.localScale.y;
                        Vector2 br = new Vector2(xr, yr);

                        foreach (Widget childWidget in Widget.allWidgets)
                        {
                        // The pages root, pages and plugins are never box-selected.
                        if (childWidget.nodeName != AlrotecXmlNode.pagesRootNodeName && childWidget.nodeName != AlrotecXmlNode.pageNodeName && !childWidget.isPlugin) // plugins sit at 0,0 without an object
                        {
                            // Widgets without a bound object are still tested, while those with an
                            // inactive object are skipped.
                            if (!childWidget.boundObject || childWidget.boundObject.activeInHierarchy)
                            {

                                // Position attributes are relative to the parent, so offsets of
                                // every ancestor up to the page are added to get page-relative
                                // coordinates.
                                float lclx = WidgetHelper.StringToFloat(childWidget.GetAttrib(XmlAttrib.xPosKey.key));
                                float lcly = WidgetHelper.StringToFloat(childWidget.GetAttrib(XmlAttrib.yPosKey.key));

                                AlrotecXmlNode ancestor = childWidget.parent;
                                while (ancestor != null) //if on a group then need to add on the group_node x and y as well
                                {
                                    if (ancestor.nodeName == AlrotecXmlNode.pageNodeName)
                                    {
                                        break;
                                    }
                                    // Each ancestor below the page is cast to Widget to read its
                                    // offsets.
                                    lclx += WidgetHelper.StringToFloat((ancestor as Widget).GetAttrib(XmlAttrib.xPosKey.key));
                                    lcly += WidgetHelper.StringToFloat((ancestor as Widget).GetAttrib(XmlAttrib.yPosKey.key));
                                    ancestor = ancestor.parent;
                                }

                                float lclw = WidgetHelper.StringToFloat(childWidget.GetAttrib(XmlAttrib.widthKey.key));

                                float lclh = WidgetHelper.StringToFloat(childWidget.GetAttrib(XmlAttrib.heightKey.key));

                                        // Y attributes grow downward, so they are negated before
                                        // comparison, and a widget must lie fully inside the
                                        // rectangle. Example: tl (0,0), br (200,-100) and a widget
                                        // at x 10, y 10, size 50 by 20 give 10>0, 60<200, -10<0
                                        // and -30>-100, so it is selected.
                                        if (lclx > tl.x && lclx + lclw < br.x && (lcly * -1) < tl.y && (lcly * -1 - lclh) > br.y)
                                        {
                                            selectedWidgets.Add(childWidget);
                                        }
                                    }
                                }
                            }

                        // Ctrl adds every boxed widget to the selection, Shift deselects them, and
                        // with neither key the first widget replaces the selection and the rest
                        // are added to it.
                        bool isShift = Input.GetKey(KeyCode.LeftShift);
                            bool isCtrl = Input.GetKey(KeyCode.LeftControl);
                            for (int i = 0; i < selectedWidgets.Count; i++)
                            {
                                if (isCtrl)
                                {
                                    SetTreeViewItemSelected(selectedWidgets[i], true, true);
                                }
                                else if (isShift)
                                {
                                    SetTreeViewItemSelected(selectedWidgets[i], false, true);
                                }
                                else
                                {
                                    SetTreeViewItemSelected(selectedWidgets[i], true, i == 0 ? false : true);
                                }
                            }
                            // The rectangle exists only for the length of the drag.
                            Destroy(selectArea);
                            selectArea = null;
                        }
                    else if (!AlrotecCommunicator.isLive)
                    {
                        // Reached only on the frame the left button goes down over a widget,
                        // because uiWidget is null otherwise.
                        if (uiWidget != null) // left mouse button click widget start
                        {
                            if (Widget.selectedWidgets.Count > 0)
                            {
                                for (int i = 0; i < Widget.selectedWidgets.Count; i++)
                                {
                                    foreach (XmlAttrib attrib in Widget.selectedWidgets[i].attributes)
                                    {
                                        // Before the new selection, stored colours of every
                                        // selected widget are re-applied, which clears any partly
                                        // faded flash.
                                        if (attrib.type == XmlAttrib.eType.atColour)
                                            Widget.selectedWidgets[i].ApplyAttrib(attrib.name.key); // clears the keying highlight
                                    }
                                }
                            }

                        Widget widgetClicked = Widget.GetWidget(uiWidget);
                            // Starts dragging the clicked widget; a null widget ends the frame
                            // here.
                            widgetController.SetDragWidget(widgetClicked);

                            if (widgetClicked == null) return;

                            // The inspector is rebuilt for the new click before the tree selection
                            // changes.
                            panelManager.inspectorPanel.GetComponent<AlrotecInspector>().SetUpInspector();

                            widgetClickedToFlash = widgetClicked;

                            // Selects only this widget in the tree and restarts the two-second
                            // flash window.
                            SetTreeViewItemSelected(widgetClickedToFlash, true, false);
                            tSelected = Time.timeSinceLevelLoad;

                        }
                        else // left mouse click release
                        if (Input.GetMouseButtonUp(0))
                        {
                            // Releasing the left button resets the cursor and the grab flag.
                            Cursor.SetCursor(null, new Vector2(0, 0), CursorMode.Auto);
                            isHandledGrabbed = false;
                            // When the controller has marked the drag for recording, start and end
                            // positions become two attribute items, one for x (array index 0) and
                            // one for y (index 1), pushed together so one undo moves the widgets
                            // back.
                            if (widgetController.addDragToStack)
                            {
                                List<StackContainer.StackItem> allItems = new List<StackContainer.StackItem>();
                                Dictionary<Widget, string> startValX = new Dictionary<Widget, string>();
                                Dictionary<Widget, string> startValY = new Dictionary<Widget, string>();
                                Dictionary<Widget, string> endValX = new Dictionary<Widget, string>();
                                Dictionary<Widget, string> endValY = new Dictionary<Widget, string>();

                                foreach (KeyValuePair<Widget, string[]> item in widgetController.startPosForWidget)
                                {
                                    startValX.Add(item.Key, item.Value[0]);
                                    startValY.Add(item.Key, item.Value[1]);
                                }
                                foreach (KeyValuePair<Widget, string[]> item in widgetController.endPosForWidget)
                                {
                                    endValX.Add(item.Key, item.Value[0]);
                                    endValY.Add(item.Key, item.Value[1]);
                                }
                                StackContainer.StackItem xItem = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, startValX, endValX);
                                StackContainer.StackItem yItem = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, startValY, endValY);
                                allItems.Add(xItem);
                                allItems.Add(yItem);

                                PanelManager.alrotecStack.AddMultipleItem(allItems);

                                widgetController.addDragToStack = false;

                                // Both position maps are emptied so the next drag starts fresh.
                                widgetController.startPosForWidget.Clear();
                                widgetController.endPosForWidget.Clear();

                            }
                            widgetController.SetDragWidget(null);
                        }




                    }


                }   //left mouse button stuff ui
                // Destroys the selection rectangle on a right release that the central-area branch
                // above did not reach.
                if (Input.GetMouseButtonUp(1) && selectArea)
                { //right mosue button but mouse btuton not on ui but in app in the middle area aka widget has been clicked on mainly , just to make sure you hae dragged the select rect away
                    Destroy(selectArea);
                    selectArea = null;
                }
            
                // Ctrl+D copies each selected widget and pushes all copies as one created-widget
                // item; first, the box colliders of all groups are disabled.
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D)) //actually coppies
                {
                    if (WidgetGroup.allGroups.Count > 0)
                    {
                        foreach (WidgetGroup group in WidgetGroup.allGroups)
                        {
                            group.boundObject.GetComponent<BoxCollider2D>().enabled = false;
                        }

                    }

                    List<Widget> createdWidgetList = new List<Widget>();
                    foreach (Widget widget in Widget.selectedWidgets)
                    {
                        Widget createdWidget = widget.Copy(null);
                        createdWidgetList.Add(createdWidget);
                    }

                    StackContainer.StackItem newWidets = new StackContainer.StackItem(StackContainer.ItemType.itCREATED_WIDGET, createdWidgetList);
                    PanelManager.alrotecStack.AddItem(newWidets);


                }

                // Ctrl+N adds a new page, the same as AddNewPage.
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.N))
                {
                    if (pageManager != null)
                    {
                        pageManager.GetComponent<PageManager>().AddPage();
                    }
                }

                if (Input.GetMouseButtonDown(2))
                {
                    // Middle-button panning moves the panel by the mouse movement since the
                    // previous frame, then re-anchors on the current position.
                    mousePosDrag = Input.mousePosition;
                    draggingScreen = true;

                }
                if (Input.GetMouseButton(2))
                {
                    Vector2 mouseMove = new Vector2(Input.mousePosition.x - mousePosDrag.x, Input.mousePosition.y - mousePosDrag.y);
                    moveablePanel.GetComponent<RectTransform>().position = new Vector2(moveablePanel.GetComponent<RectTransform>().position.x + mouseMove.x, moveablePanel.GetComponent<RectTransform>().position.y + mouseMove.y);
                    mousePosDrag = Input.mousePosition;
                }
                if (Input.GetMouseButtonUp(2))
                {
                    draggingScreen = false;
                }
            

            // Zoom runs on any scroll, or every frame in 3D mode, but not while the file browser
            // or the icon-panel modal is open.
            if ((Input.GetAxis("Mouse ScrollWheel") != 0 || PanelManager.is3D) && !(SimpleFileBrowser.FileBrowser.IsVisible()) && !modalWindow)
            {
                // The same 300-pixel side and 100-pixel top and bottom margins as the click area:
                // on a 1920 by 1080 screen, x must be between 300 and 1620 and y between 100 and
                // 980.
                if (Input.mousePosition.x > 300 && Input.mousePosition.x < Screen.width - 300 && Input.mousePosition.y < Screen.height - 100 && Input.mousePosition.y > 100)
                { // inside the app on the dynamic part of the UI

                    float oldScaleX = (moveablePanel.GetComponent<RectTransform>().localScale.x);
                    float oldScaleY = (moveablePanel.GetComponent<RectTransform>().localScale.y);

                // A scroll value of 0.1 with zoomSen 5 gives s = 0.02, which is added to the
                // scale.
                float s = Input.GetAxis("Mouse ScrollWheel") / zoomSen;

                    Vector2 mouseScreenPos = Input.mousePosition - moveablePanel.GetComponent<RectTransform>().position; //called controls panel in heirachy
                    // The cursor is mapped to a fraction of the panel. For example, at scale 1
                    // with a 1000 by 500 panel at (100,900) and the mouse at (600,650),
                    // mouseScreenPos is (500,-250) and oldPos is (0.5,0.5).
                    Vector2 mousePanelPos = new Vector2(mouseScreenPos.x / oldScaleX, mouseScreenPos.y / oldScaleY);
                    Vector2 oldPos = new Vector2(mousePanelPos.x / panelWidth, (mousePanelPos.y / panelHeight) * -1);


                    Vector2 locationChange = new Vector2(((panelWidth * s) / oldScaleX), (panelHeight * s) / oldScaleY);

                    if (!PanelManager.is3D)
                    {
                        moveablePanel.GetComponent<RectTransform>().localScale = new Vector2(oldScaleX + s, oldScaleY + s);

                        // Continuing that example, locationChange is (20,10), the scale becomes
                        // 1.02 and the position becomes (90,905). The panel point (500,-250) lands
                        // at 90+510=600 and 905-255=650, still under the mouse.
                        moveablePanel.GetComponent<RectTransform>().position = new Vector2(moveablePanel.GetComponent<RectTransform>().position.x - ((locationChange.x * oldPos.x) * oldScaleX), moveablePanel.GetComponent<RectTransform>().position.y + ((locationChange.y * oldPos.y) * oldScaleY));
                    }
                    else
                    {
                        // In 3D mode the main camera moves along its forward axis by 300 units per
                        // unit of scroll.
                        Camera.main.transform.position += Camera.main.transform.forward * Input.GetAxis("Mouse ScrollWheel") *300;
                    }
                }
            }



            if (Widget.selectedWidgets.Count > 0)
            {
                // Ctrl+Delete pushes one deleted-widget item for the whole selection before
                // removing anything.
                if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Delete))
                {
                    List<Widget> allRemovedWidgets = new List<Widget>();
                    foreach (Widget widget in Widget.selectedWidgets)
                    {
                        allRemovedWidgets.Add(widget);
                    }


                    StackContainer.StackItem newItem = new StackContainer.StackItem(StackContainer.ItemType.itDELETED_WIDGET, allRemovedWidgets);
                    PanelManager.alrotecStack.AddItem(newItem);

                    // Removed objects are moved under a holder named after the stack's current
                    // index in the stack storage object, then deactivated instead of destroyed.
                    GameObject deletedWidgetStore = new GameObject(PanelManager.alrotecStack.currentIndex.ToString());
                    deletedWidgetStore.transform.SetParent(PanelManager.alrotecStackStorage.transform);
                    for (int i = 0; i < allRemovedWidgets.Count; i++)
                    {
                        allRemovedWidgets[i].boundObject.transform.SetParent(deletedWidgetStore.transform);

                        allRemovedWidgets[i].Remove();
                        if(allRemovedWidgets[i].nodeName == AlrotecXmlNode.pageNodeName)
                        {
                            // After a page is removed, the editor moves to the first page.
                            pageManager.GoToFirstPage(); // this is jsut a litle trick to avoid deletion of a page causing unity to quit, unity can't deal with finding that object when it doesn't exsist
                        }
                        allRemovedWidgets[i].boundObject.SetActive(false);
                    }
                }
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z))
            {

               // Ctrl+Z and Ctrl+Y step the shared stack back and forward.
               PanelManager.alrotecStack.Undo();
            }

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Y))
            {
                PanelManager.alrotecStack.Redo();
            }
        }

        // Escape outside run mode, with no file browser open, flips editor to run and any other
        // mode to editor.
        if (stateManager.viewMode != StateManager.eViewMode.vmRun && Input.GetKeyDown(KeyCode.Escape) && !(SimpleFileBrowser.FileBrowser.IsVisible()))
        {
            stateManager.setViewMode(stateManager.viewMode == StateManager.eViewMode.vmEditor ? StateManager.eViewMode.vmRun : StateManager.eViewMode.vmEditor);

        // The window manager is re-initialised, pan and zoom are stored, and the memory manager's
        // batch list is cleared on every Escape switch.
        windowManager.GetComponent<Michsky.UI.ModernUIPack.WindowManager>().MyStart();

            allPagesPrevPosition = PanelManager.allPagesObj.GetComponent<RectTransform>().localPosition;
            allPagesPrevScale = PanelManager.allPagesObj.GetComponent<RectTransform>().localScale;

            memoryManager.GetComponent<WidgetMemoryManager>().widgetsAddedInOneGo.Clear();

                if (stateManager.viewMode == StateManager.eViewMode.vmEditor)
                {
                // Arriving in editor mode defers turning live off to the next frame.
                turnLiveOff = true;
                }
            
        }
        
            if (stateManager.viewMode == StateManager.eViewMode.vmRun)
            {
                // Plugins are polled for input only in run mode.
                CheckPluginsInput();
            }
    
    }

    /// <summary>
    /// Returns the object under the cursor for a button press, or null. A button outside 0 to 2 is
    /// only logged, and ignoreClick true skips the press check so the raycast runs every call.
    /// </summary>
    public static GameObject WidgetClicked(int _mouseButton, bool ignoreClick = false)
    {
        if (_mouseButton < 0 || _mouseButton > 2)
        {
            Debug.LogError("Mouse button is either 0,1,2");
        }
        bool clicked = Input.GetMouseButtonDown(_mouseButton);
        if (ignoreClick)
        {
            clicked = ignoreClick;
        }
        if (clicked)
        {
            RaycastHit2D[] hits = Physics2D.RaycastAll(Input.mousePosition, Vector2.zero);
            if (hits.Length != 0)
            {
                foreach (RaycastHit2D hit in hits)
                {
                    // Any blocking-layer hit hides everything except a sprite-picker hit, which is
                    // returned; otherwise the result is null.
                    if (hit.collider.gameObject.tag == MarqueeTags.blockLayer)
                    {
                        foreach (RaycastHit2D h in hits)
                        {
                            if (h.collider.gameObject.tag == MarqueeTags.spritePicker)
                            {
                                return h.collider.gameObject;
                            }
                        }
                        return null;
                    }
                }
                // Only the first hit is checked for the colour picker, and a lone hit is returned
                // as it is, even if it is not a widget.
                if (hits[0].collider.gameObject.tag == MarqueeTags.colourPicker) { return null; }
                if (hits.Length == 1) { return hits[0].collider.gameObject; }
                List<Widget> clickableWidgets = new List<Widget>();
                for (int i = 0; i<hits.Length; i++)
                {
                    // A scaler handle anywhere among several hits means no widget is picked.
                    if (hits[i].collider.gameObject.tag == MarqueeTags.scalerHandler) { return null; }
                    Widget w = Widget.GetWidget(hits[i].collider.gameObject);
                    if (w != null)
                    {
                        clickableWidgets.Add(w);
                    }
                }

                if (clickableWidgets.Count == 0)
                {
                    return null;
                }
                    Widget topmostWidget = clickableWidgets[0]; //finds highest wigdet in heirachy to retrun as widget clicked
                    for (int i = 1; i < clickableWidgets.Count; ++i)
                    {
                        // The highest widget index wins: hits with indices 3 and 7 return the
                        // index-7 widget's object, which also becomes widgetClickedToFlash.
                        if (clickableWidgets[i] != null && clickableWidgets[i].index > topmostWidget.index)
                            topmostWidget = clickableWidgets[i];
                    }
                    if (topmostWidget == null) { return null; }
                    widgetClickedToFlash = topmostWidget;
                    return topmostWidget.boundObject;
            }
        }

        return null;
    }

    /// <summary>
    /// The static multi-select override of the tree control is set for the duration of the call and
    /// always reset to false at the end.
    /// </summary>
    public void SetTreeViewItemSelected(Widget _widget, bool _selected, bool _multiSelected)
    {
        Battlehub.UIControls.ItemsControl.MultiSelectOverride = _multiSelected;

        if (hierachy.TreeView.GetTreeViewItem(_widget) != null)
        {
            Battlehub.UIControls.TreeViewItem tvi = hierachy.TreeView.GetTreeViewItem(_widget);
            // With single selection the item is first deselected and then set to the requested
            // state.
            if (!_multiSelected)
            {
                tvi.IsSelected = false;
            }
            tvi.IsSelected = _selected;
        }
        else if (_selected)
        {
            // If the widget has no tree item yet, the hierarchy is asked to find it, but only when
            // selecting.
            hierachy.FindTreeViewItem(_widget);
        }
        Battlehub.UIControls.ItemsControl.MultiSelectOverride = false;
    }

    /// <summary>
    /// 3D physics raycast that returns the first collider's object hit along the direction, or
    /// null.
    /// </summary>
    public static GameObject GetObjectHit(Vector3 _from, Vector3 _direction)
    {
        RaycastHit hit;
        if (Physics.Raycast(_from, _direction, out hit))
        {
            return hit.collider.gameObject;
        }

        return null;
    }

    public void reSetViewPanel()
    {
        // Restores unit scale and centres the all-pages object.
        PanelManager.allPagesObj.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);
        PanelManager.allPagesObj.GetComponent<RectTransform>().localPosition = new Vector2(0f, 0f);
    }

    public void reSetViewPanelFullScreen()
    {
        // Fits the longer side of the pages to the view panel: a view 1600 wide and pages 2000 by
        // 1000 give scale 0.8.
        if (PanelManager.allPagesObj.GetComponent<RectTransform>().rect.width > PanelManager.allPagesObj.GetComponent<RectTransform>().rect.height)
        {
            float newScale = ((panelManager.viewPanel.GetComponent<RectTransform>().rect.width/ PanelManager.allPagesObj.GetComponent<RectTransform>().rect.width));
            PanelManager.allPagesObj.GetComponent<RectTransform>().localScale = new Vector2(newScale, newScale);
            PanelManager.allPagesObj.GetComponent<RectTransform>().localPosition = new Vector2(0f, 0f);
        }
        else
        {
            float newScale = panelManager.viewPanel.GetComponent<RectTransform>().rect.height / PanelManager.allPagesObj.GetComponent<RectTransform>().rect.height;
            PanelManager.allPagesObj.GetComponent<RectTransform>().localScale = new Vector2(newScale,newScale);
            PanelManager.allPagesObj.GetComponent<RectTransform>().localPosition = new Vector2(0f, 0f);
        }
    }

    public void ZoomIn()
    {
        // Multiplies the scale by 1.2; ZoomOut multiplies by 0.8, so one of each leaves 0.96 of
        // the start.
        PanelManager.allPagesObj.GetComponent<RectTransform>().localScale = new Vector2(PanelManager.allPagesObj.GetComponent<RectTransform>().localScale.x * 1.2f, PanelManager.allPagesObj.GetComponent<RectTransform>().localScale.y * 1.2f);
    }

    public void ZoomOut()
    {
        PanelManager.allPagesObj.GetComponent<RectTransform>().localScale = new Vector2(PanelManager.allPagesObj.GetComponent<RectTransform>().localScale.x * 0.8f, PanelManager.allPagesObj.GetComponent<RectTransform>().localScale.y * 0.8f);
    }

    public void AddNewPage()
    {
        if (pageManager != null)
        {
            // Adds a page through the page manager, if one is assigned.
            pageManager.GetComponent<PageManager>().AddPage();
        }
    }

    public void flashWidget(Widget _widget)
    {
        // Once two seconds have passed since tSelected, stored colours are re-applied and the call
        // returns without fading.
        if (Time.timeSinceLevelLoad - tSelected > 2)
        {
            foreach (XmlAttrib attrib in _widget.attributes) // *new* set all attribs that are colour to the colour the widget has stored 
            {
                if (attrib.type == XmlAttrib.eType.atColour)
                    _widget.ApplyAttrib(attrib.name.key);

            }

            isSelected = false;
            return;
        }

        // Within the window, each call writes the current alpha into every colour attribute and
        // steps it by 0.1. When float accumulation passes 1, after ten or so calls, the next call
        // resets it to 0 without writing.
        if (alpha <= 1)
        {

            foreach (XmlAttrib attrib in _widget.attributes) // *new* goes through evey part of the p-script widget updating on it
            {
                if (attrib.type == XmlAttrib.eType.atColour)
                {
                        // Each colour attribute is parsed, given the new alpha and written back as
                        // a string through UpdateAttrib.
                        Color colour = WidgetHelper.StringToColour(_widget.GetAttrib(attrib.name.key));
                        colour.a = alpha;
                        _widget.UpdateAttrib(attrib.name.key, WidgetHelper.ColourToString(colour));
                }
            }
             alpha += 0.1f;
        }
        else
            alpha = 0;
    }

    private void CheckPluginsInput()
    {
        // Each registered plugin gets one CheckUserInput call per frame, in list order.
        foreach (PluginAPI pApi in PluginAPI.allPlugins)
        {
            pApi.CheckUserInput();
        }
    }
}
