/*
 * Wraps a group prefab instance (boundObject) as an editable widget and keeps its registry,
 * attribute list and on-screen objects in step. The constructor reads the prefab's current visuals
 * into string attributes. UpdateAttrib pushes a changed string value onto the scene objects.
 * SmartUpdateAttrib does the same from a bound SharedVar, and also moves the group on or off the
 * canvas when the added-window and removed-window keys are signalled. The constructor sets
 * isGridGroup once, according to whether Mask/Contents carries a GridLayoutGroup, and that flag
 * picks which branch both update methods take. Copy rebuilds a new group from this one's attribute
 * values and shared-var bindings.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using static AlrotecUnity;
using System;

/**
 * Represents a Alrotec WidgetGroup, contains it's own copy of behaviour
 **/
public class WidgetGroup : Widget
{
    /// <summary>
    /// Registry of live groups. The constructor and AddToLists add to it, and Remove and Destroy
    /// take the group out. List.Remove drops only the first match, so a group added twice without a
    /// Remove in between stays listed once more.
    /// </summary>
    public static List<WidgetGroup> allGroups = new List<WidgetGroup>();
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_GROUP;
    private string leftArrowPath = "ExternalResources\\Sprites\\RewindOneFrame_Simple_Icons_UI";
    private string rightArrowPath = "ExternalResources\\Sprites\\RewindOneFrameForward_Simple_Icons_UI";
    /// <summary>
    /// Set to true only in the constructor, when Mask/Contents has a GridLayoutGroup. It is never
    /// cleared, and it decides whether the grid or the non-grid branch of UpdateAttrib and
    /// SmartUpdateAttrib runs.
    /// </summary>
    public bool isGridGroup;

    /// <summary>
    /// Reads boundObject straight after the base call, so the base constructor must already have
    /// bound the prefab instance. The prefab must also have children named Shadow, Mask/Contents
    /// and Arrows/Left, otherwise Transform.Find returns null and the following GetComponent call
    /// throws.
    /// </summary>
    public WidgetGroup(AlrotecXmlNode _parent, string _prefabName)
        : base(AlrotecXmlNode.groupNodeName, _parent, _prefabName)
    {
        // The group joins allGroups before any attribute exists, so code that walks the list can
        // meet a group whose attributes are only partly built.
        allGroups.Add(this);

        // Add the editable attribs

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);

