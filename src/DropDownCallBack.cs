/*
 * Converts a dropdown's selection into the widget's current-selection attribute and marks the
 * inspector for refresh.
 */
using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.UI;

public class DropDownCallBack : MonoBehaviour
{
    public void OnValueChanged()
    {
        string value = "";
        if (gameObject.GetComponent<CustomDropdown>())
        {
            // A single-select dropdown stores the selected index as a string, for example "2".
            value = gameObject.GetComponent<CustomDropdown>().selectedItemIndex.ToString();
            string text = gameObject.GetComponent<CustomDropdown>().dropdownItems[WidgetHelper.StringToInt(value)].itemName;
        }
        if (gameObject.GetComponent<DropdownMultiSelect>())
        {
            bool addSemi = false;
            int count = 0;
            // Only the final List transform is null-checked; each earlier Find must succeed.
            Transform list = gameObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List");
            if (list)
            {
                // count advances for every child, Toggle or not, so the indexes are child
                // positions; toggles on at children 0 and 2 give "0;2".
                foreach (Transform Item in list)
                {
                    if (Item.GetComponent<Toggle>())
                    {
                        if (Item.GetComponent<Toggle>().isOn == true)
                        {
                            if (addSemi == true)
                                value += ";";
                            value += (count).ToString();
                            addSemi = true;
                        }
                    }
                    count++;

                }
            }
        }
        // If no widget is bound to this object, nothing is stored and the inspector is not
        // flagged.
        Widget w = Widget.GetWidget(gameObject);
        if (w != null)
        {
            w.UpdateAttrib(XmlAttrib.currentSelectionKey.key,value, true);
            AlrotecInspector.keyBinding = XmlAttrib.currentSelectionKey.key;
            AlrotecInspector.isDirtyToInspector = true;
        }
    }
}
