using TMPro;
using UnityEngine;
using UnityEngine.UI;

// On the button-list style List: marks the picked row (row 0 of "Scroll Area/List" is the title) and, when the user
// picked it, makes it the list's CurrentSelection, which goes to the list's shared variable.
public class ListCallBack : MonoBehaviour
{
    public Color32 highlightedColour = new Color32(0, 255, 0, 255);

    public void OnValueChanged(WidgetList _list, GameObject _item, bool _fromUser)
    {
        Transform rows = _item.transform.parent;
        Color32 background = WidgetHelper.StringToColour(_list.GetAttrib(XmlAttrib.backgroundColourKey.key));
        for (int i = 1; i < rows.childCount; i++)
        {
            if (rows.GetChild(i).GetComponent<Image>())
            {
                rows.GetChild(i).GetComponent<Image>().color = rows.GetChild(i).gameObject == _item ? highlightedColour : background;
            }
        }

        if (!_fromUser)
        {
            return;
        }

        _list.UpdateAttrib(XmlAttrib.currentSelectionKey.key, (_item.transform.GetSiblingIndex() - 1).ToString(), true);
        AlrotecInspector.keyBinding = XmlAttrib.currentSelectionKey.key;
        AlrotecInspector.isDirtyToInspector = true;

        if (GetComponent<JugglerCallBacks>())
        {
            GetComponent<JugglerCallBacks>().OnValueChanged(_item.GetComponentInChildren<TextMeshProUGUI>(true).text);
        }
    }
}