        // The enabled toggle, visible and enabled entries are editable (last argument true) and
        // start from fixed strings, not from the prefab's state.
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);

        // Records which prefab this group was built from. Copy does not read this attribute; it
        // reads the prefab name from ReferenceComponent instead.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);

        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString());
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.moveableKey, false.ToString());

        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0");
        // Width and height are taken from the prefab's RectTransform rect at creation time.
        // float.ToString follows the current culture, so the stored text uses that culture's
        // decimal separator.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString());
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.GetComponent<RectTransform>().rect.height.ToString());

        // The prefab comes in two layouts. Either the root holds an Image, or a child named
        // Background does. The same test is repeated below to decide which colour and text
        // attributes exist.
        if (boundObject.GetComponent<UnityEngine.UI.Image>())
        {
            // Root-image layout: the sprite name comes from the root Image. The Image must have a
            // sprite assigned, or reading .name throws.
            AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.spriteImageKey, boundObject.GetComponent<Image>().sprite.name);
        }
        else
        {
            // Background-child layout: the sprite name is read from the Background child's Image
            // instead.
            AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.spriteImageKey, boundObject.transform.Find("Background").GetComponent<Image>().sprite.name);

        }

        // The shadow sprite is read by name from the Shadow child in both layouts.
        AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.shadowImageKey, boundObject.transform.Find("Shadow").GetComponent<Image>().sprite.name);

        // Same layout test as above. Root-image groups get no text attributes at all.
        if (boundObject.GetComponent<UnityEngine.UI.Image>())
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<Image>().color));
            // Root-image groups get a fixed shadow colour string rather than one read from the
            // prefab.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.shadowColourKey, "255,255,255,0");
        }
        else
        {
            // Only the Background-child layout has text attributes, so its prefab must have a Text
            // child with a TextMeshProUGUI. Content, font size and colour are captured as they
            // stand.
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);

            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textSizeKey, boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize.ToString());

            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color));

            // Background colour is read by child index 1, not by name. UpdateAttrib also uses
            // index 0 for the shadow, 1 for the background and 2 for width, so the prefab's child
            // order must match those indices.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color));
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.shadowColourKey, "255,255,255,0");
        }

        // Every group must have Mask/Contents. Only the presence of a GridLayoutGroup there sets
        // isGridGroup and adds the spacing, padding and cell-size attributes, all copied from the
        // layout group's current values.
        if (boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>())
        {
            // Grid Specific Attribs
            isGridGroup = true;
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widgetSpacingXKey, boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.x.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widgetSpacingYKey, boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.y.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.paddingLeftKey, boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.left.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.paddingTopKey, boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.top.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.childSizeXKey, boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.x.ToString());
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.childSizeYKey, boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.y.ToString());
        }


        // Scrolling starts off. The scroll-size and arrow entries below pass false as their last
        // argument, unlike the editable entries at the top.
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.scrollableKey, false.ToString());
        // The scroll width and height copy the width and height strings through GetAttrib, so
        // these two lines must stay after the width and height attributes are added.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.scrollableWidthKey, GetAttrib(XmlAttrib.widthKey.key), false);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.scrollableHeightKey, GetAttrib(XmlAttrib.heightKey.key), false);
        // GetComponentInChildren with true also searches inactive objects, so the colour is found
        // even while Arrows is hidden. It returns the first Image in the search, which is Arrows
        // itself if it has one.
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.arrowColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Arrows").GetComponentInChildren<UnityEngine.UI.Image>(true).color), false);
        // Arrow width and height are both taken from the Left arrow only. UpdateAttrib later
        // writes the same size to Left and Right.
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.arrowWidthKey, boundObject.transform.Find("Arrows").Find("Left").GetComponent<RectTransform>().rect.width.ToString(), false);
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.arrowHeightKey, boundObject.transform.Find("Arrows").Find("Left").GetComponent<RectTransform>().rect.height.ToString(), false);

        // The behaviour attribute starts as an empty string.
        AddAttrib(XmlAttrib.eType.atEmptySearchableDropDown, XmlAttrib.behaviourKey, "");

        // When attached to a parent, if 'keepParentSize' is true the if this widget should have the same position and size as it's parent
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.keepParentSizeKey, false.ToString());

        // Resetting the anchor will also reposition it on the edge of the parent, use this page to set both
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.anchorKey, "0;none;top-left;top-right;bottom-right;bottom-left");
    }

    /// <summary>
    /// Takes the group out of allGroups before the base teardown runs.
    /// </summary>
    public override void Destroy()
    {
        // Remove from all the global lists
        allGroups.Remove(this);

        base.Destroy();
    }

    /// <summary>
    /// Mirrors Destroy: the group leaves allGroups first, then the base removal runs.
    /// </summary>
    public override void Remove()
    {
        // Remove from all the global lists
        allGroups.Remove(this);

        base.Remove();
    }

    /// <summary>
    /// Puts the group back into allGroups, for example after a Remove. Calling it without a prior
    /// Remove leaves a duplicate entry.
    /// </summary>
    public override void AddToLists()
    {
        // Add to all the global lists
        allGroups.Add(this);

        base.AddToLists();
    }

    // Update the editable attribs and set the on screen widget to match the current state
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Can't change anything if we're not in the scene
        if (boundObject == null) return;

        // Both image keys share this block. An empty value leaves the current sprite alone, but
        // the missing-sprite fallback below still runs for either key.
        if (_key == XmlAttrib.spriteImageKey.key || _key == XmlAttrib.shadowImageKey.key)
        {
            if (_value != "")
            {
                if (_key == XmlAttrib.spriteImageKey.key)
                {
                    boundObject.transform.Find("Background").GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_value);
                }
                else if (_key == XmlAttrib.shadowImageKey.key)
                {
                    boundObject.transform.Find("Shadow").GetComponent<Image>().sprite = WidgetHelper.StringToSprite(_value);
                }
            }

            // If there is no sprite, for whatever reason then use a magenta 32 by 32 sprite
            if (boundObject.GetComponent<UnityEngine.UI.Image>() && boundObject.GetComponent<Image>().sprite == null)
            {
                // Resources.Load takes a path relative to a Resources folder, without a file
                // extension. The fallback is checked on the root Image first and only then on
                // Background, so each layout repairs its own sprite holder.
                Texture2D texture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                // The sprite covers the whole texture, with its pivot at the bottom-left corner
                // and 1 pixel per unit.
                Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f), 1.0f);
                boundObject.GetComponent<Image>().sprite = sprite;
            }
            else if (boundObject.transform.Find("Background") && boundObject.transform.Find("Background").GetComponent<UnityEngine.UI.Image>() && boundObject.transform.Find("Background").GetComponent<Image>().sprite == null)
            {
                Texture2D texture = Resources.Load<Texture2D>("ExternalResources/Images/failedImage");
                Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f), 1.0f);
                boundObject.transform.Find("Background").GetComponent<Image>().sprite = sprite;
            }
        }
        // GetComponent is evaluated before the key comparison, so this line requires a Background
        // child on every call, whatever the key. When the key matches, it colours Background in
        // either layout.
        if (boundObject.transform.Find("Background").GetComponent<UnityEngine.UI.Image>() && _key == XmlAttrib.backgroundColourKey.key)
        {
            boundObject.transform.Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
        }

        // Turning scrolling on or off enables the Mask's RectMask2D and shows or hides Arrows,
        // both only if those children exist.
        if (_key == XmlAttrib.scrollableKey.key)
        {
            if (boundObject.transform.Find("Mask"))
            {
                boundObject.transform.Find("Mask").GetComponent<UnityEngine.UI.RectMask2D>().enabled = WidgetHelper.StringToBool(_value);
            }

            if (boundObject.transform.Find("Arrows"))
            {
                boundObject.transform.Find("Arrows").gameObject.SetActive(WidgetHelper.StringToBool(_value));
            }

            // The new flag is written straight into the attribute list because base.UpdateAttrib
            // runs only at the end. The width and height handling reached through ApplyAttrib
            // reads the flag via GetAttrib, so it must already see the new value.
            foreach (XmlAttrib variable in attributes)
            {
                if (variable.name.key == _key)
                {
                    variable.value = _value;
                    break;
                }
            }

            // Width and height are re-applied so the Mask's width is recomputed with or without
            // the 120 offset that the width and height branches apply.
            ApplyAttrib(XmlAttrib.widthKey.key);
            ApplyAttrib(XmlAttrib.heightKey.key);

            // Passes the new flag to UpdateAttribInspect for each arrow and scroll-size attribute,
            // then asks for an inspector rebuild.
            UpdateAttribInspect(XmlAttrib.arrowColourKey.key, WidgetHelper.StringToBool(_value));
            UpdateAttribInspect(XmlAttrib.arrowHeightKey.key, WidgetHelper.StringToBool(_value));
            UpdateAttribInspect(XmlAttrib.arrowWidthKey.key, WidgetHelper.StringToBool(_value));
            UpdateAttribInspect(XmlAttrib.scrollableWidthKey.key, WidgetHelper.StringToBool(_value));
            UpdateAttribInspect(XmlAttrib.scrollableHeightKey.key, WidgetHelper.StringToBool(_value));

            AlrotecInspector.rebuildInspector = true;
        }

        // The scroll width is applied only while scrolling is on. The Contents size pairs the new
        // width with the stored scroll height, so scroll width "800" with scroll height "600"
        // gives Contents a sizeDelta of (800, 600).
        if (_key == XmlAttrib.scrollableWidthKey.key)
        {
            if (boundObject.transform.Find("Mask").Find("Contents") != null && WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
            {
                // StringToInt is used here, while widths elsewhere go through StringToFloat.
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToInt(_value), WidgetHelper.StringToInt(GetAttrib(XmlAttrib.scrollableHeightKey.key)));
            }
        }

        // Mirror of the scroll-width case: the new height is paired with the stored scroll width.
        // The scrollable test comes first, so Mask is not looked up when scrolling is off.
        if (_key == XmlAttrib.scrollableHeightKey.key)
        {
            if (WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)) && boundObject.transform.Find("Mask").Find("Contents") != null)
            {
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToInt(GetAttrib(XmlAttrib.scrollableWidthKey.key)), WidgetHelper.StringToInt(_value));
            }
        }

        // Both arrows get the same parsed colour.
        if (_key == XmlAttrib.arrowColourKey.key)
        {
            boundObject.transform.Find("Arrows").Find("Left").GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.Find("Arrows").Find("Right").GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
        }

        // Each arrow keeps its current rect width and takes the new height. Because sizeDelta is
        // used, this keeps the width only when the arrow's anchors meet at a single point.
        if (_key == XmlAttrib.arrowHeightKey.key)
        {
            boundObject.transform.Find("Arrows").Find("Right").GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.transform.Find("Arrows").Find("Right").GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
            boundObject.transform.Find("Arrows").Find("Left").GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.transform.Find("Arrows").Find("Left").GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
        }

        // Same as the height case with the axes swapped: new width, current rect height.
        if (_key == XmlAttrib.arrowWidthKey.key)
        {
            boundObject.transform.Find("Arrows").Find("Right").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.transform.Find("Arrows").Find("Right").GetComponent<RectTransform>().rect.height);
            boundObject.transform.Find("Arrows").Find("Left").GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.transform.Find("Arrows").Find("Left").GetComponent<RectTransform>().rect.height);
        }

        // Only acts when the value is true and the group has a parent. It moves the group to 0,0
        // and copies the parent's width and height strings. Setting it to false changes nothing.
        // The parent must be a Widget for the cast to succeed.
        if (_key == XmlAttrib.keepParentSizeKey.key && parent != null)
        {
            if (WidgetHelper.StringToBool(_value))
            {
                // These nested calls re-enter UpdateAttrib, so position and size take the same
                // paths as a direct edit, including the Mask resizing.
                UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);
                UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
                UpdateAttrib(XmlAttrib.widthKey.key, ((Widget)parent).GetAttrib(XmlAttrib.widthKey.key), true);
                UpdateAttrib(XmlAttrib.heightKey.key, ((Widget)parent).GetAttrib(XmlAttrib.heightKey.key), true);
            }
        }

        // Ownership only matters while JugglerPlugin.juggler exists. There are three cases: an
        // empty owner, this machine's IP, or any other value. Each sets its own shadow colour
        // string, and only the last disables rtMovableGroup so the group cannot be dragged.
        if (JugglerPlugin.juggler != null && _key == XmlAttrib.ownerKey.key)
        {
            // Empty owner: the shadow goes to "0,0,0,0" and dragging stays enabled.
            if (_value == "")
            {
                UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,0,0", true);
                boundObject.GetComponent<rtMovableGroup>().enabled = true;
            }
            else if (JugglerPlugin.myIP == _value)
            {
                // The owner equals JugglerPlugin.myIP, an exact string comparison, so this
                // instance keeps dragging.
                UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,255", true);
                boundObject.GetComponent<rtMovableGroup>().enabled = true;
            }
            else
            {
                // Any other owner locks the group locally by disabling rtMovableGroup.
                UpdateAttrib(XmlAttrib.shadowColourKey.key, "255,0,0,255", true);
                boundObject.GetComponent<rtMovableGroup>().enabled = false;
            }
        }

        // Only the x component of localScale changes. The y and z components are copied back
        // unchanged.
        if (_key == XmlAttrib.xScaleKey.key)
        {
            float x = WidgetHelper.StringToFloat(_value);
            Vector3 scale = boundObject.transform.localScale;
            scale.x = x;
            boundObject.transform.localScale = scale;
        }

        // Same as the x-scale case, for the y axis.
        if (_key == XmlAttrib.yScaleKey.key)
        {
            float y = WidgetHelper.StringToFloat(_value);
            Vector3 scale = boundObject.transform.localScale;
            scale.y = y;
            boundObject.transform.localScale = scale;
        }

        // Grid attribs
        if (isGridGroup)
        {
            // In the grid branch the keys form a single else-if chain, so at most one grid
            // property changes per call. Spacing keeps its other axis from the current layout
            // value.
            if (_key == XmlAttrib.widgetSpacingXKey.key)
            {
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.y);
            }
            else if (_key == XmlAttrib.shadowColourKey.key)
            {
                // The shadow is coloured through child index 0 in both branches.
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else if (_key == XmlAttrib.widgetSpacingYKey.key)
            {
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing = new Vector2(boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.x, WidgetHelper.StringToFloat(_value));
            }
            else if (_key == XmlAttrib.paddingLeftKey.key)
            {
                // A new RectOffset is built from the current four padding values, and one side is
                // changed on that copy. It is then assigned through the padding setter rather than
                // editing the existing object in place.
                RectOffset temp = new RectOffset(
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.left,
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.right,
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.top,
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.bottom);
                // RectOffset holds ints, so the value goes through StringToInt.
                temp.left = WidgetHelper.StringToInt(_value);
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding = temp;
            }
            else if (_key == XmlAttrib.paddingTopKey.key)
            {
                RectOffset temp = new RectOffset(
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.left,
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.right,
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.top,
                    boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.bottom);
                temp.top = WidgetHelper.StringToInt(_value);
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding = temp;
            }
            else if (_key == XmlAttrib.childSizeXKey.key)
            {
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.y);
            }
            else if (_key == XmlAttrib.childSizeYKey.key)
            {
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize = new Vector2(boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.x, WidgetHelper.StringToFloat(_value));
            }
            else if (_key == XmlAttrib.widthKey.key)
            {
                // Grid width: 120 is subtracted while scrolling is on. Width "500" with scrolling
                // gives the Mask a sizeDelta of (380, stored height). Contents is resized only
                // when not scrolling, because a scrolling Contents takes its size from the scroll
                // width and height.
                if (boundObject.transform.Find("Mask"))
                {
                    float x = WidgetHelper.StringToFloat(_value);
                    if (WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        x -= 120.0f;
                    }
                    boundObject.transform.Find("Mask").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.heightKey.key)));
                    if (!WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        boundObject.transform.Find("Mask").Find("Contents").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.heightKey.key)));
                    }
                }
            }
            else if (_key == XmlAttrib.heightKey.key)
            {
                // Grid height reads the width from the stored attribute, applies the same 120
                // reduction when scrolling, and pairs it with the new height. Height "300" with
                // width "500", not scrolling, sets both Mask and Contents to (500, 300).
                if (boundObject.transform.Find("Mask"))
                {
                    float x = WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.widthKey.key));
                    if (WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        x -= 120.0f;
                    }
                    boundObject.transform.Find("Mask").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(_value));
                    if (!WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        boundObject.transform.Find("Mask").Find("Contents").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(_value));
                    }
                }
            }
        }
        else
        {

            // Non-grid groups: moveable sets rtMovableGroup.isMoveable. This is a plain if, so the
            // text chain below is still checked on the same call.
            if (_key == XmlAttrib.moveableKey.key)
            {
                boundObject.gameObject.GetComponent<rtMovableGroup>().isMoveable = WidgetHelper.StringToBool(_value);
            }
            if (_key == XmlAttrib.textKey.key)
            {
                // An empty value clears the label and deactivates the Text object. A non-empty
                // value reactivates Text before setting the string.
                if (_value == "")
                {
                    boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = _value;
                    boundObject.transform.Find("Text").gameObject.SetActive(false);
                }
                else
                {
                    boundObject.transform.Find("Text").gameObject.SetActive(true);
                    boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = _value;
                }
            }
            else if (_key == XmlAttrib.textSizeKey.key)
            {
                // Font size goes through StringToInt, although the constructor stored it from a
                // float.
                boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_value);
            }
            else if (_key == XmlAttrib.textColourKey.key)
            {
                boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }
            else if (_key == XmlAttrib.backgroundColourKey.key)
            {
                // Colours child index 1. When the key is the background colour, the Background
                // lookup earlier in this method also runs, so both are set.
                boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else if (_key == XmlAttrib.shadowColourKey.key)
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else if (_key == XmlAttrib.widthKey.key)
            {
                // Non-grid width also resizes child index 2, keeping that child's current rect
                // height, before the same Mask and Contents sizing used in the grid branch.
                boundObject.transform.GetChild(2).gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetHelper.StringToFloat(_value), boundObject.transform.GetChild(2).gameObject.GetComponent<RectTransform>().rect.height);
                if (boundObject.transform.Find("Mask"))
                {
                    float x = WidgetHelper.StringToFloat(_value);
                    if (WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        x -= 120.0f;
                    }
                    boundObject.transform.Find("Mask").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.heightKey.key)));
                    if (!WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        boundObject.transform.Find("Mask").Find("Contents").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.heightKey.key)));
                    }
                }
            }
            else if (_key == XmlAttrib.heightKey.key)
            {
                if (boundObject.transform.Find("Mask"))
                {
                    float x = WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.widthKey.key));
                    if (WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        x -= 120.0f;
                    }
                    boundObject.transform.Find("Mask").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(_value));
                    if (!WidgetHelper.StringToBool(GetAttrib(XmlAttrib.scrollableKey.key)))
                    {
                        boundObject.transform.Find("Mask").Find("Contents").GetComponent<RectTransform>().sizeDelta = new Vector2(x, WidgetHelper.StringToFloat(_value));
                    }
                }
            }
        }

        // The base call comes after every scene change and forwards updateNode.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    // Update the editable attribs from their shared var binds
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        if (boundObject.name == "canvas")
        {
            Debug.Log("hey");
        }
        // Applies only to the root-image layout: the root Image takes the decoded shared-var
        // colour. The non-grid branch below handles child index 1.
        if (boundObject.GetComponent<UnityEngine.UI.Image>() && _key == XmlAttrib.backgroundColourKey.key)
        {
            boundObject.GetComponent<Image>().color = DecodeColour(_varDesc);
        }

        // Same three-way owner mapping as in UpdateAttrib, but the owner is read from the shared
        // var's value. The shadow change is routed through UpdateAttrib.
        if (JugglerPlugin.juggler != null && _key == XmlAttrib.ownerKey.key)
        {
            if (_varDesc.GetValue() == "")
            {
                UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,0,0", true);
                boundObject.GetComponent<rtMovableGroup>().enabled = true;
            }
            else if (JugglerPlugin.myIP == _varDesc.GetValue())
            {
                UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,255", true);
                boundObject.GetComponent<rtMovableGroup>().enabled = true;
            }
            else
            {
                UpdateAttrib(XmlAttrib.shadowColourKey.key, "255,0,0,255", true);
                boundObject.GetComponent<rtMovableGroup>().enabled = false;
            }
        }

        // Only an INT shared var is handled. Any other type logs a warning and returns, which
        // skips every later key check and base.SmartUpdateAttrib.
        if (_key == XmlAttrib.addedWindowKey.key && JugglerPlugin.juggler != null)
        {
            switch (_varDesc.GetVarType())
            {
                case (SharedVarType.INT):
                    {
                        // Added to input pod
                        if (WidgetHelper.StringToInt(_varDesc.GetValue()) == 1)
                        {
                            // A value of 1 moves the group onto JugglerPlugin.canvas. Other INT
                            // values fall through to the break and change nothing.
                            SetParent(JugglerPlugin.canvas);

                            // The width and height ignore flags are cleared first, so the
                            // ApplySharedVar calls for width and height that follow run with them
                            // off.
                            UpdateIgnoreSharedVar(XmlAttrib.widthKey.key, false);
                            UpdateIgnoreSharedVar(XmlAttrib.heightKey.key, false);

                            // Position, size and owner are re-applied from their shared vars after
                            // reparenting, which also re-runs the owner mapping above.
                            ApplySharedVar(XmlAttrib.xPosKey.key);
                            ApplySharedVar(XmlAttrib.yPosKey.key);
                            ApplySharedVar(XmlAttrib.widthKey.key);
                            ApplySharedVar(XmlAttrib.heightKey.key);
                            ApplySharedVar(XmlAttrib.ownerKey.key);

                            // Every child is activated. LED children also re-apply their anchor,
                            // because anchoring depends on the new parent's edges.
                            foreach (AlrotecXmlNode child in children)
                            {
                                child.boundObject.SetActive(true);
                                if (child.nodeName == AlrotecXmlNode.ledNodeName)
                                {
                                    ((Widget)child).ApplyAttrib(XmlAttrib.anchorKey.key);
                                }
                            }

                            // update presets names
                            JugglerData.Preset.current.template.windows.Add(this);
                        }

                        break;
                    }
                default:
                    {
                        Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                        return;
                    }
            }
        }

        // The removed-window key also handles only INT. Reparenting happens for any INT value, and
        // only a value of 1 also hides children.
        if (_key == XmlAttrib.removedWindowKey.key && JugglerPlugin.juggler != null)
        {
            switch (_varDesc.GetVarType())
            {
                case (SharedVarType.INT):
                    {
                        // The spawner is looked up by this group's name with every "Input_-_"
                        // removed, so a name like "Input_-_Pod1" looks up "Pod1".
                        SetParent(JugglerPlugin.juggler.GetWindowSpawner(GetAttrib(XmlAttrib.nameKey.key).Replace("Input_-_", "")));

                        // Only LED and input-field children are deactivated. Children of other
                        // kinds stay active.
                        if (WidgetHelper.StringToInt(_varDesc.GetValue()) == 1)
                        {
                            foreach (AlrotecXmlNode child in children)
                            {
                                if (child.nodeName == AlrotecXmlNode.ledNodeName)
                                {
                                    child.boundObject.SetActive(false);
                                }
                                else if (child.nodeName == AlrotecXmlNode.inputFieldNodeName)
                                {
                                    child.boundObject.SetActive(false);
                                }
                            }
                        }

                        // Width and height shared vars are ignored from here on, so the fixed size
                        // set below is not overwritten by bound values.
                        UpdateIgnoreSharedVar(XmlAttrib.widthKey.key, true);
                        UpdateIgnoreSharedVar(XmlAttrib.heightKey.key, true);

                        // The group is reset to 0,0 with size 100 by 75 and an empty shadow
                        // colour.
                        UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);
                        UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
                        UpdateAttrib(XmlAttrib.widthKey.key, "100", true);
                        UpdateAttrib(XmlAttrib.heightKey.key, "75", true);
                        UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,0,0", true);
                        // With juggler set, clearing the owner re-enters UpdateAttrib's owner
                        // branch. That sets the shadow to "0,0,0,0" again and re-enables
                        // rtMovableGroup.
                        UpdateAttrib(XmlAttrib.ownerKey.key, "", true);

                        // update presets names
                        JugglerData.Preset.current.template.windows.Remove(this);
                        // Takes this group out of the current preset template's window list, the
                        // reverse of the Add in the added-window case.
                        break;
                    }
                default:
                    {
                        Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                        return;
                    }
            }
        }

        // Each grid key accepts INT or FLOAT shared vars. Any other type logs a warning and
        // returns before base.SmartUpdateAttrib.
        if (isGridGroup)
        {
            if (_key == XmlAttrib.widgetSpacingXKey.key)
            {
                // The starting (0, 0) is never used: every case that does not return replaces it
                // before the assignment below.
                Vector2 temp = new Vector2(0, 0);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp = new Vector2(WidgetHelper.StringToInt(_varDesc.GetValue()), boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.y);
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                temp = new Vector2(WidgetHelper.StringToFloat(_varDesc.GetValue()), boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.y);
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                // Spacing is assigned once, after the switch, keeping the current y from the
                // layout group.
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing = temp;
            }
            else if (_key == XmlAttrib.widgetSpacingYKey.key)
            {
                Vector2 temp = new Vector2(0, 0);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp = new Vector2(boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.x, WidgetHelper.StringToInt(_varDesc.GetValue()));
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                temp = new Vector2(boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing.x, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().spacing = temp;
            }
            else if (_key == XmlAttrib.paddingLeftKey.key)
            {
                // The padding is copied into a fresh RectOffset and one side is replaced. Only the
                // left side changes in this branch.
                RectOffset temp = new RectOffset(
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.left,
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.right,
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.top,
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.bottom);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp.left = WidgetHelper.StringToInt(_varDesc.GetValue());
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                // A FLOAT value is cast to int, which truncates toward zero: 12.9
                                // becomes 12 and -1.5 becomes -1.
                                temp.left = (int)WidgetHelper.StringToFloat(_varDesc.GetValue());
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                // Assigning the whole RectOffset goes through the padding setter, as in
                // UpdateAttrib.
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding = temp;
            }
            else if (_key == XmlAttrib.paddingTopKey.key)
            {
                // Same pattern as left padding, changing only the top side.
                RectOffset temp = new RectOffset(
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.left,
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.right,
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.top,
boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding.bottom);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp.top = WidgetHelper.StringToInt(_varDesc.GetValue());
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                // Same truncation as for left padding: a FLOAT top padding of 7.8
                                // becomes 7.
                                temp.top = (int)WidgetHelper.StringToFloat(_varDesc.GetValue());
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().padding = temp;
            }
            else if (_key == XmlAttrib.childSizeXKey.key)
            {
                // Cell width changes while the current cell height is kept.
                Vector2 temp = new Vector2(0, 0);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp = new Vector2(WidgetHelper.StringToInt(_varDesc.GetValue()), boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.y);
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                temp = new Vector2(WidgetHelper.StringToFloat(_varDesc.GetValue()), boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.y);
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize = temp;
            }
            else if (_key == XmlAttrib.childSizeYKey.key)
            {
                // Cell height changes while the current cell width is kept.
                Vector2 temp = new Vector2(0, 0);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp = new Vector2(boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.x, WidgetHelper.StringToInt(_varDesc.GetValue()));
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                temp = new Vector2(boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize.x, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                boundObject.transform.Find("Mask").Find("Contents").GetComponent<GridLayoutGroup>().cellSize = temp;
            }
        }
        else
        {
            // Moveable
            if (_key == XmlAttrib.moveableKey.key)
            {
                // INT and FLOAT shared vars both turn their text into a bool. Other types return
                // silently, with no warning, and base.SmartUpdateAttrib is skipped.
                switch (_varDesc.GetVarType())
                {
                    case (SharedVarType.INT):
                    case (SharedVarType.FLOAT):
                        {
                            boundObject.gameObject.GetComponent<rtMovableGroup>().isMoveable = WidgetHelper.StringToBool(_varDesc.GetValue());
                            break;
                        }
                    default:
                        // Exit function as we've not handled this var type
                        return;
                }

            }

            // Init non grid attribs
            if (_key == XmlAttrib.textKey.key)
            {
                // INT, FLOAT and STRING values are all shown as raw text. Unlike UpdateAttrib, an
                // empty value here does not hide the Text object.
                switch (_varDesc.GetVarType())
                {
                    case (SharedVarType.INT):
                    case (SharedVarType.FLOAT):
                    case (SharedVarType.STRING):
                        {
                            boundObject.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = _varDesc.GetValue();
                            break;
                        }
                    // Unsupported types end the call here without a warning.
                    default:
                        // Exit function as we've not handled this var type
                        return;
                }
            }
            else if (_key == XmlAttrib.textSizeKey.key)
            {
                // A FLOAT font size is applied unrounded, while an INT one goes through
                // StringToInt.
                switch (_varDesc.GetVarType())
                {
                    case (SharedVarType.INT):
                        {
                            boundObject.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToInt(_varDesc.GetValue());
                            break;
                        }
                    case (SharedVarType.FLOAT):
                        {
                            boundObject.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>().fontSize = WidgetHelper.StringToFloat(_varDesc.GetValue());
                            break;
                        }
                    default:
                        {
                            Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                            return;
                        }
                }
            }
            else if (_key == XmlAttrib.textColourKey.key)
            {
                // The text colour is decoded from the shared var whatever its type. There is no
                // type switch here.
                boundObject.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = DecodeColour(_varDesc);
            }
            else if (_key == XmlAttrib.backgroundColourKey.key)
            {
                // Background and shadow use child indices 1 and 0, matching the indices
                // UpdateAttrib uses.
                boundObject.transform.GetChild(1).gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
            }
            else if (_key == XmlAttrib.shadowColourKey.key)
            {
                boundObject.transform.GetChild(0).gameObject.GetComponent<Image>().color = DecodeColour(_varDesc);
            }
            else if (_key == XmlAttrib.widthKey.key)
            {
                // Shared-var width resizes the Text child, keeping its current rect height. It
                // does not touch child index 2 or the Mask, unlike UpdateAttrib's width branch.
                Vector2 temp = new Vector2(0, 0);
                {
                    switch (_varDesc.GetVarType())
                    {
                        case (SharedVarType.INT):
                            {
                                temp = new Vector2(WidgetHelper.StringToInt(_varDesc.GetValue()), boundObject.transform.Find("Text").gameObject.GetComponent<RectTransform>().rect.height);
                                break;
                            }
                        case (SharedVarType.FLOAT):
                            {
                                temp = new Vector2(WidgetHelper.StringToFloat(_varDesc.GetValue()), boundObject.transform.Find("Text").gameObject.GetComponent<RectTransform>().rect.height);
                                break;
                            }
                        default:
                            {
                                Debug.LogWarning("WidgetGroup::SmartUpdateAttrib() -> no type for key = " + _key);
                                return;
                            }
                    }
                }
                // The Text sizeDelta is written only when the switch did not return.
                boundObject.transform.Find("Text").gameObject.GetComponent<RectTransform>().sizeDelta = temp;
            }
        }

        // Reached only when no branch above returned early.
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    // Example functions for button behaviours
    public void OnCliked()
    {
        // Does nothing unless the group is in the scene and its bound object has an
        // AlrotecConnector. Otherwise it forwards to that connector's onClick.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    // Copy function is used for scene templating
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // The shared-var bindings are read before the new group exists. Each non-name attribute is
        // later looked up in this dictionary by key.
        Dictionary<string, string> tempDictionary = this.GetSharedVarToDictionary();
        // A null dictionary is only logged here. Execution continues into the copy loop.
        if (tempDictionary == null)
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");

        // The new group is built through the normal constructor, so it gets a full default
        // attribute set and joins allGroups before any values are copied.
        WidgetGroup newWidget = null;

        // Parent may be set but not yet in the scene graph, manually specifiying (_parent) overrides
        // If no parent is provided then we are making a root level node copy
        if (_parent == null)
        {
            // With no explicit parent, the copy gets this group's own parent and becomes its
            // sibling. The prefab name comes from the bound object's ReferenceComponent.
            newWidget = new WidgetGroup(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            // An explicit _parent wins, even if that parent is not yet in the scene graph.
            newWidget = new WidgetGroup(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        // Values are copied in this group's attribute order, and each goes through the new group's
        // UpdateAttrib. So each copied value is applied to the new group's scene objects as well
        // as stored.
        foreach (XmlAttrib variable in attributes)
        {
            if (variable.name.key == XmlAttrib.nameKey.key)
            {
                // The copy gets a fresh unique name based on the bound object's name, not on this
                // group's name attribute.
                newWidget.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
            }
            else
            {
                // The indexer requires every non-name attribute key to be in the dictionary. The
                // copied binding is set right after its value.
                newWidget.UpdateAttrib(variable.name.key, variable.value);

                // variable shared vars need updating too
                newWidget.SetSharedVar(variable.name.key, tempDictionary[variable.name.key]);
            }
        }
        // Runs after the loop, so the unique name given above is replaced by this group's own
        // name.
        if (_keepName)
        {
            newWidget.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // The base copy step runs last, once all attributes and bindings are in place.
        base.Copy(newWidget);

        // The caller owns the returned group, which is already registered in allGroups.
        return newWidget;
    }
}
