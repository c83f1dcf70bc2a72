/*
 * Builds widget objects from XML nodes or type names, converts between the string attribute values
 * used in project XML and Unity values, and generates and checks widget names. CreateFromType is
 * the central path: a type name is resolved through typeNames, the matching Widget subclass is
 * constructed, then its shared variables, default attributes and node attributes are applied in
 * that order. The name helpers scan Widget.allWidgets on every call, so their cost grows with the
 * widget count. panelManager is resolved once and is read only by StringToSprite.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Klak.Ndi;

public static class WidgetHelper
{

    /// <summary>
    /// GameObject.Find only sees active objects, so "Panel-Screen" must exist and be active when
    /// any WidgetHelper member is first used, or this initializer fails.
    /// </summary>
    private static PanelManager panelManager = GameObject.Find("Panel-Screen").GetComponent<PanelManager>();
    static WidgetHelper() { } // panelManager is found at the first call, while the edit canvas is shown, not at a later load that hides it

    /// <summary>
    /// wtUNKNOWN is 0 so it is the enum's default value, and the string overload of CreateFromType
    /// uses it as its "no match" marker.
    /// </summary>
    public enum WidgetTypes
    { 
        wtUNKNOWN = 0,
        wtGRAPH,
        wtLED,
        wtSLIDER,
        wtPROGRESS_BAR,
        wtLIST,
        wtONOFF,
        wtIMAGE,
        wtINPUT_FIELD,
        wtNOTIFICATION,
        wtBUTTON,
        wtHORIZONTALSELECTOR,
        wtGROUP,
        wtMOVEABLE_WINDOW,
        wtMODAL_WINDOW,
        wtTOOLTIP,
        wtTEXT,
        wtPAGE,
        wtPAGES,
        wtKEYPAD,
        wtNDIRx,
        wtDevice,
        wtWINDOW,
        wtMENU,
        wtMenuOption,
        wtJugglerPlugin,
        wtMarqueePlugin,
    }
    /// <summary>
    /// Maps each enum member to its XML node name. Lookups go from name to type by scanning the
    /// values, so each name must stay distinct; "Unknown" resolves to wtUNKNOWN and is therefore
    /// rejected like any unmatched name.
    /// </summary>
    private static Dictionary <WidgetTypes,string> typeNames = new Dictionary<WidgetTypes, string>()
    {
        { WidgetTypes.wtUNKNOWN, "Unknown" },
        { WidgetTypes.wtBUTTON, "Button"},
        { WidgetTypes.wtGRAPH, "Graph" },
        { WidgetTypes.wtLED, "LED" },
        { WidgetTypes.wtSLIDER, "Slider" },
        { WidgetTypes.wtPROGRESS_BAR, "ProgressBar"},
        { WidgetTypes.wtLIST, "List" },
        { WidgetTypes.wtONOFF, "OnOff" },
        { WidgetTypes.wtIMAGE, "Image" },
        { WidgetTypes.wtINPUT_FIELD, "InputField" },
        { WidgetTypes.wtNOTIFICATION, "Notification"},
        { WidgetTypes.wtHORIZONTALSELECTOR, "HorizontalSelector" },
        { WidgetTypes.wtGROUP, "Group"},
        { WidgetTypes.wtMOVEABLE_WINDOW, "MoveableWindow" },
        { WidgetTypes.wtMODAL_WINDOW, "ModalWindow"     },
        { WidgetTypes.wtTOOLTIP, "ToolTip"              },
        { WidgetTypes.wtTEXT, "Text"                                             },
        { WidgetTypes.wtPAGE, "Page"                                             },
        { WidgetTypes.wtPAGES, "AllPages"                                        },
        { WidgetTypes.wtKEYPAD, "Keypad"},
        { WidgetTypes.wtNDIRx, "NDIRx"},
        { WidgetTypes.wtDevice, "Device"},
        { WidgetTypes.wtWINDOW, "Window"},
        { WidgetTypes.wtMENU, "Menu"},
        { WidgetTypes.wtMenuOption, "MenuOption"},
        { WidgetTypes.wtJugglerPlugin, "JugglerPlugin"},
        { WidgetTypes.wtMarqueePlugin, "MarqueePlugin"},
    };

    #region CreateFrom 
    /// <summary>
    /// Returns null when no widget is built: unhandled types, the image file-browser case, menu
    /// options, or a second plugin. On success the steps run in a fixed order: construct, bind "sv"
    /// shared variables, apply defaults, then apply every node attribute, so node values override
    /// defaults.
    /// </summary>
    public static Widget CreateFromType(WidgetTypes _type, System.Xml.XmlNode _node = null, AlrotecXmlNode _parent = null, string _prefabName = "")
    {
        Widget newWidget = null;

        switch (_type)
        {
            case WidgetTypes.wtBUTTON:
                newWidget = new WidgetButton(_parent, _prefabName); break;
            case WidgetTypes.wtLED:
                newWidget = new WidgetLED(_parent, _prefabName); break;
            case WidgetTypes.wtSLIDER:
                newWidget = new WidgetSlider(_parent, _prefabName); break;
            case WidgetTypes.wtONOFF:
                newWidget = new WidgetOnOff(_parent, _prefabName); break;
            case WidgetTypes.wtLIST:
                newWidget = new WidgetList(_parent, _prefabName); break;
            case WidgetTypes.wtGROUP:
                newWidget = new WidgetGroup(_parent, _prefabName); break;
            case WidgetTypes.wtIMAGE:
                // With no prefab name no widget is built here; only the PNG file browser is
                // opened.
                if (_prefabName == "")
                {
                    OpenFileBrowser fileBrowser;
                    fileBrowser = GameObject.Find("OpenFileDir").GetComponent<OpenFileBrowser>();
                    fileBrowser.OpenFileBrow("Load png", ".png");
                    return null;
                }
                else
                    newWidget = new WidgetImage(_parent, _prefabName);
                break;
            case WidgetTypes.wtPROGRESS_BAR:
                newWidget = new WidgetProgressBar(_parent, _prefabName); break;
            case WidgetTypes.wtNOTIFICATION:
                newWidget = new WidgetNotification(_parent, _prefabName); break;
            case WidgetTypes.wtINPUT_FIELD:
                newWidget = new WidgetInputField(_parent, _prefabName); break;
            case WidgetTypes.wtHORIZONTALSELECTOR:
                newWidget = new WidgetHorizontolSelector(_parent, _prefabName); break;
            case WidgetTypes.wtPAGE:
                // Page takes no prefab name and the pages root takes neither parent nor prefab.
                newWidget = new WidgetPage(_parent); break;
            case WidgetTypes.wtPAGES:
                newWidget = new WidgetPagesRoot(); break;
            case WidgetTypes.wtKEYPAD:
                newWidget = new WidgetKeypad(_parent, _prefabName); break;
            case WidgetTypes.wtNDIRx:
                newWidget = new WidgetNDIRx(_parent, _prefabName); break;
            case WidgetTypes.wtDevice:
                newWidget = new WidgetDevice(_parent, _prefabName); break;
            case WidgetTypes.wtWINDOW:
                newWidget = new WidgetWindow(_parent,_prefabName); break;
            case WidgetTypes.wtMENU:
                newWidget = new WidgetMenu(_parent, _prefabName); break;
            // Menu options produce no widget here, so newWidget stays null and the method returns
            // null after skipping the attribute steps.
            case WidgetTypes.wtMenuOption:
                break;
            case WidgetTypes.wtJugglerPlugin:
                // only one juggler plugin allowed (an older project holds it in <Plugins> and enables it)
                if (JugglerPlugin.juggler != null) return null;
                newWidget = new JugglerPlugin(_parent,_node);
                break;
            case WidgetTypes.wtMarqueePlugin:
                // only one marquee plugin allowed
                foreach (var node in AlrotecXmlNode.allNodes)
                {
                    // Any existing node with the marquee node name, in any part of the tree,
                    // blocks creation of another.
                    if (node.nodeName == AlrotecXmlNode.marqueePluginNodeName)
                        return null;
                }
                newWidget = new MarqueePlugin(_parent);
                break;
            // Graph, moveable window, modal window, tooltip, text and unknown have names in
            // typeNames but no case here, so they land here and log an error.
            default:
                Debug.LogError("WIdgetHelper::CreateFromType -> no widget type for " + _type.ToString());
                return null;
        }


        // Set shared vars before any attribs have been applied

        if (_node != null)
        {
            // The empty catch means a failure part way through leaves only the shared variables
            // set before it.
            try
            {
                foreach (System.Xml.XmlAttribute attribute in _node.Attributes)
                {
                    // Takes up to two characters so names shorter than two characters do not
                    // throw. Example: attribute "svvalue" starts with "sv" and binds shared name
                    // "value" with the attribute's text.
                    string first2Chars = attribute.Name.Substring(0, System.Math.Min(2, attribute.Name.Length));
                    if (first2Chars == "sv")
                    {
                        if (newWidget != null)
                        {
                            // then remove the shared tag
                            string name = attribute.Name.Remove(0, 2);
                            newWidget.SetSharedVar(name, attribute.Value);
                        }
                    }

                }
            }
            catch { } // no shared vars then
        }



        // ApplyAllAttribs runs before node attributes so any attribute missing from the node keeps
        // its default.
        if (newWidget != null)
        {
            // set default values for attrib variables
            newWidget.ApplyAllAttribs();

            // set available attribs even before connection
            if (_node != null)
            {
                // Every attribute, including the "sv" ones, passes through here.
                foreach (System.Xml.XmlAttribute attribute in _node.Attributes)
                {
                    // Smart feedback is used only while connected to the manager: the last known
                    // shared-variable value is shown if one is cached, otherwise the node's stored
                    // value is used.
                    if (newWidget.IsSharedVarOnAttrib(attribute.Name) && PanelManager.communicator.connectedToManager)
                    {

                        // SMART FEEDBACK -> shows variable until it receives an update
                        string sharedName = newWidget.GetSharedVar(attribute.Name);
                        if (AlrotecUnity.allSharedVars.ContainsKey(sharedName))
                            newWidget.SmartUpdateAttrib(attribute.Name, AlrotecUnity.allSharedVars[sharedName]);
                        else
                            newWidget.UpdateAttrib(attribute.Name, attribute.Value, true);
                    }
                    else
                        newWidget.UpdateAttrib(attribute.Name, attribute.Value, true);

                }
            }
        }

        return newWidget;
    }

    /// <summary>
    /// Maps "Toggle" and "Switch" onto "OnOff" so both node names build the same widget type.
    /// Example: "Toggle" becomes "OnOff", which matches wtONOFF.
    /// </summary>
    public static Widget CreateFromType(string _type, System.Xml.XmlNode _node, AlrotecXmlNode _parent, string _prefabName = "")
    {
        WidgetTypes type = WidgetTypes.wtUNKNOWN;

        if (_type == "Toggle" || _type == "Switch")
            _type = "OnOff";

        // The search is a linear scan over typeNames and is case-sensitive; the first exact match
        // wins.
        foreach (KeyValuePair<WidgetTypes, string> item in WidgetHelper.typeNames)
        {
            if (item.Value == _type)
            {
                type = item.Key;
                break;
            }

        }

        // no match means UNKNOWN type
        if (type == WidgetTypes.wtUNKNOWN)
        {
            Debug.LogError("WidgetHelper::CreateType -> Unknown type = " + _type);
            return null;
        }

        // Matching is done here; creation, shared-variable binding and attribute application
        // happen in the enum overload.
        return CreateFromType(type, _node, _parent, _prefabName);
    }
    #endregion

    // Specialist Functions only
    public static void RemovePlugin(string _name)
    {
        WidgetTypes type = WidgetTypes.wtUNKNOWN;

        // Resolves the name through typeNames the same way CreateFromType does.
        foreach (KeyValuePair<WidgetTypes, string> item in WidgetHelper.typeNames)
        {
            if (item.Value == _name)
            {
                type = item.Key;
                break;
            }

        }
        // Only the juggler plugin can be removed here; every other name, including
        // "MarqueePlugin", reaches the warning below.
        if (type == WidgetTypes.wtJugglerPlugin)
        {
            if (JugglerPlugin.juggler != null) // none after a new project
                JugglerPlugin.juggler.Destroy();
            return;
        }
        Debug.LogWarning("WidgetHelper::RemovePLugin() -> no plugin type");
    }

    /// <summary>
    /// Returns an empty list for an unknown widget name, so callers can iterate without a null
    /// check.
    /// </summary>
    public static List<string> GetAttributeNameFromWidget(string _widgetName)
    {
        List<string> attritbuteNameList = new List<string>();
        Widget thisWidget =  Widget.GetWidget(_widgetName);
        if (thisWidget == null)
            return attritbuteNameList;
        attritbuteNameList = thisWidget.GetAllAttribNames();
        return attritbuteNameList;


    }

    #region Widget Type Conversions

    /// <summary>
    /// Accepts one, two or four comma-separated components. Example: "128" gives (128,128,128,255),
    /// "128,64" gives grey 128 with alpha 64, and "255,0,0,255" gives opaque red. Three components
    /// match no branch and give opaque white.
    /// </summary>
    public static Color32 StringToColour(string _colour)
    {
        // An empty string gives black with alpha 1 out of 255, which is almost fully transparent.
        if (_colour == "")
            return new Color32(0,0,0,1);

        
       

        string[] nums = _colour.Split(',');

        Color32 newColour = new Color32(255,255,255,255);

        if (nums.Length == 1) // GrayScale
        {
            newColour = new Color32((byte)StringToInt(nums[0]), (byte)StringToInt(nums[0]), (byte)StringToInt(nums[0]), 255);
        }
        else if(nums.Length == 2) // GrayScale w/ Alpha
        {
            newColour = new Color32((byte)StringToInt(nums[0]), (byte)StringToInt(nums[0]), (byte)StringToInt(nums[0]), (byte)StringToInt(nums[1]));
        }
        else if(nums.Length == 4) // RGBA
        {
            newColour = new Color32((byte)StringToInt(nums[0]), (byte)StringToInt(nums[1]), (byte)StringToInt(nums[2]), (byte)StringToInt(nums[3]));
        }

        return newColour;
    }
    /// <summary>
    /// Always writes four components, so the output reads back through the RGBA branch of
    /// StringToColour.
    /// </summary>
    public static string ColourToString(Color32 colour32)
    {
        return colour32.r.ToString() + "," + colour32.g.ToString()  + "," +  colour32.b.ToString()  + "," + colour32.a.ToString();
    }
    /// <summary>
    /// Never throws for non-numeric text: "true" gives 1, "false" gives 0 in any letter case, and
    /// anything else logs an error and gives 0. Example: "42" gives 42, "abc" gives 0.
    /// </summary>
    public static int StringToInt(string _text)
    {

        if (_text == "")
            return 0;

        int newInt = 0;
        try
        {
            newInt = int.Parse(_text);
        }
        catch
        {
            // The inner try covers a null _text, where ToLower would throw, so null also ends as 0
            // after the log.
            try { if (_text.ToLower() == "true") return 1; if (_text.ToLower() == "false") return 0; } catch { }
            Debug.LogError("Cant convert " + _text + " to an INT");
        }

        return newInt;
    }
    /// <summary>
    /// Returns a sprite only when an icon object with this exact name exists and a loaded sprite
    /// has that same name; otherwise null.
    /// </summary>
    public static Sprite StringToSprite(string _text)
    {
        if (_text == "")
            return null;


        // find object that has already loaded in the sprite

        if (panelManager && panelManager.gameObject.GetComponent<LoadInIcons>())
        {
            // Requires both the panel manager and its LoadInIcons component, so before icons are
            // loaded every lookup returns null.
            foreach (GameObject imageObj in panelManager.gameObject.GetComponent<LoadInIcons>().IconObjs)
            {
                if (imageObj.name == _text)
                {
                    // Load Image
                    foreach (Sprite loadedSprite in panelManager.gameObject.GetComponent<LoadInIcons>().allSprites)
                    {
                        if (loadedSprite.name == imageObj.name)
                        {
                            return loadedSprite;
                        }
                    }
                }

            }
        }
      

        // if not return null
        return null;
    }
    /// <summary>
    /// Handles "true" and "false" like StringToInt. float.Parse follows the current culture, so the
    /// decimal separator it accepts depends on the machine's settings.
    /// </summary>
    public static float StringToFloat(string _text)
    {
        if (_text.Length == 0)
            return 0.0f;

        float newFloat = 0.0f;
        try
        {
            newFloat = float.Parse(_text);
            
        }
        catch
        {
            try { if (_text.ToLower() == "true") return 1.0f; if (_text.ToLower() == "false") return 0.0f; } catch { }
            Debug.LogError("Cant convert " + _text + " to a FLOAT");
        }

        return newFloat;
    }
    /// <summary>
    /// bool.Parse accepts "true" and "false" in any letter case; other text is read as a number, so
    /// "0" gives false and "5" gives true. Text that is not a number gives 0 from StringToInt, and
    /// therefore false.
    /// </summary>
    public static bool StringToBool(string _text)
    {
        
        if (_text.Length == 0)
            return false;

        bool newBool = false;
        try
        {
            newBool = bool.Parse(_text);
        }
        catch
        {
            try 
            {
                if (StringToInt(_text) == 0)
                    return false;
                else
                    return true;
            }
            catch { }
            Debug.LogWarning("Cant convert " + _text + " to a BOOLEAN");
        }

        return newBool;
    }
    /// <summary>
    /// Reads "hh:mm:ss" with an optional "/fraction" after the seconds, which is dropped. Example:
    /// "01:02:03/500" gives 3600 + 120 + 3 = 3723. A single token is read as plain seconds, so "90"
    /// gives 90.
    /// </summary>
    public static int StringToSeconds(string _value)
    {
        string[] token = _value.Split(':');

        if (token.Length == 1)
            return WidgetHelper.StringToInt(token[0]);

        string hour = token[0];
        string min = token[1];
        // When there is more than one token, at least three are expected.
        string secMillSec = token[2];

        string sec = secMillSec.Split('/')[0];
        string milSec = secMillSec.Contains("/") ? secMillSec.Split('/')[1] : "";

        return ((WidgetHelper.StringToInt(hour) * 60) * 60) + (WidgetHelper.StringToInt(min) * 60) + WidgetHelper.StringToInt(sec);

    }
    /// <summary>
    /// Inverse of StringToSeconds. Example: "3723" gives hour 1, leaving 123; minute 2, leaving 3;
    /// seconds 3, so the result is "01:02:03//00". The value is parsed as a float and truncated, so
    /// "90.7" gives "00:01:30//00".
    /// </summary>
    public static string SecondsToString(string _value)
    {
        string[] token = _value.Split(':');
        int val = (int)WidgetHelper.StringToFloat(_value);

        string hour = (val / 3600).ToString();
        if (hour != "0")
            val -= int.Parse(hour) * 3600;

        string min = (val / 60).ToString();
        if (min != "0")
            val -= int.Parse(min) * 60;

        string sec = (val).ToString();


        // Pads only to two digits; hours of 100 or more keep all their digits.
        if (hour.Length == 1) hour = "0" + hour;
        if (min.Length == 1) min = "0" + min;
        if (sec.Length == 1) sec = "0" + sec;

        return (hour + ":" + (min + ":" + sec + "//00"));
    }

    /// <summary>
    /// Reads the day from "day/month" text. Example: "15/3" gives 15.
    /// </summary>
    public static int StringToDay(string _value)
    {
       return  StringToInt(_value.Split('/')[0]);
    }
    /// <summary>
    /// Needs a '/' in the value; "15/3" gives month 3.
    /// </summary>
    public static int StringToMonth(string _value)
    {
        return StringToInt(_value.Split('/')[1]);
    }
    #endregion

    #region New Widget Generation

    /// <summary>
    /// Checks marker components in a fixed order and returns the first match, so an object carrying
    /// several markers is reported by the earliest check. An empty string means no marker was
    /// found.
    /// </summary>
    public static string GetWidgetType(GameObject _obj)
    {
        if(_obj.GetComponent<AlrotecTypeButton>())
            return AlrotecXmlNode.buttonNodeName;
        
        if(_obj.GetComponent<AlrotecTypeList>())
            return AlrotecXmlNode.listNodeName;
        if(_obj.GetComponent<AlrotecTypeImage>())
            return AlrotecXmlNode.imageNodeName;
        if(_obj.GetComponent<AlrotecTypeLED>())
            return AlrotecXmlNode.ledNodeName;
        if (_obj.GetComponent<AlrotecTypeModalWindow>())
            return AlrotecXmlNode.modalWindowNodeName;
        if (_obj.GetComponent<AlrotecTypeMovableWindow>())
            return AlrotecXmlNode.moveableWindowNodeName;
        if (_obj.GetComponent<AlrotecTypeNotification>())
            return AlrotecXmlNode.notificationNodeName;
        if (_obj.GetComponent<AlrotecTypeProgressBar>())
            return AlrotecXmlNode.progressBarNodeName;
        if (_obj.GetComponent<AlrotecTypeSlider>())
            return AlrotecXmlNode.sliderNodeName;
        // Switch and Toggle markers both map to the OnOff node name, which matches the aliasing in
        // CreateFromType.
        if (_obj.GetComponent<AlrotecTypeSwitch>())
            return AlrotecXmlNode.onOffNodeName;
        if (_obj.GetComponent<AlrotecTypeToggle>())
            return AlrotecXmlNode.onOffNodeName;
        if (_obj.GetComponent<AlrotecTypeTooltip>())
            return AlrotecXmlNode.toolTipNodeName;
        if (_obj.GetComponent<AlrotecTypeHorizontalSelector>())
            return AlrotecXmlNode.horizontalSelectorNodeName;
        if (_obj.GetComponent<AlrotecTypeInputField>())
            return AlrotecXmlNode.inputFieldNodeName;
        if (_obj.GetComponent<AlrotecTypeGroup>())
            return AlrotecXmlNode.groupNodeName;
        if (_obj.GetComponent<AlrotecTypeKeypad>())
            return AlrotecXmlNode.keypadNodeName;
        if (_obj.GetComponent<AlrotecTypeNDIRx>())
            return AlrotecXmlNode.NDIRxNodeName;
        if (_obj.GetComponent<AlrotecTypeDevice>())
            return AlrotecXmlNode.DeviceNodeName;
        if (_obj.GetComponent<AlrotecTypeWindow>())
            return AlrotecXmlNode.windowNodeName;
        if (_obj.GetComponent<AlrotecTypeMenu>())
            return AlrotecXmlNode.menuNodeName;

        Debug.LogWarning("WidgetHelper::GetWidgetType() - Unknown");
        return "";
    }

    /// <summary>
    /// Creates the image directly on the current page rather than through CreateFromType. Its
    /// position is reset to zero before the attributes are applied.
    /// </summary>
    public static void LoadImage(string _directory)
    {
        WidgetImage newWidget = new WidgetImage(PanelManager.pageManager.GetCurrentPage(), System.IO.Path.GetFileName(_directory)); // images are named as in the project's Images folder
        newWidget.ResetPositionToZero();
        newWidget.ApplyAllAttribs();
    }

    /// <summary>
    /// Uses the node name plus an underscore and a counter starting at 1. Example: with "Button_1"
    /// and "Button_2" taken, the result is "Button_3". The whole widget list is scanned again after
    /// each increment, so a name freed earlier in the list is still caught.
    /// </summary>
    public static string GenerateUniqueName(Widget _newWidget)
    {
        string prefix = _newWidget.nodeName + "_";
        string newName;

        bool nameNotAvailable = true;
        int postAppendNumber = 1;
        do
        {
            nameNotAvailable = true;
            newName = prefix + postAppendNumber.ToString();

            // Only widgets that carry a name attribute are compared.
            for (int i = 0; i < Widget.allWidgets.Count; i++)
            {
                if (Widget.allWidgets[i].CheckAttribExists(XmlAttrib.nameKey.key))
                {
                    if (Widget.allWidgets[i].GetAttrib(XmlAttrib.nameKey.key) == newName)
                    {
                        postAppendNumber++;
                        nameNotAvailable = false;
                        break;
                    }
                }
            }

        } while (nameNotAvailable == false);


        return newName;
    }
    /// <summary>
    /// Strips the digit run and continues counting from it, then checks against bound GameObject
    /// names rather than name attributes. Example: "Button_12" becomes "Button_" with counter 13;
    /// if "Button_13" exists the result is "Button_14". A name without digits starts at 0, so
    /// "Label" gives "Label_0".
    /// </summary>
    public static string GenerateUniqueName(string _name)
    {
        string name = _name;
        string number = "";
        int firstIndex = -1;
        bool firstFound = false;
        // firstIndex stops growing at the first digit, so it ends as that digit's position. number
        // collects every digit in the name, in order.
        foreach (char c in name)
        {
            if (firstFound == false)
                firstIndex++;

            int n = 0;
            while (n < 10)
            {
                if (c.ToString() == (n).ToString())
                {
                    firstFound = true;
                    number += n.ToString();
                    break;
                }
                n++;
            }
        }

        // When there are no digits, number is empty and nothing is removed.
        if (firstIndex != -1)
            name = name.Remove(firstIndex, number.Length);


        bool nameNotAvailable = true;
        int postAppendNumber = 0;
        // Avoids a doubled underscore when the stripped name already ends with one.
        string separator = name[name.Length - 1] == '_' ? "" : "_";

        if (number != "")
            postAppendNumber = WidgetHelper.StringToInt(number) + 1;

        // Widgets without a bound object are skipped, so their names never block a candidate.
        do
        {
            nameNotAvailable = true;

            for (int i = 0; i < Widget.allWidgets.Count; i++)
            {
                if (Widget.allWidgets[i].boundObject)
                {
                    if (Widget.allWidgets[i].boundObject.name == name + separator + postAppendNumber.ToString())
                    {
                        postAppendNumber++;
                        nameNotAvailable = false;
                        break;
                    }
                }
            }

        } while (nameNotAvailable == false);

        string newName = "";

        // Builds the same name that was tested in the loop above.
        if (name[name.Length - 1] == '_')
            newName = name + postAppendNumber;
        else
            newName = name + "_" + postAppendNumber.ToString();

        return newName;

    }

    /// <summary>
    /// Rejects names containing a space, or names equal to any widget's name attribute. The
    /// comparison is exact and case-sensitive.
    /// </summary>
    public static bool CheckNameAvailiabilty(string _name)
    {
        // no spaces alowed
        if (_name.Contains(" "))
            return false;

        foreach (Widget item in Widget.allWidgets)
        {
            if (item.GetAttrib(XmlAttrib.nameKey.key) == _name)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Renames references inside semicolon-separated action lists, replacing whole entries only.
    /// Example: renaming "Btn_2" to "Play" turns "Page1;Btn_2" into "Page1;Play", but leaves
    /// "Btn_20" unchanged.
    /// </summary>
    public static void CheckNameReference(string _name, string _newName)
    {
        foreach (Widget widget in Widget.allWidgets)
        {
            if (widget.CheckAttribExists(XmlAttrib.actionKey.key))
            {
                if (widget.GetAttrib(XmlAttrib.actionKey.key).Split(';').Contains(_name))
                {
                    // The new list is written back through UpdateAttrib, like any other attribute
                    // change.
                    string newAction = string.Join(";", widget.GetAttrib(XmlAttrib.actionKey.key).Split(';').Select(item => item == _name ? _newName : item));
                    widget.UpdateAttrib(XmlAttrib.actionKey.key, newAction, true);
                }
            }

        }
    }


    /// <summary>
    /// Does nothing when no juggler plugin exists; otherwise the juggler builds its part for the
    /// widget under the given name.
    /// </summary>
    public static void CheckPluginWidgets(Widget _widget, string _name)
    {
        if(JugglerPlugin.juggler != null)
        {
            JugglerPlugin.juggler.ConstructWidget(_widget, _name); 
        }
    }
    #endregion
}
