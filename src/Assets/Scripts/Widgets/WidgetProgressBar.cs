/*
 * Wraps a scene object that carries either a ModernUIPack ProgressBar or a Speedometer component
 * as an XML-backed widget, and keeps the two in step. The constructor registers the widget's
 * attributes, taking defaults from the prefab's child hierarchy. UpdateAttrib then applies plain
 * string values to the scene object, and SmartUpdateAttrib applies values from shared variables
 * according to their SharedVarType. Copy builds a fresh instance and replays every attribute onto
 * it. A static list tracks live instances; the constructor and AddToLists add to it, while Destroy
 * and Remove take entries out.
 */
using Klak.Ndi;
using static AlrotecUnity;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static ReferenceComponent;

public class WidgetProgressBar : Widget
{
    /// <summary>
    /// Holds every live progress bar. List.Remove drops only one occurrence, so each Add here, from
    /// the constructor or AddToLists, needs its own matching Destroy or Remove, or a stale entry
    /// stays behind.
    /// </summary>
    private static List<WidgetProgressBar> allProgressbars = new List<WidgetProgressBar>();
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_PROGRESS_BAR;
    /// <summary>
    /// Range used by updateProgressBar to map a value onto the fill. Field initialisers run before
    /// the constructor body, so the constructor's min and max attributes start as "0" and "100"
    /// from these defaults.
    /// </summary>
    public float minValue = 0;
    public float maxValue = 100;

