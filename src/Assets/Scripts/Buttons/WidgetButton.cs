/*
 * Binds a button prefab instance to an XML node of editable attributes and keeps the two in step.
 * The constructor reads the prefab's current sizes, sprites, texts and colours into attributes.
 * Which set it registers depends on the button component the prefab carries: ButtonManagerBasic,
 * then ButtonManager, then a plain Button. UpdateAttrib applies a literal string value and
 * SmartUpdateAttrib applies a value held in a SharedVar; both change the bound GameObject first
 * and then hand the key to the Widget base, except on their early returns. Copy builds a second
 * button from the same prefab and replays each attribute onto it, while a static list of buttons
 * is kept in step by the constructor, AddToLists, Remove and Destroy.
 */
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;
using static AlrotecUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The prefab is expected to have children named OffImage and OnImage, each with an Image that
/// already holds a sprite. The constructor and the width, height and text handlers look these up by
/// name and use them directly, so a prefab without them throws there.
/// </summary>
public class WidgetButton : Widget
{
    /// <summary>
    /// Shared by every WidgetButton. Entries are added in the constructor and in AddToLists, and
    /// removed in Remove and Destroy. List allows duplicates, so AddToLists on a button that is
    /// already listed adds a second entry, and each Remove takes out only one.
    /// </summary>
    private static List<WidgetButton> allButtons = new List<WidgetButton>();
    /// <summary>
    /// Fixed to ALROTEC_BUTTON for every instance; nothing in this class changes it.
    /// </summary>
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_BUTTON;

