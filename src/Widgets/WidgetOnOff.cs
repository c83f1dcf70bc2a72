/*
 * Wraps an on/off widget whose bound prefab is one of two kinds: a toggle carrying
 * UIManagerToggle, with "Label Off" and "Label On" children, or a SwitchManager switch. The widget
 * mirrors the prefab's editable settings as XML attributes. The constructor seeds those attributes
 * from the prefab's current values, and the prefab kind decides which state and colour attributes
 * exist. UpdateAttrib applies a string value to the scene objects and then hands it to the base
 * class. SmartUpdateAttrib does the same for a shared variable. Copy builds a fresh instance and
 * replays every attribute and shared-var binding onto it, while a static list tracks live
 * instances.
 */
using Michsky.UI.ModernUIPack;
using static AlrotecUnity;
using TMPro;

using Color32 = UnityEngine.Color32;
using Color = UnityEngine.Color;
using RectTransform = UnityEngine.RectTransform;
using ColorBlock = UnityEngine.UI.ColorBlock;
using Toggle = UnityEngine.UI.Toggle;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using GameObject = UnityEngine.GameObject;
using Mathf = UnityEngine.Mathf;

public class WidgetOnOff : Widget
{
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_ONOFF;
    /// <summary>
    /// Static registry of on/off widgets: entries are added by the constructor and AddToLists and
    /// removed by Destroy and Remove.
    /// </summary>
    private static System.Collections.Generic.List<WidgetOnOff> allOnOff = new System.Collections.Generic.List<WidgetOnOff>();

    /// <summary>
    /// Relies on boundObject already being set by the base constructor, because the defaults below
    /// are read from it.
    /// </summary>
    public WidgetOnOff(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.onOffNodeName, _parent, _prefabName)
    {
        allOnOff.Add(this);

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString(), true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", true);

        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", true);
        // Defaults to the prefab's current rect width, so a first diameter update with this same
        // value gives a size ratio of 1 in UpdateAttrib.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.diameterKey, boundObject.GetComponent<RectTransform>().rect.width.ToString(), true);

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "", true);
        
