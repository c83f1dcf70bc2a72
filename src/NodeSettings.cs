/*
 * Each preference node binds to one control of the preferences window and stores that control's
 * value as its settings attribute. The constructor searches the window once, when no search has
 * run yet and the menu exists. It then binds to the first control whose name, up to the first '_',
 * equals the node's key, and reads the control's current value. FindSettings fills the shared
 * settingsObjects list that both the constructor and CheckAllNodesAdded depend on. ApplyAllAttribs
 * writes the saved value back into the control. The GetSettingsNode lookups scan allNodes newest
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// One preference under <Settings>: its node name is the key, its "value" attribute the saved value, and it is bound to
// the control of the preferences window whose name starts with "<key>_" (an input field, toggle, colour picker or list).
public class NodeSettings : AlrotecXmlNode
{
    /// <summary>
    /// Set only by FindSettings; the constructor tests it for null so the window is searched once.
    /// </summary>
    private static GameObject preferences; // the preferences window searched last
    /// <summary>
    /// Replaced, not cleared, by each FindSettings call; it holds at most one control per key.
    /// </summary>
    private static List<GameObject> settingsObjects = new List<GameObject>();

    public NodeSettings(string _key, AlrotecXmlNode _parent) : base(_key, _parent)
    {
        isSettings = true;

        if (preferences == null && PanelManager.menu != null)
        {
            FindSettings(PanelManager.menu.mwPreferences.gameObject);
        }
        foreach (GameObject obj in settingsObjects)
        {
            // A control named "K_Field" matches key "K"; a name with no '_' is compared whole.
            if (obj.name.Split('_')[0] == _key)
            {
                boundObject = obj;
                break;
            }
        }

        // A new node starts with what the control shows, or "" when no control matched.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.settingsNodeKey, ReadValue(), false);
    }

    // push the value into the preferences control
    public void ApplyAllAttribs()
    {
        if (boundObject == null)
        {
            return;
        }

        string value = GetSettingsValue();
        if (boundObject.GetComponent<TMP_InputField>())
        {
            boundObject.GetComponent<TMP_InputField>().text = value;
        }
        else if (boundObject.GetComponent<Toggle>())
        {
            // ReadValue stores bool.ToString ("True"/"False"), which is what is parsed back here.
            boundObject.GetComponent<Toggle>().isOn = WidgetHelper.StringToBool(value);
        }
        else if (boundObject.GetComponent<FlexibleColorPicker>())
        {
            // Both the shown colour and the picker's starting colour are set from the saved value.
            boundObject.GetComponent<FlexibleColorPicker>().color = WidgetHelper.StringToColour(value);
            boundObject.GetComponent<FlexibleColorPicker>().startingColor = WidgetHelper.StringToColour(value);
        }
        else if (boundObject.transform.Find("Scroll Area") && PanelManager.menu != null)
        {
            Transform list = boundObject.transform.Find("Scroll Area").Find("List");
            bool hasButtonItem = false;
            foreach (Transform item in list.Cast<Transform>().ToList()) // a copy: each input field leaves the list
            {
                if (item.GetComponent<TMP_InputField>())
                {
                    item.SetParent(null); // out of the list now, Destroy waits for the end of the frame
                    Object.Destroy(item.gameObject);
                }
                else if (item.name == "Item")
                {
                    hasButtonItem = true; // the fixed "All" user level
                }
            }
            // The value is split on ';' as ReadValue joined it. For example, "All;Operator" with
            // the fixed button row skips "All" and adds one field holding "Operator". An empty
            // value splits to one empty string, so one empty field is added.
            foreach (string text in value.Split(';'))
            {
                if (hasButtonItem && text == "All")
                {
                    continue;
                }
                PanelManager.menu.AddInputFieldToList(boundObject);
                // The text goes on the list's last child, taken to be the row just added.
                list.GetChild(list.childCount - 1).GetComponent<TMP_InputField>().text = text;
            }
        }
    }

    public string GetSettingsValue()
    {
        // The first attribute under the settings key gives the value; "" if there is none.
        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == XmlAttrib.settingsNodeKey.key)
            {
                return attrib.value;
            }
        }
        return "";
    }

    public static NodeSettings GetSettingsNode(string _key)
    {
        // Nodes without a parent, such as a Settings root made by CheckAllNodesAdded, are skipped.
        for (int i = allNodes.Count - 1; i >= 0; i--) // the newest, should a loaded file stand beside older settings
        {
            if (allNodes[i] is NodeSettings && allNodes[i].parent != null && allNodes[i].nodeName == _key)
            {
                return (NodeSettings)allNodes[i];
            }
        }
        return null;
    }

    public static NodeSettings GetSettingsNode(GameObject _obj)
    {
        for (int i = allNodes.Count - 1; i >= 0; i--)
        {
            if (allNodes[i] is NodeSettings && allNodes[i].parent != null && allNodes[i].boundObject == _obj)
            {
                return (NodeSettings)allNodes[i];
            }
        }
        // With no node bound to the object, the lookup falls back to its name prefix: "K_Toggle"
        // looks for a node named "K".
        return GetSettingsNode(_obj.name.Split('_')[0]);
    }

    // adds the settings that the preferences window has and the loaded file had not
    public static void CheckAllNodesAdded(ref AlrotecXmlNode _settingsNode)
    {
        // When the loaded file had no settings node, a parentless root is made, and the ref hands
        // it back to the caller.
        if (_settingsNode == null)
        {
            _settingsNode = new NodeSettings(settingsNodeName, null);
        }

        // Only direct children are compared, and only keys whose control FindSettings found. If no
        // search has run, nothing is added.
        foreach (GameObject obj in settingsObjects)
        {
            string key = obj.name.Split('_')[0];
            bool found = false;
            foreach (AlrotecXmlNode child in _settingsNode.children)
            {
                if (child.nodeName == key)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // The new node is built under _settingsNode, so it binds and takes the value its
                // control shows now.
                new NodeSettings(key, _settingsNode);
            }
        }
    }

    // the preferences controls, one per setting: the input field, toggle, colour picker or list named "<key>_..."
    // under the window, key a settings node name
    public static List<GameObject> FindSettings(GameObject _preferences)
    {
        // Only controls whose prefix is one of these names count as settings.
        string[] keys = { screenWidthNodeName, screenHeightNodeName, gridSpacingNodeName, ipNodeName, portNodeName, sharedGroupNodeName, userLevel, gridColourName, jugglerPluginToggle };

        preferences = _preferences;
        settingsObjects = new List<GameObject>();
        List<string> found = new List<string>();
        List<Transform> toSearch = new List<Transform> { _preferences.transform };
        // The walk is breadth-first, so for a key that appears twice the shallower control wins,
        // and at equal depth the earlier sibling wins.
        while (toSearch.Count > 0)
        {
            Transform t = toSearch[0];
            toSearch.RemoveAt(0);
            string key = t.name.Split('_')[0];
            // A child named "Scroll Area" marks a list control.
            bool isControl = t.GetComponent<TMP_InputField>() || t.GetComponent<Toggle>() || t.GetComponent<FlexibleColorPicker>() || t.Find("Scroll Area");
            if (isControl && t.name.Contains("_") && System.Array.IndexOf(keys, key) >= 0 && !found.Contains(key))
            {
                found.Add(key);
                settingsObjects.Add(t.gameObject);
            }
            foreach (Transform child in t)
            {
                toSearch.Add(child);
            }
        }
        return settingsObjects;
    }

    // the value the control shows now
    private string ReadValue()
    {
        if (boundObject == null)
        {
            return "";
        }
        if (boundObject.GetComponent<TMP_InputField>())
        {
            return boundObject.GetComponent<TMP_InputField>().text;
        }
        if (boundObject.GetComponent<Toggle>())
        {
            return boundObject.GetComponent<Toggle>().isOn.ToString();
        }
        if (boundObject.GetComponent<FlexibleColorPicker>())
        {
            return WidgetHelper.ColourToString(boundObject.GetComponent<FlexibleColorPicker>().color);
        }
        // Rows named "Item" are joined with ';'. An input-field row gives its text and the button
        // row gives "All", so a button row plus an "Op" field gives "All;Op". With no list the
        // result is "".
        string text = "";
        if (boundObject.transform.Find("Scroll Area"))
        {
            foreach (Transform item in boundObject.transform.Find("Scroll Area").Find("List"))
            {
                if (item.name == "Item")
                {
                    text += (text == "" ? "" : ";") + (item.GetComponent<TMP_InputField>() ? item.GetComponent<TMP_InputField>().text : "All");
                }
            }
        }
        return text;
    }
}
