/*
 * Builds window widgets, adding each one to the static allWindows list and seeding default name,
 * prefab, position, size, parent-size and anchor attributes. Copy builds a new window from the
 * same prefab, replays every attribute except the name, and keeps the source name only on request.
 */
using System.Collections.Generic;

public class WidgetWindow : Widget
{
    public static List<WidgetWindow> allWindows = new List<WidgetWindow>();

    public WidgetWindow(AlrotecXmlNode _parent, string _prefabName)
    : base(AlrotecXmlNode.windowNodeName, _parent, _prefabName)
    {
        allWindows.Add(this);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.xPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atInt, XmlAttrib.yPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, "300", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, "150", true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.keepParentSizeKey, false.ToString(), true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.anchorKey, "0;none;top-left;top-right;bottom-right;bottom-left", true);
    }

    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // A null parent places the copy under the source's parent; the copy also joins allWindows
        // through the constructor.
        WidgetWindow newWindow = new WidgetWindow(_parent == null ? parent : _parent, GetAttrib(XmlAttrib.prefabNameKey.key));
        foreach (XmlAttrib a in attributes)
        {
            // The name is skipped, so the copy keeps the unique name generated by its constructor
            // unless _keepName is set.
            if (a.name.key != XmlAttrib.nameKey.key) newWindow.UpdateAttrib(a.name.key, a.value);
        }
        if (_keepName) newWindow.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        base.Copy(newWindow);
        return newWindow;
    }
}
