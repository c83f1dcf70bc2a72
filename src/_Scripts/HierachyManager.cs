using System.Collections.Generic;
using Battlehub.UIControls;
using UnityEngine;

// Puts new widgets into the hierarchy tree. A widget is queued by the Widget constructor, before its attributes
// (name, icon type) exist, and gets its tree item on the next frame.
public class HierachyManager : MonoBehaviour
{
    public GameObject hierachy; // the object holding the TreeView

    private List<KeyValuePair<Widget, Widget>> queue = new List<KeyValuePair<Widget, Widget>>();

    public void AddWidgetToQueue(Widget _widget, Widget _parent)
    {
        queue.Add(new KeyValuePair<Widget, Widget>(_widget, _parent));
    }

    // Update is called once per frame
    void Update()
    {
        if (queue.Count == 0)
        {
            return;
        }

        TreeView treeView = hierachy.GetComponent<TreeView>();
        while (queue.Count > 0) // parents were queued before their children
        {
            Widget widget = queue[0].Key;
            Widget parent = widget.parent != null ? widget.parent as Widget : queue[0].Value;
            queue.RemoveAt(0);

            if (!Widget.allWidgets.Contains(widget))
            {
                continue; // destroyed before it got its item
            }
            treeView.AddChild(parent, widget);
        }
    }

    public void UpdateItemContainerName(Widget _widget)
    {
        hierachy.GetComponent<TreeView>().DataBindItem(_widget); // rebinding sets the item text from the Name attribute
    }
}