    /// <summary>
    /// boundObject is used from the first statement on, so it is already set up by the time the
    /// base constructor returns.
    /// </summary>
    public WidgetButton(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.buttonNodeName, _parent, _prefabName)
    {
        // The instance is listed before any attribute work, so it stays in the list even if a
        // later child lookup in this constructor throws.
        allButtons.Add(this);

        // Attaches an AlrotecTask component to the bound GameObject before the attributes are
        // registered.
        boundObject.AddComponent<AlrotecTask>();
        // The name comes from WidgetHelper.GenerateUniqueName, so two buttons made from the same
        // prefab start with different names. Each AddAttrib call passes a type, a key, a default
        // string and a final flag, which is true for every attribute here except the prefab name.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);
        // The prefab name is the one attribute registered with the final flag false. Copy later
        // reads it back to build the duplicate from the same prefab.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString(), true);
        // Position starts at 0,0, while width and height take the prefab's current RectTransform
        // rect, so a new button keeps its authored size. Sizes are stored as float strings; for
        // example, a 160 by 30 rect gives "160" and "30".
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString(), true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.GetComponent<RectTransform>().rect.height.ToString(), true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "", true);
        // The two-state option is offered only for prefabs that carry a TwoStateButtonManager, and
        // it starts as false.
        if (boundObject.GetComponent<TwoStateButtonManager>())
        {
            AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.twoStateButtonKey, false.ToString(), true);
        }
        // The up state maps to the OffImage child and the down state to OnImage. Their defaults
        // are the names of the sprites already set there, and UpdateAttrib later turns such a name
        // back into a sprite.
        AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.upStateKey, boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite.name, true);        
        AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.downStateKey, boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite.name, true);

        // The highlight image is registered only when a Highlighted child exists, and its sprite
        // is read from that child's Background.
        if (boundObject.transform.Find("Highlighted"))
        {
            AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.highlightImage, boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite.name, true);
        }

        // Exactly one of the three branches runs, tested in this order, so a prefab with both
        // ButtonManagerBasic and ButtonManager is treated as basic. A prefab with none of the
        // three registers no text or colour attributes at all.
        if (boundObject.GetComponent<ButtonManagerBasic>())
        {
            // Basic layout: the label and font size come from a Text child, the background colour
            // from the root Image, and the text colour from the first TextMeshProUGUI found on the
            // root or below it.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<ButtonManagerBasic>().buttonText, true);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textFontKey, boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize.ToString(), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.GetComponentInChildren<TextMeshProUGUI>().color), true);
        }
        else if (boundObject.GetComponent<ButtonManager>())
        {
            // ButtonManager prefabs come in two shapes: the label sits either directly under the
            // root or under a Normal child. The font size is read from whichever Text exists.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.GetComponent<ButtonManager>().buttonText, true);
            if (boundObject.transform.Find("Text"))
                AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textFontKey, boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize.ToString(), true);
            else
                AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textFontKey, boundObject.transform.Find("Normal").Find("Text").GetComponent<TextMeshProUGUI>().fontSize.ToString(), true);
            // The background colour is taken from Normal/Background when that path exists, and
            // from the root Image otherwise.
            if (boundObject.transform.Find("Normal") && boundObject.transform.Find("Normal").Find("Background"))
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Normal").Find("Background").GetComponent<Image>().color), true);
            else
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.GetComponentInChildren<TextMeshProUGUI>().color), true);

        }
        else if (boundObject.GetComponent<Button>())
        {
            // The plain Button layout keeps separate texts and colours for the on and off faces,
            // each read from a Text child of OnImage or OffImage. The font size is taken from the
            // off face only.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.onTextKey, boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text, true);
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.offTextKey, boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text, true);
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textFontKey, boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize.ToString(), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("OnImage").GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("OffImage").GetComponent<Image>().color), true);
            // The highlighted colour is registered only if a Highlighted child exists.
            if (boundObject.transform.Find("Highlighted"))
                AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.highLightedColour, WidgetHelper.ColourToString(boundObject.transform.Find("Highlighted").Find("Background").GetComponent<Image>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.onTextColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color), true);
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.offTextColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color), true);
        }
        //add message output fields
        AddAttrib(XmlAttrib.eType.atActionDropDown, XmlAttrib.actionKey, "", true);
        // The second action is registered for every button, not only two-state ones; the two-state
        // setting later switches it through UpdateAttribInspect.
        AddAttrib(XmlAttrib.eType.atActionDropDown, XmlAttrib.actionTwoKey, "", true);

        // Leaves the new button showing its up face, with OffImage active and OnImage hidden.
        if (boundObject.transform.Find("OffImage"))
        {
            boundObject.transform.Find("OffImage").gameObject.SetActive(true);
        }
        if (boundObject.transform.Find("OnImage"))
        {
            boundObject.transform.Find("OnImage").gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Drops the instance from the static list before the base teardown runs.
    /// </summary>
    public override void Destroy()
    {
        allButtons.Remove(this);
        base.Destroy();
    }

    /// <summary>
    /// Same list removal as Destroy, followed by the base Remove; AddToLists is the counterpart
    /// that puts the instance back.
    /// </summary>
    public override void Remove()
    {
        allButtons.Remove(this);
        base.Remove();
    }

    /// <summary>
    /// Re-adds the instance to the static list, then calls the base AddToLists.
    /// </summary>
    public override void AddToLists()
    {
        allButtons.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Forwards a click to the AlrotecConnector on the bound object.
    /// </summary>
    public void OnCliked()
    {
        // Unity's object test is false for a destroyed GameObject as well as a null one, so a
        // click after destruction does nothing. A bound object without a connector also ignores
        // the click.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
        
    }

    /// <summary>
    /// Applies one attribute, given as a string, to the bound object, then passes the same key,
    /// value and updateNode on to base.UpdateAttrib. Keys without a branch here go straight to the
    /// base. Only the empty-value cases of downStateKey, highlightImage, actionKey and actionTwoKey
    /// return before the base call. Branches that only log an error still fall through to it.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (_key == XmlAttrib.enabledToggleKey.key)
        {
            // enabledToggleKey drives SetActive on the whole bound object, so a disabled button is
            // hidden together with all its children.
            boundObject.SetActive(WidgetHelper.StringToBool(_value));
        }
        else if (_key == XmlAttrib.visibleKey.key)
        {

        }
        else if (_key == XmlAttrib.enabledKey.key)
        {

        }
        else if (_key == XmlAttrib.widthKey.key)
        {
            // Width resizes the OffImage, OnImage and, if present, Highlighted children, not the
            // root. Each child gets the new width with the root's current height; for value "120"
            // and a root 40 high, sizeDelta becomes (120, 40).
            boundObject.transform.Find("OffImage").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.GetComponent<RectTransform>().rect.height);
            boundObject.transform.Find("OnImage").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.GetComponent<RectTransform>().rect.height);
            if (boundObject.transform.Find("Highlighted"))
                boundObject.transform.Find("Highlighted").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.GetComponent<RectTransform>().rect.height);
        }
        else if (_key == XmlAttrib.heightKey.key)
        {
            // Height mirrors width: the root's current width is kept and only the height comes
            // from the value.
            boundObject.transform.Find("OffImage").GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
            boundObject.transform.Find("OnImage").GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
            if (boundObject.transform.Find("Highlighted"))
                boundObject.transform.Find("Highlighted").GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
        }
        else if (_key == XmlAttrib.textKey.key)
        {
            // ButtonManagerBasic is tested before ButtonManager, matching the constructor.
            // UpdateUI is called after buttonText is set so the manager redraws its label.
            if (boundObject.GetComponent<ButtonManagerBasic>())
            {
                boundObject.GetComponent<ButtonManagerBasic>().buttonText = _value;
                boundObject.GetComponent<ButtonManagerBasic>().UpdateUI();
            }
            else if (boundObject.GetComponent<ButtonManager>())
            {
                boundObject.GetComponent<ButtonManager>().buttonText = _value;
                boundObject.GetComponent<ButtonManager>().UpdateUI();
            }
            else
                Debug.LogError("WidgetButton::UpdateAttrib -> cant change " + XmlAttrib.textKey);
        }
        else if (_key == XmlAttrib.onTextKey.key)
        {
            // On and off labels are written straight to the TextMeshProUGUI of each face's Text
            // child.
            boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = _value;
        }
        else if (_key == XmlAttrib.offTextKey.key)
        {
            // The off label is set the same way, on OffImage/Text.
            boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = _value;
        }
        else if (_key == XmlAttrib.textFontKey.key)
        {
            // A Text child directly under the root gets the size. Otherwise the size goes to
            // SetTextSizeOfChildren with the bound object, as for layouts whose label sits under
            // Normal or under the two faces.
            if (boundObject.transform.Find("Text"))
                boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_value);
            else
                SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_value));
        }
        else if (_key == XmlAttrib.twoStateButtonKey.key)
        {
            // The TwoStateButtonManager, when present, gets the parsed flag. The inspector step
            // below runs whether or not that component exists.
            if (boundObject.GetComponent<TwoStateButtonManager>())
            {
                boundObject.GetComponent<TwoStateButtonManager>().twoState = WidgetHelper.StringToBool(_value);
            }

            // Both branches request an inspector rebuild; they differ only in the flag passed to
            // UpdateAttribInspect for the second action, which is true for two-state buttons.
            if (WidgetHelper.StringToBool(_value))
            {
                UpdateAttribInspect(XmlAttrib.actionTwoKey.key, true);
                AlrotecInspector.rebuildInspector = true;
            }
            else
            {
                UpdateAttribInspect(XmlAttrib.actionTwoKey.key, false);
                AlrotecInspector.rebuildInspector = true;
            }
        }
        else if (_key == XmlAttrib.upStateKey.key)
        {

            // In external mode the communicator is first asked for the images named by the value,
            // with this widget passed along. The local lookup below runs in either mode.
            if (PanelManager.isExternal)
            {
                PanelManager.communicator.GetImages(_value, this);
            }

            // Unlike downStateKey, an empty value is not rejected first, so it goes through the
            // lookup below.
            try
            {
                // The sprite is replaced only when the image has none or its name differs from the
                // value, so setting the same name again keeps the existing sprite.
                if (boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite == null || boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite.name != _value)
                    boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_value);

                // If the lookup gave no sprite, the failedImage texture from Resources is wrapped
                // in a sprite. The sprite covers the whole texture, has its pivot at the
                // lower-left corner and one pixel per unit, so the button shows a placeholder
                // rather than nothing.
                if (boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite == null)
                {
                    Texture2D failedTexture;
                    Sprite newSprite;
                    failedTexture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                    newSprite = Sprite.Create(failedTexture, new Rect(0.0f, 0.0f, failedTexture.width, failedTexture.height), new Vector2(0, 0), 1f);
                    boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite = newSprite;
                }
            }
            catch
            {
                // Any exception from the lookup or the assignment ends with the same placeholder
                // sprite.
                Texture2D failedTexture;
                Sprite newSprite;
                failedTexture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                newSprite = Sprite.Create(failedTexture, new Rect(0.0f, 0.0f, failedTexture.width, failedTexture.height), new Vector2(0, 0), 1f);
                boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite = newSprite;
            }

            // The LoadInIcons component on the panel manager's object is told which image changed.
            // Up is flagged and the down and highlight flags are cleared, so exactly one of the
            // three is set after this key; the panel manager's object needs that component for
            // these lines.
            if(panelManager != null)
            {
                panelManager.gameObject.GetComponent<LoadInIcons>().upSpriteChange = true;
                panelManager.gameObject.GetComponent<LoadInIcons>().downSpriteChange = false;
                panelManager.gameObject.GetComponent<LoadInIcons>().highlightImageChange = false;
            }
            else
            {
                Debug.LogWarning("WidgetButton -> no panelManager");
            }
            
        }
        else if (_key == XmlAttrib.downStateKey.key)
        {
            // An empty down-state value returns at once, leaving the sprite and icon flags as they
            // were, and base.UpdateAttrib is not called.
            if (_value == "")
                return;

            // Same external image request as for the up state.
            if (PanelManager.isExternal)
            {
                PanelManager.communicator.GetImages(_value, this);
            }
            

            try
            {
                // Same name check as the up state, applied to OnImage.
                if (boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite == null || boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite.name != _value)
                    boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_value);

                // A null result gets the failedImage placeholder, as for the up state.
                if(boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite == null)
                {
                    Texture2D failedTexture;
                    Sprite newSprite;
                    failedTexture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                    newSprite = Sprite.Create(failedTexture, new Rect(0.0f, 0.0f, failedTexture.width, failedTexture.height), new Vector2(0, 0), 1f);
                    boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite = newSprite;
                }
            }
            catch
            {
                // An exception also ends with the placeholder on OnImage.
                Texture2D failedTexture;
                Sprite newSprite;
                failedTexture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                newSprite = Sprite.Create(failedTexture, new Rect(0.0f, 0.0f, failedTexture.width, failedTexture.height), new Vector2(0, 0), 1f);
                boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite = newSprite;
            }
            

            // Flags the down image as the changed one and clears the up and highlight flags.
            if (panelManager != null)
            {
                panelManager.gameObject.GetComponent<LoadInIcons>().downSpriteChange = true;
                panelManager.gameObject.GetComponent<LoadInIcons>().upSpriteChange = false;
                panelManager.gameObject.GetComponent<LoadInIcons>().highlightImageChange = false;
            }
            else
            {
                Debug.LogWarning("WidgetButton -> no panelManager");
            }
        }
        else if (_key == XmlAttrib.highlightImage.key)
        {
            // An empty highlight value returns before any change and before the base call.
            if (_value == "")
                return;

            // There is no external image request for this key, and a null result from
            // StringToSprite is assigned as it is. Only an exception triggers the fallback.
            try
            {
                // The same name check as the up and down states avoids reloading a sprite that is
                // already set.
                if (boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite == null || boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite.name != _value)
                    boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_value);
            }
            catch
            {
                // The fallback here is the sprite named Basic Filled(200ppu), not the failedImage
                // texture used for the up and down states.
                boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite("Basic Filled(200ppu)");
            }

            // Highlight is flagged as the changed image and the up and down flags are cleared.
            if (panelManager != null)
            {
                panelManager.gameObject.GetComponent<LoadInIcons>().highlightImageChange = true;
                panelManager.gameObject.GetComponent<LoadInIcons>().downSpriteChange = false;
                panelManager.gameObject.GetComponent<LoadInIcons>().upSpriteChange = false;
            }
            else
            {
                Debug.LogWarning("WidgetButton -> no panelManager");
            }
        }
        else if (_key == XmlAttrib.onColourKey.key)
        {
            // Face colours are parsed with StringToColour and applied only when the face child
            // exists. A missing child leaves the colour unchanged, but the base call still runs.
            if (boundObject.transform.Find("OnImage"))
                boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.offColourKey.key)
        {
            // The off face colour follows the same rule on OffImage.
            if (boundObject.transform.Find("OffImage"))
                boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.highLightedColour.key)
        {
            // The highlighted colour goes to the Background under Highlighted, and only when
            // Highlighted exists.
            if (boundObject.transform.Find("Highlighted"))
                boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.onTextColourKey.key)
        {
            // Text colours per face are set on the Text child of OnImage or OffImage, guarded by
            // the face's presence.
            if(boundObject.transform.Find("OnImage"))
                boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.offTextColourKey.key)
        {
            if(boundObject.transform.Find("OffImage"))
                boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // For the Normal/Background layout the colour is written to both the Normal and
            // Highlighted backgrounds, so this path also needs Highlighted/Background. Otherwise
            // the root Image is coloured, and with neither an error is logged before the base
            // call.
            if (boundObject.transform.Find("Normal") && boundObject.transform.Find("Normal").Find("Background"))
            {
                boundObject.transform.Find("Normal").Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                boundObject.transform.Find("Highlighted").Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else if (boundObject.GetComponent<Image>())
                boundObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            else
                Debug.LogError("WidgetButton::UpdateAttrib -> cant change " + XmlAttrib.backgroundColourKey);
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // GetComponentInChildren returns the first TextMeshProUGUI on the root or its
            // children, so only that one label is recoloured.
            if (boundObject.GetComponentInChildren<TextMeshProUGUI>())
                boundObject.GetComponentInChildren<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            else
                Debug.LogError("WidgetButton::UpdateAttrib -> cant change " + XmlAttrib.textColourKey);
        }
        else if (_key == XmlAttrib.actionKey.key && _value == "")
        {
            // An empty action value stops here, so it is never passed to the base.
            return;
        }
        else if (_key == XmlAttrib.actionTwoKey.key && _value == "")
        {
            // The same empty-value stop applies to the second action.
            return;
        }

        // Every path that did not return above ends here, including keys this class does not
        // handle and branches that only logged an error.
        base.UpdateAttrib(_key, _value, updateNode);
    }
    
    /// <summary>
    /// Applies one attribute whose value comes from a SharedVar instead of a literal string. For
    /// sizes, texts and the two-state flag, the var's type picks the parser, and an unsupported
    /// type logs a warning and returns without calling the base. Colour keys decode the var with
    /// DecodeColour and then write the applied colour back into it. All other paths end in
    /// base.SmartUpdateAttrib.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        
        // Width keeps the root's current height, as in UpdateAttrib.
        if (_key == XmlAttrib.widthKey.key)
        {
            // The (0, 0) start value is never applied, since the default case returns. INT vars
            // parse with StringToInt, FLOAT and STRING with StringToFloat; an INT var holding
            // "120" on a root 40 high gives (120, 40).
            Vector2 setWidth = new Vector2(0, 0);
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    setWidth = new Vector2(WidgetHelper.StringToInt(_varDesc.GetValue()), boundObject.GetComponent<RectTransform>().rect.height);
                    break;
                case SharedVarType.FLOAT:
                case SharedVarType.STRING:
                    setWidth = new Vector2(WidgetHelper.StringToFloat(_varDesc.GetValue()), boundObject.GetComponent<RectTransform>().rect.height);
                    break;
                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }
            
            boundObject.transform.Find("OffImage").GetComponent<RectTransform>().sizeDelta = setWidth;
            boundObject.transform.Find("OnImage").GetComponent<RectTransform>().sizeDelta = setWidth;
            if (boundObject.transform.Find("Highlighted"))
                boundObject.transform.Find("Highlighted").GetComponent<RectTransform>().sizeDelta = setWidth;

        }
        else if (_key == XmlAttrib.heightKey.key)
        {
            // Height uses the same type rules and keeps the root's current width.
            Vector2 setHeight = new Vector2(0, 0);
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    setHeight = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToInt(_varDesc.GetValue()));
                    break;
                case SharedVarType.FLOAT:
                case SharedVarType.STRING:
                    setHeight = new Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;
                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }
            boundObject.transform.Find("OffImage").GetComponent<RectTransform>().sizeDelta = setHeight;
            boundObject.transform.Find("OnImage").GetComponent<RectTransform>().sizeDelta = setHeight;
            if (boundObject.transform.Find("Highlighted"))
                boundObject.transform.Find("Highlighted").GetComponent<RectTransform>().sizeDelta = setHeight;
        }
        else if (_key == XmlAttrib.textKey.key)
        {
            // Text accepts STRING, INT and FLOAT vars and uses the var's string value unchanged,
            // so an INT var holding 7 shows "7".
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                case SharedVarType.INT:
                case SharedVarType.FLOAT:
                    if (boundObject.GetComponent<ButtonManagerBasic>())
                    {
                        boundObject.GetComponent<ButtonManagerBasic>().buttonText = _varDesc.GetValue();
                        boundObject.GetComponent<ButtonManagerBasic>().UpdateUI();
                    }
                    else if (boundObject.GetComponent<ButtonManager>())
                    {
                        boundObject.GetComponent<ButtonManager>().buttonText = _varDesc.GetValue();
                        boundObject.GetComponent<ButtonManager>().UpdateUI();
                    }
                    else
                        Debug.LogError("WidgetButton::UpdateAttrib -> cant change " + XmlAttrib.textKey);
                    break;

                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }
        }
        else if (_key == XmlAttrib.onTextKey.key)
        {
            // On-face text accepts the same three types and writes the string value to
            // OnImage/Text.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                case SharedVarType.INT:
                case SharedVarType.FLOAT:
                    boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = _varDesc.GetValue();
                    break;

                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }
        }
        else if (_key == XmlAttrib.offTextKey.key)
        {
            // Off-face text accepts the same three types and writes the string value to
            // OffImage/Text.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                case SharedVarType.INT:
                case SharedVarType.FLOAT:
                    boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = _varDesc.GetValue();
                    break;

                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }            
        }
        else if (_key == XmlAttrib.textFontKey.key)
        {
            // Font size: an INT var goes through StringToInt, and a FLOAT or STRING var through
            // StringToFloat. The size then goes to the root Text child or to
            // SetTextSizeOfChildren, as in UpdateAttrib.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    if (boundObject.transform.Find("Text"))
                        boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                    else
                        SetTextSizeOfChildren(boundObject, WidgetHelper.StringToInt(_varDesc.GetValue()));
                    break;

                case SharedVarType.FLOAT:
                case SharedVarType.STRING:
                    if (boundObject.transform.Find("Text"))
                        boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                    else
                        SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;

                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }
        }
        else if (_key == XmlAttrib.twoStateButtonKey.key)
        {
            // The two-state flag accepts only INT and STRING vars, both read with StringToBool. A
            // FLOAT or any other type logs a warning and returns without touching the inspector or
            // the base.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                case SharedVarType.STRING:
                    if (boundObject.GetComponent<TwoStateButtonManager>())
                    {
                        boundObject.GetComponent<TwoStateButtonManager>().twoState = WidgetHelper.StringToBool(_varDesc.GetValue());
                    }
                    if (WidgetHelper.StringToBool(_varDesc.GetValue()))
                    {
                        UpdateAttribInspect(XmlAttrib.actionTwoKey.key, true);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    else
                    {
                        UpdateAttribInspect(XmlAttrib.actionTwoKey.key, false);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    break;
                default:
                    Debug.LogWarning("WidgetButton::SmartUpdateAttrib() -> no type case for key = " + _key);
                    return;
            }
        }
        else if (_key == XmlAttrib.upStateKey.key)
        {
            // Unlike UpdateAttrib, there is no external image request here, and a null lookup
            // result is assigned as it is. Only an exception brings in the failedImage
            // placeholder.
            try
            {
                // The sprite is replaced only when it is missing or its name differs from the
                // var's value.
                if (boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite == null || boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite.name != _varDesc.GetValue())
                    boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_varDesc.GetValue());
            }
            catch
            {
                Texture2D failedTexture;
                Sprite newSprite;
                failedTexture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                newSprite = Sprite.Create(failedTexture, new Rect(0.0f, 0.0f, failedTexture.width, failedTexture.height), new Vector2(0, 0), 1f);
                boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().sprite = newSprite;
            }

            // Only the up and down flags are set here; highlightImageChange keeps whatever value
            // it had.
            if (panelManager != null)
            {
                panelManager.gameObject.GetComponent<LoadInIcons>().upSpriteChange = true;
                panelManager.gameObject.GetComponent<LoadInIcons>().downSpriteChange = false;
            }
            else
            {
                Debug.LogWarning("WidgetButton -> no panelManager");
            }

        }
        else if (_key == XmlAttrib.downStateKey.key)
        {
            // An empty var value returns before any change or base call, as in UpdateAttrib.
            if (_varDesc.GetValue() == "")
                return;
            try
            {
                if (boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite == null || boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite.name != _varDesc.GetValue())
                    boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_varDesc.GetValue());
            }
            catch
            {
                Texture2D failedTexture;
                Sprite newSprite;
                failedTexture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                newSprite = Sprite.Create(failedTexture, new Rect(0.0f, 0.0f, failedTexture.width, failedTexture.height), new Vector2(0, 0), 1f);
                boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().sprite = newSprite;
            }

            // Down is flagged and up cleared; the highlight flag is left as it was.
            if (panelManager != null)
            {
                panelManager.gameObject.GetComponent<LoadInIcons>().downSpriteChange = true;
                panelManager.gameObject.GetComponent<LoadInIcons>().upSpriteChange = false;
            }
            else
            {
                Debug.LogWarning("WidgetButton -> no panelManager");
            }
        }
        else if (_key == XmlAttrib.highlightImage.key)
        {
            // The highlight image from a var follows UpdateAttrib: empty returns early, an
            // exception falls back to Basic Filled(200ppu), and all three icon flags are updated.
            if (_varDesc.GetValue() == "")
                return;

            try
            {
                if (boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite == null || boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite.name != _varDesc.GetValue())
                    boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_varDesc.GetValue());
            }
            catch
            {
                boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().sprite = WidgetHelper.StringToSprite("Basic Filled(200ppu)");
            }
            if (panelManager != null)
            {
                panelManager.gameObject.GetComponent<LoadInIcons>().highlightImageChange = true;
                panelManager.gameObject.GetComponent<LoadInIcons>().downSpriteChange = false;
                panelManager.gameObject.GetComponent<LoadInIcons>().upSpriteChange = false;
            }
            else
            {
                Debug.LogWarning("WidgetButton -> no panelManager");
            }
        }
        else if (_key == XmlAttrib.onColourKey.key)
        {
            // DecodeColour turns the var into a Color, which is applied. The var is then
            // overwritten with ColourToString of the applied colour, the same text form the
            // constructor stores for colours.
            if (boundObject.transform.Find("OnImage"))
            {
                boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.transform.Find("OnImage").gameObject.GetComponent<Image>().color));
            }
        }
        else if (_key == XmlAttrib.offColourKey.key)
        {
            // The off face colour is decoded, applied and written back the same way.
            if (boundObject.transform.Find("OffImage"))
            {
                boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.transform.Find("OffImage").gameObject.GetComponent<Image>().color));
            }
        }
        else if (_key == XmlAttrib.highLightedColour.key)
        {
            if (boundObject.transform.Find("Highlighted"))
            {
                boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.transform.Find("Highlighted").Find("Background").gameObject.GetComponent<Image>().color));
            }
        }
        else if (_key == XmlAttrib.onTextColourKey.key)
        {
            if (boundObject.transform.Find("OnImage"))
            {
                boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.transform.Find("OnImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color));
            }
        }
        else if (_key == XmlAttrib.offTextColourKey.key)
        {
            if (boundObject.transform.Find("OffImage"))
            {
                boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.transform.Find("OffImage").Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color));
            }
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            if (boundObject.transform.Find("Normal") && boundObject.transform.Find("Normal").Find("Background"))
            {
                boundObject.transform.Find("Normal").Find("Background").GetComponent<Image>().color = DecodeColour(_varDesc);
                // DecodeColour is called again for the highlighted background. The var is then
                // rewritten from the Normal background's colour.
                boundObject.transform.Find("Highlighted").Find("Background").GetComponent<Image>().color = DecodeColour(_varDesc);                
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.transform.Find("Normal").Find("Background").gameObject.GetComponent<Image>().color));
            }
            else if (boundObject.GetComponent<Image>())
            {
                boundObject.GetComponent<Image>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.GetComponent<Image>().color));
            }
            else
                Debug.LogError("WidgetButton::UpdateAttrib -> cant change " + XmlAttrib.backgroundColourKey);
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // Recolours the first TextMeshProUGUI found on the root or below it, then writes that
            // colour back into the var.
            if (boundObject.GetComponentInChildren<TextMeshProUGUI>())
            {
                boundObject.GetComponentInChildren<TextMeshProUGUI>().color = DecodeColour(_varDesc);
                _varDesc.SetValue(WidgetHelper.ColourToString(boundObject.GetComponentInChildren<TextMeshProUGUI>().color));
            }
            else
                Debug.LogError("WidgetButton::UpdateAttrib -> cant change " + XmlAttrib.textColourKey);
        }
        else if (_key == XmlAttrib.actionKey.key && _varDesc.GetValue() == "")
        {
            // An empty action var stops here without reaching the base.
            return;
        }
        else if (_key == XmlAttrib.actionTwoKey.key && _varDesc.GetValue() == "")
        {
            // The same empty-value stop applies to the second action var.
            return;
        }

        // Reached by every handled key that did not return, and directly by keys not handled here.
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    /// <summary>
    /// Makes a new button from the same prefab and replays this button's attributes and shared-var
    /// links onto it. With _parent null the copy goes under this button's own parent, otherwise
    /// under _parent. The copy is a full WidgetButton, so its constructor also adds it to the
    /// static list and registers default attributes before the replay applies this button's values.
    /// </summary>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        
        // One shared-var entry per attribute key is read from this button before the copy is
        // built. A null result is only logged, and the copy goes on.
        Dictionary<string, string> sharedVarDict = GetSharedVarToDictionary();
        if (sharedVarDict == null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }

        WidgetButton newNode = null;
        // Picks the parent for the copy: this button's own parent when none is given.
        if (_parent == null)
        {
            newNode = new WidgetButton(parent, GetAttrib(XmlAttrib.prefabNameKey.key));
        }
        else
        {
            newNode = new WidgetButton(_parent, GetAttrib(XmlAttrib.prefabNameKey.key));
        }

        // The communicator adjusts the new object's components for the current live state before
        // any attribute is replayed.
        PanelManager.communicator.AlterWidgetComponents(newNode.boundObject, AlrotecCommunicator.isLive);

        // Each attribute goes through newNode.UpdateAttrib, so visuals, inspector flags and icon
        // flags change as if each value were set by hand.
        foreach (XmlAttrib attrib in this.attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // The name is not copied as is: a unique name is generated from this button's
                // name, so the copy gets its own name.
                newNode.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(GetAttrib(XmlAttrib.nameKey.key)), true);
            }
            else
            {
                newNode.UpdateAttrib(attrib.name.key, attrib.value, true);

                // Every other key also takes its shared-var link from sharedVarDict under the same
                // key.
                newNode.SetSharedVar(attrib.name.key, sharedVarDict[attrib.name.key]);
            }
        }

        // _keepName renames the copy back to the original name after the replay, through
        // ForceNameChange, so both buttons then carry the same name.
        if (_keepName)
        {
            newNode.ForceNameChange(this.GetAttrib(XmlAttrib.nameKey.key));
        }

        // base.Copy runs last, after the attributes and the name are settled, and the new button
        // is returned.
        base.Copy(newNode);

        return newNode;
    }
}
