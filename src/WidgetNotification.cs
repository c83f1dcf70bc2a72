/*
 * Wraps a NotificationManager from the ModernUIPack library in an editable widget. The constructor
 * registers every attribute with defaults, some read from the prefab itself. UpdateAttrib and
 * SmartUpdateAttrib push a changed attribute, or a shared variable's value, into the manager and
 * the child visuals, then pass the key on to the base class. A static list tracks instances: the
 * constructor and AddToLists add to it, and Destroy and Remove take the instance out. Copy builds
 * a fresh widget from the same prefab and replays this one's attributes and shared variable
 * bindings onto it.
 */
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WidgetNotification : Widget
{
    /// <summary>
    /// Shared by every notification widget. The constructor and AddToLists add to it, and Destroy
    /// and Remove take entries out, so callers must keep those calls paired.
    /// </summary>
    static List<WidgetNotification> allNotifications = new List<WidgetNotification>();
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_NOTIFICATION;

    /// <summary>
    /// boundObject is already read here for width, colour and style, so the base constructor must
    /// have created the bound object from the prefab before this body runs.
    /// </summary>
    public WidgetNotification(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.notificationNodeName, _parent, _prefabName)
    {
        allNotifications.Add(this);
        // a name needs to be generated.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this));
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, "" + false);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0");
        // Width comes from the prefab's RectTransform, while height is fixed at 54.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString());
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, "54", false);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.titleKey, "Notification");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textKey, "");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.textSizeKey, "20");
        // Prefabs come in two layouts: Background is either a direct child of the root or nested
        // under Content. Find returns null when the child is missing, which Unity's bool
        // conversion treats as false. UpdateAttrib uses the same test to pick the layout.
        if (boundObject.transform.Find("Background"))
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Background").GetComponent<Image>().color));
        }
        else
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Background").GetComponent<Image>().color));
        }
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(Color.white));
        // The direction attribute exists only for sliding notifications. Its value is the selected
        // index followed by the option names, so "0;left;right" selects left. UpdateAttrib reads
        // only the first field.
        if (boundObject.GetComponent<NotificationManager>().notificationStyle == NotificationManager.NotificationStyle.SLIDING)
        {
            AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.directionKey, "0;left;right");
        }
        // The default display time is 4 seconds. UpdateAttrib copies this value into the manager's
        // timer.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.waitInSeconds, "4");
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Title and text reach the manager only while the bound object is active. Every accepted
        // change calls UpdateUI and then OpenNotification, so editing either one shows the
        // notification again.
        if (_key == XmlAttrib.textKey.key && boundObject.activeSelf)
        {
            boundObject.GetComponent<NotificationManager>().description = _value;
            boundObject.GetComponent<NotificationManager>().UpdateUI();
            boundObject.GetComponent<NotificationManager>().OpenNotification();
        }
        if (_key == XmlAttrib.titleKey.key && boundObject.activeSelf)
        {
            boundObject.GetComponent<NotificationManager>().title = _value;
            boundObject.GetComponent<NotificationManager>().UpdateUI();
            boundObject.GetComponent<NotificationManager>().OpenNotification();
        }
        if (_key == XmlAttrib.textSizeKey.key)
        {
            // Text size is parsed as a float and applied to every text child through
            // SetTextSizeOfChildren.
            SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_value));
        }
        if (_key == XmlAttrib.backgroundColourKey.key)
        {
            if (boundObject.transform.Find("Background"))
            {
                boundObject.transform.Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }
            else
            {
                boundObject.transform.Find("Content").Find("Background").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            }

        }
        if (_key == XmlAttrib.textColourKey.key)
        {
            // The same layout test decides where Description and Title live. With a root-level
            // Background they are expected at the root; otherwise they are expected under Content.
            if (boundObject.transform.Find("Background"))
            {
                boundObject.transform.Find("Description").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                boundObject.transform.Find("Title").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }
            else
            {
                boundObject.transform.Find("Content").Find("Description").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                boundObject.transform.Find("Content").Find("Title").GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
            }

        }
        if (_key == XmlAttrib.directionKey.key)
        {
            // Only the first field, the selected index, is compared. For example, "1;left;right"
            // mirrors the widget and "0;left;right" restores it. Any other index leaves the
            // transform unchanged.
            string[] values = _value.Split(';');
            if (values[0] == "1")
            {
                // The root is flipped on x and Content is flipped again, so the text keeps reading
                // normally while the frame is mirrored. The pivot moves to the top-right corner,
                // so the widget stays anchored on that side.
                boundObject.transform.localScale = new Vector3(-1, 1, 1);
                boundObject.transform.Find("Content").localScale = new Vector3(-1, 1, 1);
                boundObject.GetComponent<RectTransform>().pivot = new Vector2(1, 1);

                // The collider offset is negated only while it is positive, so repeating "1" does
                // not flip it back. For example, an offset of (30, -27) becomes (-30, -27), and a
                // second "1" leaves it as it is. The handles are then re-placed to match the moved
                // collider.
                if (boundObject.GetComponent<BoxCollider2D>().offset.x > 0)
                {
                    boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(-boundObject.GetComponent<BoxCollider2D>().offset.x, boundObject.GetComponent<BoxCollider2D>().offset.y);
                    if (boundObject.transform.Find("Handles"))
                    {
                        foreach (Transform h in boundObject.transform.Find("Handles"))
                        {
                            h.GetComponent<ScalarControl>().PositionHandles();
                        }
                    }

                }
            }
            if (values[0] == "0")
            {
                boundObject.transform.localScale = new Vector3(1, 1, 1);
                boundObject.transform.Find("Content").localScale = new Vector3(1, 1, 1);
                boundObject.GetComponent<RectTransform>().pivot = new Vector2(0, 1);

                // This mirrors the check above: only a negative offset is flipped back to
                // positive, so repeating "0" changes nothing.
                if (boundObject.GetComponent<BoxCollider2D>().offset.x < 0)
                {
                    boundObject.GetComponent<BoxCollider2D>().offset = new Vector2(-boundObject.GetComponent<BoxCollider2D>().offset.x, boundObject.GetComponent<BoxCollider2D>().offset.y);
                    if (boundObject.transform.Find("Handles"))
                    {
                        foreach (Transform h in boundObject.transform.Find("Handles"))
                        {
                            h.GetComponent<ScalarControl>().PositionHandles();
                        }
                    }
                }
            }
        }

        if (_key == XmlAttrib.waitInSeconds.key)
        {
            boundObject.GetComponent<NotificationManager>().timer = WidgetHelper.StringToFloat(_value);
        }

        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Applies a shared variable's current value to the matching visual. For text, title and size,
    /// an unsupported variable type hits a return statement, so base.SmartUpdateAttrib is not
    /// reached for that call.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
        if (_key == XmlAttrib.textKey.key)
        {
            switch (_varDesc.GetVarType())
            {

                case AlrotecUnity.SharedVarType.STRING:
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.INT:

                    {
                        if (boundObject.activeSelf)
                        {
                            boundObject.GetComponent<NotificationManager>().description = _varDesc.GetValue();
                            boundObject.GetComponent<NotificationManager>().UpdateUI();
                            boundObject.GetComponent<NotificationManager>().OpenNotification();
                        }
                    }
                    break;

                default:
                    return;
            }
        }
        if (_key == XmlAttrib.titleKey.key)
        {
            switch (_varDesc.GetVarType())
            {

                case AlrotecUnity.SharedVarType.STRING:
                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.INT:

                    {
                        if (boundObject.activeSelf)
                        {
                            boundObject.GetComponent<NotificationManager>().title = _varDesc.GetValue();
                            boundObject.GetComponent<NotificationManager>().UpdateUI();
                            boundObject.GetComponent<NotificationManager>().OpenNotification();
                        }
                    }
                    break;

                default:
                    return;
            }
        }
        if (_key == XmlAttrib.textSizeKey.key)
        {
            switch (_varDesc.GetVarType())
            {

                case AlrotecUnity.SharedVarType.INT:
                    // Integer variables are parsed as int and widened to float for the size call.
                    // Float and string variables are parsed as float directly.
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToInt(_varDesc.GetValue()));
                    break;

                case AlrotecUnity.SharedVarType.FLOAT:
                case AlrotecUnity.SharedVarType.STRING:
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;

                default:
                    return;
            }
        }

        if (_key == XmlAttrib.directionKey.key)
        {
            // Unlike UpdateAttrib, this branch compares the option words rather than the index. It
            // changes only the root scale, leaving Content, the pivot and the collider untouched.
            if (_varDesc.GetValue() == "left")
            {
                boundObject.transform.localScale = new Vector3(1, 1, 1);
            }
            if (_varDesc.GetValue() == "right")
            {
                boundObject.transform.localScale = new Vector3(-1, 1, 1);
            }
        }

        if (_key == XmlAttrib.waitInSeconds.key)
        {
            boundObject.GetComponent<NotificationManager>().timer = WidgetHelper.StringToFloat(_varDesc.GetValue());
        }

        base.SmartUpdateAttrib(_key, _varDesc);
    }

    public override void Destroy()
    {
        // The instance is dropped from the static list before the base class tears it down.
        allNotifications.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allNotifications.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        // This puts the instance back into the static list after a Remove.
        allNotifications.Add(this);
        base.AddToLists();
    }

    public void OnCliked()
    {
        // Unity's bool check on boundObject is false both for null and for a destroyed object. The
        // click is forwarded only when the connector component is present.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    /// <summary>
    /// A null _parent makes the copy a sibling under this widget's own parent. The copy is built
    /// from the prefab name stored on the ReferenceComponent, so its constructor defaults are
    /// replaced by the replayed attributes below.
    /// </summary>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // getDictionary
        Dictionary<string, string> sharedVarDict = GetSharedVarToDictionary();


        if (sharedVarDict == null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }

        WidgetNotification copyNotification = null;
        if (_parent == null)
        {
            copyNotification = new WidgetNotification(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            copyNotification = new WidgetNotification(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        // The copy's components are adjusted for the current live mode before any attribute is
        // applied.
        PanelManager.communicator.AlterWidgetComponents(copyNotification.boundObject, AlrotecCommunicator.isLive);

        // update the copy with the attribs.
        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // The copy never inherits this widget's name. It gets a new unique name generated
                // from the bound object's name, and that name is used unless _keepName overrides
                // it below.
                copyNotification.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
            }
            else
            {
                // keep the initial values.
                copyNotification.UpdateAttrib(attrib.name.key, attrib.value);
                // Each non-name attribute is rebound to whatever shared variable this widget has
                // under the same key.
                copyNotification.SetSharedVar(attrib.name.key, sharedVarDict[attrib.name.key]);
            }
        }

        if (_keepName)
        {
            // This runs after the loop, so the forced original name replaces the generated one.
            copyNotification.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // The base class finishes the copy with false as its second argument.
        base.Copy(copyNotification, false);

        return copyNotification;
    }

}
