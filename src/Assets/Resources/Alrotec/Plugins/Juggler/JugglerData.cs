using System.Collections.Generic;
using UnityEngine;

// The Juggler's layouts. A template is a named set of windows on the canvas (saved as a node with its name); a
// preset is a named layout made from a template, with a window list of its own, so that windows dropped into or
// removed from a preset leave the template as it was.
public static class JugglerData
{
    public class Template : AlrotecXmlNode
    {
        public static Template current;
        public string name;
        public List<Widget> windows = new List<Widget>();

        public Template(string _name, string _nodeName, AlrotecXmlNode _parent) : base(_nodeName, _parent)
        {
            name = _name;
            AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, _name, false);
            current = this;
        }

        // a new window on the canvas, built as the window ribbon builds its generic windows: a moveable group holding
        // the window, the (hidden) NDI receiver and the corner handle that resizes it
        public void AddWindow(int _x, int _y, int _w, int _h)
        {
            if (JugglerPlugin.canvas == null)
            {
                Debug.LogWarning("JugglerData::Template::AddWindow() -> no canvas widget");
                return;
            }

            Widget group = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, JugglerPlugin.canvas, "StandardGroup");
            group.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString());
            group.UpdateAttrib(XmlAttrib.textKey.key, "");
            group.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,110");
            group.UpdateAttrib(XmlAttrib.shadowColourKey.key, "1,1,1,0");
            group.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");
            group.boundObject.GetComponent<rtMovableGroup>().clampToParent = false;

            Widget window = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtWINDOW, null, group, "Panel");
            window.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
            window.UpdateAttrib(XmlAttrib.keepParentSizeKey.key, true.ToString());

            Widget ndi = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtNDIRx, null, group, "NDIRx");
            ndi.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
            ndi.UpdateAttrib(XmlAttrib.keepParentSizeKey.key, true.ToString());
            ndi.boundObject.SetActive(false);

            Widget led = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtLED, null, group, "LEDOutlineSquareWhite");
            led.UpdateAttrib(XmlAttrib.widthKey.key, "30");
            led.UpdateAttrib(XmlAttrib.heightKey.key, "30");
            led.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Triangle-BR");
            led.UpdateAttrib(XmlAttrib.anchorKey.key, "3;none;top-left;top-right;bottom-right;bottom-left");

            // the size reaches the window and receiver (keep parent size) and the handle (bottom-right anchor)
            group.UpdateAttrib(XmlAttrib.widthKey.key, _w.ToString());
            group.UpdateAttrib(XmlAttrib.heightKey.key, _h.ToString());
            group.UpdateAttrib(XmlAttrib.xPosKey.key, _x.ToString());
            group.UpdateAttrib(XmlAttrib.yPosKey.key, _y.ToString());

            windows.Add(group);
        }

        // shows windows[_index] on the canvas at the given place and size; the template shown becomes the current one
        public void LoadWindow(float _x, float _y, float _w, float _h, int _index)
        {
            if (_index < 0 || _index >= windows.Count)
            {
                return;
            }

            current = this;
            Widget window = windows[_index];
            if (JugglerPlugin.canvas != null && window.parent != JugglerPlugin.canvas)
            {
                window.SetParent(JugglerPlugin.canvas);
            }
            window.boundObject.SetActive(true);
            window.UpdateAttrib(XmlAttrib.xPosKey.key, _x.ToString(), true);
            window.UpdateAttrib(XmlAttrib.yPosKey.key, _y.ToString(), true);
            window.UpdateAttrib(XmlAttrib.widthKey.key, _w.ToString(), true);
            window.UpdateAttrib(XmlAttrib.heightKey.key, _h.ToString(), true);
        }
    }

    public class Preset
    {
        public static Preset current { get; set; }
        public string name;
        public Template template { get; set; }

        public Preset(string _name, Template _template)
        {
            name = _name;
            if (_template != null)
            {
                template = new Template(_name, "Preset", JugglerPlugin.presetsNode);
                template.windows.AddRange(_template.windows);
            }
            current = this;
        }
    }
}
