/*
 * Represents one menu-option node whose attributes are mirrored onto a Unity button. The
 * constructor registers default name, action, colour, image, position, size and menu-action
 * attributes. When no button is passed in and the first menu carries AlrotecTypeMenu, it also
 * creates one from resources and parents it under the parent node's object. UpdateAttrib routes
 * each key to the matching Text, Button colour block, RectTransform or click listener, then passes
 * it on to the base node. ApplyAllAttribs and ApplyAttrib re-send stored values through that same
 * path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuOption : AlrotecXmlNode
{
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_MENUOPTION;
    UnityEngine.Events.UnityAction menuAction; // the listener of the current action, replaced when it is applied again
    public MenuOption(AlrotecXmlNode _parent, GameObject _button) : base(AlrotecXmlNode.menuOptionNodeName, _button, _parent)
    {
        // Alpha 125 of 255 makes the normal and highlight tints roughly half transparent.
        Color32 defaultNormalColor = new Color32(200, 200, 200, 125);
        Color32 defaultTextColor = new Color32(158, 170, 190, 255);
        Color32 defaultHiglightColor = new Color32(120, 150, 170, 125);
        Color32 defaultClickColor = new Color32(158, 170, 190, 255);

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, "Button", true);
        AddAttrib(XmlAttrib.eType.atActionDropDown, XmlAttrib.actionKey, "", true);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(defaultTextColor), true);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(defaultNormalColor), true);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.highLightedColour, WidgetHelper.ColourToString(defaultHiglightColor), true);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.clickedColourKey, WidgetHelper.ColourToString(defaultClickColor), true);
        AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.spriteImageKey, "", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", false);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", false);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, "100", false);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, "30", false);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.menuActionKey, "", false);
        // Only runs when no button is passed; the check reads allMenus[0], so at least one menu
        // must exist by then or the indexing throws.
        if (_button == null && WidgetMenu.allMenus[0].boundObject.GetComponent<AlrotecTypeMenu>())
        {
            _button = UnityEngine.Resources.Load<UnityEngine.GameObject>("ExternalResources/TreeViewControl/Button");
            // Instantiate clones the loaded prefab; the clone, not the asset, is what gets
            // parented, registered and wired to SetActiveState.
            _button = UnityEngine.Object.Instantiate(_button);
            _button.transform.SetParent(_parent.boundObject.transform);
            WidgetMenu.allOptions.Add(this);
            this.boundObject = _button;
            // SetParent keeps world scale by default, which can alter local scale under a scaled
            // canvas, so it is reset to 1.
            boundObject.GetComponent<RectTransform>().localScale = new UnityEngine.Vector2(1, 1);
            boundObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { WidgetMenu.SetActiveState(this); });
        }


    }

    public void ApplyAllAttribs()
    {
        foreach (XmlAttrib attr in this.attributes)
        {
            UpdateAttrib(attr.name.key, attr.value);
        }
    }

    /// <summary>
    /// Every attribute whose key matches is re-applied; an unknown key does nothing.
    /// </summary>
    public void ApplyAttrib(string _key)
    {
        foreach (XmlAttrib attr in this.attributes)
        {
            if (attr.name.key == _key)
            {
                UpdateAttrib(attr.name.key, attr.value);
            }
        }
    }

    /// <summary>
    /// With no bound object it returns before base.UpdateAttrib, so the value is not passed to the
    /// base implementation either.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (boundObject == null)
            return;

        if (_key == XmlAttrib.nameKey.key)
        {
            // Expects a child named Text carrying a UI Text component.
            boundObject.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = _value;
        }
        else if (_key == XmlAttrib.actionKey.key)
        {
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            boundObject.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // ColorBlock is a struct, so a copy is edited and assigned back; the same pattern is
            // used for each colour key.
            UnityEngine.UI.ColorBlock cb = boundObject.GetComponent<UnityEngine.UI.Button>().colors;
            cb.normalColor = WidgetHelper.StringToColour(_value);
            boundObject.GetComponent<UnityEngine.UI.Button>().colors = cb;
        }
        else if (_key == XmlAttrib.highLightedColour.key)
        {
            UnityEngine.UI.ColorBlock cb = boundObject.GetComponent<UnityEngine.UI.Button>().colors;
            cb.highlightedColor = WidgetHelper.StringToColour(_value);
            boundObject.GetComponent<UnityEngine.UI.Button>().colors = cb;
        }
        else if (_key == XmlAttrib.clickedColourKey.key)
        {
            UnityEngine.UI.ColorBlock cb = boundObject.GetComponent<UnityEngine.UI.Button>().colors;
            // The clicked colour attribute sets the button's selected tint.
            cb.selectedColor = WidgetHelper.StringToColour(_value);
            boundObject.GetComponent<UnityEngine.UI.Button>().colors = cb;
        }
        else if (_key == XmlAttrib.xPosKey.key)
        {
            // Only x changes and y is kept; assigning a Vector2 also sets local z to 0.
            boundObject.GetComponent<RectTransform>().localPosition = new UnityEngine.Vector2(WidgetHelper.StringToFloat(_value), boundObject.GetComponent<RectTransform>().localPosition.y);
        }
        else if (_key == XmlAttrib.yPosKey.key)
        {
            boundObject.GetComponent<RectTransform>().localPosition = new UnityEngine.Vector2(boundObject.GetComponent<RectTransform>().localPosition.x, WidgetHelper.StringToFloat(_value));
        }
        else if (_key == XmlAttrib.widthKey.key)
        {
            // The other axis comes from the current rect size, so width and height can be set one
            // at a time.
            boundObject.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(WidgetHelper.StringToFloat(_value), boundObject.GetComponent<RectTransform>().rect.height);
        }
        else if (_key == XmlAttrib.heightKey.key)
        {
            boundObject.GetComponent<RectTransform>().sizeDelta = new UnityEngine.Vector2(boundObject.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
        }
        else if (_key == XmlAttrib.menuActionKey.key)
        {
            // The previous listener is removed first, so re-applying the attribute does not stack
            // handlers.
            if (menuAction != null) boundObject.GetComponent<Button>().onClick.RemoveListener(menuAction);
            // With no matching action name, the old listener is gone and the button is left with
            // no menu action.
            foreach (KeyValuePair<string, System.Func<List<string>, bool>> action in PluginAPI.allAddedActions)
            {
                if (action.Key == _value)
                {
                    // The action is called with a null argument list and its bool result is
                    // ignored; each iteration captures its own loop variable.
                    menuAction = () => { action.Value.Invoke(null); };
                    boundObject.GetComponent<Button>().onClick.AddListener(menuAction);
                }
            }
        }

        // Every key reaches the base, including the action key, which has no visual effect here.
        base.UpdateAttrib(_key, _value, updateNode);
    }
}
