/*
 * Wraps a keypad prefab as an editable widget. The constructor seeds XML attributes from defaults
 * and from the prefab's current colours. UpdateAttrib and SmartUpdateAttrib push later attribute
 * or shared-variable changes onto the prefab's Keypad component and UI images, then pass them to
 * the Widget base. A static list tracks live instances: Destroy and Remove take an instance out,
 * and AddToLists puts it back. Copy builds a new keypad from the same prefab and replays every
 * attribute through UpdateAttrib so the clone's visuals match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WidgetKeypad : Widget
{
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_KEYPAD;
    /// <summary>
    /// Shared by every keypad. The constructor and AddToLists add to it, and Destroy and Remove
    /// take out the first matching entry. List.Add does not check for duplicates, so AddToLists
    /// should only follow a Remove.
    /// </summary>
    public static List<WidgetKeypad> allKeypads = new List<WidgetKeypad>();

    /// <summary>
    /// boundObject is dereferenced below, so the base constructor must already have instantiated
    /// the prefab. The three colour attributes start from what the prefab shows: child 0's Image,
    /// the first button under child 1, and the text under the first child of Panel-Pwd.
    /// </summary>
    public WidgetKeypad(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.keypadNodeName, _parent, _prefabName)
    {
        allKeypads.Add(this);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledKey, "" + true, true, "");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true, "");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false, "");
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, "" + false, true, "");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "" + 0, true, "");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "" + 0, true, "");

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.password1Key, "1", true, "");
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, "" + WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color), true, "");
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.keypadButtonColour, "" + WidgetHelper.ColourToString(boundObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>().color), true, "");
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, "" + WidgetHelper.ColourToString(boundObject.transform.Find("Panel-Pwd").GetChild(0).GetComponent<TextMeshProUGUI>().color), true, "");
    }

    public override void Destroy()
    {
        allKeypads.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allKeypads.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allKeypads.Add(this);
        base.AddToLists();
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Each key is tested with a separate if, and base.UpdateAttrib runs afterwards for every
        // key. The stored attribute value therefore changes even when boundObject is null and
        // nothing visual is updated.
        if (_key == XmlAttrib.password1Key.key)
        {
            if (boundObject != null)
            {
                boundObject.GetComponent<Keypad>().pin1 = _value;
            }
        }

        if(_key == XmlAttrib.backgroundColourKey.key)
        {
            if(boundObject != null)
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                // The background colour is also written to child 1, the container of the buttons,
                // so the panel behind the buttons matches the outer background.
                boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
        }

        if(_key == XmlAttrib.keypadButtonColour.key)
        {
            if(boundObject != null)
            {
                // Every direct child of child 1 is treated as a button and must carry an Image.
                // This one colour covers all of them, while the constructor only sampled the
                // first.
                foreach (Transform child in boundObject.transform.GetChild(1))
                {
                    child.gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                }
            }
        }

        if(_key == XmlAttrib.textColourKey.key)
        {
            if (boundObject != null)
            {
                ApplyColourToAllText(boundObject, WidgetHelper.StringToColour(_value));
            }
        }

        base.UpdateAttrib(_key, _value, updateNode);
    }

    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
        if (_key == XmlAttrib.password1Key.key)
        {
            // Only INT, STRING and FLOAT variables are accepted, and their text value becomes the
            // PIN. Any other type returns early, which skips base.SmartUpdateAttrib, so the base
            // never sees the rejected value.
            switch (_varDesc.GetVarType())
            {
                case AlrotecUnity.SharedVarType.INT:
                case AlrotecUnity.SharedVarType.STRING:
                case AlrotecUnity.SharedVarType.FLOAT:
                    if (boundObject != null)
                    {
                        boundObject.GetComponent<Keypad>().pin1 = _varDesc.GetValue();
                    }
                    break;
                default:
                    return;
            }
        }
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    public void OnCliked()
    {
        // Both checks use Unity's object truth test, so a destroyed boundObject, or one without
        // AlrotecConnector, makes the click do nothing.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // A null _parent places the copy under this widget's own parent. The shared-variable
        // dictionary is indexed for every non-name attribute, and a Dictionary indexer throws on a
        // missing key, so it must hold an entry for each of them.
        Dictionary<string, string> dict = GetSharedVarToDictionary();
        if (dict is null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }
        WidgetKeypad newWidget = null;
        if (_parent == null)
        {
            newWidget = new WidgetKeypad(this.parent, this.boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            newWidget = new WidgetKeypad(_parent, this.boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        foreach (XmlAttrib attrib in this.attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // The name is never copied. The clone gets a fresh unique name derived from the
                // source GameObject's name, and only _keepName below overwrites it with the
                // original.
                newWidget.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(this.boundObject.name));
            }
            else
            {
                newWidget.UpdateAttrib(attrib.name.key, attrib.value);
                newWidget.SetSharedVar(attrib.name.key, dict[attrib.name.key]);
            }
        }
        if (_keepName)
        {
            newWidget.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // base.Copy runs only after all attributes have been replayed onto the clone.
        base.Copy(newWidget);
        return newWidget;
    }
}
