/*
 * Wraps a Unity UI object that shows or edits text as an editable widget whose settings are kept
 * as ordered XML attributes. The constructor checks which text component the bound object carries
 * (TextMeshPro, legacy Text, TextMeshProUGUI, legacy InputField or TMP_InputField) and seeds the
 * attributes from that component's current state. UpdateAttrib and SmartUpdateAttrib later take
 * new values, as plain strings or from shared variables, write them onto the same component, and
 * then pass the key on to the base widget. A static registry tracks instances and is kept in step
 * by the constructor, Destroy, Remove and AddToLists. Copy builds a fresh widget from the same
 * prefab and replays every attribute value and shared-variable binding onto it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// This class is the input field widget
/// </summary>
public class WidgetInputField : Widget
{
    /// <summary>
    /// static list to control the callback for all input fields when it has finished editing
    /// </summary>
    private static List<WidgetInputField> allInputFields = new List<WidgetInputField>();
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_INPUT_FIELD;


    /// <summary>
    /// Constructor for the Widget input field
    /// </summary>
    /// <param name="_parent">the xmlnode parent</param>
    /// <param name="_prefabName">the prefab name</param>
    public WidgetInputField(AlrotecXmlNode _parent, string _prefabName)
        : base(AlrotecXmlNode.inputFieldNodeName, _parent, _prefabName)
    {
        // Registration happens during construction, so a widget created by Copy is in the list as
        // soon as it exists.
        allInputFields.Add(this);
        // at the moment we need to add all these attributes because they have to be in order so it layers correctly when updating the widget
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this));
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString());
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0");
        // Width and height are read from the RectTransform's current rect. The bound object must
        // have a RectTransform, or GetComponent returns null and this line throws.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString());
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.GetComponent<RectTransform>().rect.height.ToString());
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "");
        // Only the first matching branch runs, in this order. An object carrying several of these
        // components is treated as the earliest one, and that choice decides which attributes
        // exist and which update branches later apply.
        if (boundObject.GetComponent<TextMeshPro>())
        {
            // For TextMeshPro, the text colour is stored under backgroundColourKey, and
            // UpdateAttrib later writes that same key back to the component's color property.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<TextMeshPro>().text);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.GetComponent<TextMeshPro>().fontSize.ToString());
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<TextMeshPro>().color));
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.titleKey, "Title");
            // The alignment value holds the selected index first and the option names after it.
            // For example, "0;Left;Centre;Right" selects Left, as traced in UpdateAttrib.
            AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.textAlignmentKey, "0;Left;Centre;Right");
        }
        else if (boundObject.GetComponent<Text>())
        {
            // Legacy Text stores its colour under textColourKey rather than backgroundColourKey,
            // which matches the Text branch of the text colour update.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<Text>().text);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.GetComponent<Text>().fontSize.ToString());
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<Text>().color));
            AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.textAlignmentKey, "0;Left;Centre;Right");
        }
        else if (boundObject.GetComponent<TextMeshProUGUI>())
        {
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<TextMeshProUGUI>().text);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.GetComponent<TextMeshProUGUI>().fontSize.ToString());
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<TextMeshProUGUI>().color));
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.titleKey, "Title");
            AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.textAlignmentKey, "0;Left;Centre;Right");
        }
        else if (boundObject.GetComponent<InputField>())
        {
            // Legacy InputField has no font size of its own, so the size is read from the first
            // Text found among its children. No alignment attribute is added for this type.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<InputField>().text);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.GetComponentInChildren<Text>().fontSize.ToString());
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.titleKey, "Title"); // holds the prompting message in this case
            // The background colour recorded here is the normal-state colour of the field's
            // ColorBlock, not an Image colour.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<InputField>().colors.normalColor));
        }
        else if (boundObject.GetComponent<TMP_InputField>())
        {
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<TMP_InputField>().text);
            // TMP_InputField values are read from named children: "Text Area/Text" holds the typed
            // text, "Placeholder" the prompt, and "Background" the underline image. Transform.Find
            // returns null when a name is missing, so a prefab without this hierarchy makes these
            // lines throw.
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, boundObject.transform.Find("Text Area").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize.ToString());
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Text Area").Find("Text").GetComponent<TextMeshProUGUI>().color));
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.titleKey, "Title");
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.titleColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>().color));
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<TMP_InputField>().colors.normalColor));
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.underlineColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Background").GetComponent<Image>().color));
        }
        // The behaviour attribute is added for every component type, always last and always
        // starting empty.
        AddAttrib(XmlAttrib.eType.atEmptySearchableDropDown, XmlAttrib.behaviourKey, "");
    }

    /// <summary>
    /// Destroy this widget (remove listeners)
    /// </summary>
    public override void Destroy()
    {
        // The widget leaves the static list before the base teardown runs.
        allInputFields.Remove(this);
        base.Destroy();
    }

    /// <summary>
    /// Remove this widget
    /// </summary>
    public override void Remove()
    {
        // Same unregistering as Destroy, but followed by base.Remove instead of base.Destroy.
        allInputFields.Remove(this);
        base.Remove();
    }

    /// <summary>
    /// Add this widget to the lists needed 
    /// </summary>
    public override void AddToLists()
    {
        // The widget is added without checking for an existing entry, so calling this on a widget
        // that is already listed leaves two entries.
        allInputFields.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Update widget source data and xmg attribute which have changed
    /// </summary>
    /// <param name="_key">key of attribute</param>
    /// <param name="_value">value of attribute</param>
    /// <param name="updateNode">update the xml node (default true)</param>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Each recognised key is first applied to the live component. Every key, recognised or
        // not, then reaches base.UpdateAttrib at the end; only an empty alignment value returns
        // before that.
        if (_key == XmlAttrib.textKey.key)
        { // this only works for text type
            // The component order is the same as in the constructor, so the component that seeded
            // an attribute is the one that gets updated.
            if (boundObject.GetComponent<TextMeshPro>())
            {
                boundObject.GetComponent<TextMeshPro>().text = _value;
            }
            else if (boundObject.GetComponent<Text>())
            {
                boundObject.GetComponent<Text>().text = _value;
            }
            else if (boundObject.GetComponent<TextMeshProUGUI>())
            {
                boundObject.GetComponent<TextMeshProUGUI>().text = _value;
            }
            else if (boundObject.GetComponent<InputField>())
            {
                boundObject.GetComponent<InputField>().text = _value;
            }
            else if (boundObject.GetComponent<TMP_InputField>())
            {
                boundObject.GetComponent<TMP_InputField>().text = _value;
            }
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            if (boundObject.GetComponent<TextMeshPro>())
            {
                boundObject.GetComponent<TextMeshPro>().fontSize = WidgetHelper.StringToFloat(_value);
            }
            else if (boundObject.GetComponent<Text>())
            {
                // Legacy Text takes an integer size, so the parsed float is truncated toward zero:
                // "14.7" becomes 14.
                boundObject.GetComponent<Text>().fontSize = (int)WidgetHelper.StringToFloat(_value);
            }
            else if (boundObject.GetComponent<TextMeshProUGUI>())
            {
                boundObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value);
            }
            else if (boundObject.GetComponent<TMP_InputField>())
            {
                // TMP_InputField resizes both the placeholder and the typed text, so the prompt
                // and the input stay the same size. Legacy InputField has no branch here, so base
                // stores its size attribute but the component is not changed.
                boundObject.transform.Find("Placeholder").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value);
                boundObject.transform.Find("Text Area").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value);
            }
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // Legacy Text has no branch for this key, because its constructor branch records
            // colour under textColourKey instead.
            if (boundObject.GetComponent<TextMeshPro>())
            {
                boundObject.GetComponent<TextMeshPro>().color = WidgetHelper.StringToColour(_value);
            }
            else if (boundObject.GetComponent<TextMeshProUGUI>())
            {
                boundObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }
            else if (boundObject.GetComponent<InputField>())
            {
                // ColorBlock is a struct returned by value, so it is copied, changed and assigned
                // back. Setting normalColor on the property directly would not compile.
                ColorBlock cb = boundObject.GetComponent<InputField>().colors;
                cb.normalColor = WidgetHelper.StringToColour(_value);
                boundObject.GetComponent<InputField>().colors = cb;
                // For the legacy InputField, the same colour is also applied to the
                // "Background/Filled" image.
                boundObject.transform.Find("Background").Find("Filled").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else if (boundObject.GetComponent<TMP_InputField>())
            {
                ColorBlock cb = boundObject.GetComponent<TMP_InputField>().colors;
                cb.normalColor = WidgetHelper.StringToColour(_value);
                boundObject.GetComponent<TMP_InputField>().colors = cb;
            }
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // this only works for text type
            if (boundObject.GetComponent<TMP_InputField>())
            {
                // Only TMP_InputField and legacy Text respond to this key, matching the two
                // constructor branches that add it.
                boundObject.transform.Find("Text Area").Find("Text").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }
            else if (boundObject.GetComponent<Text>())
            {
                boundObject.GetComponent<Text>().color = WidgetHelper.StringToColour(_value);
            }
        }
        else if (_key == XmlAttrib.titleKey.key)
        {
            // This is applied to the "Placeholder" child whatever the component type, so the bound
            // object must have a child with that name holding a TextMeshProUGUI.
            boundObject.transform.Find("Placeholder").gameObject.GetComponent<TextMeshProUGUI>().text = _value;
        }
        else if (_key == XmlAttrib.textAlignmentKey.key)
        {
            // An empty value returns before base.UpdateAttrib, so the stored attribute stays
            // unchanged.
            if (_value == "")
            {
                return;
            }
            // For example, "2;Left;Centre;Right" splits into ["2","Left","Centre","Right"], and i
            // = 2 + 1 = 3 selects "Right". The index must be smaller than the number of option
            // names, or sa[i] throws IndexOutOfRangeException.
            string[] sa = _value.Split(';');
            int i = WidgetHelper.StringToInt(sa[0]) + 1; // offset because we have an empty first entry

            // Alignment is applied only to TextMeshProUGUI and legacy Text. TextMeshPro also gets
            // this attribute at construction, but for it base stores the value and the component
            // is left as it was.
            if (boundObject.GetComponent<TextMeshProUGUI>())
            {
                // An option name other than Left, Centre or Right leaves the alignment unchanged.
                if (sa[i] == "Left")
                {
                    boundObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Left;
                }
                else if (sa[i] == "Centre")
                {
                    boundObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
                }
                else if (sa[i] == "Right")
                {
                    boundObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Right;
                }

            }
            else if (boundObject.GetComponent<Text>())
            {
                if (sa[i] == "Left")
                {
                    // Legacy Text uses vertically centred anchors, so only the horizontal position
                    // changes.
                    boundObject.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                }
                else if (sa[i] == "Centre")
                {
                    boundObject.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                }
                else if (sa[i] == "Right")
                {
                    boundObject.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
                }
            }
        }
        else if (_key == XmlAttrib.titleColourKey.key)
        {
            // Like the title, this requires a "Placeholder" child holding a TextMeshProUGUI.
            boundObject.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.underlineColourKey.key)
        {
            // Both the "Background" image and its "Filled" child get the colour, so the two always
            // match after this update.
            boundObject.transform.Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.Find("Background").Find("Filled").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
        }
        // Base receives the key, the value and updateNode in every case that reaches this point.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Smart Update an attribute with the given SharedVar
    /// </summary>
    /// <param name="_key">the key for the attribute</param>
    /// <param name="_varDesc">the SharedVariable holding the new data</param>
    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
        // This mirrors UpdateAttrib but takes the value from a shared variable and checks the
        // variable's type first. Every default branch below returns before base.SmartUpdateAttrib
        // is called.
        if (_key == XmlAttrib.textKey.key)
        { // this only works for text type
            // Every listed type is written as the string returned by GetValue. Types that are not
            // listed leave the component untouched and skip the base call.
            switch (_varDesc.GetVarType())
            {
                case AlrotecUnity.SharedVarType.STRING:
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.INT:
                case AlrotecUnity.SharedVarType.TIME:
                case AlrotecUnity.SharedVarType.DATE:
                case AlrotecUnity.SharedVarType.BOOL:
                case AlrotecUnity.SharedVarType.LIST:
                case AlrotecUnity.SharedVarType.LIST_SELECTION:
                    if (boundObject.GetComponent<TextMeshPro>())
                    {
                        boundObject.GetComponent<TextMeshPro>().text = _varDesc.GetValue();
                    }
                    else if (boundObject.GetComponent<Text>())
                    {
                        boundObject.GetComponent<Text>().text = _varDesc.GetValue();
                    }
                    else if (boundObject.GetComponent<TextMeshProUGUI>())
                    {
                        boundObject.GetComponent<TextMeshProUGUI>().text = _varDesc.GetValue();
                    }
                    else if (boundObject.GetComponent<InputField>())
                    {
                        boundObject.GetComponent<InputField>().text = _varDesc.GetValue();
                    }
                    else if (boundObject.GetComponent<TMP_InputField>())
                    {
                        boundObject.GetComponent<TMP_InputField>().text = _varDesc.GetValue();
                    }
                    break;
                default:
                    return; // these types cannnot be converted to text
            }
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            switch (_varDesc.GetVarType())
            {
                // An INT variable is parsed with StringToInt, so Text gets it without truncation.
                // FLOAT and STRING go through StringToFloat as in UpdateAttrib, so "12.9" gives a
                // Text size of 12.
                case AlrotecUnity.SharedVarType.INT:
                    if (boundObject.GetComponent<TextMeshPro>())
                    {
                        boundObject.GetComponent<TextMeshPro>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<Text>())
                    {
                        boundObject.GetComponent<Text>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<TextMeshProUGUI>())
                    {
                        boundObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<TMP_InputField>())
                    {
                        boundObject.transform.Find("Placeholder").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                        boundObject.transform.Find("Text Area").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                    }
                    break;
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    if (boundObject.GetComponent<TextMeshPro>())
                    {
                        boundObject.GetComponent<TextMeshPro>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<Text>())
                    {
                        boundObject.GetComponent<Text>().fontSize = (int)WidgetHelper.StringToFloat(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<TextMeshProUGUI>())
                    {
                        boundObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    }
                    else if (boundObject.GetComponent<TMP_InputField>())
                    {
                        boundObject.transform.Find("Placeholder").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                        boundObject.transform.Find("Text Area").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    }
                    break;
                // Variable types other than INT, FLOAT and STRING return here without calling
                // base.
                default:
                    return; // these types cannnot be converted to text
            }
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // The colour comes from DecodeColour on the shared variable, and no variable type is
            // checked before that call.
            if (boundObject.GetComponent<TextMeshPro>())
            {
                boundObject.GetComponent<TextMeshPro>().color = DecodeColour(_varDesc);
            }
            else if (boundObject.GetComponent<TextMeshProUGUI>())
            {
                boundObject.GetComponent<TextMeshProUGUI>().color = DecodeColour(_varDesc);
            }
            else 
            if (boundObject.GetComponent<InputField>())
            {
                ColorBlock cb = boundObject.GetComponent<InputField>().colors;
                cb.normalColor = DecodeColour(_varDesc);
                boundObject.GetComponent<InputField>().colors = cb;
                boundObject.transform.Find("Background").Find("Filled").GetComponent<Image>().color = DecodeColour(_varDesc);
            }
            else if (boundObject.GetComponent<TMP_InputField>())
            {
                ColorBlock cb = boundObject.GetComponent<TMP_InputField>().colors;
                cb.normalColor = DecodeColour(_varDesc);
                boundObject.GetComponent<TMP_InputField>().colors = cb;
            }
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // this only works for text type
            if (boundObject.GetComponent<TMP_InputField>())
            {
                boundObject.transform.Find("Text Area").Find("Text").GetComponent<TextMeshProUGUI>().color = DecodeColour(_varDesc);
            }
            else if (boundObject.GetComponent<Text>())
            {
                boundObject.GetComponent<Text>().color = DecodeColour(_varDesc);
            }
        }
        else if (_key == XmlAttrib.titleKey.key)
        {
            // Only STRING, FLOAT and BOOL variables set the placeholder text.
            switch (_varDesc.GetVarType())
            {
                case AlrotecUnity.SharedVarType.STRING:
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.BOOL:
                    boundObject.transform.Find("Placeholder").gameObject.GetComponent<TextMeshProUGUI>().text = _varDesc.GetValue();
                    break;
                default:
                    return; // these types cannnot be converted to text
            }
        }
        else if (_key == XmlAttrib.textAlignmentKey.key)
        {
            // An empty value returns before base.SmartUpdateAttrib, so nothing is changed or
            // passed on.
            if (_varDesc.GetValue() == "")
            {
                return;
            }
            // Only STRING variables are accepted, because the value must have the
            // "index;option;option" form traced in UpdateAttrib.
            if (_varDesc.GetVarType() != AlrotecUnity.SharedVarType.STRING) // in this case we expect the index of the item as well as the item itself
            {
                return;
            }
            string[] sa = _varDesc.GetValue().Split(';');
            int i = WidgetHelper.StringToInt(sa[0]) + 1; // offset because we have an empty first entry

            if (boundObject.GetComponent<TextMeshProUGUI>())
            {
                if (sa[i] == "Left")
                {
                    boundObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Left;
                }
                else if (sa[i] == "Centre")
                {
                    boundObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
                }
                else if (sa[i] == "Right")
                {
                    boundObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Right;
                }

            }
            else if (boundObject.GetComponent<Text>())
            {
                if (sa[i] == "Left")
                {
                    boundObject.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                }
                else if (sa[i] == "Centre")
                {
                    boundObject.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                }
                else if (sa[i] == "Right")
                {
                    boundObject.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
                }
            }
        }
        // Every key reaches this call except the early returns above.
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    /// <summary>
    /// A callback to handle a click on the input field
    /// </summary>
    public void OnCliked()
    {
        // Unity's bool test on boundObject is false for a destroyed object as well as for null.
        // The click is forwarded only while the object exists and carries an AlrotecConnector;
        // otherwise nothing happens.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        { // if we are already bound to a connector then do the ping here
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    /// <summary>
    /// Create a copy of this widget, with a dictionary for replacing the variables with their own dictionary equivalents if any
    /// </summary>
    /// <param name="_parent">the parent xml node, if null use this original parent</param>
    /// <param name="_keepName">whether to keep the original widget NAME -> default false</param>
    /// <returns>a copy of this widget</returns>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // This maps each attribute key to its shared-variable binding, and it is read for every
        // attribute except the name.
        Dictionary<string, string> sharedVarDict = GetSharedVarToDictionary();
        if (sharedVarDict == null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }
        WidgetInputField wi = null;
        // A null parent places the copy under this widget's own parent.
        if (_parent == null)
        {
            // The prefab name is read from the ReferenceComponent on the bound object, so the copy
            // is built from the same prefab.
            wi = new WidgetInputField(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            wi = new WidgetInputField(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        // The new widget's constructor has already added its default attributes in the fixed
        // order. This loop overwrites each one with this widget's value, and through UpdateAttrib
        // the value is also applied to the copy's component.
        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // The name is not copied. A unique name based on the source object's name is
                // generated instead, so the two widgets do not share a name.
                wi.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
            }
            else
            {
                wi.UpdateAttrib(attrib.name.key, attrib.value);
                // The binding is looked up by key, so the dictionary needs an entry for every
                // attribute except the name, or the indexer throws KeyNotFoundException.
                wi.SetSharedVar(attrib.name.key, sharedVarDict[attrib.name.key]);
            }
        }

        // This runs after the loop, so the forced original name replaces the generated one.
        if (_keepName)
        {
            wi.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }
        // The base copy runs last, after every attribute has been set on the new widget.
        base.Copy(wi);
        
        return wi; // return the new widget
    }
}
