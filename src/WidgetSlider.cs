/*
 * Builds and maintains an editor widget around one of three slider kinds found on a prefab's bound
 * object: a radial slider, a slider wrapped by a SliderManager, or a plain UI Slider. The
 * constructor reads the prefab's size, range, text styling and colours out of fixed child paths
 * and records them as typed attributes. UpdateAttrib pushes edited attribute text back onto the
 * same children, and SmartUpdateAttrib does the same from a shared variable whose own type picks
 * the parsing; both hand the key on to the base widget unless a branch returns early. Every
 * instance sits in a static list kept in step by the destroy, remove and re-add overrides, and
 * Copy rebuilds a new slider by replaying this one's attributes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.UI.Michsky.UI.ModernUIPack;
using Michsky.UI.ModernUIPack;
using static AlrotecXmlNode;


/// <summary>
/// Most branches below test for RadialSlider first, then SliderManager, then Slider, so a bound
/// object carrying more than one of these is handled as the first kind found. The minimum-value
/// paths for INT and FLOAT use a different order: manager, plain slider, then radial.
/// </summary>
public class WidgetSlider : Widget  {
    /// <summary>
    /// Static and shared by every slider: the constructor and AddToLists add to it, while Destroy
    /// and Remove take the instance out again.
    /// </summary>
    private static List<WidgetSlider> allSliders = new List<WidgetSlider>();
    
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_SLIDER;
    /// <summary>
    /// The base constructor runs first, so boundObject already exists here, and every default
    /// recorded below is read from that object as the prefab left it.
    /// </summary>
    public WidgetSlider(AlrotecXmlNode _parent, string _prefabName) : base(sliderNodeName, _parent, _prefabName)
    {
        // Joins the shared list as soon as it is built; Destroy and Remove are the paths that take
        // it out.
        allSliders.Add(this);

        // These common attributes are the same for every slider kind. The name comes from the
        // helper's unique-name generator rather than from the prefab.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        // Lock state and position start at fixed defaults instead of the prefab's own placement.
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString());
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0");
        // A radial slider is sized by one diameter taken from its rect width, and its handle size
        // is read from the Icon under Content/Slider Image/Indicator Pivot. The RadialSlider
        // component is also switched on here.
        if (boundObject.GetComponent<RadialSlider>()) {
            boundObject.GetComponent<RadialSlider>().enabled = true;
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.diameterKey, boundObject.GetComponent<RectTransform>().rect.width.ToString());
            string iconDiameter = boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").Find("Icon").gameObject.GetComponent<RectTransform>().rect.width.ToString();
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.handleDiameterKey, iconDiameter);
        } else {
            // Linear kinds record width and height separately instead of a diameter.
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.GetComponent<RectTransform>().rect.height.ToString());
        }
        // The tooltip starts empty for every kind.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "");

        // Range, text and colour attributes depend on the kind. When a gradient component is
        // present, the two ends of its gradient become the on and on2 colours; otherwise one Image
        // colour is recorded and no on2 attribute is created.
        if (boundObject.GetComponent<RadialSlider>()) {
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.currentValueKey, boundObject.GetComponent<RadialSlider>().currentValue.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.minValueKey, boundObject.GetComponent<RadialSlider>().minValue.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.maxValueKey, boundObject.GetComponent<RadialSlider>().maxValue.ToString());
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textSizeKey, boundObject.transform.Find("Content").Find("Slider Image").Find("Text").GetComponent<TextMeshProUGUI>().fontSize.ToString());
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Slider Image").GetComponentInChildren<TextMeshProUGUI>().color));
            // The gradient reads colour keys 0 and 1, so these prefabs need a gradient with at
            // least two colour keys. The off colour is the first key of the gradient on Content
            // itself.
            if (boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>()) {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.colorKeys[0].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.on2ColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.colorKeys[1].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").gameObject.GetComponent<UIGradient>().EffectGradient.colorKeys[0].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").GetChild(0).gameObject.GetComponent<Image>().color));
            } else {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Slider Image").GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").GetChild(0).GetComponent<Image>().color));
            }
        } else if (boundObject.GetComponent<SliderManager>()) {
            // The manager's inner mainSlider holds the range and the value. usePercent becomes a
            // bool attribute only for this kind.
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.currentValueKey, boundObject.GetComponent<SliderManager>().mainSlider.value.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.minValueKey, boundObject.GetComponent<SliderManager>().mainSlider.minValue.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.maxValueKey, boundObject.GetComponent<SliderManager>().mainSlider.maxValue.ToString());
            AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.percentageKey, boundObject.GetComponent<SliderManager>().usePercent.ToString());
            // The Value text child is optional: without it, no text size, text position or text
            // colour attribute exists for this slider. The int casts drop any fraction from the
            // position, so a local x of 12.8 is stored as 12.
            if (boundObject.transform.Find("Value")) {
                AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.transform.Find("Value").GetComponent<TextMeshProUGUI>().fontSize.ToString());
                AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.textXPositionKey, ((int)boundObject.transform.Find("Value").transform.localPosition.x).ToString());
                AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.textYPositionKey, ((int)boundObject.transform.Find("Value").transform.localPosition.y).ToString());
            }
            if (boundObject.transform.Find("Value")) {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Value").GetComponent<TextMeshProUGUI>().color));
            }
            // Linear kinds keep the fill graphic as the first child of Fill Area, the background
            // as the bound object's first child, and the handle as the first child of Handle Slide
            // Area.
            if (boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<UIGradient>()) {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<UIGradient>().EffectGradient.colorKeys[0].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.on2ColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<UIGradient>().EffectGradient.colorKeys[1].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<UIGradient>().EffectGradient.colorKeys[0].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Handle Slide Area").GetChild(0).gameObject.GetComponent<Image>().color));
            } else {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Handle Slide Area").GetChild(0).gameObject.GetComponent<Image>().color));
            }
        } else if (boundObject.GetComponent<Slider>()) {
            // A plain slider records its current value as an int attribute, while the range ends
            // are floats.
            AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.currentValueKey, boundObject.GetComponent<Slider>().value.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.minValueKey, boundObject.GetComponent<Slider>().minValue.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.maxValueKey, boundObject.GetComponent<Slider>().maxValue.ToString());
            if (boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<UIGradient>()) {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<UIGradient>().EffectGradient.colorKeys[0].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.on2ColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<UIGradient>().EffectGradient.colorKeys[1].color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Handle Slide Area").GetChild(0).gameObject.GetComponent<Image>().color));
            } else {
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Fill Area").GetChild(0).GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color));
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.handleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Handle Slide Area").GetChild(0).gameObject.GetComponent<Image>().color));
            }
        } else {
            // An unrecognised object keeps only the common and size attributes; it gets no range,
            // text or colour entries.
            Debug.LogError("WidgetSlider() -> Unknown Slider Type");
        }
    }

    /// <summary>
    /// Leaves the shared list before the base teardown runs.
    /// </summary>
    public override void Destroy() {
        allSliders.Remove(this);
        base.Destroy();
    }
    /// <summary>
    /// Like Destroy, this drops the instance from the shared list before the base does its own
    /// removal.
    /// </summary>
    public override void Remove() {
        allSliders.Remove(this); 
        base.Remove();
    }

    /// <summary>
    /// Counterpart of Remove: puts the instance back into the shared list, then calls the base.
    /// </summary>
    public override void AddToLists() {
        allSliders.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Applies one attribute, given as text, to the bound object and then passes the key and value
    /// to the base. For range and current-value keys, GetSharedVarType for that key picks the
    /// parsing. The text may be rewritten into a normalised form before it reaches the base, so the
    /// stored attribute can differ from what the caller passed. Early returns on an empty value or
    /// an unhandled type skip the base call, leaving the stored attribute unchanged.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true) {
        if (_key == XmlAttrib.maxValueKey.key) {
            // An empty maximum is ignored outright: neither the control nor the stored attribute
            // changes.
            if (_value == "") {
                return;
            }

            // The key's shared-variable type decides whether the text is read as an int or a
            // float. DEFUALT is treated like INT.
            AlrotecUnity.SharedVarType type = GetSharedVarType(_key);
            switch (type) {
                case AlrotecUnity.SharedVarType.DEFUALT:
                case AlrotecUnity.SharedVarType.INT:
                    float setTo;
                    // Text containing a colon is turned into seconds by the time helper, so a
                    // time-formatted maximum still gives a numeric slider range.
                    if (_value.Contains(":")) {
                        setTo = WidgetHelper.StringToSeconds(_value);
                    } else {
                        setTo = WidgetHelper.StringToInt(_value);
                    }

                    // Only the first matching slider component receives the new maximum. In this
                    // branch the stored text stays exactly as given.
                    if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().maxValue = setTo;
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.maxValue = setTo;
                    } else if (boundObject.GetComponent<UnityEngine.UI.Slider>()) {
                        boundObject.GetComponent<Slider>().maxValue = setTo;
                    }
                break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    float val;
                    if (_value.Contains(":")) {
                        val = WidgetHelper.StringToSeconds(_value);
                    } else {
                        val = WidgetHelper.StringToFloat(_value);
                    }

                    // Float maxima are stored with two decimals: "7.456" is saved as "7.46", while
                    // the control receives the unrounded 7.456.
                    _value = val.ToString("F2");
                    if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().maxValue = val;
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.maxValue = val;
                    } else if (boundObject.GetComponent<UnityEngine.UI.Slider>()) {
                        boundObject.GetComponent<Slider>().maxValue = val;
                    }
                break;

                // Any other type logs and returns, so the base never sees this maximum.
                default:
                    Debug.Log("WidgetSlider::SmartUpdateAttrib() -> no type for " + _key);
                return;

                
            }
            
        } else if (_key == XmlAttrib.minValueKey.key) {
            if (_value == "") {
                return;
            }

            // Same scheme as the maximum, but the INT path parses into an int, so the control
            // always receives a whole number.
            AlrotecUnity.SharedVarType type = GetSharedVarType(_key);
            switch (type) {
                case AlrotecUnity.SharedVarType.DEFUALT:
                case AlrotecUnity.SharedVarType.INT:
                    int val;
                    if (_value.Contains(":")) {
                        val = WidgetHelper.StringToSeconds(_value);
                    } else {
                        val = WidgetHelper.StringToInt(_value);
                    }

                    // Only one component is set, tried as manager, plain slider, then radial; this
                    // is the reverse of the order used for the maximum.
                    if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.minValue = val;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().minValue = val;
                    } else if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().minValue = val;
                    }
                break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    float val1;
                    if (_value.Contains(":")) {
                        val1 = WidgetHelper.StringToSeconds(_value);
                    } else {
                        val1 = WidgetHelper.StringToFloat(_value);
                    }

                    // As with the maximum, the stored minimum keeps two decimals while the control
                    // gets the full float.
                    _value = val1.ToString("F2");
                    if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.minValue = val1;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().minValue = val1;
                    } else if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().minValue = val1;
                    }
                break;

                default:
                    Debug.Log("WidgetSlider::SmartUpdateAttrib() -> no type for " + _key);
                return;
            }
            
        } else if (_key == XmlAttrib.currentValueKey.key) {
            // Empty values are dropped before any rounding or clamping.
            if (_value == "") {
                return;
            }

            // Each type branch clamps against the stored maximum attribute, not the control's own
            // maxValue, so the maximum attribute must be set before the current value for the
            // clamp to use it.
            AlrotecUnity.SharedVarType type = GetSharedVarType(_key);
            switch (type) {
                case AlrotecUnity.SharedVarType.DEFUALT:
                case AlrotecUnity.SharedVarType.INT:
                    // INT and DEFUALT values are floored, so a parsed 4.9 becomes 4 before it is
                    // stored or shown.
                    float val;
                    if (_value.Contains(":")) {
                        val = Mathf.Floor(WidgetHelper.StringToSeconds(_value));
                    } else {
                        val = Mathf.Floor(WidgetHelper.StringToFloat(_value));
                    }
                    // The cap is the stored maximum text, parsed by the same colon rule and
                    // floored too.
                    float cap;
                    if (GetAttrib(XmlAttrib.maxValueKey.key).Contains(":")) {
                        cap = Mathf.Floor(WidgetHelper.StringToSeconds(GetAttrib(XmlAttrib.maxValueKey.key)));
                    } else {
                        cap = Mathf.Floor(WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.maxValueKey.key)));
                    }

                    // The stored text is the floored value before clamping. With a maximum of 10,
                    // an input parsed as 12.7 is saved as "12" while the control shows 10.
                    _value = val.ToString();

                    // Only the upper bound is enforced here; nothing clamps against the minimum.
                    if (val > cap) {
                        val = cap;
                    }

                    // A radial slider is driven by angle rather than by value: the value over the
                    // cap is scaled to 360 degrees, with half a unit added first. For value 5 and
                    // cap 10 the angle is (5 + 0.5) * 360 / 10 = 198. UpdateUI then redraws it at
                    // the new angle.
                    if (boundObject.GetComponent<RadialSlider>()) {
                        val = (val + 0.5f) * 360 / cap;
                        boundObject.GetComponent<RadialSlider>().SliderAngle = val;
                        boundObject.GetComponent<RadialSlider>().UpdateUI();
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.value = val;
                    }  else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().value = val;
                    }
                    break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    // Rounds to two decimals by formatting and re-parsing, so a parsed 3.456
                    // becomes "3.46" and then 3.46. This branch leaves the stored text as the
                    // caller gave it.
                    float val1 = WidgetHelper.StringToFloat(WidgetHelper.StringToFloat(_value).ToString("F2"));
                    // Unlike the INT branch, this cap is neither floored nor checked for a colon.
                    float cap1 = WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.maxValueKey.key));

                    if (val1 > cap1) {
                        val1 = cap1;
                    }

                    if (boundObject.GetComponent<RadialSlider>()) {
                        // Same half-unit angle mapping: value 2.5 with cap 5 gives (2.5 + 0.5) *
                        // 360 / 5 = 216.
                        val1 = (val1 + 0.5f) * 360 / cap1;
                        boundObject.GetComponent<RadialSlider>().SliderAngle = val1;
                        boundObject.GetComponent<RadialSlider>().UpdateUI();
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.value = val1;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().value = val1;
                    }
                    break;

                // Time values go through the same floor and clamp as INT. The stored text is
                // rebuilt from the floored seconds by SecondsToString, so the attribute is kept in
                // the helper's time format.
                case AlrotecUnity.SharedVarType.TIME:
                    float val2;
                    if (_value.Contains(":")) {
                        val2 = Mathf.Floor(WidgetHelper.StringToSeconds(_value));
                    } else {
                        val2 = Mathf.Floor(WidgetHelper.StringToFloat(_value));
                    }
                    float cap2;
                    if (GetAttrib(XmlAttrib.maxValueKey.key).Contains(":")) {
                        cap2 = Mathf.Floor(WidgetHelper.StringToSeconds(GetAttrib(XmlAttrib.maxValueKey.key)));
                    } else {
                        cap2 = Mathf.Floor(WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.maxValueKey.key)));
                    }

                    _value = WidgetHelper.SecondsToString(val2.ToString());

                    if (val2 > cap2) {
                        val2 = cap2;
                    }

                    if (boundObject.GetComponent<RadialSlider>()) {
                        // With 30 seconds of a 60-second cap, the angle is (30 + 0.5) * 360 / 60 =
                        // 183.
                        val2 = (val2 + 0.5f) * 360 / cap2;
                        boundObject.GetComponent<RadialSlider>().SliderAngle = val2;
                        boundObject.GetComponent<RadialSlider>().UpdateUI();
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.value = val2;
                    }  else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().value = val2;
                    }
                    break;

                // Other types change no control, but unlike the range keys the value still reaches
                // the base below.
                default:
                break;
            }
            
        } else if (_key == XmlAttrib.percentageKey.key) {
            // Only a SliderManager has a percentage display; for other kinds the key is just
            // stored by the base.
            if (boundObject.GetComponent<SliderManager>()) {
                boundObject.GetComponent<SliderManager>().usePercent = WidgetHelper.StringToBool(_value);
            }
            
        } else if (_key == XmlAttrib.onColourKey.key) {
            // Tries four places in order: the gradient on Fill Area/Fill, the gradient on
            // Content/Slider Image, a plain Image on Fill, then the Image on Slider Image. With a
            // gradient, colour key 0 and alpha key 0 are replaced and written back through
            // SetKeys, because the gradient hands out copies of its key arrays.
            if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[0].color = WidgetHelper.StringToColour(_value);

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                // The alpha key takes the colour's alpha after conversion to Color, which lies
                // between 0 and 1.
                alphaKeys[0].alpha = ((Color)WidgetHelper.StringToColour(_value)).a;

                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[0].color = WidgetHelper.StringToColour(_value);

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[0].alpha = ((Color)WidgetHelper.StringToColour(_value)).a;

                boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            } else if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>()) {
                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image")) {
                boundObject.transform.Find("Content").Find("Slider Image").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            
        } else if (_key == XmlAttrib.on2ColourKey.key) {
            // Replaces the second key, so the gradient needs at least two colour keys and two
            // alpha keys. A slider without a gradient has no second on colour and is not changed.
            if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[1].color = WidgetHelper.StringToColour(_value);

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[1].alpha = ((Color)WidgetHelper.StringToColour(_value)).a;

                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[1].color = WidgetHelper.StringToColour(_value);

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[1].alpha = ((Color)WidgetHelper.StringToColour(_value)).a;

                boundObject.transform.Find("Content").Find("Slider Image").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            }

            // After the gradient changes, the current value is moved one step toward the inside of
            // the range and then set back, both through this same method. The control therefore
            // goes through two real value changes and ends at its stored value. With current 5 and
            // max 10 the sequence is 6 then 5; at 10 of 10 it is 9 then 10. Each nested call also
            // updates the stored current value through the base.
            float currentValue = WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.currentValueKey.key));
            float maxValue = WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.maxValueKey.key));

            if (currentValue < maxValue) {
                UpdateAttrib(XmlAttrib.currentValueKey.key, (currentValue + 1).ToString(), true);
            } else {
                UpdateAttrib(XmlAttrib.currentValueKey.key, (currentValue - 1).ToString(), true);
            }
            UpdateAttrib(XmlAttrib.currentValueKey.key, currentValue.ToString(), true);
            
        } else if (_key == XmlAttrib.offColourKey.key) {
            // Linear sliders colour their Background image and radial ones their Content image;
            // the first object found wins.
            if (boundObject.transform.Find("Background")) {
                boundObject.transform.Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            } else if (boundObject.transform.Find("Content")) {
                boundObject.transform.Find("Content").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            
        } else if (_key == XmlAttrib.off2ColourKey.key) {
            // Only a Background carrying a gradient has a second off colour. Key 1 of its colour
            // keys and its alpha keys is replaced.
            if (boundObject.transform.Find("Background") && boundObject.transform.Find("Background").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[1].color = WidgetHelper.StringToColour(_value);

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[1].alpha = ((Color)WidgetHelper.StringToColour(_value)).a;

                boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            }
            
        } else if (_key == XmlAttrib.handleColourKey.key) {
            // A linear handle is the first child of Handle Slide Area, which is first checked to
            // have a child. A radial handle is the first child of Indicator Pivot.
            if (boundObject.transform.Find("Handle Slide Area") && boundObject.transform.Find("Handle Slide Area").childCount > 0) {
                boundObject.transform.Find("Handle Slide Area").GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image") && boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot")) {
                boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").GetChild(0).GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            
        } else if (_key == XmlAttrib.handleDiameterKey.key) {
            // Sets the Icon's sizeDelta to a square of the given size. This path exists only in
            // the radial hierarchy the constructor reads.
            boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").Find("Icon").gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), WidgetHelper.StringToFloat(_value));

        } else if (_key == XmlAttrib.diameterKey.key) {
            // Diameter is applied as a uniform scale relative to the object's rect width, which
            // localScale does not change. A diameter of 150.8 is floored to 150, and with a width
            // of 100 it gives a scale of 1.5. A zero or negative diameter leaves the scale as it
            // is.
            int diameter = (int) Mathf.Floor(WidgetHelper.StringToFloat(_value));

            float width = boundObject.GetComponent<RectTransform>().rect.width;
            if (diameter > 0) {
                float modifier = diameter / width;
                boundObject.transform.localScale = new Vector3(modifier, modifier, 1);

                // Text size is re-applied after rescaling because the radial font size is divided
                // by the scale. A stored size of 24 at scale 1.5 becomes 16, which the scale
                // brings back to 24 on screen.
                UpdateAttrib(XmlAttrib.textSizeKey.key, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.textSizeKey.key)).ToString());
            }
            // UpdateUI runs even when the diameter was rejected.
            if (boundObject.GetComponent<RadialSlider>()) {
                boundObject.GetComponent<RadialSlider>().UpdateUI();
            }
            
        } else if (_key == XmlAttrib.textXPositionKey.key) {
            // Text position exists only for the manager kind. The parsed int replaces x, and y and
            // z are kept.
            if (boundObject.GetComponent<SliderManager>()) {
                GameObject textHolder = boundObject.transform.Find("Value").gameObject;
                if (!textHolder) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no textHolder for slider");
                } else {
                    textHolder.transform.localPosition = new Vector3(WidgetHelper.StringToInt(_value), textHolder.transform.localPosition.y, textHolder.transform.localPosition.z);
                }
            }
        } else if (_key == XmlAttrib.textYPositionKey.key) {
            if (boundObject.GetComponent<SliderManager>()) {
                GameObject textHolder = boundObject.transform.Find("Value").gameObject;
                if (!textHolder) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no textHolder for slider");
                } else {
                    // Mirror of the x case: the parsed int replaces y, and x and z are kept.
                    textHolder.transform.localPosition = new Vector3(textHolder.transform.localPosition.x, WidgetHelper.StringToInt(_value), textHolder.transform.localPosition.z);
                }
            }
            
        } else if (_key == XmlAttrib.textSizeKey.key) {
            // For the manager kind the size goes straight to the Value text. The radial branch
            // below is a separate if, not an else, so a bound object with both components gets
            // both updates.
            if (boundObject.GetComponent<SliderManager>()) {
                GameObject textHolder = boundObject.transform.Find("Value").gameObject;
                if (!textHolder) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no textHolder for slider");
                } else if (!textHolder.GetComponent<TextMeshProUGUI>()) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no text component for sliders child");
                } else {
                    textHolder.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value);
                }
            }
            if (boundObject.GetComponent<RadialSlider>()) {
                // Radial text is divided by the object's x scale, so the on-screen size matches
                // the stored value after a diameter change.
                boundObject.transform.Find("Content").Find("Slider Image").Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value) / boundObject.transform.localScale.x;
            }
            
        } else if (_key == XmlAttrib.textColourKey.key) {
            // Radial text colour goes to the first TextMeshProUGUI under Slider Image, the same
            // component the constructor read. Otherwise the Value text is used when it exists.
            if (boundObject.GetComponent<RadialSlider>()) {
                boundObject.transform.Find("Content").Find("Slider Image").GetComponentInChildren<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            } else if (boundObject.transform.Find("Value") && boundObject.transform.Find("Value").GetComponent<TextMeshProUGUI>()) {
                boundObject.transform.Find("Value").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }    
        }
        // Every branch that did not return early ends here, with _value possibly rewritten above.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Variant of UpdateAttrib driven by a shared variable: the variable's own type, not the key's,
    /// picks the parsing, and the value text comes from GetValue. DEFUALT is not accepted for range
    /// and current-value keys, so such variables log and return without reaching the base. Colours
    /// come from DecodeColour on the variable.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc) {
        if (_key == XmlAttrib.maxValueKey.key) {
            // An empty variable value stops here, before the base sees it.
            if (_varDesc.GetValue() == "") {
                return;
            }

            AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
            switch (type) {
                // INT maxima are parsed as whole numbers, and only the first matching component of
                // radial, manager or plain slider is set.
                case AlrotecUnity.SharedVarType.INT:
                    int maxValue = WidgetHelper.StringToInt(_varDesc.GetValue());
                    if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().maxValue = maxValue;
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.maxValue = maxValue;
                    } else if (boundObject.GetComponent<UnityEngine.UI.Slider>()) {
                        boundObject.GetComponent<Slider>().maxValue = maxValue;
                    }
                break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    float maxValueFloat = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().maxValue = maxValueFloat;
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.maxValue = maxValueFloat;
                    } else if (boundObject.GetComponent<UnityEngine.UI.Slider>()) {
                        boundObject.GetComponent<Slider>().maxValue = maxValueFloat;
                    }
                break;

                // Time variables are converted to whole seconds, so a timer's maximum becomes its
                // length in seconds.
                case AlrotecUnity.SharedVarType.TIME:
                    int maxValueTimer = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().maxValue = maxValueTimer;
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.maxValue = maxValueTimer;
                    } else if (boundObject.GetComponent<UnityEngine.UI.Slider>()) {
                        boundObject.GetComponent<Slider>().maxValue = maxValueTimer;
                    }
                break;

                default:
                    Debug.Log("WidgetSlider::SmartUpdateAttrib() -> no type for " + _key);
                return;
                
            }
            
        } else if (_key == XmlAttrib.minValueKey.key) {
            if (_varDesc.GetValue() == "") {
                return;
            }

            AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
            switch (type) {
                // For INT and FLOAT the manager is tried first, but the TIME branch below tries
                // the radial slider first. Either way only one component is set.
                case AlrotecUnity.SharedVarType.INT:
                    int minValue = WidgetHelper.StringToInt(_varDesc.GetValue());
                    if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.minValue = minValue;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().minValue = minValue;
                    } else if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().minValue = minValue;
                    }
                break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    float minValueFloat = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.minValue = minValueFloat;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().minValue = minValueFloat;
                    } else if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().minValue = minValueFloat;
                    }
                break;

                case AlrotecUnity.SharedVarType.TIME:
                    int minValueTimer = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    if (boundObject.GetComponent<RadialSlider>()) {
                        boundObject.GetComponent<RadialSlider>().minValue = minValueTimer;
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.minValue = minValueTimer;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().minValue = minValueTimer;
                    }
                break;

                default:
                    Debug.Log("WidgetSlider::SmartUpdateAttrib() -> no type for " + _key);
                return;
            }
            
        } else if (_key == XmlAttrib.currentValueKey.key) {
            if (_varDesc.GetValue() == "") {
                return;
            }

            AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
            switch (type) {
                // Clamped against the stored maximum read as an int. For a radial slider the angle
                // uses integer arithmetic and then gets one degree added: value 7 with cap 20
                // gives 7 * 360 / 20 = 126, set as 127.
                case AlrotecUnity.SharedVarType.INT:
                    int val = WidgetHelper.StringToInt(_varDesc.GetValue());
                    int cap = WidgetHelper.StringToInt(GetAttrib(XmlAttrib.maxValueKey.key));

                    if (val > cap) {
                        val = cap;
                    }

                    if (boundObject.GetComponent<RadialSlider>()) {
                        val = val * 360 / cap;
                        boundObject.GetComponent<RadialSlider>().SliderAngle = val + 1f;
                        boundObject.GetComponent<RadialSlider>().UpdateUI();
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        // The manager shows no decimals for INT variables and two for FLOAT ones.
                        // The count is set before the value is assigned.
                        boundObject.GetComponent<SliderManager>().numDecimalPLaces = 0;
                        Debug.Log("Applied:     " + val);
                        boundObject.GetComponent<SliderManager>().mainSlider.value = val;
                    }  else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().value = val;
                    }
                break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    // Rounded to two decimals by format and parse, and the rounded text is written
                    // back into the variable so the base below receives it: 3.456 becomes 3.46.
                    float val1 = WidgetHelper.StringToFloat(WidgetHelper.StringToFloat(_varDesc.GetValue()).ToString("F2"));
                    _varDesc.SetValue(val1.ToString());

                    float cap1 = WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.maxValueKey.key));

                    if (val1 > cap1) {
                        val1 = cap1;
                    }

                    if (boundObject.GetComponent<RadialSlider>()) {
                        // Radial float values use the half-unit mapping: 4 with cap 8 gives (4 +
                        // 0.5) * 360 / 8 = 202.5.
                        val1 = (val1 + 0.5f) * 360 / cap1;
                        boundObject.GetComponent<RadialSlider>().SliderAngle = val1;
                        boundObject.GetComponent<RadialSlider>().UpdateUI();
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().numDecimalPLaces = 2;
                        boundObject.GetComponent<SliderManager>().mainSlider.value = val1;
                    } else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().value = val1;
                    }
                break;

                case AlrotecUnity.SharedVarType.TIME:
                    // Value and cap are both read through StringToSeconds, and the angle uses
                    // integer arithmetic with no offset: 45 seconds of a 60-second maximum give 45
                    // * 360 / 60 = 270.
                    int val2 = WidgetHelper.StringToSeconds(_varDesc.GetValue());
                    int cap2 = WidgetHelper.StringToSeconds(GetAttrib(XmlAttrib.maxValueKey.key));

                    if (val2 > cap2) {
                        val2 = cap2;
                    }

                    if (boundObject.GetComponent<RadialSlider>()) {
                        val2 = val2 * 360 / cap2;
                        boundObject.GetComponent<RadialSlider>().SliderAngle = val2;
                        boundObject.GetComponent<RadialSlider>().UpdateUI();
                    } else if (boundObject.GetComponent<SliderManager>()) {
                        boundObject.GetComponent<SliderManager>().mainSlider.value = val2;
                    }  else if (boundObject.GetComponent<Slider>()) {
                        boundObject.GetComponent<Slider>().value = val2;
                    }
                break;

                default:
                    Debug.Log("WidgetSlider::SmartUpdateAttrib() -> no type for " + _key);
                return;
            }
            
        } else if (_key == XmlAttrib.percentageKey.key) {
            // Percentage accepts BOOL and DEFUALT variables; any other type returns before the
            // base.
            AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
            if (type == AlrotecUnity.SharedVarType.BOOL || type == AlrotecUnity.SharedVarType.DEFUALT) {
                if (boundObject.GetComponent<SliderManager>()) {
                    boundObject.GetComponent<SliderManager>().usePercent = WidgetHelper.StringToBool(_varDesc.GetValue());
                }
            } else {
                return;
            }
            
        } else if (_key == XmlAttrib.onColourKey.key) {
            // Tries three places in order: the first key of the Fill gradient, a plain Fill image,
            // then the Slider Image image. There is no branch for a gradient on Slider Image here,
            // so a radial slider gets the Image colour on Slider Image set.
            Color32 onColour = DecodeColour(_varDesc);

            if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[0].color = onColour;

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[0].alpha = ((Color)onColour).a;

                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            } else if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>()) {
                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>().color = onColour;
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image")) {
                boundObject.transform.Find("Content").Find("Slider Image").GetComponent<Image>().color = onColour;
            }
        }  else if (_key == XmlAttrib.on2ColourKey.key) {
            // Without a Fill gradient, on2 falls back to the same single images as the on colour
            // and overwrites that colour.
            Color32 on2Colour = DecodeColour(_varDesc);

            if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[1].color = on2Colour;

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[1].alpha = ((Color)on2Colour).a;

                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            } else if (boundObject.transform.Find("Fill Area") && boundObject.transform.Find("Fill Area").Find("Fill") && boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>()) {
                boundObject.transform.Find("Fill Area").Find("Fill").GetComponent<Image>().color = on2Colour;
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image")) {
                boundObject.transform.Find("Content").Find("Slider Image").GetComponent<Image>().color = on2Colour;
            }
        } else if (_key == XmlAttrib.offColourKey.key) {
            // Tries key 0 of the Background gradient, then a plain Background image, then the
            // Content image.
            Color32 offColour = DecodeColour(_varDesc);

            if (boundObject.transform.Find("Background") && boundObject.transform.Find("Background").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[0].color = offColour;

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[0].alpha = ((Color)offColour).a;

                boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            } else if (boundObject.transform.Find("Background") && boundObject.transform.Find("Background").GetComponent<Image>()) {
                boundObject.transform.Find("Background").GetComponent<Image>().color = offColour;
            } else if (boundObject.transform.Find("Content")) {
                boundObject.transform.Find("Content").GetComponent<Image>().color = offColour;
            }
        } else if (_key == XmlAttrib.off2ColourKey.key) {
            Color32 off2Colour = DecodeColour(_varDesc);

            if (boundObject.transform.Find("Background") && boundObject.transform.Find("Background").GetComponent<UIGradient>()) {
                GradientColorKey[] setColours = boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.colorKeys;
                setColours[1].color = off2Colour;

                GradientAlphaKey[] alphaKeys = boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.alphaKeys;
                alphaKeys[1].alpha = ((Color)off2Colour).a;

                boundObject.transform.Find("Background").GetComponent<UIGradient>().EffectGradient.SetKeys(setColours, alphaKeys);
            }
        } else if (_key == XmlAttrib.handleColourKey.key) {
            // Uses the first child of Handle Slide Area when that object exists, otherwise the
            // first child of Indicator Pivot.
            Color handleColour = DecodeColour(_varDesc);

            if (boundObject.transform.Find("Handle Slide Area")) {
                boundObject.transform.Find("Handle Slide Area").GetChild(0).gameObject.GetComponent<Image>().color = handleColour;
            } else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Slider Image") && boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot")) {
                boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").GetChild(0).GetComponent<Image>().color = handleColour;
            }
        } else if (_key == XmlAttrib.handleDiameterKey.key) {
            // INT and FLOAT values set the radial Icon to a square; other types return before the
            // base.
            AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
            switch (type) {
                case AlrotecUnity.SharedVarType.INT:
                    boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").Find("Icon").gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToInt(_varDesc.GetValue()), WidgetHelper.StringToInt(_varDesc.GetValue()));
                break;

                case AlrotecUnity.SharedVarType.FLOAT:
                    boundObject.transform.Find("Content").Find("Slider Image").Find("Indicator Pivot").Find("Icon").gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_varDesc.GetValue()), WidgetHelper.StringToFloat(_varDesc.GetValue()));
                break;

                default:
                    Debug.Log("WidgetSlider::SmartUpdateAttrib() -> no type for " + _key);
                return;
                
            }
            
        } else if (_key == XmlAttrib.diameterKey.key) {
            // Same scale rule as UpdateAttrib, but INT values are used as given, without flooring.
            // A BOOL variable is read through StringToFloat like a FLOAT one. Other types return
            // before UpdateUI and the base.
            AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
            switch(type) {
                case AlrotecUnity.SharedVarType.INT:
                    int diameter = WidgetHelper.StringToInt(_varDesc.GetValue());
                    
                    float width = boundObject.GetComponent<RectTransform>().rect.width;
                    if (diameter > 0) {
                        // diameter is an int but width is a float, so this is float division: 120
                        // over 80 gives 1.5, not 1.
                        float modifier = diameter / width;
                        boundObject.transform.localScale = new Vector3(modifier, modifier, 1);

                        // Text size is re-applied through UpdateAttrib, which divides the radial
                        // font size by the new scale.
                        UpdateAttrib(XmlAttrib.textSizeKey.key, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.textSizeKey.key)).ToString());
                    }
                break;

                case AlrotecUnity.SharedVarType.BOOL:
                case AlrotecUnity.SharedVarType.FLOAT:
                    float diameter1 = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    
                    float width1 = boundObject.GetComponent<RectTransform>().rect.width;
                    if (diameter1 > 0) {
                        float modifier1 = diameter1 / width1;
                        boundObject.transform.localScale = new Vector3(modifier1, modifier1, 1);

                        UpdateAttrib(XmlAttrib.textSizeKey.key, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.textSizeKey.key)).ToString());
                    }
                break;

                default:
                return;
            }
            if (boundObject.GetComponent<RadialSlider>()) {
                boundObject.GetComponent<RadialSlider>().UpdateUI();
            }
            
        } else if (_key == XmlAttrib.textXPositionKey.key) {
            // Only the manager kind has a movable value text. INT and FLOAT variables replace the
            // x coordinate; any other type returns before the base.
            if (boundObject.GetComponent<SliderManager>()) {
                GameObject textHolder = boundObject.transform.Find("Value").gameObject;
                if (!textHolder) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no textHolder for slider");
                } else {
                    AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
                    switch (type) {
                        case AlrotecUnity.SharedVarType.INT:
                            textHolder.transform.localPosition = new Vector3(WidgetHelper.StringToInt(_varDesc.GetValue()), textHolder.transform.localPosition.y, textHolder.transform.localPosition.z);
                        break;

                        case AlrotecUnity.SharedVarType.FLOAT:
                            textHolder.transform.localPosition = new Vector3(WidgetHelper.StringToFloat(_varDesc.GetValue()), textHolder.transform.localPosition.y, textHolder.transform.localPosition.z);
                        break;

                        default:
                        return;
                    }
                }
            }
            
        } else if (_key == XmlAttrib.textYPositionKey.key) {
            // Same as the x case but for the y coordinate, with x and z kept.
            if (boundObject.GetComponent<SliderManager>()) {
                GameObject textHolder = boundObject.transform.Find("Value").gameObject;
                if (!textHolder) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no textHolder for slider");
                } else {
                    AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
                    switch (type) {
                        case AlrotecUnity.SharedVarType.INT:
                            textHolder.transform.localPosition = new Vector3(textHolder.transform.localPosition.x, WidgetHelper.StringToInt(_varDesc.GetValue()), textHolder.transform.localPosition.z);
                        break;

                        case AlrotecUnity.SharedVarType.FLOAT: 
                            textHolder.transform.localPosition = new Vector3(textHolder.transform.localPosition.x, WidgetHelper.StringToFloat(_varDesc.GetValue()), textHolder.transform.localPosition.z);
                        break;

                        default:
                        return;
                    }
                }
            }
            
        } else if (_key == XmlAttrib.textSizeKey.key) {
            // Picks the radial Text child or the manager's Value child. The radial size is divided
            // by the x scale as in UpdateAttrib, while the Value text takes the size unchanged.
            if (boundObject.GetComponent<SliderManager>() || boundObject.GetComponent<RadialSlider>()) {
                GameObject textHolder = boundObject.GetComponent<RadialSlider>() ? boundObject.transform.Find("Content").Find("Slider Image").Find("Text").gameObject : boundObject.transform.Find("Value").gameObject;
                if (!textHolder) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no textHolder for slider");
                } else if (!textHolder.GetComponent<TextMeshProUGUI>()) {
                    Debug.LogWarning("WidgetSlider::UpdateAttrib -> no text component for sliders child");
                } else {
                    AlrotecUnity.SharedVarType type = _varDesc.GetVarType();
                    switch (type) {
                        case AlrotecUnity.SharedVarType.INT:
                            if (boundObject.GetComponent<RadialSlider>()) {
                                boundObject.transform.Find("Content").Find("Slider Image").Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue()) / boundObject.transform.localScale.x;
                            } else {
                                textHolder.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                            }
                        break;

                        case AlrotecUnity.SharedVarType.FLOAT:
                            if (boundObject.GetComponent<RadialSlider>()) {
                                boundObject.transform.Find("Content").Find("Slider Image").Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue()) / boundObject.transform.localScale.x;
                            } else {
                                textHolder.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                            }
                        break;

                        default:
                        return;
                    }
                }
            }
        }
        // Reached by every key whose branch did not return. The variable may now carry the rounded
        // value from the FLOAT current-value branch.
        base.SmartUpdateAttrib(_key, _varDesc);  
    }

    /// <summary>
    /// Forwards a click to the AlrotecConnector on the bound object. Nothing happens when the
    /// object is gone or has no connector, because Unity's bool test also treats a destroyed object
    /// as absent.
    /// </summary>
    public void OnCliked() {
        if (boundObject && boundObject.GetComponent<AlrotecConnector>()) {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    /// <summary>
    /// Creates a new slider from the same prefab, under _parent or, when that is null, under this
    /// widget's parent. Every attribute is then replayed onto it through UpdateAttrib in this
    /// widget's list order, so each value goes through the same parsing as an edit. The name is
    /// never copied: it gets a fresh unique name built from the bound object's name, and only
    /// _keepName forces the original back afterwards.
    /// </summary>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false) {
		// Snapshot of this widget's shared-variable bindings, looked up by attribute key during
		// the copy.
		Dictionary<string, string> sharedVarsCopy = GetSharedVarToDictionary();
		if (sharedVarsCopy == null) {
			Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
		}

        WidgetSlider newWidget = null;
        if (_parent == null) {
            newWidget =  new WidgetSlider(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        } else {
            newWidget = new WidgetSlider(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        // The communicator receives the new bound object and the current isLive flag before any
        // attribute is replayed.
        PanelManager.communicator.AlterWidgetComponents(newWidget.boundObject, AlrotecCommunicator.isLive);

        foreach (XmlAttrib attrib in attributes) {
            if (attrib.name.key == XmlAttrib.nameKey.key) {
                newWidget.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
                continue;
            }
            newWidget.UpdateAttrib(attrib.name.key, attrib.value);
            // The binding is read with the dictionary indexer, so the snapshot must hold an entry
            // for every copied attribute key.
            newWidget.SetSharedVar(attrib.name.key, sharedVarsCopy[attrib.name.key]);
        }

        // Applied after the loop, so it overrides the unique name given there.
        if (_keepName) {
            newWidget.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // The base copy step runs last, once every attribute is in place on the new widget.
        base.Copy(newWidget, false);
        return newWidget;
    }
}
