/*
 * Describes one editable widget attribute: its kind, its key, its current value as a string and
 * the name of any shared variable bound to it. Each XmlAttribKey pairs an attribute name with the
 * shared variable types that may be bound to it, and the static fields hold the full set of keys.
 * IsValidType checks whether text typed for an attribute names a shared variable of a compatible
 * type, or, for the two action keys, a shared task. ApplyAttribType then copies the bound
 * variable's type into sharedVarType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static AlrotecUnity;

public class XmlAttrib
{
	/// <summary>
	/// Each member has an explicit integer value, so reordering the members does not change the
	/// number stored for any of them.
	/// </summary>
	public enum eType
	{
		atInt=0,
		atFloat=1,
		atString=2,
		atColour=3,
		atBool=4,
		atActionDropDown = 5,
		atSharedVar = 6,
		atEmptyDropDown = 7,
		atImageBool = 8,
		atEmptySearchableDropDown = 9,
		atMenu = 10
	};
	
	/// <summary>
	/// compatibleVarTypes is the whitelist that IsValidType checks a shared variable's type
	/// against.
	/// </summary>
	public class XmlAttribKey
	{
		public string key;
		public List<SharedVarType> compatibleVarTypes;

		/// <summary>
		/// Each true flag adds one type, in the order STRING, INT, FLOAT, ENUM, DATE, TIME. For
		/// example, textKey's flags (true, true, true, false, true, true) give STRING, INT, FLOAT,
		/// DATE, TIME. If every flag is false the list is empty.
		/// </summary>
		public XmlAttribKey(string _key, bool _string, bool _int, bool _float, bool _enum = false, bool _date = false, bool _time = false)
		{
			key = _key;

			compatibleVarTypes = new List<SharedVarType>();
			
			if (_string)
			{
				compatibleVarTypes.Add(SharedVarType.STRING);
			}

			if (_int)
			{
				compatibleVarTypes.Add(SharedVarType.INT);
			}

			if (_float)
			{
				compatibleVarTypes.Add(SharedVarType.FLOAT);
			}

			if(_enum)
            {
				compatibleVarTypes.Add(SharedVarType.ENUM);
            }
            
            if(_date)
            {
				compatibleVarTypes.Add(SharedVarType.DATE);
            }

			if(_time)
            {
				compatibleVarTypes.Add(SharedVarType.TIME);
            }
		}
	}

   

	/// <summary>
	/// All flags are false, so no shared variable is ever accepted for this key by IsValidType.
	/// </summary>
	public static XmlAttribKey settingsNodeKey = new XmlAttribKey("value", false, false, false);
	public static XmlAttribKey nameKey = new XmlAttribKey("Name", true, false, false);
	public static XmlAttribKey prefabNameKey = new XmlAttribKey("PrefabName", true, false, false);
	public static XmlAttribKey enabledKey = new XmlAttribKey("Enabled", true, true, false);
	public static XmlAttribKey enabledToggleKey = new XmlAttribKey("EnabledToggle", true, true, false);
	
	public static XmlAttribKey visibleKey = new XmlAttribKey("Visible", true, true, false);
	public static XmlAttribKey moveableKey = new XmlAttribKey("Moveable", true, true, false);
	/// <summary>
	/// Position, size and text keys accept string, int and float variables, because their values
	/// are numeric.
	/// </summary>
	public static XmlAttribKey xPosKey = new XmlAttribKey("XPosition", true, true, true);
	public static XmlAttribKey yPosKey = new XmlAttribKey("YPosition", true, true, true);
	public static XmlAttribKey xScaleKey = new XmlAttribKey("XScale", true, true, true);
	public static XmlAttribKey yScaleKey = new XmlAttribKey("YScale", true, true, true);
	public static XmlAttribKey scaleKey = new XmlAttribKey("Scale", true, true, true);
	public static XmlAttribKey widthKey = new XmlAttribKey("Width", true, true, true);
	public static XmlAttribKey heightKey = new XmlAttribKey("Height", true, true, true);
	public static XmlAttribKey itemHeightKey = new XmlAttribKey("ItemHeight", true, true, true);
	public static XmlAttribKey diameterKey = new XmlAttribKey("Diameter", true, true, true);
	public static XmlAttribKey handleDiameterKey = new XmlAttribKey("HandleDiameter", true, true, true);
	public static XmlAttribKey toolTipKey = new XmlAttribKey("ToolTip", true, true, true);
	public static XmlAttribKey alrotecObjectKey = new XmlAttribKey("SharedVar", true, false, false);
	public static XmlAttribKey lockedKey = new XmlAttribKey("Locked", true, true, false);
	public static XmlAttribKey textKey = new XmlAttribKey("Text", true, true, true, false, true, true);
	public static XmlAttribKey textFontKey = new XmlAttribKey("TextFont", true, true, true);
	public static XmlAttribKey textSizeKey = new XmlAttribKey("TextSize", true, true, true);
	/// <summary>
	/// Colour keys accept string and int variables but not float.
	/// </summary>
	public static XmlAttribKey backgroundColourKey = new XmlAttribKey("BackgroundColour", true, true, false);
	public static XmlAttribKey textColourKey = new XmlAttribKey("TextColour", true, true, false);
	public static XmlAttribKey onColourKey = new XmlAttribKey("OnColour", true, true, false);
	public static XmlAttribKey offColourKey = new XmlAttribKey("OffColour", true, true, false);
	public static XmlAttribKey on2ColourKey = new XmlAttribKey("OnColour2", true, true, false);
	public static XmlAttribKey off2ColourKey = new XmlAttribKey("OffColour2", true, true, false);
	public static XmlAttribKey clickedColourKey = new XmlAttribKey("ClickedColour", true, true, false);
	
	public static XmlAttribKey colour0Key = new XmlAttribKey("Colour0", true, true, false);
	public static XmlAttribKey colour1Key = new XmlAttribKey("Colour1", true, true, false);
	public static XmlAttribKey colour2Key = new XmlAttribKey("Colour2", true, true, false);
	public static XmlAttribKey colour3Key = new XmlAttribKey("Colour3", true, true, false);
	public static XmlAttribKey colour4Key = new XmlAttribKey("Colour4", true, true, false);
	
	public static XmlAttribKey flashTimeKey = new XmlAttribKey("FlashTime", true, true, true);
	public static XmlAttribKey flashSequenceKey = new XmlAttribKey("FlashSequence", true, true, true);
	public static XmlAttribKey flashAnimateKey = new XmlAttribKey("FlashAnimate", true, true, true);

	/// <summary>
	/// The min and max keys add DATE and TIME but not ENUM; currentValueKey below is the only key
	/// that accepts all six types.
	/// </summary>
	public static XmlAttribKey maxValueKey = new XmlAttribKey("MaxValue", true, true, true, false, true, true);
	public static XmlAttribKey minValueKey = new XmlAttribKey("MinValue", true, true, true, false, true, true);
	public static XmlAttribKey currentValueKey = new XmlAttribKey("CurrentValue", true, true, true, true, true, true);
	public static XmlAttribKey stateKey = new XmlAttribKey("State", true, true, false);
	public static XmlAttribKey fullscreenKey = new XmlAttribKey("Fullscreen", true, true, false);
	public static XmlAttribKey descriptionKey = new XmlAttribKey("Description", true, true, true);
	/// <summary>
	/// actionKey and actionTwoKey are the only keys that IsValidType also matches against shared
	/// tasks; menuActionKey is not one of them.
	/// </summary>
	public static XmlAttribKey actionKey = new XmlAttribKey("ActionDown", true, false, false);
	public static XmlAttribKey actionTwoKey = new XmlAttribKey("ActionUp", true, false, false);
	public static XmlAttribKey menuActionKey = new XmlAttribKey("Action", true, false, false);
    public static XmlAttribKey handleColourKey = new XmlAttribKey("HandleColour", true, true, false);
    public static XmlAttribKey loadingColourKey = new XmlAttribKey("LoadingColour", true, true, false);
	public static XmlAttribKey surroundColourKey = new XmlAttribKey("SurroundColour", true, true, false);
	public static XmlAttribKey arrowColourKey = new XmlAttribKey("ArrowColour", true, true, false);
	/// <summary>
	/// Unlike the other colour keys, this one accepts string variables only.
	/// </summary>
	public static XmlAttribKey shadowColourKey = new XmlAttribKey("ShadowColour", true, false, false);
	public static XmlAttribKey interactableKey = new XmlAttribKey("Interactable", true, true, false);
	public static XmlAttribKey titleKey = new XmlAttribKey("TitleText", true, true, true);
	public static XmlAttribKey titleColourKey = new XmlAttribKey("TitleColour", true, true, false);
	public static XmlAttribKey underlineColourKey = new XmlAttribKey("UnderlineColour", true, true, false);
    public static XmlAttribKey widgetSpacingXKey = new XmlAttribKey("WidgetSpacingX", true, true, true);
    public static XmlAttribKey widgetSpacingYKey = new XmlAttribKey("WidgetSpacingY", true, true, true);
	public static XmlAttribKey childSizeXKey = new XmlAttribKey("ChildSizeX", true, true, true);
	public static XmlAttribKey childSizeYKey = new XmlAttribKey("ChildSizeY", true, true, true);
    public static XmlAttribKey paddingLeftKey = new XmlAttribKey("PaddingLeft", true, true, true);
    public static XmlAttribKey paddingTopKey = new XmlAttribKey("PaddingTop", true, true, true);
	/// <summary>
	/// Accepts string or enum variables.
	/// </summary>
	public static XmlAttribKey dropdownItemsKey = new XmlAttribKey("Items", true, false, false, true);
	public static XmlAttribKey password1Key = new XmlAttribKey("Password", true, false, false);
	public static XmlAttribKey NDISourceKey = new XmlAttribKey("NDISource", true, false, false);
	public static XmlAttribKey rotationKey = new XmlAttribKey("Rotation", true, true, true);
	public static XmlAttribKey percentageKey = new XmlAttribKey("UsePercentage", true, true, false);
	public static XmlAttribKey twoStateButtonKey = new XmlAttribKey("TwoStateButton", true, true, false);
	public static XmlAttribKey upStateKey = new XmlAttribKey("OffImage", true, false, false);
	public static XmlAttribKey downStateKey = new XmlAttribKey("OnImage", true, false, false);
	public static XmlAttribKey highlightImage = new XmlAttribKey("HighlightImage", true, false, false);
	public static XmlAttribKey styleKey = new XmlAttribKey("Style", true, true, false);
	public static XmlAttribKey onTextKey = new XmlAttribKey("OnText", true, true, true);
	public static XmlAttribKey offTextKey = new XmlAttribKey("OffText", true, true, true);
	public static XmlAttribKey onTextColourKey = new XmlAttribKey("OnTextColour", true, true, false);
	public static XmlAttribKey offTextColourKey = new XmlAttribKey("OffTextColour", true, true, false);
	public static XmlAttribKey textXPositionKey = new XmlAttribKey("TextXPosition", true, true, true);
    public static XmlAttribKey textYPositionKey = new XmlAttribKey("TextYPosition", true, true, true);
	public static XmlAttribKey currentSelectionKey = new XmlAttribKey("CurrentSelection", true, true, true, true);
	/// <summary>
	/// This colour key has the enum flag set, unlike the other colour keys.
	/// </summary>
	public static XmlAttribKey highLightedColour = new XmlAttribKey("HighLightedColour", true, true, false, true);
    public static XmlAttribKey spriteImageKey = new XmlAttribKey("Image", true, false, false);
	public static XmlAttribKey directionKey = new XmlAttribKey("Direction", true, false, false, true);
	public static XmlAttribKey waitInSeconds = new XmlAttribKey("WaitInSeconds", true, false, false);
    public static XmlAttribKey nodeName = new XmlAttribKey("NodeName", true, false, false);
	public static XmlAttribKey menuKey = new XmlAttribKey("Menu", true, false, false);
    public static XmlAttribKey textAlignmentKey = new XmlAttribKey("TextAlignment", true, false, false);
    public static XmlAttribKey scrollableKey = new XmlAttribKey("Scrollable", true, true, false);
    public static XmlAttribKey scrollableWidthKey = new XmlAttribKey("ScrollWidth", true, true, false);
    public static XmlAttribKey scrollableHeightKey = new XmlAttribKey("ScrollHeight", true, true, false);
    public static XmlAttribKey buttonOutlineColourKey = new XmlAttribKey("ButtonOutlineColour", true, true, false);
    public static XmlAttribKey shadowImageKey = new XmlAttribKey("ShadowImage", true, false, false);
	public static XmlAttribKey behaviourKey = new XmlAttribKey("Behaviour", true, false, false);
	public static XmlAttribKey maxInputKey = new XmlAttribKey("MaxInputs", true, true, false);
	public static XmlAttribKey toggleTouchKey = new XmlAttribKey("IsTouchMode", true, true, false);
	public static XmlAttribKey icon01Key = new XmlAttribKey("Icon-01", true, false, false);
	public static XmlAttribKey icon02Key = new XmlAttribKey("Icon-02", true, false, false);
	public static XmlAttribKey layerKey = new XmlAttribKey("Layer", true, true, false);
	public static XmlAttribKey ownerKey = new XmlAttribKey("Owner", true, true, false);
	public static XmlAttribKey arrowSpriteKey = new XmlAttribKey("ArrowImage", true, false, false);
	public static XmlAttribKey arrowWidthKey = new XmlAttribKey("ArrowWidth", true, false, false);
	public static XmlAttribKey arrowHeightKey = new XmlAttribKey("ArrowHeight", true, false, false);
	public static XmlAttribKey anchorKey = new XmlAttribKey("Anchor", true, false, false);
	public static XmlAttribKey keepParentSizeKey = new XmlAttribKey("KeepParentSize", true, true, false);
	public static XmlAttribKey addedWindowKey = new XmlAttribKey("AddedWindow", true, true, false);
	public static XmlAttribKey removedWindowKey = new XmlAttribKey("RemovedWindow", true, true, false);
	public static XmlAttribKey keypadButtonColour = new XmlAttribKey("ButtonColour", true, true, false);
	public static XmlAttribKey ipAddresKey = new XmlAttribKey("IPAddress", true, false, false);
	public static XmlAttribKey portKey = new XmlAttribKey("Port", true, true, false);

    /// <summary>
    /// type and name can only be set in the constructors.
    /// </summary>
    public XmlAttrib.eType type { get; }
    public XmlAttrib.XmlAttribKey name { get; }
	/// <summary>
	/// The value is kept as text whatever the eType is.
	/// </summary>
	public string value { get; set; }
	/// <summary>
	/// Stays DEFUALT until ApplyAttribType finds the bound variable.
	/// </summary>
	public SharedVarType sharedVarType { get; set; } 
	public bool inspect { get; set; }
	public string sharedVar { get; set; }
	public bool syncWithManager { get; set; }
	public bool ignoreSharedVar;

	/// <summary>
	/// The default value becomes the starting value, and sharedVarType starts at DEFUALT until
	/// ApplyAttribType runs.
	/// </summary>
	public XmlAttrib(eType _type, XmlAttribKey _name, string _defaultValue, bool _inspect, string _sharedVar)
	{
		type = _type;
		name = _name;
		inspect = _inspect;
		value = _defaultValue;
		sharedVar = _sharedVar;
		sharedVarType = SharedVarType.DEFUALT;
	}

	/// <summary>
	/// Copies type, name, inspect, value and sharedVar, but resets sharedVarType to DEFUALT instead
	/// of copying it. syncWithManager and ignoreSharedVar are left at their defaults. name is a
	/// class reference, so the copy shares the same XmlAttribKey object and its list.
	/// </summary>
	public XmlAttrib(XmlAttrib _attrib)
	{
		type = _attrib.type;
		name = _attrib.name;
		inspect = _attrib.inspect;
		value = _attrib.value;
		sharedVar = _attrib.sharedVar;
		sharedVarType = SharedVarType.DEFUALT;
	}

	/// <summary>
	/// Shared variables are checked first. If the text names a shared variable whose type is not in
	/// the key's list, the result is false, even for an action key, because the task search sits in
	/// the else branch. Text that matches neither a variable nor a task also gives false.
	/// </summary>
	public static bool IsValidType(string _enteredText, XmlAttrib _attrib)
	{
		if (AlrotecUnity.allSharedVars.ContainsKey(_enteredText))
		{
			var _foundVarType = AlrotecUnity.allSharedVars[_enteredText].GetVarType();
			if(_attrib.name.compatibleVarTypes.Contains(_foundVarType))
            {
				return true;
            }
		}
		else if(_attrib.name.key == actionKey.key || _attrib.name.key == actionTwoKey.key)
        {
			foreach(var _task in AlrotecUnity.allSharedTasks)
            {
				// Only the first element of each task entry is compared with the entered text.
				if(_task[0] == _enteredText)
                {
					return true;
                }
            }
        }

		return false;
	}

	/// <summary>
	/// Scans every shared variable and takes the type of the one whose key equals sharedVar. If
	/// none matches, for example because sharedVar is null, sharedVarType keeps its previous value
	/// rather than being reset.
	/// </summary>
	public void ApplyAttribType()
	{
		foreach(var entry in AlrotecUnity.allSharedVars)
		{
			if (entry.Key == sharedVar)
			{
				sharedVarType = entry.Value.GetVarType();
			}
		}
	}
	
}
