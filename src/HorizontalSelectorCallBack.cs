/*
 * Writes the horizontal selector's current index into the owning widget's current-selection
 * attribute, and does nothing when the object has no widget.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HorizontalSelectorCallBack : MonoBehaviour {

    public void OnValueChange()
    {
        int value = gameObject.GetComponent<Michsky.UI.ModernUIPack.HorizontalSelector>().index;

        Widget w = Widget.GetWidget(gameObject);
        if (w != null)
        {
            w.UpdateAttrib(XmlAttrib.currentSelectionKey.key, value.ToString());
        }



    }
}