        // The prefab kind decides which attributes exist; a prefab with neither component gets no
        // state or colour attributes at all.
        if (boundObject.GetComponent<UIManagerToggle>() != null)
        {
            AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.stateKey, boundObject.GetComponent<Toggle>().isOn.ToString(), true);
            // Text size and x position are read from "Label Off" only, and both labels are later
            // written with the same values.
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.transform.Find("Label Off").gameObject.GetComponent<TextMeshProUGUI>().fontSize.ToString(), true);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textXPositionKey, boundObject.transform.Find("Label Off").transform.localPosition.x.ToString(), true);    
            // Off and on colours come from children 1 and 2, the same indices UpdateAttrib
            // recolours, so the prefab's child order must match.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(1).gameObject.GetComponent<TextMeshProUGUI>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(2).gameObject.GetComponent<TextMeshProUGUI>().color), true);
        }
        else if (boundObject.GetComponent<SwitchManager>() != null)
        {
            AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.stateKey, boundObject.GetComponent<SwitchManager>().isOn.ToString(), true);
            // The switch background is the Button's normal colour, and its handle colour is the
            // image on the first child of child 3.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<UnityEngine.UI.Button>().colors.normalColor), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(3).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color), true);
        }
    }

    public override void Destroy()
    {
        // Leaves the static registry before the base teardown runs.
        allOnOff.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allOnOff.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        // Re-registers the widget; this is the counterpart of Remove, which takes it out of the
        // list.
        allOnOff.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Each key branch touches the scene only when the matching component exists, and then falls
    /// through to base.UpdateAttrib with the same arguments. The only exception is an empty state
    /// value, which returns early.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (_key == XmlAttrib.diameterKey.key)
        {
            // The ratio is the current width over the requested diameter. For example, width 100
            // and value "50" give 2, so a widget scale of 1 becomes a check scale of 0.5 and a
            // label offsetMin.x of 20 becomes 10. The rect width itself is not changed here.
            float sizeRatio = boundObject.GetComponent<RectTransform>().rect.width / WidgetHelper.StringToFloat(_value);
            
            if (boundObject.GetComponent<Toggle>() != null)
            {
                boundObject.transform.Find("Check").gameObject.GetComponent<RectTransform>().localScale = new UnityEngine.Vector2(boundObject.GetComponent<RectTransform>().localScale.x / sizeRatio, boundObject.GetComponent<RectTransform>().localScale.y / sizeRatio);

                // Only the x part of each label's offsetMin is scaled, and its y part is reset to
                // 0.
                boundObject.transform.Find("Label Off").gameObject.GetComponent<RectTransform>().offsetMin = new UnityEngine.Vector2(boundObject.transform.Find("Label Off").gameObject.GetComponent<RectTransform>().offsetMin.x / sizeRatio, 0);
                boundObject.transform.Find("Label On").gameObject.GetComponent<RectTransform>().offsetMin = new UnityEngine.Vector2(boundObject.transform.Find("Label On").gameObject.GetComponent<RectTransform>().offsetMin.x / sizeRatio, 0);
            }
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_value));
        }
        else if (_key == XmlAttrib.offColourKey.key)
        {
            // Off colour applies only to the toggle kind: it tints the off label (child 1) and the
            // background image (child 0).
            if (boundObject.GetComponent<UIManagerToggle>() != null)
            {
                boundObject.transform.GetChild(1).gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);

                boundObject.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
            }
        }
        else if (_key == XmlAttrib.onColourKey.key)
        {
            // On colour tints the on label (child 2), the child 0 image and that image's first
            // child. Because off and on both write child 0, whichever is applied last wins.
            if (boundObject.GetComponent<UIManagerToggle>() != null)
            {
                boundObject.transform.GetChild(2).gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);

                boundObject.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
                boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
            }
        }
        else if (_key == XmlAttrib.handleColourKey.key)
        {
            // There is no component check here, so child 3 and its first child must exist on the
            // prefab.
            boundObject.transform.GetChild(3).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            if (boundObject.GetComponent<SwitchManager>() != null)
            {
                // ColorBlock is a struct, so it is copied, edited and assigned back; editing the
                // copy alone would change nothing.
                ColorBlock c = boundObject.GetComponent<UnityEngine.UI.Button>().colors;
                c.normalColor = WidgetHelper.StringToColour(_value);
                boundObject.GetComponent<UnityEngine.UI.Button>().colors = c;
            }
        }
        else if (_key == XmlAttrib.stateKey.key)
        {
            // An empty state returns before base.UpdateAttrib, so the stored attribute keeps its
            // previous value.
            if (_value == "") return;

            if (boundObject.GetComponent<SwitchManager>() != null)
            {
                boundObject.GetComponent<SwitchManager>().AnimateSwitch(WidgetHelper.StringToBool(_value));
            }

            if (boundObject.GetComponent<UIManagerToggle>() != null)
            {
                // The callback component is flagged before isOn changes, since assigning
                // Toggle.isOn raises the toggle's onValueChanged event.
                boundObject.GetComponent<OnOffCallBack>().inUse = true;

                boundObject.GetComponent<Toggle>().isOn = WidgetHelper.StringToBool(_value);

                // The inner check image takes the stored on or off colour via GetAttrib, so those
                // colour attributes must already hold parseable values.
                if (WidgetHelper.StringToBool(_value))
                {
                    boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.onColourKey.key));
                }
                else
                {
                    boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.offColourKey.key));
                }
            }
        }
        else if (_key == XmlAttrib.textXPositionKey.key)
        {
            if (boundObject.GetComponent<Toggle>() != null)
            {
                // The x value is floored to whole units: "12.7" becomes 12 and "-3.2" becomes -4.
                // The y and z of each label are kept.
                boundObject.transform.Find("Label Off").transform.localPosition = new UnityEngine.Vector3(
                    Mathf.Floor(WidgetHelper.StringToFloat(_value)),
                    boundObject.transform.Find("Label Off").transform.localPosition.y,
                    boundObject.transform.Find("Label Off").transform.localPosition.z);

                boundObject.transform.Find("Label On").transform.localPosition = new UnityEngine.Vector3(
                    Mathf.Floor(WidgetHelper.StringToFloat(_value)),
                    boundObject.transform.Find("Label On").transform.localPosition.y,
                    boundObject.transform.Find("Label On").transform.localPosition.z);
            }
        }
        else if (_key == XmlAttrib.textYPositionKey.key)
        {
            if (boundObject.GetComponent<Toggle>() != null)
            {
                // The y value is floored the same way, keeping each label's own x and z.
                boundObject.transform.Find("Label Off").transform.localPosition = new UnityEngine.Vector3(
                    boundObject.transform.Find("Label Off").transform.localPosition.x,
                    Mathf.Floor(WidgetHelper.StringToFloat(_value)),
                    boundObject.transform.Find("Label Off").transform.localPosition.z);

                boundObject.transform.Find("Label On").transform.localPosition = new UnityEngine.Vector3(
                    boundObject.transform.Find("Label On").transform.localPosition.x,
                    Mathf.Floor(WidgetHelper.StringToFloat(_value)),
                    boundObject.transform.Find("Label On").transform.localPosition.z);
            }
        }

        // Passes the same key and value on to the base class once the scene has been updated.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Mirrors UpdateAttrib but takes the value from a shared variable. Size, text and state keys
    /// accept only INT or FLOAT variables; any other type returns without reaching
    /// base.SmartUpdateAttrib.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        if (_key == XmlAttrib.diameterKey.key)
        {
            float sizeRatio = 1.0f;
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    // An INT value is divided as a float: width 100 and "40" give a ratio of 2.5.
                    sizeRatio = boundObject.GetComponent<RectTransform>().rect.width / WidgetHelper.StringToInt(_varDesc.GetValue());
                    break;
                case SharedVarType.FLOAT:
                    sizeRatio = boundObject.GetComponent<RectTransform>().rect.width / WidgetHelper.StringToFloat(_varDesc.GetValue());
                    break;
                default:
                    return;
            }
            
            if (boundObject.GetComponent<Toggle>() != null)
            {
                boundObject.transform.Find("Check").gameObject.GetComponent<RectTransform>().localScale = new UnityEngine.Vector2(boundObject.GetComponent<RectTransform>().localScale.x / sizeRatio, boundObject.GetComponent<RectTransform>().localScale.y / sizeRatio);

                boundObject.transform.Find("Label Off").gameObject.GetComponent<RectTransform>().offsetMin = new UnityEngine.Vector2(boundObject.transform.Find("Label Off").gameObject.GetComponent<RectTransform>().offsetMin.x / sizeRatio, 0);
                boundObject.transform.Find("Label On").gameObject.GetComponent<RectTransform>().offsetMin = new UnityEngine.Vector2(boundObject.transform.Find("Label On").gameObject.GetComponent<RectTransform>().offsetMin.x / sizeRatio, 0);
            }
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToInt(_varDesc.GetValue()));
                    break;
                case SharedVarType.FLOAT:
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;
                default:
                    return;
            }
        }
        else if (_key == XmlAttrib.offColourKey.key)
        {
            // The colour is decoded from the shared variable before the component check, so it is
            // computed even when the toggle kind is absent.
            Color32 colour = DecodeColour(_varDesc);
            
            if (boundObject.GetComponent<UIManagerToggle>() != null)
            {
                boundObject.transform.GetChild(1).gameObject.GetComponent<TextMeshProUGUI>().color = colour;

                boundObject.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = colour;
            }
        }
        else if (_key == XmlAttrib.onColourKey.key)
        {
            Color32 colour = DecodeColour(_varDesc);
            
            if (boundObject.GetComponent<UIManagerToggle>() != null)
            {
                boundObject.transform.GetChild(2).gameObject.GetComponent<TextMeshProUGUI>().color = colour;

                boundObject.transform.GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = colour;
                boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = colour;
            }
        }
        else if (_key == XmlAttrib.handleColourKey.key)
        {
            boundObject.transform.GetChild(3).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = DecodeColour(_varDesc);
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            if (boundObject.GetComponent<SwitchManager>() != null)
            {
                ColorBlock c = boundObject.GetComponent<UnityEngine.UI.Button>().colors;
                c.normalColor = DecodeColour(_varDesc);
                boundObject.GetComponent<UnityEngine.UI.Button>().colors = c;
            }
        }
        else if (_key == XmlAttrib.stateKey.key)
        {
            // State changes are taken only from numeric variables; unlike UpdateAttrib, no inUse
            // flag is set before isOn changes.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                case SharedVarType.FLOAT:
                    // An empty numeric value exits without reaching the base class.
                    if (_varDesc.GetValue() == "") return;

                    if (boundObject.GetComponent<SwitchManager>() != null)
                    {
                        boundObject.GetComponent<SwitchManager>().AnimateSwitch(WidgetHelper.StringToBool(_varDesc.GetValue()));
                    }

                    if (boundObject.GetComponent<UIManagerToggle>() != null)
                    {
                        boundObject.GetComponent<Toggle>().isOn = WidgetHelper.StringToBool(_varDesc.GetValue());

                        if (WidgetHelper.StringToBool(_varDesc.GetValue()))
                        {
                            boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.onColourKey.key));
                        }
                        else
                        {
                            boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.offColourKey.key));
                        }
                    }
                    break;
                default:
                    return;
            }
        }
        else if (_key == XmlAttrib.textXPositionKey.key)
        {
            Vector2 v = new Vector2(0.0f, 0.0f);
            if (boundObject.GetComponent<Toggle>() != null)
            {
                switch (_varDesc.GetVarType())
                {
                    case SharedVarType.INT:
                        // Unlike UpdateAttrib, the value is not floored. Both labels get the
                        // position built from Label Off's current y and z.
                        v = new Vector3(
                            WidgetHelper.StringToInt(_varDesc.GetValue()), 
                            boundObject.transform.Find("Label Off").transform.localPosition.y, 
                            boundObject.transform.Find("Label Off").transform.localPosition.z);
                        break;
                    case SharedVarType.FLOAT:
                        v = new Vector3(
                            WidgetHelper.StringToFloat(_varDesc.GetValue()), 
                            boundObject.transform.Find("Label Off").transform.localPosition.y, 
                            boundObject.transform.Find("Label Off").transform.localPosition.z);
                        break;
                    default:
                        return;
                }

                boundObject.transform.Find("Label Off").transform.localPosition = v;
                boundObject.transform.Find("Label On").transform.localPosition = v;
            }
        }
        else if (_key == XmlAttrib.textYPositionKey.key)
        {
            Vector2 v = new Vector2(0.0f, 0.0f);
            if (boundObject.GetComponent<Toggle>() != null)
            {
                switch (_varDesc.GetVarType())
                {
                    case SharedVarType.INT:
                        // Both labels get the position built from Label Off's current x and z.
                        v = new Vector3(
                            boundObject.transform.Find("Label Off").transform.localPosition.x, 
                            WidgetHelper.StringToInt(_varDesc.GetValue()),
                            boundObject.transform.Find("Label Off").transform.localPosition.z);
                        break;
                    case SharedVarType.FLOAT:
                        v = new Vector3(
                            boundObject.transform.Find("Label Off").transform.localPosition.x, 
                            WidgetHelper.StringToFloat(_varDesc.GetValue()),
                            boundObject.transform.Find("Label Off").transform.localPosition.z);
                        break;
                    default:
                        return;
                }

                boundObject.transform.Find("Label Off").transform.localPosition = v;
                boundObject.transform.Find("Label On").transform.localPosition = v;
            }
        }

        // Reached for every key except the early returns above.
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    public void OnCliked()
    {
        // Does nothing if the bound object is gone or carries no AlrotecConnector.
        if (boundObject != null && boundObject.GetComponent<AlrotecConnector>() != null)
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // Holds the shared-var bindings that are replayed onto the copy below.
        var sharedVarDict = GetSharedVarToDictionary(); // get the shared var dictionary
        if (sharedVarDict == null) 
        {
            // Only a warning is logged here; the copy goes ahead.
            UnityEngine.Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }

        WidgetOnOff copy = null;
        // With no explicit parent, the copy is placed under this widget's own parent.
        if (_parent == null) 
        {
            // The prefab name is read from the bound object's ReferenceComponent, so the copy is
            // built from the same prefab.
            copy = new WidgetOnOff(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        } 
        else 
        {
            copy = new WidgetOnOff(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        // alter the widgets components:
        PanelManager.communicator.AlterWidgetComponents(copy.boundObject, AlrotecCommunicator.isLive);

        // Update attribute:
        foreach (XmlAttrib attrib in attributes)
        {
            // The name is never copied verbatim: a fresh unique name derived from the source
            // object's name avoids a clash with the original.
            if (attrib.name.key == XmlAttrib.nameKey.key) 
            {
                copy.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name), true);
            }
            else
            {
                // Each other attribute is replayed through UpdateAttrib, so the copy's scene
                // objects match the source, and then its shared-var binding is copied over.
                copy.UpdateAttrib(attrib.name.key, attrib.value, true);
                copy.SetSharedVar(attrib.name.key, sharedVarDict[attrib.name.key]); // set the shared var dict
            }
        }
        // Force the name change for full copy
        if (_keepName) copy.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));

        base.Copy(copy, false);

        return copy;
    }
}
