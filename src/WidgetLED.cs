/*
 * Wraps an LED prefab as an editable widget whose runtime behaviour lives in an AlrotecLED
 * component cached at construction. The constructor records layout and sprite as XML attributes,
 * and, when that component exists, colour slots plus state and flashing settings. Text colour and
 * size are added only when the prefab has a Text (TMP) child. UpdateAttrib takes string values
 * from the editor or XML, while SmartUpdateAttrib takes typed shared variables and filters them by
 * type. Both forward accepted values to AlrotecLED or the TextMeshPro child before the Widget base
 * records them, and Copy clones through the same attribute path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WidgetLED : Widget
{
    private static List<WidgetLED> allLEDs = new List<WidgetLED>();
    /// <summary>
    /// Null when the prefab lacks AlrotecLED. In that case the LED-specific attributes are never
    /// created, and UpdateAttrib and SmartUpdateAttrib ignore every LED and text key, since the
    /// text branches also sit inside the ledRTScript check.
    /// </summary>
    private AlrotecLED ledRTScript;
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_LED;

    public WidgetLED(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.ledNodeName, _parent, _prefabName)
    {
        allLEDs.Add(this);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true, "");
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true, "");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false, "");
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, "" + false, true, "");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "" + 0, true, "");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "" + 0, true, "");
        // Width and height start from the prefab's RectTransform, and the sprite attribute from
        // the current Image sprite's name. The prefab therefore needs an Image with a sprite
        // assigned.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString(), true, "");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.GetComponent<RectTransform>().rect.height.ToString(), true, "");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "", true, "");
        AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.spriteImageKey, boundObject.GetComponent<Image>().sprite.name, true, "");

        if (boundObject != null)
        {
            ledRTScript = boundObject.GetComponent<AlrotecLED>();
        }
        if (ledRTScript != null)
        {
            // Colour attributes are added only when at least three colours are defined. Slots 0 to
            // 2 copy colours[0] to colours[2], while slots 3 and 4 both start from colours[0].
            // With fewer than three colours no colour attribute exists, but the flash and state
            // attributes below are still added.
            if (ledRTScript.colours.Count >= 3)
            {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.colour0Key, WidgetHelper.ColourToString(ledRTScript.colours[0]), true, "");
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.colour1Key, WidgetHelper.ColourToString(ledRTScript.colours[1]), true, "");
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.colour2Key, WidgetHelper.ColourToString(ledRTScript.colours[2]), true, "");
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.colour3Key, WidgetHelper.ColourToString(ledRTScript.colours[0]), true, "");
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.colour4Key, WidgetHelper.ColourToString(ledRTScript.colours[0]), true, "");
            }
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.flashTimeKey, "0", true, "");
            // State starts from the component's current LEDState. Flashing defaults to a time of
            // 0, the sequence string 0;1 and animation on.
            AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.stateKey, ledRTScript.LEDState.ToString(), true, "");
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.flashSequenceKey, "0;1", true, "");
            AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.flashAnimateKey, "True", true, "");
        }
        else
        {
            Debug.LogError("WidgetLED() -> Unknown LED Type");
        }

        // Find checks for a direct child named Text (TMP), but the values come from
        // GetComponentInChildren, the first TextMeshProUGUI under the LED. UpdateAttrib and
        // SmartUpdateAttrib write to that same component.
        if (boundObject.transform.Find("Text (TMP)"))
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.GetComponentInChildren<TextMeshProUGUI>().color), true, "");
            AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.textSizeKey, boundObject.transform.GetComponentInChildren<TextMeshProUGUI>().fontSize.ToString(), true, "");
        }
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.keepParentSizeKey, "" + false, true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.anchorKey, "0;none;top-left;top-right;bottom-right;bottom-left", true, "");
    }

    public override void Destroy()
    {
        allLEDs.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allLEDs.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allLEDs.Add(this);
        base.AddToLists();
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (_key == XmlAttrib.spriteImageKey.key)
        {
            // In external mode the image is also requested from the communicator, with this widget
            // as the target; the local lookup below still runs straight away.
            if (PanelManager.isExternal)
            {
                PanelManager.communicator.GetImages(_value, this);
            }

            // An empty value leaves the current sprite in place. If the sprite is null afterwards,
            // from a failed lookup or because none was ever set, a fallback texture is loaded from
            // Resources. It is wrapped as a sprite covering the whole texture, with its pivot at
            // the bottom-left and one pixel per unit.
            if (_value != "")
            {
                boundObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_value);
            }
            if (boundObject.GetComponent<Image>().sprite == null)
            {
                Texture2D tex = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                Sprite mySprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0), 1f);
                boundObject.GetComponent<Image>().sprite = mySprite;
            }
        }

        if (ledRTScript != null)
        {
            if (_key == XmlAttrib.stateKey.key)
            {
                // The value is rewritten as the integer StringToInt returned, so base.UpdateAttrib
                // stores the form the LED actually uses rather than the raw text.
                int state = WidgetHelper.StringToInt(_value);
                _value = state.ToString();
                ledRTScript.SetState(state);
            }
            else if (_key == XmlAttrib.flashTimeKey.key)
            {
                ledRTScript.SetFlashTime(WidgetHelper.StringToFloat(_value));
            }
            else if (_key == XmlAttrib.flashSequenceKey.key)
            {
                ledRTScript.SetFlashSequence(_value);
            }
            else if (_key == XmlAttrib.flashAnimateKey.key)
            {
                ledRTScript.SetFlashAnimate(WidgetHelper.StringToBool(_value));
            }
            else if (_key == XmlAttrib.colour0Key.key)
            {
                // Colour keys 0 to 4 map directly to the slot index passed to SetColour.
                Color32 newColour = WidgetHelper.StringToColour(_value);
                ledRTScript.SetColour(0, newColour);
            }
            else if (_key == XmlAttrib.colour1Key.key)
            {
                Color32 newColour = WidgetHelper.StringToColour(_value);
                ledRTScript.SetColour(1, newColour);
            }
            else if (_key == XmlAttrib.colour2Key.key)
            {
                Color32 newColour = WidgetHelper.StringToColour(_value);
                ledRTScript.SetColour(2, newColour);
            }
            else if (_key == XmlAttrib.colour3Key.key)
            {
                Color32 newColour = WidgetHelper.StringToColour(_value);
                ledRTScript.SetColour(3, newColour);
            }
            else if (_key == XmlAttrib.colour4Key.key)
            {
                Color32 newColour = WidgetHelper.StringToColour(_value);
                ledRTScript.SetColour(4, newColour);
            }
            else if(_key == XmlAttrib.textColourKey.key)
            {
                boundObject.GetComponentInChildren<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                
            }
            else if (_key == XmlAttrib.textSizeKey.key)
            {
                boundObject.GetComponentInChildren<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value);
            }
        }
        // Called for every key, including those handled above and those ignored for lack of an LED
        // component, with _value possibly rewritten by the state branch.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
        // Unlike UpdateAttrib, there is no communicator request here and no fallback image when
        // the looked-up sprite is null.
        if (_key == XmlAttrib.spriteImageKey.key)
        {
            if(_varDesc.GetValue() != "")
            {
                boundObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_varDesc.GetValue());
            }
        }

        if (ledRTScript != null)
        {
            if (_key == XmlAttrib.stateKey.key)
            {
                // Each typed branch accepts only the listed variable types; any other type returns
                // at once and skips base.SmartUpdateAttrib for that update. For state, INT and
                // STRING are both parsed with StringToInt.
                switch (_varDesc.GetVarType())
                {
                    case AlrotecUnity.SharedVarType.INT:
                    case AlrotecUnity.SharedVarType.STRING:
                        ledRTScript.SetState(WidgetHelper.StringToInt(_varDesc.GetValue()));
                        break;
                    default:
                        return;
                }
            }
            else if (_key == XmlAttrib.flashTimeKey.key)
            {
                switch (_varDesc.GetVarType())
                {
                    case AlrotecUnity.SharedVarType.INT:
                        // An INT variable goes through StringToInt, and a STRING or FLOAT through
                        // StringToFloat; either result reaches SetFlashTime.
                        ledRTScript.SetFlashTime(WidgetHelper.StringToInt(_varDesc.GetValue()));
                        break;
                    case AlrotecUnity.SharedVarType.STRING:
                    case AlrotecUnity.SharedVarType.FLOAT:
                        ledRTScript.SetFlashTime(WidgetHelper.StringToFloat(_varDesc.GetValue()));
                        break;
                    default:
                        return;
                }
            }
            else if (_key == XmlAttrib.flashSequenceKey.key)
            {
                switch (_varDesc.GetVarType())
                {
                    // The sequence is accepted only as a STRING and is passed through unparsed.
                    case AlrotecUnity.SharedVarType.STRING:
                        ledRTScript.SetFlashSequence(_varDesc.GetValue());
                        break;
                    default:
                        return;
                }
            }
            else if (_key == XmlAttrib.flashAnimateKey.key)
            {
                switch (_varDesc.GetVarType())
                {
                    case AlrotecUnity.SharedVarType.INT:
                    case AlrotecUnity.SharedVarType.STRING:
                        // INT and STRING variables are both read as text by StringToBool; FLOAT
                        // and other types are rejected.
                        ledRTScript.SetFlashAnimate(WidgetHelper.StringToBool(_varDesc.GetValue()));
                        break;
                    default:
                        return;
                }
            }
            else if (_key == XmlAttrib.colour0Key.key)
            {
                // Colour keys have no type filter: DecodeColour produces the Color32 from whatever
                // variable arrives. Keys 1 to 4 map to slots 1 to 4 the same way.
                Color32 newColour = DecodeColour(_varDesc);
                ledRTScript.SetColour(0, newColour);
            }
            else if (_key == XmlAttrib.colour1Key.key)
            {
                Color32 newColour = DecodeColour(_varDesc);
                ledRTScript.SetColour(1, newColour);
            }
            else if (_key == XmlAttrib.colour2Key.key)
            {
                Color32 newColour = DecodeColour(_varDesc);
                ledRTScript.SetColour(2, newColour);
            }
            else if (_key == XmlAttrib.colour3Key.key)
            {
                Color32 newColour = DecodeColour(_varDesc);
                ledRTScript.SetColour(3, newColour);
            }
            else if (_key == XmlAttrib.colour4Key.key)
            {
                Color32 newColour = DecodeColour(_varDesc);
                ledRTScript.SetColour(4, newColour);
            }
            else if (_key == XmlAttrib.textColourKey.key)
            {
                boundObject.GetComponentInChildren<TextMeshProUGUI>().color = DecodeColour(_varDesc);

            }
            else if (_key == XmlAttrib.textSizeKey.key)
            {
                // Text size follows the flash-time rule: INT through StringToInt, and STRING or
                // FLOAT through StringToFloat.
                switch (_varDesc.GetVarType())
                {
                    case AlrotecUnity.SharedVarType.INT:
                        boundObject.GetComponentInChildren<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                        break;
                    case AlrotecUnity.SharedVarType.STRING:
                    case AlrotecUnity.SharedVarType.FLOAT:
                        boundObject.GetComponentInChildren<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                        break;
                    default:
                        return;
                }
            }
        }
        // Reached for keys not handled above and for values that passed the type filters, so the
        // base only sees accepted updates.
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    public void OnCliked()
    {
        // Forwards the click only when boundObject is alive and carries an AlrotecConnector;
        // otherwise nothing happens.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // Works like the keypad copy. A null _parent places the clone under this LED's parent.
        // Every attribute except the name is replayed through UpdateAttrib, which also drives the
        // clone's AlrotecLED, and through SetSharedVar. The dictionary needs an entry for each
        // such key, since its indexer throws on a missing one.
        Dictionary<string, string> dict = GetSharedVarToDictionary();
        if (dict is null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }
        WidgetLED newWidget = null;
        if (_parent == null)
        {
            newWidget = new WidgetLED(this.parent, this.boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            newWidget = new WidgetLED(_parent, this.boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        foreach (XmlAttrib attrib in this.attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // The clone's name is freshly generated from the source GameObject's name, unless
                // _keepName later forces the original.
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

        // base.Copy runs only after every attribute has been applied to the clone.
        base.Copy(newWidget);
        return newWidget;
    }

}
