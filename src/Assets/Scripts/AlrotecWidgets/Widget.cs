/*
 * Each widget is a node in an XML tree whose attributes are mirrored onto a GameObject created
 * from a prefab. The constructor registers the node in the static lists, finds the designer panels
 * by scene name, queues the node for the hierarchy, then loads, parents and prepares the prefab
 * instance. UpdateAttrib turns a key/value change into changes on that GameObject, passes size
 * changes on to children, then writes the value to the XML node and marks the inspector for
 * refresh. Shared-variable changes arrive through UpdateAttribFromSharedVar and reach
 * SmartUpdateAttrib, which converts the value by its variable type. The user-level methods show,
 * hide or lock widgets by comparing positions in allUserLevels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Battlehub.UIControls;
using Michsky.UI.ModernUIPack;
using static WidgetGroup;
using static Menu;
using static AlrotecUnity;

/// <summary>
/// 
/// Alrotec for Unity Scipt manages the widget node tree.
/// This is the base class of all Alrotec's widgets (database elements) and manages the node relations, attributes and Ids.
/// 
/// </summary>
/// 
public abstract class Widget : AlrotecXmlNode {

    /// <summary>
    /// Static selection shared by every widget; Destroy and Remove take the widget out of it so no
    /// stale selection remains.
    /// </summary>
    public static List<Widget> selectedWidgets = new List<Widget>();
    /// <summary>
    /// Registry that both GetWidget overloads scan in order, returning the first match; the
    /// constructor and AddToLists add to it, Destroy and Remove take from it.
    /// </summary>
    public static List<Widget> allWidgets = new List<Widget>();
    /// <summary>
    /// The constructor puts "All" here when the list is empty, so "All" sits at index 0 and, by the
    /// index comparisons in ApplyVisableUserLevel and ApplyInteractableUserLevel, is met by every
    /// level from 0 up.
    /// </summary>
    public static List<string> allUserLevels = new List<string>();
    /// <summary>
    /// Attribute keys that re-apply the behaviour attribute when they are next updated; each entry
    /// is removed as soon as it fires, so it acts once.
    /// </summary>
    public List<string> pluginAssociated;
    public bool multiSelected;

    // Prefab and notifications
    protected GameObject addWidgetNotification;
    /// <summary>
    /// Resources folder prefix; the constructor adds the node name and prefab name to it, e.g. node
    /// "button" with prefab "Default" loads "Alrotec/Prefabs/Widgets/button/Default".
    /// </summary>
    private string prefabPath = "Alrotec/Prefabs/Widgets/";

    /// <summary>
    /// Instance field, so the constructor's null check is true for every new widget and the Find
    /// runs each time; the static managers below are looked up once and then shared by all widgets.
    /// </summary>
    private PageManager pageManager;
    /// <summary>
    /// Stays null for prefabs that carry AlrotecTypeDevice or when no prefab is loaded, since only
    /// the non-device setup path creates it.
    /// </summary>
    protected TooltipContent toolTip;

    // Alrotec Designer scripts
    protected static HierachyManager hierachyManager;
    protected static PanelManager panelManager;
    protected AlrotecCommunicator alrotecCommunicator;
    static TreeView treeView;
    static AlrotecInspector alrotecInspector;
    protected static Menu menu;

    public Vector2 startdragPos;
    public Vector2 startDragSize;
    public Vector2 startDragScale;

    // Constructor to create a new widget and its prefab
    public Widget(string _nodeName, AlrotecXmlNode _parent, string prefabName = "") : base(_nodeName, _parent) {

        // The constructor works in a fixed order: seed the user levels, register, find scene
        // managers, queue in the hierarchy, and only then build the prefab instance.
        if (allUserLevels.Count == 0) 
            allUserLevels.Add("All");

        // Registration happens before the prefab check, so widgets with no prefab (empty
        // prefabName or an image node) are still listed.
        allWidgets.Add(this);

        // GameObject.Find only returns active objects with these exact names; the chained
        // GetComponent calls need each of them to be present in the scene when the first widget is
        // built.
        if (addWidgetNotification == null) 
            addWidgetNotification = GameObject.Find("AddWidgetNotification");
        if (hierachyManager == null)
            hierachyManager = GameObject.Find("HierachyManager").GetComponent<HierachyManager>();
        if (treeView == null) 
            treeView = GameObject.Find("TreeView").gameObject.GetComponent<TreeView>();
        if (alrotecInspector == null) 
            alrotecInspector = GameObject.Find("Panel-Right-Inspector").GetComponent<AlrotecInspector>();
        if (alrotecCommunicator == null) 
            alrotecCommunicator = GameObject.Find("WidgetAlrotecCommunicator").GetComponent<AlrotecCommunicator>();
        if (pageManager == null)
            pageManager = GameObject.Find("PageManager").GetComponent<PageManager>();
        if (menu == null) 
            menu = GameObject.Find("Panel-Top-Menu").GetComponent<Menu>();
        if (panelManager == null) 
            panelManager = GameObject.Find("Panel-Screen").GetComponent<PanelManager>();
        
        // Marquee plugin nodes are kept out of the hierarchy queue; the parent is passed as null
        // when it is not itself a Widget.
        if (hierachyManager != null && _nodeName != marqueePluginNodeName)
            hierachyManager.AddWidgetToQueue(this, _parent as Widget);


        pluginAssociated = new List<string>();

        // An empty prefab name or an image node ends construction here, leaving boundObject as it
        // was and skipping the notification.
        if (prefabName == "" || _nodeName == AlrotecXmlNode.imageNodeName) return;

        string prefabFile = prefabPath + _nodeName + "/" + prefabName;

        GameObject obj = Resources.Load(prefabFile) as GameObject;
        // A missing prefab is only logged; execution continues to Instantiate.
        if (obj == null) Debug.LogError("Widget:Widget() -> Prefab is null " + prefabFile);

        // Attach the instanciated prefab to the widget instance for inspection

        boundObject = GameObject.Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity);
        // The generated name is unique among widgets, which the name check in UpdateAttrib relies
        // on later.
        boundObject.name = WidgetHelper.GenerateUniqueName(this);
        boundObject.AddComponent<AlrotecConnector>();
        // Device prefabs skip parenting, the collider, the tooltip, the tag and the top-left
        // anchoring; every other prefab gets all of them.
        if (!boundObject.GetComponent<AlrotecTypeDevice>()) {
            if (_parent == null) {
                Debug.LogWarning("Widget::Widget() -> no parent");
            } else if (_parent.nodeName == groupNodeName) {
                boundObject.transform.SetParent(_parent.boundObject.transform.Find("Mask").Find("Contents"));
            } else {
                boundObject.transform.SetParent(_parent.boundObject.transform);
            }
            // Transform.SetParent keeps world scale by default, so local scale is reset to 1 after
            // parenting to stop a scaled parent shrinking or growing the child.
            boundObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            boundObject.AddComponent<ReferenceComponent>();
            // Stores the prefab asset the instance came from on the instance itself.
            boundObject.GetComponent<ReferenceComponent>().prefabObj = obj;

            // Collider matches the rect; the offset is half the width and minus half the height
            // because the pivot is set to the top-left corner below, e.g. a 200x50 rect gets size
            // (200, 50) and offset (100, -25).
            boundObject.AddComponent<BoxCollider2D>();
            boundObject.GetComponent<BoxCollider2D>().size = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, boundObject.GetComponent<RectTransform>().rect.height);
            boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(boundObject.GetComponent<RectTransform>().rect.width / 2, -boundObject.GetComponent<RectTransform>().rect.height / 2);

            // Tooltip stays disabled until a non-empty tooltip attribute arrives through
            // UpdateAttrib or SmartUpdateAttrib.
            toolTip = boundObject.AddComponent<TooltipContent>();
            toolTip.enabled = false;
            boundObject.tag = "widget";

            // Anchors and pivot at the top-left make localPosition the top-left corner in parent
            // space, which is why UpdateAttrib negates y: a stored y grows downward.
            boundObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            boundObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            boundObject.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
        }
        // add notification
        if (!PanelManager.isLoadingFile) {
            addWidgetNotification.GetComponent<NotificationManager>().title = "Widget Added: " + nodeName;
            addWidgetNotification.GetComponent<NotificationManager>().UpdateUI();
            addWidgetNotification.GetComponent<NotificationManager>().OpenNotification();
        }

    }

    //Destoy widget method
    public override void Destroy() {
        // Removes the tree view entry, always clears the inspector, drops selection and flash
        // state, unregisters, then lets the base node tear down the node and its bound object.
        treeView.RemoveChild(parent, this, false);

        alrotecInspector.DeleteInspector();
        if (selectedWidgets.Contains(this)) selectedWidgets.Remove(this);
        AlrotecUserInputReader.widgetClickedToFlash = null;
        allWidgets.Remove(this);

        // destroy the node and its bound object
        base.Destroy();

    }


    //Remove widget method
    public override void Remove() {
        // Same steps as Destroy, except the inspector is only cleared when this widget is
        // selected, and the base call is Remove rather than Destroy.
        treeView.RemoveChild(parent, this, false);

        if (selectedWidgets.Contains(this)) alrotecInspector.DeleteInspector(); // another selection keeps its inspector
        if (selectedWidgets.Contains(this)) selectedWidgets.Remove(this);
        AlrotecUserInputReader.widgetClickedToFlash = null;
        allWidgets.Remove(this);

        // Remove the node and its bound object
        base.Remove();

    }

    // Adds to the list and tree view
    override public void AddToLists() {
        // Undoes Remove by putting the widget back in the tree view and registry before the base
        // node re-adds itself.
        treeView.AddChild(parent, this);

        allWidgets.Add(this);

        base.AddToLists();
    }

    public object Clone() {

        // MemberwiseClone is shallow: the clone shares boundObject, attributes, children and
        // pluginAssociated with the original, and it is not added to allWidgets.
        return this.MemberwiseClone();
    }

    // Changes the parent of this widget and attaches the bound object accordingly
    override public void SetParent(Widget _parent) {
        // After the base node changes parent, x and y are re-applied so the bound object's local
        // position matches the stored values in the new parent's space; under a grid group both
        // calls return early.
        base.SetParent(_parent);
        this.UpdateAttrib(XmlAttrib.xPosKey.key, this.GetAttrib(XmlAttrib.xPosKey.key), true);
        this.UpdateAttrib(XmlAttrib.yPosKey.key, this.GetAttrib(XmlAttrib.yPosKey.key), true);
    }

    public void UpdateAttribFromSharedVar(string _sharedVar, AlrotecUnity.SharedVar _varDesc) {
        // An empty variable name is ignored so that unbound attributes, whose sharedVar is "", are
        // never matched.
        if (_sharedVar == "") return;

        // Every attribute bound to this variable is updated; when several are, keyBinding ends up
        // holding the last one handled.
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.sharedVar == _sharedVar) {
                // The action attribute is skipped, and so is any value equal to the stored one,
                // except for ENUM variables, which are re-applied even when unchanged.
                if (attrib.ignoreSharedVar) continue;
                // skip if no change
                if ((attrib.name.key == XmlAttrib.actionKey.key) || (attrib.value == _varDesc.GetValue() && attrib.sharedVarType != AlrotecUnity.SharedVarType.ENUM)) continue;
                // else update the node
                SmartUpdateAttrib(attrib.name.key, _varDesc);
                // Flag for update
                AlrotecInspector.keyBinding = attrib.name.key;
                // Only raises the inspector refresh flag; the inspector itself does the refresh.
                AlrotecInspector.isDirtyToInspector = true;
            }
        }
    }

    //apply the value in the shared var
    public void ApplySharedVar(string _key) {
        // Pulls the bound shared variable's current value into this attribute through
        // UpdateAttrib, so the GameObject and XML both change; unbound or unknown variables are
        // skipped.
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key && AlrotecUnity.allSharedVars.ContainsKey(attrib.sharedVar)) { 
                UpdateAttrib(_key, AlrotecUnity.allSharedVars[attrib.sharedVar].GetValue());
            }
        }
    }

    // Force name change from UI
    public void ForceNameChange(string _name) {

        // Renames without the availability check and reference update that UpdateAttrib does, then
        // writes the name straight through the base node's UpdateAttrib.
        boundObject.name = _name;

        if (hierachyManager != null) hierachyManager.UpdateItemContainerName(this);

        // For a page the name attribute is also written directly, the page manager's current page
        // name follows it, and the menu dropdown is refreshed.
        if (nodeName == pageNodeName) {
            foreach (XmlAttrib attrib in attributes) {
                if (attrib.name.key == XmlAttrib.nameKey.key) attrib.value = _name;
            }
            PanelManager.pageManager.currentPageName = _name;
            menu.UpdateDropDownValues(true);
        }
        base.UpdateAttrib(XmlAttrib.nameKey.key, _name, true);

    }

    /// <summary>
    /// Changes only the binding of the first matching attribute; unlike SetSharedVar it does not
    /// pull in the variable's value, and an unknown key is silently ignored.
    /// </summary>
    public void UpdateAttribSharedVar(string _key, string _sharedVar) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) {
                attrib.sharedVar = _sharedVar;
                return;
            }
        }
    }


    /// <summary>
    /// Sets the flag UpdateAttribFromSharedVar checks, letting an attribute keep its binding while
    /// ignoring incoming variable changes.
    /// </summary>
    public void UpdateIgnoreSharedVar(string _key, bool _value) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) {
                attrib.ignoreSharedVar = _value;
                return;
            }
        }
    }


    // Updates any of my attributes and propagate the update to the children where required
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true) {

        // Each key has a branch that changes the GameObject; any exception inside is only logged,
        // and the steps after the catch still run, so the stored value is written even when the
        // visual change failed. A return inside a branch, however, skips those steps entirely.
        try {
            if (_key == XmlAttrib.nameKey.key) {
                // A name already taken falls back to the current name, so that unchanged name is
                // what gets stored at the end instead of the rejected value.
                if (!WidgetHelper.CheckNameAvailiabilty(_value)) _value = GetAttrib(XmlAttrib.nameKey.key);
                if (boundObject != null) {
                    //check name in other widget settings (change references)
                    WidgetHelper.CheckNameReference(boundObject.name, _value);
                    boundObject.name = _value;
                    WidgetHelper.CheckPluginWidgets(this, _value);
                }

                // Keeps the hierarchy item label in step with the new name.
                if (hierachyManager != null) hierachyManager.UpdateItemContainerName(this);

                // hack the page name
                if (nodeName == pageNodeName) {
                    // Page nodes also write the name into the attribute immediately and update the
                    // page manager and menu, as ForceNameChange does.
                    foreach (XmlAttrib attrib in attributes) {
                        if (attrib.name.key == XmlAttrib.nameKey.key) attrib.value = _value;
                    }
                    PanelManager.pageManager.currentPageName = _value;
                    menu.UpdateDropDownValues(true);
                }



            } else if (_key == XmlAttrib.enabledToggleKey.key) {
                // Editor toggle
                boundObject.SetActive(WidgetHelper.StringToBool(_value));
            } else if (_key == XmlAttrib.lockedKey.key) {
                // Locking disables the BoxCollider2D, so anything that relies on that collider for
                // hits no longer reaches the widget; unlocking turns it back on.
                boundObject.GetComponent<BoxCollider2D>().enabled = !WidgetHelper.StringToBool(_value);
            }
            else if (_key == XmlAttrib.xPosKey.key) {
                // Children of a grid group ignore stored x; this return also skips the plugin, XML
                // and inspector steps below.
                if (parent != null && parent.nodeName == groupNodeName && (((WidgetGroup)parent).isGridGroup)) return;
                float xVal = WidgetHelper.StringToFloat(_value);
                boundObject.transform.localPosition = new Vector3(xVal, boundObject.transform.localPosition.y, boundObject.transform.localPosition.z);
            } else if (_key == XmlAttrib.yPosKey.key) {
                if (parent != null && parent.nodeName == groupNodeName && (((WidgetGroup)parent).isGridGroup)) return;
                float yVal = WidgetHelper.StringToFloat(_value);
                // Stored y normally grows downward: y = 30 gives localPosition.y = -30. Device
                // nodes are negated twice, so y = 30 gives localPosition.y = 30.
                if(nodeName == DeviceNodeName)
                    yVal*= -1;
                boundObject.transform.localPosition = new Vector3(boundObject.transform.localPosition.x, -yVal, boundObject.transform.localPosition.z);
            } else if (_key == XmlAttrib.widthKey.key) {
                // With anchorMin equal to anchorMax, sizeDelta equals the rect size; the width is
                // floored, e.g. 120.7 becomes 120, while the collider below uses the unfloored
                // value.
                boundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Floor(WidgetHelper.StringToFloat(_value)), boundObject.GetComponent<RectTransform>().rect.height);

                boundObject.GetComponent<BoxCollider2D>().size = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.GetComponent<RectTransform>().rect.height);
                boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(WidgetHelper.StringToFloat(_value) / 2, -boundObject.GetComponent<RectTransform>().rect.height / 2);

                // Resize handles in the optional "Handles" child are moved to match the new width.
                Transform widgetHandles = boundObject.transform.Find("Handles");
                if (widgetHandles) {
                    foreach (Transform single in widgetHandles) {
                        if (single.GetComponent<ScalarControl>()) single.GetComponent<ScalarControl>().PositionHandles();
                    }
                }
                // Children flagged to keep the parent size get the same width first, so an
                // anchored child then lines up using its updated size. A child with no anchor
                // attribute splits "" into [""], which is not "0", but ApplyAttrib then finds no
                // anchor attribute and does nothing.
                foreach (AlrotecXmlNode ob in children) {
                    if (WidgetHelper.StringToBool(((Widget)ob).GetAttrib(XmlAttrib.keepParentSizeKey.key))) {
                        ((Widget)ob).UpdateAttrib(XmlAttrib.widthKey.key, _value, true);
                    }
                    //check update position if anchoring             
                    if (((Widget)ob).GetAttrib(XmlAttrib.anchorKey.key).Split(';')[0] != "0") {
                        ((Widget)ob).ApplyAttrib(XmlAttrib.anchorKey.key);
                    }
                }
            } else if (_key == XmlAttrib.heightKey.key) {
                // Mirror of the width branch on the vertical axis, including flooring, handle
                // repositioning and child propagation.
                boundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, Mathf.Floor(WidgetHelper.StringToFloat(_value)));

                boundObject.GetComponent<BoxCollider2D>().size = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
                boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(boundObject.GetComponent<RectTransform>().rect.width / 2, -WidgetHelper.StringToFloat(_value) / 2);

                Transform widgetHandles = boundObject.transform.Find("Handles");
                if (widgetHandles) {
                    foreach (Transform single in widgetHandles) {
                        if (single.GetComponent<ScalarControl>()) single.GetComponent<ScalarControl>().PositionHandles();
                    }
                }
                foreach (AlrotecXmlNode ob in children) {
                    if (WidgetHelper.StringToBool(((Widget)ob).GetAttrib(XmlAttrib.keepParentSizeKey.key))) {
                        ((Widget)ob).UpdateAttrib(XmlAttrib.heightKey.key, _value, true);
                    }
                    //check update position if anchoring             
                    if (((Widget)ob).GetAttrib(XmlAttrib.anchorKey.key).Split(';')[0] != "0") {
                        ((Widget)ob).ApplyAttrib(XmlAttrib.anchorKey.key);
                    }
                }


            } else if (_key == XmlAttrib.scaleKey.key) {
                // Uniform scale on x and y; the collider size and offset are set to the rect times
                // the scale, e.g. a 100x40 rect at scale 2 gives size (200, 80) and offset (100,
                // -40).
                float val = WidgetHelper.StringToFloat(_value);
                boundObject.GetComponent<RectTransform>().localScale = new Vector2(val, val);

                boundObject.GetComponent<BoxCollider2D>().size = new Vector2(boundObject.GetComponent<RectTransform>().rect.width * val, boundObject.GetComponent<RectTransform>().rect.height * val);
                boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(boundObject.GetComponent<RectTransform>().rect.width * val / 2, -boundObject.GetComponent<RectTransform>().rect.height * val / 2);

                // update radial slider if required
                if (boundObject.GetComponent<RadialSlider>()) boundObject.GetComponent<RadialSlider>().UpdateUI();
                // update all children anchoring
                foreach (AlrotecXmlNode ob in children) {
                    //check update position if anchoring             
                    if (((Widget)ob).GetAttrib(XmlAttrib.anchorKey.key).Split(';')[0] != "0") {
                        ((Widget)ob).ApplyAttrib(XmlAttrib.anchorKey.key);
                    }
                }
            } else if (_key == XmlAttrib.toolTipKey.key) {
                // An empty string disables the tooltip and leaves the old description in place; a
                // non-empty string enables it and sets the text.
                toolTip.enabled = _value.Length > 0;
                if (toolTip.enabled) toolTip.description = _value;
            } else if (_key == XmlAttrib.behaviourKey.key) {

                // The value must be exactly "Plugin.Behaviour"; any other number of dot-separated
                // parts returns at once, which also skips storing the value. "Blink.Fast" looks
                // for a plugin whose node name is "blinkplugin" (ignoring case) and passes it
                // "Fast"; only the first match is used.
                string[] pieces = _value.Split('.');
                if (pieces.Length != 2) return;

                foreach (PluginAPI plugin in PluginAPI.allPlugins) {
                    if (pieces[0].ToLower() + "plugin" == plugin.nodeName.ToLower()) {
                        plugin.UpdateBehaviour(this, pieces[1]);
                        break;
                    }
                }
            } else if (_key == XmlAttrib.anchorKey.key) {
                // The value is either a single anchor name, or an index followed by options, where
                // the index picks one of them: "2;none;top-left;top-right" gives index 2, which is
                // splits[3] = "top-right". A name that matches none of the four corners leaves the
                // position as it is.
                string[] splits = _value.Split(';');
                string anchorString = splits[0];
                if (splits.Length > 1) {
                    int listValue = WidgetHelper.StringToInt(splits[0]);
                    anchorString = splits[listValue + 1];
                }

                if (anchorString.ToLower() == "top-left") {
                    UpdateAttrib(XmlAttrib.xPosKey.key, "0");
                    UpdateAttrib(XmlAttrib.yPosKey.key, "0");
                }
                if (anchorString.ToLower() == "top-right") {
                    // Top-right places x at parent width minus own width, using the stored
                    // attribute strings rather than the rects: a parent of 400 and own width 100
                    // give x = 300, y = 0.
                    float xPos = WidgetHelper.StringToFloat(((Widget)parent).GetAttrib(XmlAttrib.widthKey.key)) - WidgetHelper.StringToFloat(this.GetAttrib(XmlAttrib.widthKey.key));
                    UpdateAttrib(XmlAttrib.xPosKey.key, xPos.ToString());
                    UpdateAttrib(XmlAttrib.yPosKey.key, "0");
                }
                if (anchorString.ToLower() == "bottom-right") {
                    float xPos = WidgetHelper.StringToFloat(((Widget)parent).GetAttrib(XmlAttrib.widthKey.key)) - WidgetHelper.StringToFloat(this.GetAttrib(XmlAttrib.widthKey.key));
                    // Bottom-right also places y at parent height minus own height; parent 300 and
                    // own 50 give y = 250, which the y branch turns into localPosition.y = -250.
                    // Each nested UpdateAttrib stores its own x or y too.
                    float yPos = WidgetHelper.StringToFloat(((Widget)parent).GetAttrib(XmlAttrib.heightKey.key)) - WidgetHelper.StringToFloat(this.GetAttrib(XmlAttrib.heightKey.key));
                    UpdateAttrib(XmlAttrib.xPosKey.key, xPos.ToString());
                    UpdateAttrib(XmlAttrib.yPosKey.key, yPos.ToString());
                }
                if (anchorString.ToLower() == "bottom-left") {
                    float yPos = WidgetHelper.StringToFloat(((Widget)parent).GetAttrib(XmlAttrib.heightKey.key)) - WidgetHelper.StringToFloat(this.GetAttrib(XmlAttrib.heightKey.key));
                    UpdateAttrib(XmlAttrib.xPosKey.key, "0");
                    UpdateAttrib(XmlAttrib.yPosKey.key, yPos.ToString());
                }

            }
        } catch {
            // Only the key is logged; the exception is discarded.
            Debug.LogWarning("Widget: UpdateAttrib -> error on key =" + _key);
        }

        // Apply attrib if behaviour is active
        if (pluginAssociated.Contains(_key)) {
            pluginAssociated.Remove(_key);
            ApplyAttrib(XmlAttrib.behaviourKey.key);
        }


        // Update the node xml data if required
        if (updateNode) base.UpdateAttrib(_key, _value);

        // Flag for update
        if (alrotecInspector.IsWidgetSelected(this)) AlrotecInspector.isDirtyToInspector = true;
    }


    //Update attribute with smart type evaluation
    public virtual void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc) {

        // Typed counterpart of UpdateAttrib for shared-variable changes: it converts the variable
        // by its type, stores the raw variable value directly in the attribute instead of going
        // through the base node, and asks for an inspector rebuild. An unsupported type logs and
        // returns before anything is stored.
        if (_key == XmlAttrib.enabledToggleKey.key) {
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                    // An INT of 0 hides the object and any other number shows it, e.g. "2" shows
                    // it.
                    if (WidgetHelper.StringToInt(_varDesc.GetValue()) == 0) boundObject.SetActive(false);
                    else boundObject.SetActive(true);
                    break;
                case AlrotecUnity.SharedVarType.STRING:
                    boundObject.SetActive(WidgetHelper.StringToBool(_varDesc.GetValue()));
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        } else if (_key == XmlAttrib.enabledKey.key) {
            // Only a value equal to a name in Menu.userLevelNames is accepted; anything else
            // returns without storing. This branch changes no GameObject, only the stored level.
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.STRING:
                    bool foundLevel = false;
                    foreach (string ul in Menu.userLevelNames) {
                        if (_varDesc.GetValue() == ul) {
                            foundLevel = true;
                            break;
                        }
                    }
                    if (!foundLevel) return;
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        } else if (_key == XmlAttrib.visibleKey.key) {
            // Same user-level name check as the enabled branch; the stored level is changed and
            // the object is not shown or hidden here.
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.STRING:
                    bool foundLevel = false;
                    foreach (string ul in Menu.userLevelNames) {
                        if (_varDesc.GetValue() == ul) {
                            foundLevel = true;
                            break;
                        }
                    }
                    if (!foundLevel) return;
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        }
        else if (_key == XmlAttrib.lockedKey.key) {
            // INT and STRING values are both read as booleans and drive the collider the same way
            // the locked branch of UpdateAttrib does.
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                case AlrotecUnity.SharedVarType.STRING:
                    boundObject.GetComponent<BoxCollider2D>().enabled = !WidgetHelper.StringToBool(_varDesc.GetValue());

                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        }
        else if (_key == XmlAttrib.xPosKey.key) {
            // Same grid-group exemption as in UpdateAttrib; returning here skips storing the value
            // too.
            if (parent != null && parent.nodeName == groupNodeName && (((WidgetGroup)parent).isGridGroup)) return;
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                    // INT values position the object directly, with no rounding.
                    int xVal = WidgetHelper.StringToInt(_varDesc.GetValue());
                    boundObject.transform.localPosition = new Vector3(xVal, boundObject.transform.localPosition.y, boundObject.transform.localPosition.z);
                    break;
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    float xValf = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    // FLOAT and STRING values are written back to the shared variable with two
                    // decimals, e.g. 12.5 becomes "12.50", and that rewritten value is what gets
                    // stored below.
                    _varDesc.SetValue(xValf.ToString("F2"));
                    boundObject.transform.localPosition = new Vector3(xValf, boundObject.transform.localPosition.y, boundObject.transform.localPosition.z);
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        } else if (_key == XmlAttrib.yPosKey.key) {
            // Children of a grid group ignore incoming y values, as in UpdateAttrib.
            if (parent != null && parent.nodeName == groupNodeName && (((WidgetGroup)parent).isGridGroup)) return;
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                    // Stored y grows downward here too; no separate device-node case appears in
                    // this branch.
                    int yVal = WidgetHelper.StringToInt(_varDesc.GetValue());
                    boundObject.transform.localPosition = new Vector3(boundObject.transform.localPosition.x, -yVal, boundObject.transform.localPosition.z);
                    break;
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    float yValf = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    // As with x, the variable is rewritten with two decimals before the position
                    // is set.
                    _varDesc.SetValue(yValf.ToString("F2"));
                    boundObject.transform.localPosition = new Vector3(boundObject.transform.localPosition.x, -yValf, boundObject.transform.localPosition.z);
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        } else if (_key == XmlAttrib.widthKey.key) {
            // Unlike UpdateAttrib the width is not floored, and the collider takes exactly the
            // same size as the rect.
            Vector2 sizeDelta = new Vector2(0, 0);

            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                    float valueWi = WidgetHelper.StringToInt(_varDesc.GetValue());
                    sizeDelta = new Vector2(valueWi, boundObject.GetComponent<RectTransform>().rect.height);
                    break;
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    float valueWf = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    sizeDelta = new Vector2(valueWf, boundObject.GetComponent<RectTransform>().rect.height);
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
            boundObject.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            boundObject.GetComponent<BoxCollider2D>().size = sizeDelta;
            // Offset uses the variable value itself, so for a width of 80 the collider centre sits
            // at x = 40.
            boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(WidgetHelper.StringToFloat(_varDesc.GetValue()) / 2, -boundObject.GetComponent<RectTransform>().rect.height / 2);

            Transform widgetHandles = boundObject.transform.Find("Handles");
            if (widgetHandles) {
                foreach (Transform single in widgetHandles) {
                    if (single.GetComponent<ScalarControl>()) single.GetComponent<ScalarControl>().PositionHandles();
                }
            }
            // Children keeping the parent size are updated through UpdateAttrib, which floors and
            // stores their width; anchored children here are those whose whole anchor string is
            // not "none", a different test from UpdateAttrib's index check.
            foreach (AlrotecXmlNode ob in children) {
                if (WidgetHelper.StringToBool(((Widget)ob).GetAttrib(XmlAttrib.keepParentSizeKey.key))) {
                    ((Widget)ob).UpdateAttrib(XmlAttrib.widthKey.key, _varDesc.GetValue(), true);
                }
                //check update position if anchoring             
                if (((Widget)ob).GetAttrib(XmlAttrib.anchorKey.key).ToLower() != "none") {
                    ((Widget)ob).ApplyAttrib(XmlAttrib.anchorKey.key);
                }
            }

        } else if (_key == XmlAttrib.heightKey.key) {
            // Height counterpart of the width branch, with the same collider, handle and child
            // propagation steps.
            Vector2 sizeDelta = new Vector2(0, 0);

            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                    sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToInt(_varDesc.GetValue()));
                    break;
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
            boundObject.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            boundObject.GetComponent<BoxCollider2D>().size = sizeDelta;
            boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(boundObject.GetComponent<RectTransform>().rect.width / 2, -WidgetHelper.StringToFloat(_varDesc.GetValue()) / 2);

            // Resize handles are moved to match the new height, as in the width branch.
            Transform widgetHandles = boundObject.transform.Find("Handles");
            if (widgetHandles) {
                foreach (Transform single in widgetHandles) {
                    if (single.GetComponent<ScalarControl>()) single.GetComponent<ScalarControl>().PositionHandles();
                }
            }
            // Same child propagation as the width branch, applied to height.
            foreach (AlrotecXmlNode ob in children) {
                if (WidgetHelper.StringToBool(((Widget)ob).GetAttrib(XmlAttrib.keepParentSizeKey.key))) {
                    ((Widget)ob).UpdateAttrib(XmlAttrib.heightKey.key, _varDesc.GetValue(), true);
                }       
                //check update position if anchoring             
                if (((Widget)ob).GetAttrib(XmlAttrib.anchorKey.key).ToLower() != "none") {
                    ((Widget)ob).ApplyAttrib(XmlAttrib.anchorKey.key);
                }
            }


        } else if (_key == XmlAttrib.scaleKey.key) {
            // Defaults to 1, but an unsupported type returns before it is used; unlike
            // UpdateAttrib this branch does not re-anchor children.
            float val = 1f;

            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                    val = WidgetHelper.StringToInt(_varDesc.GetValue());
                    break;
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    val = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }

            boundObject.GetComponent<RectTransform>().localScale = new Vector2(val, val);

            boundObject.GetComponent<BoxCollider2D>().size = new Vector2(boundObject.GetComponent<RectTransform>().rect.width * val, boundObject.GetComponent<RectTransform>().rect.height * val);
            boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(boundObject.GetComponent<RectTransform>().rect.width * val / 2, -boundObject.GetComponent<RectTransform>().rect.height * val / 2);

            // update radial slider if required
            if (boundObject.GetComponent<RadialSlider>()) boundObject.GetComponent<RadialSlider>().UpdateUI();
        } else if (_key == XmlAttrib.toolTipKey.key) {
            // Any INT, FLOAT or STRING value is used as tooltip text; an empty value disables the
            // tooltip.
            switch (_varDesc.GetVarType()) {
                case AlrotecUnity.SharedVarType.INT:
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    toolTip.enabled = _varDesc.GetValue().Length > 0;
                    if (toolTip.enabled) toolTip.description = _varDesc.GetValue();
                    break;
                default:
                    Debug.LogWarning("Widget::SmartUpdateAttrib() -> no type for key = " + _varDesc.GetValue());
                    return;
            }
        }

        // Apply attrib if behaviour is active
        if (pluginAssociated.Contains(_key)) {
            pluginAssociated.Remove(_key);
            ApplyAttrib(XmlAttrib.behaviourKey.key);
        }


        // Update the node xml data if required
        foreach (XmlAttrib attrib in attributes) {
            if (_key == attrib.name.key) {
                attrib.value = _varDesc.GetValue();
                break;
            }
        }

        // Flag for update
        if (alrotecInspector.IsWidgetSelected(this)) AlrotecInspector.rebuildInspector = true; // must rebuild inspector to change handler property
    }

    // apply atributes
    public void ApplyAllAttribs() {
        // Replays every stored attribute through UpdateAttrib, which also rewrites each value.
        // List order matters: an anchor applied before width and height places the widget using
        // the old stored sizes.
        foreach (XmlAttrib attrib in attributes) {
            UpdateAttrib(attrib.name.key, attrib.value);
        }
    }

    public void ApplyAttrib(string _key) {
        // Re-applies only the first attribute with this key; an unknown key does nothing.
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) {
                UpdateAttrib(attrib.name.key, attrib.value);
                break;
            }
        }
    }

    /// <summary>
    /// Keys are returned in attribute order, including any repeats.
    /// </summary>
    public List<string> GetAllAttribNames() {
        List<string> _temp = new List<string>();
        foreach (XmlAttrib attrib in attributes) _temp.Add(attrib.name.key);
        return _temp;
    }

    /// <summary>
    /// True whenever a binding name is set, whether or not that shared variable exists.
    /// </summary>
    public bool IsSharedVarOnAttrib(string _key) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) {
                return attrib.sharedVar != "";
            }
        }
        return false;
    }

    // Reset position
    public void ResetPositionToZero() {
        // Both calls go through UpdateAttrib, so they also store 0 and have no effect under a grid
        // group.
        UpdateAttrib(XmlAttrib.xPosKey.key, "0");
        UpdateAttrib(XmlAttrib.yPosKey.key, "0");
    }

    // Reset dimensions
    public void ResetDimentions() {
        // Writes the object's current rect size back into the width and height attributes, e.g.
        // after the rect was changed without UpdateAttrib; the width is floored again on the way.
        if (boundObject == null) return;
        float width = boundObject.GetComponent<RectTransform>().rect.width; // set width reset
        float height = boundObject.GetComponent<RectTransform>().rect.height; // set height reset
        UpdateAttrib(XmlAttrib.widthKey.key, width.ToString());
        UpdateAttrib(XmlAttrib.heightKey.key, height.ToString());
    }

    // reset names
    public void ResetNames() {
    }

    // returns type of shared object
    public AlrotecUnity.SharedVarType GetSharedVarType(string _key) {
        // An unbound attribute, an unknown variable or a missing key (GetSharedVar returns "") all
        // give DEFUALT.
        string sharedVar = GetSharedVar(_key);
        if (AlrotecUnity.allSharedVars.ContainsKey(sharedVar)) {
            return (AlrotecUnity.allSharedVars[sharedVar].GetVarType());
        }
        return AlrotecUnity.SharedVarType.DEFUALT;
    }
    // Set the shared var type
    public void UpdateSharedVarType(string _key, AlrotecUnity.SharedVarType _type) {
        // Sets the type on every attribute with this key, not only the first.
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) {
                attrib.sharedVarType = _type;
            }
        }
    }

    /// <summary>
    /// Returns "" for a missing key, which callers cannot tell apart from an empty value.
    /// </summary>
    public string GetAttrib(string _key) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) return attrib.value;
        }
        return "";
    }

    /// <summary>
    /// Unlike GetAttrib, a missing key is logged as an error and gives null.
    /// </summary>
    public XmlAttrib GetFullAttrib(string _key) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) return attrib;
        }
        Debug.LogError("WIdget::GetAttrib -> not found key = " + _key);
        return null;
    }

    /// <summary>
    /// Existence check by key only; the value may still be empty.
    /// </summary>
    public bool ContainsAttrib(string _key) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) return true;
        }
        return false;
    }

    /// <summary>
    /// Same key check as ContainsAttrib.
    /// </summary>
    public bool CheckAttribExists(string _key) {
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) return true;
        }
        return false;
    }

    /// <summary>
    /// Matches by object reference, so only the widget whose bound object is this exact GameObject
    /// is found.
    /// </summary>
    public static Widget GetWidget(GameObject _obj) {
        foreach (Widget widget in allWidgets) {
            if (widget.boundObject == _obj) {
                return widget;
            }
        }
        return null;
    }

    /// <summary>
    /// Widgets with no name attribute are skipped; with duplicate names the first registered widget
    /// wins.
    /// </summary>
    public static Widget GetWidget(string _name) {
        foreach (Widget widget in allWidgets) {
            if (widget.ContainsAttrib(XmlAttrib.nameKey.key) && widget.GetAttrib(XmlAttrib.nameKey.key) == _name) {
                return widget;
            }
        }
        return null;
    }

    /// <summary>
    /// Walks up from the parent, so a page never finds itself; null when no page is above or when
    /// an ancestor is not a Widget.
    /// </summary>
    public Widget GetContainingPage() {
        for (Widget wi = parent as Widget; wi != null; wi = wi.parent as Widget) {
            if (wi.nodeName == pageNodeName) {
                return wi;
            }
        }
        return null;
    }


    // Helper to copy widget to a new list
    public virtual Widget Copy(AlrotecXmlNode _parent = null, bool _keepName = false) {
        // This base version makes no new object: when the widget has a parent it calls Copy on
        // each child with the same arguments and returns this widget itself.
        if (parent != null) {
            // repeat recursively down the tree for copy
            foreach (AlrotecXmlNode ob in children) ((Widget)ob).Copy(_parent, _keepName);

        }
        return this;
    }

    /// <summary>
    /// Covers every descendant but not obj itself; legacy Text sizes are truncated to int, e.g.
    /// 14.8 becomes 14, while TextMeshPro keeps 14.8.
    /// </summary>
    public void SetTextSizeOfChildren(GameObject obj, float val) {
        foreach (Transform child in obj.transform) {
            if (child.GetComponent<TextMeshProUGUI>()) {
                child.GetComponent<TextMeshProUGUI>().fontSize = val;
            }
            if (child.GetComponent<Text>()) {
                child.GetComponent<Text>().fontSize = (int)val;
            }
            if (child.childCount > 0) {
                SetTextSizeOfChildren(child.gameObject, val);
            }
        }
    }

    /// <summary>
    /// Includes the root object; on a child holding both components only the legacy Text is
    /// coloured because of the else.
    /// </summary>
    public void SetTextColourOfChildren(GameObject _parent, Color32 _col) {

        if (_parent.GetComponent<Text>()) {
            _parent.GetComponent<Text>().color = _col;
        }
        foreach (Transform child in _parent.transform) {
            if (child.GetComponent<Text>()) {
                child.GetComponent<Text>().color = _col;
            } else if (child.GetComponent<TextMeshProUGUI>()) {
                child.GetComponent<TextMeshProUGUI>().color = _col;
            }

            if (child.childCount > 0) {
                SetTextColourOfChildren(child.gameObject, _col);
            }
        }
    }


    /// <summary>
    /// ColorBlock is a struct, so it is read, changed and assigned back for the button to take the
    /// new colour; a multiplier of 1 keeps the colour as given.
    /// </summary>
    public void SetButtonColourOfChildren(GameObject _parent, Color32 _col) {

        if (_parent.GetComponent<Button>()) {
            ColorBlock cbr = _parent.GetComponent<Button>().colors;
            cbr.normalColor = _col;
            cbr.colorMultiplier = 1;
            _parent.GetComponent<Button>().colors = cbr;
        }
        foreach (Transform child in _parent.transform) {
            if (child.GetComponent<Button>()) {
                ColorBlock cbr = child.GetComponent<Button>().colors;
                cbr.normalColor = _col;
                cbr.colorMultiplier = 1;
                child.GetComponent<Button>().colors = cbr;
            }

            if (child.childCount > 0) {
                SetButtonColourOfChildren(child.gameObject, _col);
            }
        }
    }

    /// <summary>
    /// Sets the hover colour on the root and every descendant button, using the same
    /// read-change-assign pattern on the ColorBlock struct.
    /// </summary>
    public void SetButtonHighlightedOfChildren(GameObject _parent, Color32 _col) {

        if (_parent.GetComponent<Button>()) {
            ColorBlock cbr = _parent.GetComponent<Button>().colors;
            cbr.highlightedColor = _col;
            cbr.colorMultiplier = 1;
            _parent.GetComponent<Button>().colors = cbr;
        }
        foreach (Transform child in _parent.transform) {
            if (child.GetComponent<Button>()) {
                ColorBlock cbr = child.GetComponent<Button>().colors;
                cbr.highlightedColor = _col;
                cbr.normalColor = child.GetComponent<Button>().colors.normalColor;
                cbr.colorMultiplier = 1;
                child.GetComponent<Button>().colors = cbr;
            }

            if (child.childCount > 0) {
                SetButtonHighlightedOfChildren(child.gameObject, _col);
            }
        }
    }

    /// <summary>
    /// Here the "clicked" colour is the ColorBlock's selectedColor, applied to the root and every
    /// descendant button.
    /// </summary>
    public void SetButtonClickedOfChildren(GameObject _parent, Color32 _col) {

        if (_parent.GetComponent<Button>()) {
            ColorBlock cbr = _parent.GetComponent<Button>().colors;
            cbr.selectedColor = _col;
            cbr.colorMultiplier = 1;
            _parent.GetComponent<Button>().colors = cbr;
        }
        foreach (Transform child in _parent.transform) {
            if (child.GetComponent<Button>()) {
                ColorBlock cbr = child.GetComponent<Button>().colors;
                cbr.selectedColor = _col;
                cbr.normalColor = child.GetComponent<Button>().colors.normalColor;
                cbr.colorMultiplier = 1;
                child.GetComponent<Button>().colors = cbr;
            }

            if (child.childCount > 0) {
                SetButtonClickedOfChildren(child.gameObject, _col);
            }
        }
    }

    //Method that changes the button image in the child
    public void SetButtonImage(GameObject _parent, Sprite _sprite) {
        // Replaces the sprite on every Image in the subtree, the root included, whether or not it
        // belongs to a button.
        if (_parent.GetComponent<Image>()) {
            _parent.GetComponent<Image>().sprite = _sprite;
        }
        foreach (Transform child in _parent.transform) {
            if (child.GetComponent<Image>()) {
                child.GetComponent<Image>().sprite = _sprite;
            }

            if (child.childCount > 0) {
                SetButtonImage(child.gameObject, _sprite);
            }
        }
    }

    // applies a colour to all text in this object
    public void ApplyColourToAllText(GameObject obj, Color val) {
        // Only TextMeshPro text, and only descendants: obj itself is not changed.
        foreach (Transform child in obj.transform) {
            if (child.GetComponent<TextMeshProUGUI>()) {
                child.GetComponent<TextMeshProUGUI>().color = val;
            }
            if (child.childCount > 0) {
                ApplyColourToAllText(child.gameObject, val);
            }
        }
    }


    //set shared vars
    public void SetSharedVar(string _key, string _value) {
        // Binds the attribute and, when the variable exists, copies its value into the stored
        // attribute directly without changing the GameObject; only the first match is bound.
        foreach (XmlAttrib attrib in attributes) {
            if (_key == attrib.name.key) {
                attrib.sharedVar = _value;
                if (AlrotecUnity.allSharedVars.ContainsKey(attrib.sharedVar)) attrib.value = AlrotecUnity.GetAlrotecObject(attrib.sharedVar);
                return;
            }
        }
        Debug.LogWarning("Widget::SetSharedVar -> no attribute for key = " + _key);
    }

    //get shared vars
    public string GetSharedVar(string _key) {
        // Returns "" for a missing key as well as for an unbound attribute; both cases log a
        // warning only when the key is missing.
        foreach (XmlAttrib attrib in attributes) {
            if (_key == attrib.name.key) {
                return attrib.sharedVar;
            }
        }
        Debug.LogWarning("Widget::SetSharedVar -> no attribute for key = " + _key);
        return "";
    }

    // set if actions should be pushed to shared var manager as notified and not just to the shared var
    public void SetSyncToManager(string _key, bool _value) {
        // Sets the flag on every attribute with this key.
        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == _key) {
                attrib.syncWithManager = _value;
            }
        }
    }

    //get dict of shared vars
    protected Dictionary<string, string> GetSharedVarToDictionary() {
        // Dictionary.Add throws on a repeated key, so this needs unique attribute keys; unbound
        // attributes map to "".
        Dictionary<string, string> allSharedVar = new Dictionary<string, string>();

        foreach (XmlAttrib attrib in attributes) {
            allSharedVar.Add(attrib.name.key, attrib.sharedVar);
        }

        return allSharedVar;
    }

    //Method to apply visable after userlevel changes
    public void ApplyVisableUserLevel(int _level) {
        // Shown when the required level's index is at most the current level: with allUserLevels
        // ["All", "Operator"], "Operator" (index 1) is hidden at level 0 and shown at level 1. A
        // name missing from the list gives index -1 and is shown at any level from 0 up.
        if (GetAttrib(XmlAttrib.visibleKey.key) == "") return;

        string userLevel = GetAttrib(XmlAttrib.visibleKey.key);
        if (allUserLevels.IndexOf(userLevel) <= _level) boundObject.SetActive(true);
        else boundObject.SetActive(false);
    }

    //Method to update widgets interactable state with the correct user level
    public void ApplyInteractableUserLevel(int _level) {
        // Same index comparison as visibility, but it toggles interactive components instead of
        // activating the object; an empty attribute leaves the widget unchanged.
        string userLevel = GetAttrib(XmlAttrib.enabledKey.key);
        if (userLevel == "") return;
        if (allUserLevels.IndexOf(userLevel) <= _level) ChangeObjComponentsState(boundObject, true);
        else ChangeObjComponentsState(boundObject, false);
    }

    //Method to change state (On/OFF) of the components of a widget
    public void ChangeObjComponentsState(GameObject widget, bool state) {
        // Each listed component type that exists is switched on or off, on this object and, by
        // recursion, on every descendant.
        if (widget.GetComponent<Button>()) widget.GetComponent<Button>().enabled = state;

        if (widget.GetComponent<Slider>()) widget.GetComponent<Slider>().enabled = state;

        if (widget.GetComponent<RadialSlider>()) widget.GetComponent<RadialSlider>().enabled = state;

        if (widget.GetComponent<TwoStateButtonManager>()) widget.GetComponent<TwoStateButtonManager>().enabled = state;

        if (widget.GetComponent<ScrollRect>()) widget.GetComponent<ScrollRect>().enabled = state;

        if (widget.transform.childCount > 0) {
            foreach (Transform child in widget.transform) {
                ChangeObjComponentsState(child.gameObject, state);
            }
        }
        // Runs at every level of the recursion after the children are handled, for both states, so
        // any "Handles" child is removed; GameObject.Destroy takes effect at the end of the frame.
        if (widget.transform.Find("Handles")) GameObject.Destroy(widget.transform.Find("Handles").gameObject);
    }

    public Color32 DecodeColour(AlrotecUnity.SharedVar _varDesc) {
        // Opaque white is returned for unsupported types and keeps any channel that an ENUM does
        // not supply.
        Color32 temp = new Color32(255, 255, 255, 255);

        switch (_varDesc.GetVarType()) {
            case AlrotecUnity.SharedVarType.ENUM:
                int index = 0;
                // The first field of up to four items fills r, g, b and a in order through the
                // Color32 indexer; with three items ["10"], ["20"], ["30"] the result is (10, 20,
                // 30, 255).
                foreach (string[] val in _varDesc.GetItems()) {
                    if (index == 4) break;
                    int value = WidgetHelper.StringToInt(val[0]);
                    temp[index] = (byte)value;
                    index += 1;
                }
                break;
            case AlrotecUnity.SharedVarType.STRING:
                temp = WidgetHelper.StringToColour(_varDesc.GetValue());
                break;
            case AlrotecUnity.SharedVarType.INT:
                // An INT gives an opaque grey, e.g. 128 gives (128, 128, 128, 255); the byte cast
                // wraps values above 255.
                int val1 = WidgetHelper.StringToInt(_varDesc.GetValue());
                temp = new Color32((byte)val1, (byte)val1, (byte)val1, 255);
                break;
            case AlrotecUnity.SharedVarType.FLOAT:
                // A FLOAT is read as 0 to 1 and scaled; 0.5 gives 127.5, which the byte cast
                // truncates to 127.
                float val2 = WidgetHelper.StringToFloat(_varDesc.GetValue()) * 255;
                temp = new Color32((byte)val2, (byte)val2, (byte)val2, 255);
                break;
            default:
                Debug.Log("Widget::DecodeColour() -> no type for changing colour");
                break;
        }
        return temp;
    }
}