    /// <summary>
    /// The base constructor must leave boundObject set, because every step below reads the prefab
    /// through it. Attributes are registered here with their defaults, and the branches choose
    /// values by which component and child layout the prefab has.
    /// </summary>
    public WidgetProgressBar(AlrotecXmlNode _parent, string _prefabName)
        : base(AlrotecXmlNode.progressBarNodeName, _parent, _prefabName)
    {
        allProgressbars.Add(this);

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString(), true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", true);

        // A ModernUIPack bar reports its real size from the first child's rect. A Speedometer gets
        // 300x300, the same size UpdateAttrib divides by, so its initial scale is 1. If the prefab
        // has neither component, no width or height attribute is added.
        if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
        {
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.transform.GetChild(0).GetComponent<RectTransform>().rect.width.ToString(), true);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.transform.GetChild(0).GetComponent<RectTransform>().rect.height.ToString(), true);
        }
        else if (boundObject.GetComponent<Speedometer>())
        {
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, "300", true);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, "300", true);
        }

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "", true);
        // The current value starts at "10". The min and max defaults come from the fields above.
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.currentValueKey, "10", true);
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.minValueKey, minValue.ToString(), true);
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.maxValueKey, maxValue.ToString(), true);

        // Transform.Find looks up a child named "Text". The text position attributes exist only
        // for prefabs that have one, and UpdateAttrib and SmartUpdateAttrib use the same lookup
        // before touching the position.
        if (boundObject.transform.Find("Text"))
        {
            AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.textXPositionKey, boundObject.transform.Find("Text").transform.localPosition.x.ToString(), true);
            AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.textYPositionKey, boundObject.transform.Find("Text").transform.localPosition.y.ToString(), true);
        }

        // Layout detection for colours. If the first child has an Image grandchild, the first
        // child is the background, its first child is the fill, and the second child holds the
        // text. Otherwise the second child is the background, the first child is the fill, and
        // "Min Label" gives the text colour. Speedometers take neither branch and get no colour
        // attributes. The colour branches of both update methods repeat the first child's
        // childCount test to pick the same children.
        if (boundObject.transform.GetChild(0) && boundObject.transform.GetChild(0).childCount > 0 && boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>() && !boundObject.GetComponent<Speedometer>())
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.loadingColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(1).gameObject.GetComponent<TMPro.TextMeshProUGUI>().color), true);
        }
        else if (!boundObject.GetComponent<Speedometer>())
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.loadingColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Min Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color), true);
        }

        // Every variant starts with a text size of 20, applied later through
        // SetTextSizeOfChildren.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, "20", true);
    }

    /// <summary>
    /// Unregisters from the static list before the base teardown runs.
    /// </summary>
    public override void Destroy()
    {
        allProgressbars.Remove(this);
        base.Destroy();
    }

    /// <summary>
    /// Unregisters from the static list as well, so a removed widget is no longer tracked even
    /// though it was not destroyed.
    /// </summary>
    public override void Remove()
    {
        allProgressbars.Remove(this);
        base.Remove();
    }

    /// <summary>
    /// Re-registers a widget that returns to the lists. If it is still in the static list, it now
    /// appears twice.
    /// </summary>
    public override void AddToLists()
    {
        allProgressbars.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Applies one attribute to the scene object, then always passes the key to base.UpdateAttrib
    /// with updateNode unchanged. The ifs form two separate chains: the first ends at the
    /// background colour branch, and the second starts at the loading colour branch. A key matches
    /// at most one branch in each chain, and keys that match neither are left to the base class.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Width and height only change the object here for Speedometers. For other variants these
        // keys reach only the base call.
        if (_key == XmlAttrib.widthKey.key)
        {
            if (boundObject.GetComponent<Speedometer>())
            {
                // The Content child's x scale is the width divided by 300, so 450 gives 1.5 and
                // 300 gives 1. The y scale is kept.
                boundObject.transform.Find("Content").GetComponent<RectTransform>().localScale = new Vector2(WidgetHelper.StringToFloat(_value) / 300, boundObject.transform.Find("Content").GetComponent<RectTransform>().localScale.y);

                Transform handles = boundObject.transform.Find("Handles");

                if (handles)
                {
                    // After rescaling, each ScalarControl under "Handles" repositions its handles
                    // so they follow the new Content size.
                    foreach (Transform child in handles)
                    {
                        if (child.GetComponent<ScalarControl>())
                        {
                            child.GetComponent<ScalarControl>().PositionHandles();
                        }
                    }
                }

                // The BoxCollider2D is resized to the root rect multiplied by the root's local
                // scale. For example, a 300x300 rect at scale 1 gives a 300x300 collider.
                Vector2 scale = new Vector2();
                scale.x = boundObject.GetComponent<RectTransform>().rect.width * boundObject.GetComponent<RectTransform>().transform.localScale.x;
                scale.y = boundObject.GetComponent<RectTransform>().rect.height * boundObject.GetComponent<RectTransform>().transform.localScale.y;
                boundObject.GetComponent<BoxCollider2D>().size = new Vector2(scale.x, scale.y);
            }
        }
        else if (_key == XmlAttrib.heightKey.key)
        {
            if (boundObject.GetComponent<Speedometer>())
            {
                // Same as width but on the y axis: a height of 150 gives a Content y scale of 0.5,
                // and the x scale is kept.
                boundObject.transform.Find("Content").GetComponent<RectTransform>().localScale = new Vector2(boundObject.transform.Find("Content").GetComponent<RectTransform>().localScale.x, WidgetHelper.StringToFloat(_value) / 300);

                Transform handles = boundObject.transform.Find("Handles");

                if (handles)
                {
                    foreach (Transform child in handles)
                    {
                        if (child.GetComponent<ScalarControl>())
                        {
                            child.GetComponent<ScalarControl>().PositionHandles();
                        }
                    }
                }

                // Here the collider size comes from the first child's rect and local scale, rather
                // than the root's as in the width branch.
                Vector2 scale = new Vector2();
                scale.x = boundObject.transform.GetChild(0).GetComponent<RectTransform>().rect.width * boundObject.transform.GetChild(0).GetComponent<RectTransform>().transform.localScale.x;
                scale.y = boundObject.transform.GetChild(0).GetComponent<RectTransform>().rect.height * boundObject.transform.GetChild(0).GetComponent<RectTransform>().transform.localScale.y;
                boundObject.GetComponent<BoxCollider2D>().size = new Vector2(scale.x, scale.y);
            }
        }
        else if (_key == XmlAttrib.minValueKey.key)
        {
            // The min and max fields change only for ModernUIPack bars. A Speedometer instead
            // receives the value as speedMin or speedMax, and CreateSpeedLabels then rebuilds its
            // labels for the new range.
            if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
            {
                minValue = WidgetHelper.StringToInt(_value);
            }

            if (boundObject.GetComponent<Speedometer>())
            {
                boundObject.GetComponent<Speedometer>().speedMin = WidgetHelper.StringToInt(_value);
                boundObject.GetComponent<Speedometer>().CreateSpeedLabels();
            }
        }
        else if (_key == XmlAttrib.maxValueKey.key)
        {
            if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
            {
                maxValue = WidgetHelper.StringToInt(_value);
            }

            if (boundObject.GetComponent<Speedometer>())
            {
                boundObject.GetComponent<Speedometer>().speedMax = WidgetHelper.StringToInt(_value);
                boundObject.GetComponent<Speedometer>().CreateSpeedLabels();
            }
        }
        else if (_key == XmlAttrib.currentValueKey.key)
        {
            // The value goes straight into currentPercent on a ModernUIPack bar, or into speed on
            // a Speedometer. The usePercent flag is left as it is, unlike in SmartUpdateAttrib.
            if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
            {
                boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().currentPercent = WidgetHelper.StringToInt(_value);
            }

            if (boundObject.GetComponent<Speedometer>())
            {
                boundObject.GetComponent<Speedometer>().speed = WidgetHelper.StringToInt(_value);
            }
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // Picks the background Image with the same childCount test the constructor used. If
            // the first child has children, it is the background; otherwise the second child is.
            if (boundObject.transform.GetChild(0).childCount > 0)
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else
            {
                boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
        }

        if (_key == XmlAttrib.loadingColourKey.key)
        {
            // The fill Image is the first child's first child in the nested layout, or the first
            // child itself in the flat layout.
            if (boundObject.transform.GetChild(0).childCount > 0)
            {
                boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // Prefabs with a "Text" child recolour that child only. Otherwise both the "Min Label"
            // and "Max Label" children get the colour.
            if (boundObject.transform.Find("Text"))
            {
                boundObject.transform.Find("Text").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }
            else if (boundObject.transform.Find("Min Label"))
            {
                boundObject.transform.Find("Min Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                boundObject.transform.Find("Max Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_value));
        }
        else if (_key == XmlAttrib.rotationKey.key)
        {
            // Rotates the whole widget about z. The "Text" child's world rotation is then reset to
            // zero, so the label stays upright while the bar turns.
            boundObject.transform.rotation = Quaternion.Euler(0, 0, WidgetHelper.StringToFloat(_value));

            if (boundObject.transform.Find("Text"))
            {
                boundObject.transform.Find("Text").gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);
            }
        }
        else if (_key == XmlAttrib.textXPositionKey.key)
        {
            if (boundObject.transform.Find("Text"))
            {
                // The float is cast to int, which truncates toward zero: 12.7 becomes 12 and -3.5
                // becomes -3. The y and z positions are kept.
                boundObject.transform.Find("Text").transform.localPosition = new Vector3((int)WidgetHelper.StringToFloat(_value), boundObject.transform.Find("Text").transform.localPosition.y, boundObject.transform.Find("Text").transform.localPosition.z);
            }
        }
        else if (_key == XmlAttrib.textYPositionKey.key)
        {
            if (boundObject.transform.Find("Text"))
            {
                // Same truncation on y, with x and z kept.
                boundObject.transform.Find("Text").transform.localPosition = new Vector3(boundObject.transform.Find("Text").transform.localPosition.x, (int)WidgetHelper.StringToFloat(_value), boundObject.transform.Find("Text").transform.localPosition.z);
            }
        }

        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Applies an attribute from a shared variable, converting its string value by SharedVarType.
    /// INT uses StringToInt, STRING and FLOAT use StringToFloat, TIME uses StringToSeconds and DATE
    /// uses StringToDay. Any other type logs a warning and returns at once, which also skips
    /// base.SmartUpdateAttrib. Keys with no branch here go straight to the base call.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        // Unlike UpdateAttrib, this sets minValue for every variant. A Speedometer also receives
        // the value as speedMin and rebuilds its labels.
        if (_key == XmlAttrib.minValueKey.key)
        {
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    minValue = WidgetHelper.StringToInt(_varDesc.GetValue());
                    break;

                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    minValue = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    break;

                case SharedVarType.TIME:
                    minValue = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    break;

                case SharedVarType.DATE:
                    minValue = WidgetHelper.StringToDay(_varDesc.GetValue());
                    break;
                default:
                    UnityEngine.Debug.LogWarning("WidgetProgressBar::SmartUpdateAttrib()-> un-supported shared var type for key = " + _key);
                    return;
            }

            if (boundObject.GetComponent<Speedometer>())
            {
                boundObject.GetComponent<Speedometer>().speedMin = minValue;
                boundObject.GetComponent<Speedometer>().CreateSpeedLabels();
            }
        }
        else if (_key == XmlAttrib.maxValueKey.key)
        {
            // Mirrors the min branch: maxValue is always set, and a Speedometer also gets speedMax
            // and fresh labels.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    maxValue = WidgetHelper.StringToInt(_varDesc.GetValue());
                    break;

                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    maxValue = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    break;

                case SharedVarType.TIME:
                    maxValue = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    break;

                case SharedVarType.DATE:
                    maxValue = WidgetHelper.StringToDay(_varDesc.GetValue());
                    break;
                default:
                    UnityEngine.Debug.LogWarning("WidgetProgressBar::SmartUpdateAttrib()-> un-supported shared var type for key = " + _key);
                    return;
            }

            if (boundObject.GetComponent<Speedometer>())
            {
                boundObject.GetComponent<Speedometer>().speedMax = maxValue;
                boundObject.GetComponent<Speedometer>().CreateSpeedLabels();
            }
        }
        else if (_key == XmlAttrib.currentValueKey.key)
        {
            // INT, STRING and FLOAT values put a ModernUIPack bar into percent mode. TIME and DATE
            // values turn percent mode off before writing the converted number into
            // currentPercent. A Speedometer takes the same number as its speed.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
                    {
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().usePercent = true;
                        // Integer values have 0.5 added before they are stored, so 42 becomes
                        // 42.5. The same offset applies to a Speedometer's speed.
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().currentPercent = WidgetHelper.StringToInt(_varDesc.GetValue()) + 0.5f;
                    }
                    else if (boundObject.GetComponent<Speedometer>())
                    {
                        boundObject.GetComponent<Speedometer>().speed = WidgetHelper.StringToInt(_varDesc.GetValue()) + 0.5f;
                    }
                    break;

                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
                    {
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().usePercent = true;
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().currentPercent = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<Speedometer>())
                    {
                        boundObject.GetComponent<Speedometer>().speed = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    }
                    break;

                case SharedVarType.TIME:
                    if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
                    {
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().usePercent = false;
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().currentPercent = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<Speedometer>())
                    {
                        boundObject.GetComponent<Speedometer>().speed = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    }
                    break;

                case SharedVarType.DATE:
                    if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
                    {
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().usePercent = false;
                        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().currentPercent = WidgetHelper.StringToDay(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<Speedometer>())
                    {
                        boundObject.GetComponent<Speedometer>().speed = WidgetHelper.StringToDay(_varDesc.GetValue());
                    }
                    break;
                default:
                    UnityEngine.Debug.LogWarning("WidgetProgressBar::SmartUpdateAttrib()-> un-supported shared var type for key = " + _key);
                    return;
            }

            // Runs only after a supported type was handled, since the default case returns first.
            // It makes the ModernUIPack bar redraw with the new value. Speedometers get no refresh
            // call here.
            if (boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>())
            {
                boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().UpdateUI();
            }
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // Uses the same background and fill child choice as UpdateAttrib, with the colour
            // taken from DecodeColour instead of a parsed string.
            if (boundObject.transform.GetChild(0).childCount > 0)
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
            }
            else
            {
                boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
            }
        }

        if (_key == XmlAttrib.loadingColourKey.key)
        {
            if (boundObject.transform.GetChild(0).childCount > 0)
            {
                boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
            }
            else
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
            }
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            if (boundObject.transform.Find("Text"))
            {
                boundObject.transform.Find("Text").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = DecodeColour(_varDesc);
            }
            else if (boundObject.transform.Find("Min Label"))
            {
                // Decodes the colour once and applies the same value to both range labels.
                Color32 textColour = DecodeColour(_varDesc);
                boundObject.transform.Find("Min Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = textColour;
                boundObject.transform.Find("Max Label").gameObject.GetComponent<TMPro.TextMeshProUGUI>().color = textColour;
            }
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            // INT values are parsed as integers and then passed to SetTextSizeOfChildren as whole
            // numbers. STRING and FLOAT values keep their fractions.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToInt(_varDesc.GetValue()));
                    break;

                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;
                default:
                    UnityEngine.Debug.LogWarning("WidgetProgressBar::SmartUpdateAttrib()-> un-supported shared var type for key = " + _key);
                    return;
            }
        }
        else if (_key == XmlAttrib.textXPositionKey.key)
        {
            // Unlike UpdateAttrib, float positions are not truncated here: 12.7 stays 12.7.
            // Without a "Text" child, a supported type does nothing and only the base call runs.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    if (boundObject.transform.Find("Text"))
                    {
                        boundObject.transform.Find("Text").transform.localPosition = new Vector3(WidgetHelper.StringToInt(_varDesc.GetValue()), boundObject.transform.Find("Text").transform.localPosition.y, boundObject.transform.Find("Text").transform.localPosition.z);
                    }
                    break;

                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    if (boundObject.transform.Find("Text"))
                    {
                        boundObject.transform.Find("Text").transform.localPosition = new Vector3(WidgetHelper.StringToFloat(_varDesc.GetValue()), boundObject.transform.Find("Text").transform.localPosition.y, boundObject.transform.Find("Text").transform.localPosition.z);
                    }
                    break;
                default:
                    UnityEngine.Debug.LogWarning("WidgetProgressBar::SmartUpdateAttrib()-> un-supported shared var type for key = " + _key);
                    return;
            }
        }
        else if (_key == XmlAttrib.textYPositionKey.key)
        {
            // Same handling as the x position, applied to y, with x and z kept.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    if (boundObject.transform.Find("Text"))
                    {
                        boundObject.transform.Find("Text").transform.localPosition = new Vector3(boundObject.transform.Find("Text").transform.localPosition.x, WidgetHelper.StringToInt(_varDesc.GetValue()), boundObject.transform.Find("Text").transform.localPosition.z);
                    }
                    break;

                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    if (boundObject.transform.Find("Text"))
                    {
                        boundObject.transform.Find("Text").transform.localPosition = new Vector3(boundObject.transform.Find("Text").transform.localPosition.x, WidgetHelper.StringToFloat(_varDesc.GetValue()), boundObject.transform.Find("Text").transform.localPosition.z);
                    }
                    break;
                default:
                    UnityEngine.Debug.LogWarning("WidgetProgressBar::SmartUpdateAttrib()-> un-supported shared var type for key = " + _key);
                    return;
            }
        }

        base.SmartUpdateAttrib(_key, _varDesc);
    }

    /// <summary>
    /// Forwards a click to the bound object's AlrotecConnector. If the object or the component is
    /// missing, nothing happens.
    /// </summary>
    public void OnCliked()
    {
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    /// <summary>
    /// Builds a new progress bar from the same prefab and copies this widget's attribute values and
    /// shared variable bindings onto it. A missing shared variable dictionary only logs a warning,
    /// and execution continues.
    /// </summary>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        Dictionary<string, string> sharedVarDict = GetSharedVarToDictionary();

        if (sharedVarDict == null)
        {
            UnityEngine.Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }

        WidgetProgressBar newWidgetProgressBar = null;

        // A null parent places the copy under this widget's own parent, making it a sibling. The
        // prefab name is read from the bound object's ReferenceComponent.
        if (_parent == null)
        {
            newWidgetProgressBar = new WidgetProgressBar(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            newWidgetProgressBar = new WidgetProgressBar(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        // The new bound object is passed to the communicator with the current live flag before any
        // attribute is replayed onto it.
        PanelManager.communicator.AlterWidgetComponents(newWidgetProgressBar.boundObject, AlrotecCommunicator.isLive);

        // Replays attributes in list order over the defaults the constructor just set. The name
        // gets a fresh unique name built from this object's name, so the copy does not clash with
        // the original. Every other key copies its value and then its shared variable entry.
        foreach (XmlAttrib attribute in attributes)
        {
            if (attribute.name.key == XmlAttrib.nameKey.key)
            {
                newWidgetProgressBar.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name), true);
            }
            else
            {
                newWidgetProgressBar.UpdateAttrib(attribute.name.key, attribute.value);
                newWidgetProgressBar.SetSharedVar(attribute.name.key, sharedVarDict[attribute.name.key]);
            }
        }

        // A kept name is forced after the loop, so it overrides the unique name generated above.
        if (_keepName)
        {
            newWidgetProgressBar.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // The base copy step runs last, once all attributes are in place, and the new widget is
        // returned.
        base.Copy(newWidgetProgressBar, false);

        return newWidgetProgressBar;
    }

    /// <summary>
    /// Sets the ModernUIPack fill directly from the range. With min 0 and max 100, a value of 25
    /// gives 0.25. With min 20 and max 40, a value of 30 gives 0.5. A value outside the range gives
    /// a ratio outside 0..1, which Image.fillAmount clamps.
    /// </summary>
    public void updateProgressBar(int _value)
    {
        boundObject.GetComponent<Michsky.UI.ModernUIPack.ProgressBar>().loadingBar.fillAmount = (_value - minValue) / (maxValue - minValue);
    }
}
