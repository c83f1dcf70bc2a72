/*
 * Base class for plugins that keeps static registries shared by all of them: a name-to-action
 * table, the list of live plugins and a list of behaviour names. Each instance also remembers the
 * actions it registered so that Destroy can take them back out of the shared table. LoadPluginData
 * and TogglePlugin create or remove a plugin by name, reading optional XML from the project's
 * Plugins folder. Actions are looked up by name, by position in the shared table, or by a dropdown
 * index offset past the default entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public class PluginAPI : Widget
{
    public enum PluginStackTypes
    {
        JUGGLER_DROP_WINDOW_ON_CANVAS,
        JUGGLER_REMOVE_WINDOW_FROM_CANVAS
    }

    public class ActionParameters
    {
        public List<string> parameters;

        /// <summary>
        /// parameters is null when no list is given.
        /// </summary>
        public ActionParameters(List<string> _params = null)
        {
            parameters = _params;
        }
    }

    /// <summary>
    /// Shared across all plugins; a name added first keeps its function, and later registrations of
    /// the same name are not stored here.
    /// </summary>
    public static Dictionary<string, System.Func<List<string>, bool>> allAddedActions = new Dictionary<string, System.Func<List<string>, bool>>();
    public static List<PluginAPI> allPlugins = new List<PluginAPI>();
    public static List<string> allBehaviours = new List<string>();
    public static List<string> specialNames = new List<string>();
    /// <summary>
    /// Names this instance registered, which Destroy uses to clear them from the shared table.
    /// </summary>
    protected Dictionary<string, System.Func<List<string>, bool>> addedActions;
    public static AlrotecXmlNode pluginNode = null;

    public PluginAPI(string _nodeName, AlrotecXmlNode _parent, string prefabName = "") : base(_nodeName, _parent, "")
    {
        // Registers the instance in allPlugins on construction; Destroy removes it again.
        allPlugins.Add(this);
        addedActions = new Dictionary<string, System.Func<List<string>, bool>>();
        isPlugin = true;
    }

    public override void Destroy()
    {
        // Each key this plugin recorded is removed from the shared table before the instance
        // leaves allPlugins and the base teardown runs.
        foreach (var c in addedActions)
        {
            if (allAddedActions.ContainsKey(c.Key))
            {
                allAddedActions.Remove(c.Key);
            }
        }

        addedActions.Clear();
        allPlugins.Remove(this);

        base.Destroy();
    }

    public static void LoadPluginData(string _pluginName)
    {
        XmlElement plugXML = null;
        // The file is read from projectPath + projectName + "/Plugins/<name>/<name>.xml"; if
        // either folder is missing or loading throws, plugXML stays null.
        if (Directory.Exists(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins"))
        {
            if (Directory.Exists(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + _pluginName))
            {
                XmlDocument myXML = new XmlDocument();
                // A null resolver stops the document from fetching external resources such as DTDs
                // while it loads.
                myXML.XmlResolver = null;

                try
                {
                    myXML.Load(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + _pluginName + "/" + _pluginName + ".xml");
                    plugXML = myXML.DocumentElement;
                }
                catch
                {
                    Debug.LogError("PluginAPi::TogglePlugin() -> cant load plugin xml");
                }
            }
        }

        // With a document, the first child node of its root seeds the new widget; otherwise the
        // plugin is created with no node.
        if (plugXML != null)
        {
            WidgetHelper.CreateFromType(_pluginName, plugXML.ChildNodes[0], null, "");
        }
        else
        {
            WidgetHelper.CreateFromType(_pluginName, null, null, "");
        }
    }

    public static void TogglePlugin(string _pluginName, bool _isOn)
    {
        // Toggle requests are ignored while a file is loading.
        if (PanelManager.isLoadingFile)
        {
            return;
        }

        if (_isOn)
        {
            LoadPluginData(_pluginName);
        }
        else
        {
            WidgetHelper.RemovePlugin(_pluginName);
        }
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// This MUST be called in order to add the action to the plugin.
    /// Once this function is called the function gets added to the static
    /// dictionary of all actions, unless an action with the same name is already there,
    /// and the inspector is flagged to be rebuilt.
    /// </summary>
    /// <param name="_itemName">itemName should be unique because allAddedActions is a static dictionary</param>
    /// <param name="_function">_function should be a reference to your actual function in the code that takes the string list and returns a bool</param>
    /// <returns>Fail or pass for if the action was added</returns>
    protected bool AddButtonAction(string _itemName, System.Func<List<string>, bool> _function)
    {
        if (!allAddedActions.ContainsKey(_itemName))
        {
            allAddedActions.Add(_itemName, _function);
        }

        if (!addedActions.ContainsKey(_itemName))
        {
            addedActions.Add(_itemName, _function);
        }

        AlrotecInspector.rebuildInspector = true;
        // The result is true in every case, including when the name was already present and the
        // earlier function was kept.
        return true;
    }

    public static System.Func<List<string>, bool> GetAction(string _itemName)
    {
        if (allAddedActions.ContainsKey(_itemName))
        {
            return allAddedActions[_itemName];
        }
        else
        {
            Debug.LogWarning("PluginApi::GetAction() -> action doesnt exist of key = "+ _itemName);
            return null;
        }    
    }

    public static System.Func<List<string>, bool> GetAction(int _index)
    {
        // The incoming index counts the task dropdown's default entries first, so they are
        // subtracted. With a default length of 3, index 5 selects the third entry in the table's
        // enumeration order, which is the order GetActionIndex counts in. An index below the
        // default length turns negative, matches nothing and falls through to the warning and
        // null.
        _index -= AlrotecTask.defualtDropdownLength;

        if (_index < allAddedActions.Count)
        {
            int count = 0;
            foreach (KeyValuePair<string, System.Func<List<string>, bool>> c in allAddedActions)
            {
                if (count == _index)
                {
                    return c.Value;
                }
                count++;
            }
        }

        Debug.LogWarning("PluginApi::GetAction() -> action doesnt exist of index = "+ _index);
        return null;
    }

    public static System.Func<List<string>, bool> GetActionFromName(string _name)
    {
        foreach (KeyValuePair<string, System.Func<List<string>, bool>> c in allAddedActions)
        {
            if (_name == c.Key)
            {
                return c.Value;
            }
        }

        Debug.LogWarning("PluginApi::GetAction() -> action doesnt exist");
        return null;
    }

    /// <summary>
    /// Returns the position of the name in the table's enumeration order, or -1 when it is absent.
    /// </summary>
    public static int GetActionIndex(string _name)
    {
        int count = 0;
        foreach (KeyValuePair<string, System.Func<List<string>, bool>> c in allAddedActions)
        {
            if (c.Key == _name)
            {
                return count;
            }

            count++;
        }

        Debug.Log("PluginAPI::GetActionIndex() -> not action for name = " + _name);
        return -1;
    }

    public static List<string> GetAllActionsNames()
    {
        List<string> names = new List<string>();
        foreach (KeyValuePair<string, System.Func<List<string>, bool>> c in allAddedActions)
        {
            names.Add(c.Key);
        }

        return names;
    }

    protected bool AddSharedVar(Widget _widget, string _key, string _sharedVar)
    {
        _widget.SetSharedVar(_key, _sharedVar);
        return true;
    }

    protected bool AddSharedVar(string _widgetName, string _key, string _sharedVar)
    {
        // Returns false and changes nothing when no widget with that name is found.
        Widget widget = GetWidget(_widgetName);
        if (widget != null)
        {
            widget.SetSharedVar(_key, _sharedVar);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Default hook for subclasses to override; the base version does nothing and returns false.
    /// </summary>
    public virtual bool ConstructWidget(Widget _widget, string _name)
    {
        return false;
    }

    public virtual void CheckUserInput()
    {

    }

    /// <summary>
    /// Adds a behaviour name to the shared list of behaviours
    /// </summary>
    public void AddBehaviour(string _value)
    {
        // Duplicates are skipped, so each behaviour name appears once.
        if (!allBehaviours.Contains(_value))
        {
            allBehaviours.Add(_value);
        }
    }

    public virtual void UpdateBehaviour(Widget w, string _value)
    {

    }

    public virtual bool Undo(StackContainer.StackItem _stackItem)
    {
        return false;
    }

    public virtual bool Redo(StackContainer.StackItem _stackItem)
    {
        return false;
    }
}
