/*
 * Keeps the editor's undo/redo history in a fixed ring of 50 slots, each holding the StackItems
 * from one AddItem or AddMultipleItem call. currentIndex is the slot last applied and head the
 * slot just after the newest add; tail marks where Undo must stop once the ring has wrapped, and
 * when an add wraps onto it, the widgets parked in PanelManager.alrotecStackStorage for the
 * reclaimed slot are destroyed. Undo restores a slot's before-values and steps back; Redo applies
 * the next slot's after-values and steps forward. The firstUndo and passedFirstRedo flags keep
 * both from running past the ends. Unhandled item types go to the plugins.
 */
using static AlrotecUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StackContainer
{
    public enum ItemType
    {
        itATTRIB_UPDATED,
        itSHARED_VAR_UPDATED,
        itDELETED_WIDGET,
        itCREATED_WIDGET,
        itRE_PARENT,
        itNONE
    };
       
    /// <summary>
    /// One recorded change. Built-in changes carry an ItemType; plugin changes carry a
    /// PluginStackTypes with type itNONE, which sends them to the plugin loop in Undo and Redo.
    /// Attribute and shared-variable changes keep per-widget before and after strings under one
    /// attribute key; creation and deletion use affectedWidgets, and re-parenting uses both the
    /// dictionaries and affectedWidgets.
    /// </summary>
    public class StackItem
    {
        public ItemType type;
        public PluginAPI.PluginStackTypes pluginStackType;
        public string attribKey;
        public Dictionary<Widget, string> beforeValues;
        public Dictionary<Widget, string> afterValue;
        public List<Widget> affectedWidgets;

        public StackItem(ItemType _type, List<Widget> _affectedWidgets)
        {
            this.type = _type;
            this.affectedWidgets = _affectedWidgets;
        }

        public StackItem(PluginAPI.PluginStackTypes _type, List<Widget> _affectedWidgets)
        {
            this.pluginStackType = _type;
            this.type = ItemType.itNONE;
            this.affectedWidgets = _affectedWidgets;
        }
        /// <summary>
        /// Both dictionaries are copied into new ones, so the caller can reuse or clear its own
        /// after recording; the Widget references themselves are shared.
        /// </summary>
        public StackItem(ItemType _type, string _key, Dictionary<Widget, string> _beforeValues, Dictionary<Widget, string> _afterValues)
        {
            this.type = _type;
            this.attribKey = _key;
            this.beforeValues = new Dictionary<Widget, string>();
            this.afterValue = new Dictionary<Widget, string>();
            foreach (KeyValuePair<Widget, string> beforeValue in _beforeValues)
            {
                this.beforeValues.Add(beforeValue.Key, beforeValue.Value);
            }
            foreach (KeyValuePair<Widget, string> afterValue in _afterValues)
            {
                this.afterValue.Add(afterValue.Key, afterValue.Value);
            }
        }

        /// <summary>
        /// Same copying as above, with type itNONE so the switches in Undo and Redo reach their
        /// plugin default case.
        /// </summary>
        public StackItem(PluginAPI.PluginStackTypes _type, string _key, Dictionary<Widget, string> _beforeValues, Dictionary<Widget, string> _afterValues)
        {
            this.type = ItemType.itNONE;
            this.pluginStackType = _type;
            this.attribKey = _key;
            this.beforeValues = new Dictionary<Widget, string>();
            this.afterValue = new Dictionary<Widget, string>();
            foreach (KeyValuePair<Widget, string> beforeValue in _beforeValues)
            {
                this.beforeValues.Add(beforeValue.Key, beforeValue.Value);
            }
            foreach (KeyValuePair<Widget, string> afterValue in _afterValues)
            {
                this.afterValue.Add(afterValue.Key, afterValue.Value);
            }
        }

    };
    /// <summary>
    /// Static, so all StackContainer instances share one ring, and each new instance replaces it
    /// with empty slots.
    /// </summary>
    static List<StackItem>[] alrotecStack;

    /// <summary>
    /// The wrap arithmetic below uses the literal 49 rather than size - 1, so both must change
    /// together.
    /// </summary>
    const int size = 50;
    /// <summary>
    /// True after any add or Redo and false after Undo; Redo stops at head only while it is true.
    /// </summary>
    bool passedFirstRedo = false;
    /// <summary>
    /// Trace: it stays 49 through the first 50 adds (currentIndex 0..49); the 51st add finds
    /// currentIndex equal to tail, moves tail to 0 and overwrites slot 0.
    /// </summary>
    public int tail = 49;
    /// <summary>
    /// Slot after the newest entry, wrapping 49 to 0; -1 until the first add.
    /// </summary>
    public int head = -1;
    /// <summary>
    /// -1 means nothing recorded yet; Undo returns at once on it.
    /// </summary>
    public int currentIndex = -1;
    /// <summary>
    /// Lets the first Undo after an add or Redo run even when currentIndex equals tail; later Undos
    /// stop there.
    /// </summary>
    bool firstUndo = true;
    public StackContainer()
    {
        alrotecStack = new List<StackItem>[size];
    }

    /// <summary>
    /// Records one item as its own slot. From a fresh container: currentIndex -1 becomes 0 and head
    /// becomes 1.
    /// </summary>
    public void AddItem(StackItem _item)
    {
        firstUndo = true;
        passedFirstRedo = true; // nothing after a new item to redo
        // The write would reach the tail boundary, so tail moves on and each widget parked in
        // storage under that slot's number gets Widget.Destroy, along with the holder object.
        if (tail == currentIndex)
        {
            tail = tail == 49 ? tail = 0 : tail += 1;
            if (PanelManager.alrotecStackStorage.transform.Find(tail.ToString()))
            {
                foreach (Transform child in PanelManager.alrotecStackStorage.transform.Find(tail.ToString()).transform)
                {
                    Widget storedWidget = Widget.GetWidget(child.gameObject);
                    if (storedWidget != null)
                    {
                        storedWidget.Destroy();
                    }

                    Object.Destroy(PanelManager.alrotecStackStorage.transform.Find(tail.ToString()).gameObject);
                }
            }
        }

        currentIndex = currentIndex == 49 ? currentIndex = 0 : currentIndex += 1;
        head = currentIndex == 49 ? head = 0 : head = currentIndex + 1;
        // Slots after the new one are left as they were; Redo is kept from reaching them by head
        // and passedFirstRedo.
        alrotecStack[currentIndex] = new List<StackItem>();
        alrotecStack[currentIndex].Add(_item);
    }

    /// <summary>
    /// Same bookkeeping as AddItem, but the caller's list becomes the slot itself, so its items
    /// undo and redo together as one step; the list is stored by reference, not copied.
    /// </summary>
    public void AddMultipleItem(List<StackItem> _items)
    {
        Debug.Log(_items.Count + " items Added To Stack");
        firstUndo = true;
        passedFirstRedo = true; // nothing after a new item to redo
        if (tail == currentIndex)
        {
            tail = tail == 49 ? tail = 0 : tail += 1;
            if (PanelManager.alrotecStackStorage.transform.Find(tail.ToString()))
            {
                foreach (Transform child in PanelManager.alrotecStackStorage.transform.Find(tail.ToString()).transform)
                {
                    Widget storedWidget = Widget.GetWidget(child.gameObject);
                    if (storedWidget != null)
                    {
                        storedWidget.Destroy();
                    }

                    Object.Destroy(PanelManager.alrotecStackStorage.transform.Find(tail.ToString()).gameObject);
                }
            }
        }

        currentIndex = currentIndex == 49 ? currentIndex = 0 : currentIndex += 1;
        head = currentIndex;
        head = currentIndex == 49 ? head = 0 : head = currentIndex + 1;
        alrotecStack[currentIndex] = new List<StackItem>();
        alrotecStack[currentIndex] = _items;
    }
    public void Undo()
    {
        List<StackItem> ctrlZList = currentIndex < 0 ? null : alrotecStack[currentIndex];

        // Trace after a wrap with currentIndex and tail both 0: the first Undo runs because
        // firstUndo is true and moves to 49, later ones walk 49 down to 1, and the one that
        // reaches 0 again returns.
        if (ctrlZList == null || (currentIndex == tail && !firstUndo))
        {
            return;
        }

        passedFirstRedo = false;
        firstUndo = false;
        for (int i = 0; i < ctrlZList.Count; i++)
        {
            switch (ctrlZList[i].type)
            {
                case ItemType.itATTRIB_UPDATED:
                    // Only widgets still in Widget.allWidgets are looked up in beforeValues, so a
                    // recorded widget that is no longer listed is skipped.
                    for (int j = 0; j < Widget.allWidgets.Count; j++)
                    {
                        Widget widget = Widget.allWidgets[j];
                        if (ctrlZList[i].beforeValues.ContainsKey(widget))
                        {
                            widget.UpdateAttrib(ctrlZList[i].attribKey, ctrlZList[i].beforeValues[widget], true);
                        }
                    }
                    break;
                case ItemType.itSHARED_VAR_UPDATED:
                    for (int j = 0; j < Widget.allWidgets.Count; j++)
                    {
                        Widget widget = Widget.allWidgets[j];
                        if (ctrlZList[i].beforeValues.ContainsKey(widget))
                        {
                            widget.UpdateAttribSharedVar(ctrlZList[i].attribKey, ctrlZList[i].beforeValues[widget]);
                        }

                    }
                    // Flags the inspector for a rebuild so it shows the restored shared-variable
                    // values.
                    AlrotecInspector.rebuildInspector = true;
                    break;
                // Undoing a creation removes each widget from the lists and hides its object
                // instead of destroying it, so Redo can re-add the same instance; removing a page
                // jumps to the first page.
                case ItemType.itCREATED_WIDGET:
                    foreach (Widget widget in ctrlZList[i].affectedWidgets)
                    {
                        widget.Remove();
                        widget.boundObject.SetActive(false);
                        if (widget.nodeName == AlrotecXmlNode.pageNodeName)
                        {
                            PanelManager.pageManager.GoToFirstPage();
                        }
                    }
                    break;
                // Each hidden object goes back under its parent widget, using the Mask/Contents
                // child when the parent is a group, and rejoins the lists. The storage holder
                // named after the last object's former parent is then destroyed.
                case ItemType.itDELETED_WIDGET:
                    string parentName = "";
                    foreach (Widget widget in ctrlZList[i].affectedWidgets)
                    {
                        parentName = widget.boundObject.transform.parent.name;
                        widget.boundObject.SetActive(true);
                        widget.boundObject.transform.SetParent(widget.parent.nodeName == AlrotecXmlNode.groupNodeName ? widget.parent.boundObject.transform.Find("Mask").Find("Contents") : widget.parent.boundObject.transform);
                        
                        widget.AddToLists();
                    }
                    if (PanelManager.alrotecStackStorage.transform.Find(parentName))
                    {
                        Object.Destroy(PanelManager.alrotecStackStorage.transform.Find(parentName).gameObject);
                    }
                    break;
                // The n-th beforeValues key's parent becomes the n-th affected widget's parent, so
                // both collections must list the widgets in matching order. The tree view is then
                // collapsed and the selection, or else the first moved widget, is located in the
                // hierarchy again.
                case ItemType.itRE_PARENT:
                    int widgetIndex = 0;
                    foreach (KeyValuePair<Widget, string> valPair in ctrlZList[i].beforeValues)
                    {
                        ctrlZList[i].affectedWidgets[widgetIndex].SetParent(valPair.Key.parent as Widget);
                        ctrlZList[i].affectedWidgets[widgetIndex].parent = valPair.Key.parent;
                        widgetIndex += 1;
                    }
                    PanelManager.treeView.GetItemContainer(WidgetPagesRoot.pages).IsExpanded = false;
                    if (Widget.selectedWidgets.Count > 0)
                    {
                        PanelManager.treeView.gameObject.transform.parent.GetComponentInChildren<Battlehub.UIControls.Hierachy>(true).FindTreeViewItem(Widget.selectedWidgets[0]);
                    }
                    else
                    {
                        PanelManager.treeView.gameObject.transform.parent.GetComponentInChildren<Battlehub.UIControls.Hierachy>(true).FindTreeViewItem(ctrlZList[i].affectedWidgets[0]);
                    }
                    break;
                // Other types, including plugin items marked itNONE, are offered to each plugin in
                // turn until one returns true; if none does, the item is skipped.
                default:
                    foreach (var plugin in PluginAPI.allPlugins)
                    {
                        if (plugin.Undo(ctrlZList[i]))
                            break;

                    }
                    break;

            }
        }
        // Steps back one slot, wrapping 0 to 49.
        currentIndex = currentIndex == 0 ? 49 : currentIndex - 1;
    }

    /// <summary>
    /// Reapplies the slot after currentIndex, then moves currentIndex forward.
    /// </summary>
    public void Redo()
    {
        int nextIndex = currentIndex == 49 ? 0 : currentIndex + 1;
        // head is the slot after the newest add, so Redo stops there unless an Undo has run since
        // the last add or Redo.
        if (nextIndex == head && passedFirstRedo)
        {
            return;
        }

        // The flags are set before the null check, so they change even when the slot is empty and
        // nothing is applied.
        firstUndo = true;
        passedFirstRedo = true;
        List<StackItem> ctrlYList = alrotecStack[nextIndex];

        if (ctrlYList == null)
        {
            return;
        }
        for (int i = 0; i < ctrlYList.Count; i++)
        {
            switch (ctrlYList[i].type)
            {
                case ItemType.itATTRIB_UPDATED:
                    for (int j = 0; j < Widget.allWidgets.Count; j++)
                    {
                        Widget widget = Widget.allWidgets[j];
                        // Widgets are picked by their beforeValues keys but given afterValue
                        // entries, so both dictionaries need the same widget keys.
                        if (ctrlYList[i].beforeValues.ContainsKey(widget))
                        {
                            widget.UpdateAttrib(ctrlYList[i].attribKey, ctrlYList[i].afterValue[widget], true);
                        }
                    }

                    break;
                case ItemType.itSHARED_VAR_UPDATED:
                    for (int j = 0; j < Widget.allWidgets.Count; j++)
                    {
                        Widget widget = Widget.allWidgets[j];
                        if (ctrlYList[i].beforeValues.ContainsKey(widget))
                        {
                            widget.UpdateAttribSharedVar(ctrlYList[i].attribKey, ctrlYList[i].afterValue[widget]);
                        }

                    }
                    AlrotecInspector.rebuildInspector = true;
                    break;
                case ItemType.itCREATED_WIDGET:
                    foreach (Widget widget in ctrlYList[i].affectedWidgets)
                    {
                        widget.AddToLists();
                        widget.boundObject.SetActive(true);
                    }
                    break;
                // The deleted objects are parked and hidden under a new holder named after the
                // slot being redone, the name AddItem looks up when the ring reclaims that slot
                // and the one Undo finds through the objects' parent name.
                case ItemType.itDELETED_WIDGET:
                    GameObject holder;
                    int holderIndex = currentIndex == 49 ? 0 : currentIndex + 1;
                    holder = new GameObject(holderIndex.ToString());

                    foreach (Widget widget in ctrlYList[i].affectedWidgets)
                    {
                        widget.Remove();
                        holder.transform.SetParent(PanelManager.alrotecStackStorage.transform);
                        widget.boundObject.transform.SetParent(holder.transform);
                        widget.boundObject.SetActive(false);

                        if (widget.nodeName == AlrotecXmlNode.pageNodeName)
                        {
                            PanelManager.pageManager.GoToFirstPage();
                        }
                    }
                    break;
                // Mirrors Undo, but the new parent comes from afterValue keys, and the tree view
                // is told of each move through ChangeParent.
                case ItemType.itRE_PARENT:
                    int widgetIndex = 0;
                    foreach (KeyValuePair<Widget, string> valPair in ctrlYList[i].afterValue)
                    {
                        ctrlYList[i].affectedWidgets[widgetIndex].SetParent(valPair.Key.parent as Widget);
                        ctrlYList[i].affectedWidgets[widgetIndex].parent = valPair.Key.parent;
                        PanelManager.treeView.ChangeParent(valPair.Key.parent, ctrlYList[i].affectedWidgets[widgetIndex]);
                        widgetIndex += 1;
                    }

                    PanelManager.treeView.GetItemContainer(WidgetPagesRoot.pages).IsExpanded = false;
                    if (Widget.selectedWidgets.Count > 0)
                    {
                        PanelManager.treeView.gameObject.transform.parent.GetComponentInChildren<Battlehub.UIControls.Hierachy>(true).FindTreeViewItem(Widget.selectedWidgets[0]);
                    }
                    else
                    {
                        PanelManager.treeView.gameObject.transform.parent.GetComponentInChildren<Battlehub.UIControls.Hierachy>(true).FindTreeViewItem(ctrlYList[i].affectedWidgets[0]);
                    }
                    break;
                default:
                    foreach (var plugin in PluginAPI.allPlugins)
                    {
                        if (plugin.Redo(ctrlYList[i]))
                            break;

                    }
                    break;
            }

        }
        // Steps forward one slot, wrapping 49 to 0.
        currentIndex = currentIndex == 49 ? 0 : currentIndex + 1;
    }
}
