/*
 * Connects a TreeView to the Widget model so the tree shows, selects, deletes and rearranges
 * widgets. Each tree row gets its label, icon and child flag from a Widget, and expanding a row
 * collects the widgets whose parent is that row's widget. A selection change resets the previous
 * widgets, rebuilds Widget.selectedWidgets, opens the inspector, switches page and, when not live,
 * attaches scaling handles. Old handles are moved under a shared "Bin" object that Update empties
 * each frame, and Update also pulses the alpha of selected widgets' colour attributes for two
 * seconds. Drops are vetted in OnItemBeginDrop, applied in OnItemDrop and recorded on the undo
 * stack.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Battlehub.UIControls
{
    public class Hierachy : MonoBehaviour
    {
        public TreeView TreeView;

        public AlrotecInspector inspector;

        public PageManager pageManager;

        /// <summary>
        /// isSelected and tSelected mark the two-second flash window that OnSelectionChanged opens
        /// and Update closes.
        /// </summary>
        private bool isSelected = false;
        private float tSelected;
        /// <summary>
        /// Alpha used for the flash; Update raises it by 0.1 per frame and wraps it back to 0 once
        /// it passes 1.
        /// </summary>
        private float alpha = 0.0f;

        /// <summary>
        /// Static, so every instance shares the same bin; OnSelectionChanged parks old handles here
        /// and Update destroys them.
        /// </summary>
        private static GameObject bin;
        private static List<GameObject> objBin = new List<GameObject>();

        public void Start()
        {          
            // Update reads bin every frame, so a GameObject named "Bin" must exist in the scene
            // when Start runs.
            bin = GameObject.Find("Bin");

            // Without a TreeView no handlers are attached; bin has still been looked up, so Update
            // keeps running.
            if (!TreeView)
            {
                Debug.LogError("Set TreeView field");
                return;
            }

            // OnDestroy removes exactly this set of handlers.
            TreeView.ItemDataBinding += OnItemDataBinding;
            TreeView.SelectionChanged += OnSelectionChanged;
            TreeView.ItemsRemoving   += OnItemsRemoving;
            TreeView.ItemsRemoved    += OnItemsRemoved;
            TreeView.ItemExpanding   += OnItemExpanding;

            TreeView.ItemBeginDrag += OnItemBeginDrag;
            TreeView.ItemDrop      += OnItemDrop;
            TreeView.ItemBeginDrop += OnItemBeginDrop;
            TreeView.ItemEndDrag   += OnItemEndDrag;
        }
        private void Update()
        {
            // Empty trash bin.
            if (bin.transform.childCount > 0)
            {
                // Destroy is deferred until the end of the frame, so childCount does not drop
                // inside this loop; binCount walks the indices from the last down and the break
                // ends the loop once each child has been queued. With 3 children, indices 2, 1 and
                // 0 are destroyed, binCount reaches 0 and the loop stops.
                int binCount = bin.transform.childCount;

                while (bin.transform.childCount > 0)
                {
                    GameObject.Destroy(bin.transform.GetChild(binCount - 1).gameObject);
                    binCount = binCount - 1;

                    if (binCount <= 0)
                    {
                        break;
                    }
                }
            }

            
            // Flash outlines on selected widgets
            float t = Time.timeSinceLevelLoad;

            // Nothing flashes until a selection change sets isSelected.
            if (isSelected == true)
            {
                // After two seconds, every colour attribute of every selected widget is applied
                // again and flashing stops until the next selection change.
                if (t - tSelected > 2)
                {
                    for (int w = 0; w < Widget.selectedWidgets.Count; w++)
                    {
                        foreach (XmlAttrib a in Widget.selectedWidgets[w].attributes)
                        {
                            if (a.type == XmlAttrib.eType.atColour)
                            {
                                Widget.selectedWidgets[w].ApplyAttrib(a.name.key);
                            }
                        }
                    }

                    isSelected = false;
                    return;
                }
                
                // Alpha climbs 0, 0.1, 0.2 and so on, one step per frame; the frame after it
                // passes 1 it resets to 0, so the outline pulses repeatedly.
                if (alpha <= 1)
                {
                    for (int w = 0; w < Widget.selectedWidgets.Count; w++)
                    {
                        // Only widgets whose bound object carries the widget tag are faded,
                        // although all selected widgets are restored at the two-second mark.
                        if (Widget.selectedWidgets[w].boundObject && 
                            Widget.selectedWidgets[w].boundObject.tag == MarqueeTags.widget)
                        {
                            foreach (XmlAttrib a in Widget.selectedWidgets[w].attributes)
                            {
                                if (a.type == XmlAttrib.eType.atColour)
                                {
                                    // Reads the stored colour string, replaces only its alpha and
                                    // writes it back, keeping the RGB channels as they were.
                                    Color c = WidgetHelper.StringToColour(
                                        Widget.selectedWidgets[w].GetAttrib(a.name.key));

                                    c.a = alpha;

                                    Widget.selectedWidgets[w].UpdateAttrib
                                        (
                                            a.name.key, 
                                            WidgetHelper.ColourToString(c),
                                            false
                                        );
                                }
                            }
                        }
                    }

                    alpha += 0.1f;
                }
                else
                {
                    alpha = 0;
                }
            }
        }

        private void OnDestroy()
        {
            if (!TreeView)
            {
                return;
            }

            TreeView.ItemDataBinding -= OnItemDataBinding;
            TreeView.SelectionChanged -= OnSelectionChanged;
            TreeView.ItemsRemoving -= OnItemsRemoving;
            TreeView.ItemsRemoved -= OnItemsRemoved; 
            TreeView.ItemExpanding -= OnItemExpanding;

            TreeView.ItemBeginDrag -= OnItemBeginDrag;
            TreeView.ItemBeginDrop -= OnItemBeginDrop;
            TreeView.ItemDrop -= OnItemDrop;
            TreeView.ItemEndDrag -= OnItemEndDrag;
        }

        /// <summary>
        /// Children are found by a linear scan of Widget.allWidgets for widgets whose parent is the
        /// expanded item, so they keep the order of that list.
        /// </summary>
        private void OnItemExpanding(object sender, ItemExpandingArgs e)
        {
            Widget item = (Widget)e.Item;

            List<Widget> children = new List<Widget>();
            
            foreach(Widget w in Widget.allWidgets)
            {
                if (w.parent == item)
                {
                    children.Add(w);
                }
            }

            e.Children = children.ToArray();
        }

        private void OnSelectionChanged(object sender, SelectionChangedArgs e)
        {
            // first disable all previously selected objects 
            if (Widget.selectedWidgets.Count > 0)
            {
                // Each previously selected widget is returned to its unselected state before the
                // new selection is built.
                for (int i = 0; i < Widget.selectedWidgets.Count; i++)
                {
                    Widget.selectedWidgets[i].multiSelected = false;

                    if (Widget.selectedWidgets[i].boundObject && 
                        Widget.selectedWidgets[i].boundObject.transform.Find("Handles"))
                    {
                        // The old Handles child is renamed and moved under bin rather than
                        // destroyed here; Update destroys it, and reparenting removes it from the
                        // widget at once.
                        Widget.selectedWidgets[i].boundObject.transform.Find("Handles").name = "HandlesToBin";
                        Widget.selectedWidgets[i].boundObject.transform.Find("HandlesToBin").SetParent(bin.transform);
                    }

                    // Undoes what selection did to a notification: the timer is enabled again and
                    // the notification is closed.
                    if (Widget.selectedWidgets[i].nodeName == AlrotecXmlNode.notificationNodeName)
                    {
                        Widget.selectedWidgets[i].boundObject.
                            GetComponent<Michsky.UI.ModernUIPack.NotificationManager>().enableTimer = true;

                        Widget.selectedWidgets[i].boundObject.
                            GetComponent<Michsky.UI.ModernUIPack.NotificationManager>().CloseNotification();
                    }

                    // Apply Attribs
                    foreach (XmlAttrib a in Widget.selectedWidgets[i].attributes)
                    {
                        if (a.type == XmlAttrib.eType.atColour)
                        {
                            Widget.selectedWidgets[i].ApplyAttrib(a.name.key);
                        }
                    }
                }
            }

            // selectedWidgets is rebuilt from e.NewItems alone, so it mirrors the tree's new
            // selection in that order.
            Widget.selectedWidgets.Clear();

            // Now Update Widgets based on selection
            string message = "Hierachy::OnSelectionChanged() -> Removed(";
            for (int i = 0; i < System.Linq.Enumerable.Count(e.OldItems); i++)
            {
                if (i > 0)
                {
                    message += " + ";
                }
                message += e.OldItems[i];
            }

            message += ") Added(";

            for (int i = 0; i < System.Linq.Enumerable.Count(e.NewItems); i++)
            {
                Widget item = e.NewItems[i]as Widget;

                Widget.selectedWidgets.Add(item);

                // A selected notification is opened with its timer disabled so it stays on screen
                // while selected.
                if (item.nodeName == AlrotecXmlNode.notificationNodeName)
                {
                    item.boundObject.
                        GetComponent<Michsky.UI.ModernUIPack.NotificationManager>().enableTimer = false;

                    item.boundObject.
                        GetComponent<Michsky.UI.ModernUIPack.NotificationManager>().OpenNotification();
                }

                if (i > 0)
                {
                    message += " + ";
                }

                message += e.NewItems[i];
            }
            message += ")";
            // The inspector is set up only when at least one widget is selected.
            if (Widget.selectedWidgets.Count > 0)
            {
                inspector.SetUpInspector();
            }


            // Starts the flash window even for an empty selection; Update then loops over an empty
            // list.
            tSelected = Time.timeSinceLevelLoad;
            isSelected = true;

            if (Widget.selectedWidgets.Count == 0)
            {
                return;
            }

            // The last selected widget decides navigation. The Pages root causes no page change,
            // and a page with a bound object is opened by its object name; both return early, so
            // neither gets handles. Any other widget switches to its containing page, by that
            // page's name attribute, only when it differs from the current page.
            if (Widget.selectedWidgets[Widget.selectedWidgets.Count - 1].nodeName == AlrotecXmlNode.pagesRootNodeName)
            {
                return;
            }
            else
            if (Widget.selectedWidgets[Widget.selectedWidgets.Count - 1].nodeName == AlrotecXmlNode.pageNodeName &&
                Widget.selectedWidgets[Widget.selectedWidgets.Count - 1].boundObject)
            {
                pageManager.GoToPage(
                    Widget.selectedWidgets[Widget.selectedWidgets.Count - 1].boundObject.name, true);
                return;
            }
            else
            {
                Widget page = Widget.selectedWidgets[Widget.selectedWidgets.Count - 1].GetContainingPage();

                if (page != null)
                {
                    if (page != pageManager.GetCurrentPage())
                    {
                        pageManager.GoToPage(
                            page.GetAttrib(XmlAttrib.nameKey.key), false);
                    }
                }
            }

            // Handles are attached only when not live.
            if (!AlrotecCommunicator.isLive)
            {
                for (int w = 0; w < Widget.selectedWidgets.Count; w++)
                {
                    if (!Widget.selectedWidgets[w].boundObject)
                    {
                        continue;
                    }

                    // Each selected widget gets a fresh instance of the Handles prefab loaded from
                    // Resources.
                    GameObject handles = Instantiate(
                            Resources.Load("Alrotec/Prefabs/WidgetScalers/Handles")
                            as GameObject, Vector3.zero, Quaternion.identity);

                    if (handles && Widget.selectedWidgets[w].boundObject)
                    {
                        handles.name = "Handles";
                        handles.transform.SetParent(Widget.selectedWidgets[w].boundObject.transform);
                        // SetParent keeps the world transform by default, which changes local
                        // scale, so the scale is reset to 1 under the widget.
                        handles.transform.localScale = new Vector3(1, 1, 1);

                        // Set up scalars
                        foreach (Transform t in handles.transform)
                        {
                            if (t.GetComponent<ScalarControl>())
                            { 
                                // Scaling is turned off when more than one widget is selected,
                                // when MultiSelectOverride is set, or for onOff widgets. Selecting
                                // two widgets gives both a grey handle set with colliders
                                // disabled.
                                if 
                                (   Widget.selectedWidgets.Count > 1 || ItemsControl.MultiSelectOverride == true || 
                                    Widget.selectedWidgets[w].nodeName == AlrotecXmlNode.onOffNodeName) // scaling is disabled for onOff widgets
                                {
                                    t.GetComponent<Image>().sprite = t.GetComponent<ScalarControl>().cantClickSprite;
                                    t.GetComponent<Image>().color = Color.grey;
                                    t.GetComponent<BoxCollider2D>().enabled = false;
                                }
                                else
                                {
                                    t.GetComponent<Image>().sprite = t.GetComponent<ScalarControl>().defaultSprite;
                                    t.GetComponent<Image>().color = Color.white;
                                    t.GetComponent<BoxCollider2D>().enabled = true;
                                }

                                // SetUpScalers runs whether the handle is enabled or greyed out.
                                t.GetComponent<ScalarControl>().SetUpScalers(Widget.selectedWidgets[w]);
                            }
                            else
                            {
                                // Logged once for each child of the handles prefab that has no
                                // ScalarControl.
                                Debug.LogWarning("Heirachy::OnSelectionChanged() -> handles dont have control component");
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Heirachy::OnSelectionChanged() -> cant find handles prefab for widget scalers");
                    }
                }
            }
        }

        /// <summary>
        /// Setting an entry of e.Items to null keeps the Pages root while other selected items are
        /// still removed; OnItemsRemoved skips the nulls.
        /// </summary>
        private void OnItemsRemoving(object sender, ItemsCancelArgs e)
        {
            for (int i = 0; i < e.Items.Count; ++i)
            {
                Widget item = (Widget)e.Items[i];
                if (item.nodeName == AlrotecXmlNode.pagesRootNodeName)
                {
                    e.Items[i] = null; // Do not delete Pages root item
                }
            }
        }

        private void OnItemsRemoved(object sender, ItemsRemovedArgs e)
        {
            for (int i = 0; i < e.Items.Length; ++i)
            {
                // Each removed widget is destroyed through Widget.Destroy, and the page list is
                // refreshed once after the loop.
                Widget w = (Widget)e.Items[i];

                if (w != null)
                {
                    // be sure to clean up all relevant memory
                    w.Destroy();
                    w = null;
                }
            }
            pageManager.UpdatePages(true);
        }

        /// <summary>
        /// Fills a tree row from its Widget and reports whether the row can expand.
        /// </summary>
        private void OnItemDataBinding(object sender, TreeViewItemDataBindingArgs e)
        {
            Widget item = e.Item as Widget;


            if (item != null)
            {
                // Set initial text to name
                e.ItemPresenter.GetComponentInChildren<Text>(true).text = item.GetAttrib(XmlAttrib.nameKey.key);

                string iconPath = "";

                // The icon follows the first matching component type on the bound object, in this
                // fixed order; Toggle and Switch share one icon. Widgets without a bound object
                // are picked by node name, with the screen icon as fallback.
                if (item.boundObject)
                {
                    // Pick the icon by widget type
                    if (item.boundObject.GetComponent<AlrotecTypeButton>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicButton_Icon32";
                    }else if (item.boundObject.GetComponent<AlrotecTypeLED>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicLed_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeList>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicList_Icon32";
                    }else if (item.boundObject.GetComponent<AlrotecTypeSlider>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicSlider_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeInputField>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicEdit_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeHorizontalSelector>())
                    {
                        iconPath = "HorizontalSelectorIcon";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeProgressBar>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicGauge_Icon32";
                    }else if (item.boundObject.GetComponent<AlrotecTypeToggle>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_IOResourceFolder_Icon32";
                    }else if (item.boundObject.GetComponent<AlrotecTypeSwitch>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_IOResourceFolder_Icon32";
                    }else if (item.boundObject.GetComponent<AlrotecTypeCanvas>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_Manager_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeGroup>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_UserScreenPage_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeNotification>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_Condition_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeNDIRx>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_GraphicContainer_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeKeypad>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_MIDIResourceFolder_Icon32";
                    }
                    else if (item.boundObject.GetComponent<AlrotecTypeImage>())
                    {
                        iconPath = "Alrotec/Icon-Amber/or_Edit_Icon32";
                    }
                    else
                    {
                        iconPath = "Alrotec/Icon-Amber/or_Screen_Icon32";
                    }
                }else if (item.nodeName == AlrotecXmlNode.jugglerPluginNodeName)
                {
                    iconPath = "Alrotec/Plugins/PluginIcons/JugglerIcon";
                }
                else if (item.nodeName == AlrotecXmlNode.marqueePluginNodeName)
                {
                    iconPath = "Alrotec/Plugins/PluginIcons/Marquee";
                }
                else
                {
                    iconPath = "Alrotec/Icon-Amber/or_Screen_Icon32";
                }

                // Takes the fifth Image found under the row presenter, inactive ones included, so
                // this depends on the row prefab's hierarchy.
                Image image = e.ItemPresenter.GetComponentsInChildren<Image>(true)[4];
                image.sprite = Resources.Load<Sprite>(iconPath);

                float xScale = image.preferredWidth;
                float yScale = image.preferredHeight;

                // Scales the icon to 24 units on each axis: a sprite with preferred width 32 gets
                // 24 / 32 = 0.75.
                float xTargetScale = 24.0f / xScale;
                float yTargetScale = 24.0f / yScale;

                image.GetComponent<RectTransform>().localScale = new Vector2(xTargetScale, yTargetScale);

                //Search for children
                if (item.nodeName != "TreeView")
                {
                    // For rows other than "TreeView", HasChildren is true only if some widget in
                    // Widget.allWidgets has this item as parent.
                    e.HasChildren = false;
                    foreach (Widget w in Widget.allWidgets)
                    {
                        if (w.parent == item)
                        {
                            e.HasChildren = true;
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// No work is done when a drag starts.
        /// </summary>
        private void OnItemBeginDrag(object sender, ItemArgs e)
        {

        }

        /// <summary>
        /// Vetoes a drop before it happens by setting e.Cancel; checks run in order and later
        /// branches see only targets the earlier ones did not match.
        /// </summary>
        private void OnItemBeginDrop(object sender, ItemDropCancelArgs e)
        {
            Widget target = (Widget)e.DropTarget;

            // Do nothing when you drag plugins
            foreach (object obj in e.DragItems )
            {
                // A single plugin or Pages root in the dragged set cancels the whole drop.
                if (((Widget)obj).isPlugin || ((Widget)obj).nodeName == AlrotecXmlNode.pagesRootNodeName)
                {
                    e.Cancel = true;
                    return;
                }
            }

            //First do targets that are pages root
            if (target.nodeName == AlrotecXmlNode.pagesRootNodeName)
            {
                // Onto the Pages root, only pages may be dropped, and never as its previous
                // sibling.
                Debug.Log("Only a 'Page' can be dropped onto 'Pages'");

                if (e.Action == ItemDropAction.SetPrevSibling)
                {
                    e.Cancel = true;
                }

              
                foreach (object obj in e.DragItems)
                {
                    if (((Widget)obj).nodeName != AlrotecXmlNode.pageNodeName)
                    {
                        e.Cancel = true;
                    }
                }
            }
            //can't drag pages into other widgets
            else if (target.nodeName != AlrotecXmlNode.pageNodeName && !target.isPlugin) // plugin targets are refused below
            {
                // check if anything is being dragged onto widget other than a page
                foreach (object obj in e.DragItems)
                {
                    // Onto an ordinary widget, dragging any page cancels the drop.
                    if (((Widget)obj).nodeName == AlrotecXmlNode.pageNodeName)
                    {
                        Debug.Log("A 'Page' cannot be dropped onto a standard Widget");
                        e.Cancel = true;
                    }
                }
            }
            else if (target.isPlugin)
            {
                // Plugins never accept drops.
                e.Cancel = true;
            }
            else
            {
                // Only page targets reach here. Making an item the last child of a page is
                // allowed. Placing a non-page before or after a page that sits under the Pages
                // root is refused, because the item would become a sibling under that root.
                switch (e.Action)
                {
                    case ItemDropAction.None:
                    case ItemDropAction.SetLastChild:
                        break;
                    case ItemDropAction.SetPrevSibling:
                    case ItemDropAction.SetNextSibling:
                        if (target.nodeName == AlrotecXmlNode.pageNodeName)
                        {
                            foreach (object obj in e.DragItems)
                            {
                                if (((Widget)obj).nodeName != AlrotecXmlNode.pageNodeName &&
                                    target.parent.nodeName == AlrotecXmlNode.pagesRootNodeName)
                                {
                                    e.Cancel = true;
                                }
                            }
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Applies a vetted drop, records it as a re-parent entry on the undo stack and refreshes
        /// the pages.
        /// </summary>
        private void OnItemDrop(object sender, ItemDropArgs e)
        {
            if (e.DropTarget == null)
            {
                return;
            }
            Widget target = (Widget)e.DropTarget;

            // oldValue holds a clone taken before SetParent and newValue a clone taken after, each
            // paired with the widget's name at the start of the move; only items whose parent
            // changes are added.
            Dictionary<Widget, string> oldValue = new Dictionary<Widget, string>();
            Dictionary<Widget, string> newValue = new Dictionary<Widget, string>();

            if (e.Action == ItemDropAction.SetLastChild)
            {
                // Items are processed in drag order and each is moved to the end of target's
                // children, so the dragged order is kept.
                for (int i = 0; i < e.DragItems.Length; ++i)
                {
                    Widget item = (Widget)e.DragItems[i];

                    string oldWidgetName = item.GetAttrib(XmlAttrib.nameKey.key);

                    if (oldValue.ContainsKey(item) == false)
                    {
                        // clone current item
                        oldValue.Add(
                            item.Clone() as Widget, 
                            oldWidgetName);
                    }

                    item.SetParent(target);

                    if (newValue.ContainsKey(item) == false)
                    {
                        // clone current item
                        newValue.Add(
                            item.Clone() as Widget,
                            oldWidgetName);
                    }

                    item.SetAsLastSibling();
                }
            }
            else if (e.Action == ItemDropAction.SetNextSibling)
            {
                // Walks backwards so that inserting each item right after the target leaves them
                // in dragged order. With A and B dropped after T at index 2 from another parent, B
                // goes to 3, then A goes to 3, giving T, A, B.
                for (int i = e.DragItems.Length - 1; i >= 0; --i)
                {
                    Widget item = (Widget)e.DragItems[i];
                    // Read for every item because earlier moves can change the target's index.
                    int siblingInd = target.GetSiblingIndex();

                    if (item.parent != target.parent)
                    {
                        string oldWidgetName = item.GetAttrib(XmlAttrib.nameKey.key);

                        if (oldValue.ContainsKey(item) == false)
                        {
                            // clone current item
                            oldValue.Add(item.Clone() as Widget, oldWidgetName);
                        }

                        item.SetParent(target.parent as Widget);

                        if (newValue.ContainsKey(item) == false)
                        {
                            // clone current item
                            newValue.Add(
                                item.Clone() as Widget,
                                oldWidgetName);
                        }

                        item.SetSiblingIndex(siblingInd + 1);
                    }
                    else
                    {
                        // Within the same parent, the index depends on which side of the target
                        // the item starts. With the item at 5 and the target at 3 it is set to 4;
                        // with the item at 1 and the target at 3 it is set to 3.
                        int oldSibInd = item.GetSiblingIndex();

                        if (siblingInd < oldSibInd)
                        {
                            item.SetSiblingIndex(siblingInd + 1);
                        }
                        else
                        {
                            item.SetSiblingIndex(siblingInd);
                        }
                    }
                }
            }
            else if (e.Action == ItemDropAction.SetPrevSibling)
            {
                // Items go in drag order, each placed just before the target; indices are read
                // after any reparenting.
                for (int i = 0; i < e.DragItems.Length; ++i)
                {
                    Widget item = (Widget)e.DragItems[i];
                    if (item.parent != target.parent)
                    {
                        string oldWidgetName = item.GetAttrib(XmlAttrib.nameKey.key);

                        if (oldValue.ContainsKey(item) == false)
                        {
                            oldValue.Add(item.Clone() as Widget, oldWidgetName);
                        }

                        item.SetParent(target.parent as Widget);

                        if (newValue.ContainsKey(item) == false)
                        {
                            // clone current item
                            newValue.Add(
                                item.Clone() as Widget,
                                oldWidgetName);
                        }
                    }

                    int targetIndex = target.GetSiblingIndex();
                    int index = item.GetSiblingIndex();

                    // An item that sits before the target uses targetIndex - 1, since taking it
                    // out of the list moves the target down by one.
                    if (targetIndex > index)
                    {
                        item.SetSiblingIndex(targetIndex - 1);
                    }
                    else
                    {
                        item.SetSiblingIndex(targetIndex);
                    }
                }
            }

            // Pushed for every drop that reaches here, even a pure reorder where both maps stay
            // empty; affectedWidgets lists every dragged widget.
            StackContainer.StackItem stackItem = new StackContainer.StackItem(
                StackContainer.ItemType.itRE_PARENT, "", oldValue, newValue);

            stackItem.affectedWidgets = new List<Widget>();

            foreach (object o in e.DragItems)
            {
                stackItem.affectedWidgets.Add(o as Widget);
            }

            PanelManager.alrotecStack.AddItem(stackItem);

            // Pages are refreshed after every applied drop, including moves within a page.
            pageManager.UpdatePages(true);
        }
        

        /// <summary>
        /// No work is done when a drag ends.
        /// </summary>
        private void OnItemEndDrag(object sender, ItemArgs e)
        {

        }

        /// <summary>
        /// Reveals and selects a widget's row, expanding ancestors from the nearest one that
        /// already has a row down to the widget. It walks up until an ancestor has a row, expands
        /// that one, and collects the ancestors without rows root-first through Insert(0). With
        /// Root, Page, Group and Button where only Page has a row, Page is expanded, then Group if
        /// its row now exists, then Button is selected. If no ancestor has a row, nothing is
        /// expanded by the first loop.
        /// </summary>
        public void FindTreeViewItem(Widget _item)
        {
            List<Widget> itemstack = new List<Widget>();

            Widget parent = _item.parent as Widget;

            while (parent != null)
            {
                if (TreeView.GetTreeViewItem(parent))
                {
                    TreeView.GetTreeViewItem(parent).IsExpanded = true;
                    break;
                }
                else
                {
                    itemstack.Insert(0, parent);
                    parent = parent.parent as Widget;
                }
            }

            foreach (Widget w in itemstack)
            {
                if (TreeView.GetTreeViewItem(w))
                {
                    TreeView.GetTreeViewItem(w).IsExpanded = true;
                }
            }

            if (TreeView.GetTreeViewItem(_item))
            {
                TreeView.GetTreeViewItem(_item).IsSelected = true;
            }
        }
    }
}
