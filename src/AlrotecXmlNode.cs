/*
 * Keeps a project as a tree of nodes, each with a list of key/value attributes and an optional
 * bound Unity GameObject, and turns that tree into XML and back. Each constructed node joins the
 * static allNodes registry and its parent's children list. Reparenting and sibling moves also move
 * the bound transform, and after each change to the tree the indices across the AllPages subtree
 * are renumbered. Save writes each parentless node under a Marquee root but sends plugin nodes to
 * their own files. Load and LoadXmlString pass each element to ParseNode, which builds settings,
 * plugins, widgets or menu options by element name and recurses into children.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class AlrotecXmlNode
{
    /// <summary>
    /// Registry of every live node across all trees, shared by all instances. Save picks root nodes
    /// from it, the index renumbering searches it for the pages root, and GetXmlNode searches it by
    /// bound object. Constructors and AddToLists add to it, while Destroy and Remove take nodes out
    /// of it.
    /// </summary>
    public static List<AlrotecXmlNode>  allNodes = new List<AlrotecXmlNode>();

    // Member variables.
    public string nodeName { get; set; }                    // Node name, stores XML element name.
    /// <summary>
    /// Attribute lookups go by key and stop at the first match, so with duplicate keys UpdateAttrib
    /// only ever changes the earliest one.
    /// </summary>
    public List<XmlAttrib> attributes;                      // Node contains attributes, key, value pairs.
    public GameObject boundObject { get; set; }             // Cache reference to any UI object.   
    /// <summary>
    /// When true, Destroy leaves the bound GameObject alive and only drops the node from the tree.
    /// </summary>
    protected bool isSettings;                              // Is this a node for settings, set manually.
    /// <summary>
    /// Pre-order position among the descendants of the AllPages node, counted from 0. Nodes outside
    /// that subtree keep whatever value they last had.
    /// </summary>
    public int index;                                       // Unique index.
    /// <summary>
    /// Running counter used by IterateThroughNodes. It lives on whichever node started the
    /// renumbering, so one counter is shared across the whole recursive walk.
    /// </summary>
    private int indexCount; // Account for children.
    /// <summary>
    /// Marks a root node that Save writes to its own file under the project's Plugins folder
    /// instead of the main document.
    /// </summary>
    public bool isPlugin; // Is this a plugin.

    // Node hierarchy.
    public AlrotecXmlNode parent { get; set; }             // Parent (null for root).
    /// <summary>
    /// Order matters: the sibling methods keep this list in the same order as the bound transform's
    /// children, and both Save and the index numbering walk it in this order.
    /// </summary>
    public List<AlrotecXmlNode> children;                  // Children.
    
    // Node names.
    public static string rootNodeName = "Marquee";
    /// <summary>
    /// Only the descendants of the first node in allNodes with this name get an index; the node
    /// itself is not numbered.
    /// </summary>
    public static string pagesRootNodeName = "AllPages";
    public static string pageNodeName = "Page";
    public static string treeGroupNodeName = "TreeGroup";
    public static string buttonNodeName = "Button";
    public static string listNodeName = "List";
    public static string horizontalSelectorNodeName = "HorizontalSelector";
    public static string ledNodeName = "LED";
    public static string imageNodeName = "Image";
    public static string sliderNodeName = "Slider";
    public static string onOffNodeName = "OnOff";
    public static string groupNodeName = "Group";
    public static string notificationNodeName = "Notification";
    public static string inputFieldNodeName = "InputField";
    public static string progressBarNodeName = "ProgressBar";
    public static string toolTipNodeName = "ToolTip";
    public static string modalWindowNodeName = "ModalWindow";
    public static string moveableWindowNodeName = "MoveableWindow";
    public static string keypadNodeName = "Keypad";
    public static string NDIRxNodeName = "NDIRx";
    public static string DeviceNodeName = "Device";
    public static string windowNodeName = "Window";
    public static string menuNodeName = "Menu";
    public static string menuOptionNodeName = "MenuOption";
    /// <summary>
    /// Elements with this name are parsed into NodeSettings children instead of widgets.
    /// </summary>
    public static string settingsNodeName = "Settings";
    public static string screenWidthNodeName = "Width";
    public static string screenHeightNodeName = "Height";
    public static string gridSpacingNodeName = "GridSpacing";
    public static string sharedGroupNodeName = "SharedGroup";
    public static string ipNodeName = "IP";
    public static string usernameNodeName = "Username";
    public static string passwordNodeName = "Password";
    public static string portNodeName = "Port";
    public static string gridColourName = "Grid-Colour";
    public static string userLevel = "UserLevel";
    public static string jugglerPluginToggle = "JugglerPluginEnabled";
    /// <summary>
    /// The Plugins element reuses or creates PluginAPI.pluginNode; only children named
    /// jugglerPluginNodeName below are turned into widgets.
    /// </summary>
    public static string pluginNodeName = "Plugins";
    public static string jugglerPluginNodeName = "JugglerPlugin";
    public static string jugglerTemplatesNodeName = "Templates";
    public static string jugglerPresetsNodeName = "Presets";
    public static string marqueePluginNodeName = "MarqueePlugin";

    // Constructors.
    public AlrotecXmlNode(string _nodeName, AlrotecXmlNode _parent)
    {
        // Registering before AddChild means the renumbering that AddChild triggers can already
        // find this node if it is the pages root.
        allNodes.Add(this); 

        nodeName = _nodeName;
        parent = _parent;

        attributes = new List<XmlAttrib>();
        children = new List<AlrotecXmlNode>();

        if (_parent != null)
        {
            // AddChild appends, so a new node is always placed after its existing siblings.
            _parent.AddChild(this);
        }

        // Renumbers again after the fields are set, so a new node named AllPages gets its subtree
        // indexed.
        UpdateAllXmlNodeIndex();

        isSettings = false;
    }
    /// <summary>
    /// Same as the other constructor, but the given GameObject becomes the bound object that
    /// Destroy, reparenting and sibling moves act on.
    /// </summary>
    public AlrotecXmlNode(string _nodeName, GameObject _obj, AlrotecXmlNode _parent)
    {
        allNodes.Add(this);

        nodeName = _nodeName;
        boundObject = _obj;
        parent = _parent;

        attributes = new List<XmlAttrib>();
        children = new List<AlrotecXmlNode>();

        if (_parent != null)
        {
            _parent.AddChild(this);
        }

        UpdateAllXmlNodeIndex();

        isSettings = false;
    }

    // Destroy functions.
    public virtual void Destroy()
    {
        // Taken out of the registry first; GetXmlNode and Save stop seeing this node even while
        // its children are still being torn down.
        allNodes.Remove(this);

        // Also destroy game object.
        if (boundObject && !isSettings)
        {
            UnityEngine.Object.Destroy(boundObject);
        }

        // Destroy all children.
        while (children.Count > 0)
        {
            // Each child's Destroy removes itself from this list through parent.RemoveChild, which
            // shrinks the list; without that this loop would never end.
            children[0].Destroy();
        }

        // Remove from parent.
        if (parent != null)
        {
            parent.RemoveChild(this);
        }

        UpdateAllXmlNodeIndex();
    }
    /// <summary>
    /// Takes this node and its whole subtree out of allNodes but keeps the parent links and
    /// children lists, so AddToLists can later put the same objects back. The bound GameObject is
    /// left alone.
    /// </summary>
    public virtual void Remove() // Removes from lists and parent, to maintain data structure.
    {
        // Must come before the loop below: each child then finds its parent missing from allNodes
        // and skips RemoveChild, so the children list is not changed while it is being enumerated.
        allNodes.Remove(this);

        foreach (AlrotecXmlNode child in children)
        {
            child.Remove();
        }

        // Only the top of the removed subtree detaches from its parent, because its parent is
        // still registered. For example, removing page P with button B takes P out of its parent's
        // list, while B stays in P's list.
        if (parent != null && allNodes.Contains(parent)) // children stay in a removed parent's list, for re-add
        {
            parent.RemoveChild(this);
        }
        UpdateAllXmlNodeIndex();
    }
    /// <summary>
    /// Undoes Remove: it registers this node and its descendants again and puts the top node back
    /// into its parent's children list, appending it at the end.
    /// </summary>
    public virtual void AddToLists()// Add into lists and to parent list, for re-add.
    {
        allNodes.Add(this);

        foreach (AlrotecXmlNode child in children)
        {
            child.AddToLists();
        }

        // Children were never taken out of their parent's list, so this check stops them being
        // added twice; only the top node of the subtree gets added again.
        if (parent != null && !parent.children.Contains(this)) // children were kept in the list
        {
            parent.AddChild(this);
        }
        UpdateAllXmlNodeIndex();
    }

    // Member functions.
    public XmlAttrib AddAttrib(XmlAttrib.eType _type, XmlAttrib.XmlAttribKey _name,  string _defaultValue, bool _inspect = true, string _sharedVar = "")
    {
        XmlAttrib newAttr = new XmlAttrib(_type, _name, _defaultValue, _inspect, _sharedVar);

        attributes.Add(newAttr);

        return newAttr;
    }
    /// <summary>
    /// Sets the first attribute whose key matches and, if it is linked to a shared variable, pushes
    /// the new value to that variable and the bound UI object. Keys that match nothing are ignored
    /// silently.
    /// </summary>
    public virtual void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == _key)
            {
                // The attribute's own value is set before any shared-variable checks, so it
                // changes even when the early return below is taken.
                attrib.value = _value;

                if (attrib.sharedVar != "" && !attrib.ignoreSharedVar)
                {
                    if (AlrotecUnity.allSharedVars.ContainsKey(attrib.sharedVar))
                    {
                        if (AlrotecUnity.allSharedVars[attrib.sharedVar].GetValue() != _value)
                        {                            
                            // Treats boolean text and 0/1 as the same value. For example, a shared
                            // variable holding "True" and a new value of "1" returns here without
                            // calling SetValue or sending a message. Comparisons use ToLower, so
                            // any casing of true and false matches.
                            if (AlrotecUnity.allSharedVars[attrib.sharedVar].GetValue().ToLower() == "false" && _value == "0" ||
                                 (AlrotecUnity.allSharedVars[attrib.sharedVar].GetValue().ToLower() == "true" && _value == "1") ||
                                 (AlrotecUnity.allSharedVars[attrib.sharedVar].GetValue() == "0" && _value.ToLower() == "false") ||
                                 (AlrotecUnity.allSharedVars[attrib.sharedVar].GetValue() == "1" && _value.ToLower() == "true"))
                            {
                                return;
                            }

                            if (attrib.sharedVarType == AlrotecUnity.SharedVarType.DEFUALT)
                            {
                                attrib.ApplyAttribType();
                            }

                            // Integer shared variables store 0/1, so "true" becomes "1" in both
                            // the value being sent and the attribute.
                            if (attrib.sharedVarType == AlrotecUnity.SharedVarType.INT)
                            {
                                if (_value.ToLower() == "true")
                                {
                                    _value = "1";
                                    attrib.value = "1";
                                }
                                else if (_value.ToLower() == "false")
                                {
                                    _value = "0";
                                    attrib.value = "0";
                                }
                            }

                            // Only reached when the shared variable exists and its value really
                            // differs, after the boolean/number equivalence above.
                            AlrotecUnity.allSharedVars[attrib.sharedVar].SetValue(_value);

                            if (boundObject)
                            {
                                try
                                {                                        
                                    // Tells the bound object to show the new value. Any exception
                                    // from sending is logged and swallowed, so the attribute and
                                    // shared variable keep their new values.
                                    PanelManager.alrotecUnity.SendMsg(boundObject, AlrotecUnity.AlrotecMsgType.SET_OBJECT_VAL, attrib.sharedVar, attrib.value, "value", AlrotecUnity.allSharedVars[attrib.sharedVar]);
                                }
                                catch
                                {
                                    Debug.Log("Catch");
                                }
                            }
                        }
                    }

                    // This runs whether or not the shared variable exists or changed, but is
                    // skipped by the early return for boolean/number equivalents.
                    if (attrib.sharedVar[0] == '~')
                    {
                        PanelManager.alrotecUnity.MarqueeMessage(attrib.sharedVar, _value);
                    }
                }
                // Stops at the first attribute with a matching key.
                break;
            }
        }
    }

    /// <summary>
    /// Unlike UpdateAttrib, this sets the inspect flag on every attribute with a matching key, not
    /// just the first one.
    /// </summary>
    public virtual void UpdateAttribInspect (string _key, bool _isInspect = true)
    {
        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == _key)
            {
                attrib.inspect = _isInspect;
            }
        }
    }

    /// <summary>
    /// Moves this node to a new parent and also moves the bound transform to match. Indices are
    /// renumbered even when the parent is unchanged.
    /// </summary>
    public virtual void SetParent(Widget _parent)
    {
        if (parent != _parent)
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }

            parent = _parent;

            if (parent != null)
            {
                parent.AddChild(this);
            }

            if (boundObject != null)
            {
                // Change hierarchy for the game object.
                if (_parent == null)
                {
                    boundObject.transform.SetParent(null);
                }
                else
                {
                    // Group nodes are special, since children are only spawned in the contents "placeholder", good for scroll view etc.
                    if (_parent.nodeName == groupNodeName)
                    {                        
                        // A Group's children belong under its Mask/Contents child transform, not
                        // directly under the group object.
                        boundObject.transform.SetParent(_parent.boundObject.transform.Find("Mask").Find("Contents"));
                    }
                    else
                    {
                        boundObject.transform.SetParent(_parent.boundObject.transform);
                    }
                }
            }
        }

        UpdateAllXmlNodeIndex();
    }
    /// <summary>
    /// Appends without checking for duplicates; AddToLists does its own Contains check before
    /// calling this.
    /// </summary>
    public void AddChild(AlrotecXmlNode _xmlNode)
    {
        children.Add(_xmlNode);

        UpdateAllXmlNodeIndex();
    }
    /// <summary>
    /// Only changes the list; the bound transform is not reparented here.
    /// </summary>
    public void RemoveChild(AlrotecXmlNode _xmlNode)
    {
        children.Remove(_xmlNode);

        UpdateAllXmlNodeIndex();
    }

    /// <summary>
    /// Moves the node to the front of its parent's children and moves its transform the same way,
    /// keeping the list order and the on-screen order the same. Root nodes are left where they are.
    /// </summary>
    public void SetAsFirstSibling()
    {
        if (parent == null)
        {
            return;
        }
        parent.children.Remove(this);
        parent.children.Insert(0, this);
        if (boundObject != null)
        {
            boundObject.transform.SetAsFirstSibling();
        }
        UpdateAllXmlNodeIndex();
    }
    /// <summary>
    /// Mirror of SetAsFirstSibling that moves the node to the end of both the children list and the
    /// transform order.
    /// </summary>
    public void SetAsLastSibling()
    {
        if (parent == null)
        {
            return;
        }
        parent.children.Remove(this);
        parent.children.Add(this);
        if (boundObject != null)
        {
            boundObject.transform.SetAsLastSibling();
        }
        UpdateAllXmlNodeIndex();
    }
    /// <summary>
    /// Returns 0 for a root node and -1 with a warning if the parent's list does not contain this
    /// node, for example after a Remove left the parent link in place.
    /// </summary>
    public int GetSiblingIndex()
    {
        if (parent == null)
        {
            return 0;
        }

        for (int i = 0; i < parent.children.Count; i++)
        {
            if (parent.children[i] == this)
            {
                return i;
            }
        }

        Debug.LogWarning("AlrotecXmlNode::GetSiblingIndex() - Can't find me in the child list of my parent!!");
        return -1;
    }
    /// <summary>
    /// Returns false and changes nothing for root nodes or an index outside 0..Count-1. Because the
    /// node is removed before it is inserted, the last valid index puts it at the end. With three
    /// siblings, index 2 moves it to the last place.
    /// </summary>
    public bool SetSiblingIndex(int index)
    {
        if (parent == null)
        {
            return false;
        }

        if (index < 0)
        {
            return false;
        }
        if (parent.children.Count <= index)
        {
            return false;
        }

        parent.children.Remove(this);
        parent.children.Insert(index, this);

        if (boundObject != null)
        {
            boundObject.transform.SetSiblingIndex(index);
        }

        UpdateAllXmlNodeIndex();

        return true;
    }

    /// <summary>
    /// Numbers every node under the first AllPages node in allNodes, depth first with parents
    /// before children. For example, AllPages with Page A (children B and C) and Page D gives A=0,
    /// B=1, C=2, D=3. If there is no AllPages node, nothing is renumbered.
    /// </summary>
    public void UpdateAllXmlNodeIndex() // The counter is kept outside of the recursion.
    {
        indexCount = 0;

        for (int i = 0; i < allNodes.Count; i++)
        {
            if (allNodes[i].nodeName == pagesRootNodeName)
            {
                IterateThroughNodes(allNodes[i]);
                return;
            }
        }        
    }    
    private void IterateThroughNodes(AlrotecXmlNode _node)
    {
        // The index is set before recursing, so a parent always has a smaller index than its
        // descendants.
        foreach (AlrotecXmlNode child in _node.children)
        {
            child.index = indexCount;
            indexCount += 1;
            IterateThroughNodes(child);
        }
    }

    // Static functions.
    public static bool Save(string _pathAndFileName)
    {
        XmlDocument xmlDoc = new XmlDocument();

        XmlNode root = xmlDoc.CreateElement(rootNodeName);
        xmlDoc.AppendChild(root);

        foreach (AlrotecXmlNode node in allNodes)
        {
            // Only roots are started here; AddXml recurses into their children.
            if (node.parent == null)
            {

                if (node.isPlugin)
                {
                    // The folder path is projectPath + projectName + "/Plugins/" + the node name,
                    // created one level at a time if it is missing.
                    if (!Directory.Exists(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins"))
                    {
                        Directory.CreateDirectory(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins");
                    }

                    if (!Directory.Exists(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + node.nodeName))
                    {
                        Directory.CreateDirectory(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + node.nodeName);
                    }

                    XmlDocument pluginDoc = new XmlDocument();

                    XmlNode pluginRoot = pluginDoc.CreateElement(node.nodeName);
                    // AddXml puts the node's own element, named after the node, under a root
                    // element with the same name.
                    node.AddXml(ref pluginDoc, ref pluginRoot);

                    // keep what the plugin saved itself beside its node (the Juggler's PresetList)
                    string pluginFile = PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + node.nodeName + "/" + node.nodeName + ".xml";
                    if (File.Exists(pluginFile))
                    {
                        XmlDocument savedDoc = new XmlDocument();
                        savedDoc.Load(pluginFile);
                        // Keeps any other elements from the file already on disk. Only the old
                        // copy of the node's own element is dropped, because the new one was just
                        // written, so plugin data stored alongside survives a save.
                        foreach (XmlNode kept in savedDoc.DocumentElement.ChildNodes)
                        {
                            if (kept.Name != node.nodeName)
                            {
                                // ImportNode with deep set to true copies each kept element and
                                // its whole subtree into the new document.
                                pluginRoot.AppendChild(pluginDoc.ImportNode(kept, true));
                            }
                        }
                    }

                    pluginDoc.AppendChild(pluginRoot);
                    
                    pluginDoc.Save(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + node.nodeName + "/" + node.nodeName + ".xml");
                }
                else
                {
                    // Non-plugin roots, such as AllPages or Settings, become direct children of
                    // the Marquee element.
                    node.AddXml(ref xmlDoc, ref root);
                }
            }
        }

        xmlDoc.Save(_pathAndFileName);

        return true;
    }
    
    /// <summary>
    /// Writes this node as an element under the given parent, one XML attribute per entry in
    /// attributes, then recurses into the children in list order.
    /// </summary>
    public void AddXml(ref XmlDocument _doc, ref XmlNode _parentNode)
    {
        XmlNode ourNode = _doc.CreateElement(nodeName);

        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == XmlAttrib.password1Key.key)
            {
                Debug.Log("FOUND");
            }
            XmlAttribute attribute = _doc.CreateAttribute(attrib.name.key);
            attribute.Value = attrib.value;
            ourNode.Attributes.Append(attribute);

            if (attrib.sharedVar != "")
            {
                // A linked shared variable is saved as a second attribute whose name is the key
                // with "sv" in front. For example, key value with shared variable x gives
                // value="..." and svvalue="x".
                XmlAttribute sharedVarAttribute = _doc.CreateAttribute("sv" + attrib.name.key);
                sharedVarAttribute.Value = attrib.sharedVar;
                ourNode.Attributes.Append(sharedVarAttribute);
            }
        }

        _parentNode.AppendChild(ourNode);

        foreach (AlrotecXmlNode child in children)
        {
            // A child that throws is logged and skipped, and the remaining siblings are still
            // written.
            try
            {
                child.AddXml(ref _doc, ref ourNode);
            }
            catch
            {
                Debug.LogError("AlrotecXmlNode -> Addxml() -> cannot add " + ourNode.Name);
            }
        }
    }
         
    /// <summary>
    /// Builds nodes from one XML element and its subtree under the given parent, choosing what to
    /// create from the element name.
    /// </summary>
    private static void ParseNode(XmlNode _node, AlrotecXmlNode _parent) // One chance to spawn different widget types, to code for each xml element names.
    {
        if (_node.Name == settingsNodeName)
        {
            // Settings get a new parentless node for each Settings element, with one NodeSettings
            // child for each XML child.
            AlrotecXmlNode settingsNode = new AlrotecXmlNode(settingsNodeName, null);

            foreach (XmlNode child in _node)
            {
                NodeSettings settingsChild = new NodeSettings(child.Name, settingsNode);

                try
                {
                    // A child with no value attribute makes the indexer return null, so .Value
                    // throws; the warning below is logged and that child is not given a value.
                    settingsChild.UpdateAttrib("value", child.Attributes["value"].Value, true);
                    settingsChild.ApplyAllAttribs();
                }
                catch
                {
                    Debug.LogWarning("AlrotecXmlNode -> ParseNode -> no" + child.Name);
                }
            }
            // Adds any settings entries that the file did not contain.
            NodeSettings.CheckAllNodesAdded(ref settingsNode); // Catches new elements.
        }
        else if (_node.Name == pluginNodeName)
        {
            // Several Plugins elements share one plugin node; it is created only if none exists
            // yet.
            if (PluginAPI.pluginNode == null)
            {
                PluginAPI.pluginNode = new AlrotecXmlNode(pluginNodeName, null);
            }

            foreach (XmlNode child in _node)
            {
                if (child.Name == jugglerPluginNodeName)
                {
                    WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtJugglerPlugin, child, PluginAPI.pluginNode, "");
                }
            }
        }
		else
        {
            string prefabName = "";

            try
            {
                // The prefab name attribute is optional. If it is missing, the indexer returns
                // null, .Value throws, and the empty string stays.
                prefabName = _node.Attributes[XmlAttrib.prefabNameKey.key].Value;
            }
            catch
            {

            }

            // Creates the widget matching the element name, or returns null for names it does not
            // handle.
            Widget newWidget = WidgetHelper.CreateFromType(_node.Name, _node, _parent, prefabName);

            // Menu and menu options.
            if (newWidget == null)
            {
                Debug.Log("AlrotecXmlNode -> ParseNode() -> Not a widget");
                if (_node.Name == AlrotecXmlNode.menuOptionNodeName)
                {
                    // A MenuOption is not created by the widget factory. It is built here, its
                    // attributes are copied from the XML one by one, and its children are parsed
                    // with the option as parent.
                    MenuOption menuOption = new MenuOption(_parent, null);

                    foreach (XmlAttribute attribute in _node.Attributes)
                    {
                        menuOption.UpdateAttrib(attribute.Name, attribute.Value);
                    }

                    foreach (XmlNode child in _node)
                    {
                        // newWidget stays null, so the children loop below does nothing and the
                        // option's children are not parsed twice.
                        newWidget = null;
                        ParseNode(child, menuOption);
                    }
                }
            }

            // Children.
            foreach (XmlNode child in _node)
            {
                // An element that is neither a widget nor a MenuOption is dropped together with
                // its whole subtree.
                if (newWidget != null)
                {
                    ParseNode(child, newWidget);
                }
            }
        }
    }
    /// <summary>
    /// Loads a project file on top of the current nodes; unlike LoadXmlString, nothing is cleared
    /// first. isLoadingFile stays true from here until the menu refresh, or until a failed read
    /// returns.
    /// </summary>
    public static void Load(string _pathFileName)
    {
        // Load in xml file.
        PanelManager.isLoadingFile = true;

        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, external DTDs and entities are not fetched while parsing.
        xmlDoc.XmlResolver = null;

        // Load the icons.
        PanelManager.communicator.panelManager.iconPanel.SetActive(true);
        // The icon panel is switched on only while the icons load and is switched off again
        // straight after.
        PanelManager.communicator.panelManager.gameObject.GetComponent<LoadInIcons>().LoadIcons();
        PanelManager.communicator.panelManager.iconPanel.SetActive(false);

        try
        {
            // A missing or malformed file throws here. The catch reports it according to the build
            // type, resets the loading flag and returns before any node is created.
            xmlDoc.Load(_pathFileName);
            PanelManager.menu.txt_openPro.SetActive(false);
            PanelManager.menu.bt_openDir.SetActive(false);
        }
        catch
        {
            switch (PanelManager.buildManager.currentBuildType)
            {
                case BuildManager.buildType.bt_MARQUEE:
                    Debug.LogError("AlrotecXmlNode::Load -> No xml to load");
                    break;
                case BuildManager.buildType.bt_MARQUEERUNTIME:
                    PanelManager.menu.txt_openPro.SetActive(true);
                    PanelManager.menu.txt_openPro.GetComponent<Text>().text = "Error opening: " + _pathFileName;
                    PanelManager.menu.bt_openDir.SetActive(true);
                    break;
                default:
                    break;
            }
            PanelManager.isLoadingFile = false;
            return;
        }

        // Spawn in widgets.
        foreach (XmlNode child in xmlDoc.DocumentElement)
        {
            // Top-level elements start with a null parent, so each becomes a root or finds its
            // place through the factory.
            ParseNode(child, null);
        }

        // Plugins.
        if (MarqueePlugin.marquee != null)
        {
            // Any existing Marquee plugin is destroyed before a new one is created, so only one
            // exists after a load.
            MarqueePlugin.marquee.Destroy();
        }
        WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtMarqueePlugin, null, null, "");

        NodeSettings jugglerPluginSettings = NodeSettings.GetSettingsNode(AlrotecXmlNode.jugglerPluginToggle);
        if (jugglerPluginSettings != null)
        {
            bool jugglerPluginEnabled = WidgetHelper.StringToBool(jugglerPluginSettings.GetSettingsValue());

            // Sets the toggle to match the loaded setting, and the Juggler plugin data is loaded
            // only when that setting is true.
            jugglerPluginSettings.boundObject.GetComponent<Toggle>().isOn = jugglerPluginEnabled;
            if (jugglerPluginEnabled)
            {
                PluginAPI.LoadPluginData(AlrotecXmlNode.jugglerPluginNodeName);
            }
        }

        // Update all behaviours for all widgets.
        foreach (AlrotecXmlNode node in AlrotecXmlNode.allNodes)
        {
            try
            {
                // Nodes that are not Widgets fail this cast, and the empty catch skips them.
                Widget widget = (Widget)node;

                if (widget.GetAttrib(XmlAttrib.behaviourKey.key) == "")
                {
                    continue;
                }
                widget.ApplyAttrib(XmlAttrib.behaviourKey.key);
            }
            catch
            {
            }
        }

        // Refresh menu.
        PanelManager.communicator.panelManager.menuPanel.GetComponent<Menu>().UpdateSettingsData(true, "");

        // Unlock.
        PanelManager.isLoadingFile = false;

        // Apply all menu root ones.
        if (WidgetMenu.allMenus.Count > 0)
        {
            WidgetMenu.allMenus[0].ApplyAllAttribs();

            foreach (MenuOption option in WidgetMenu.allOptions)
            {
                option.ApplyAttrib(XmlAttrib.menuActionKey.key);

                if (option.children.Count > 0)
                {
                    foreach (AlrotecXmlNode child in option.children)
                    {
                        child.boundObject.SetActive(false);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Replaces the whole project with the given XML text. LoadXml runs before RemoveAll, so
    /// malformed text throws without touching the current nodes.
    /// </summary>
    public static void LoadXmlString(string _xml) // Used by external xml loads.
    {
        // Clear selected items.
        foreach (Widget widget in Widget.selectedWidgets.ToArray())
        {
            PanelManager.userInputReader.SetTreeViewItemSelected(widget, false, true);
        }
        Widget.selectedWidgets.Clear();

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(_xml);
                
        // Clears every node, and with it the plugin node, so ParseNode builds a fresh one from
        // this XML.
        RemoveAll();
                
        // Plugins.
        try
        {
            // Creates the Marquee plugin before the widgets; a failure is logged and loading
            // continues.
            WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtMarqueePlugin, null, null, "");
        }
        catch
        {
            Debug.Log("PanelManager::Awake() -> failed to load in Marquee plugin");
        }

        // Spawn in widgets.
        foreach (XmlNode child in xmlDoc.DocumentElement)
        {
            ParseNode(child, null);
        }        
        
        // Refresh menu, and show the first page as the first load does.
        PanelManager.menu.UpdateSettingsData(true, "");
        PanelManager.pageManager.GoToFirstPage();

        PanelManager.isExternal = false;                
    }
    
    /// <summary>
    /// Destroys every node and its bound objects, leaving the registry empty.
    /// </summary>
    public static void RemoveAll() // Used for a new clear out of project, or if the user is loading in a new project over the existing one without starting fresh.
    {
        while (allNodes.Count > 0)
        {
            // Each Destroy removes its node and that node's descendants from allNodes, so the list
            // shrinks every time round and the loop ends once it is empty.
            allNodes[0].Destroy();
        }
        allNodes = new List<AlrotecXmlNode>();
        // The plugin node was destroyed with the rest, so it is cleared to let the next Plugins
        // element create a new one.
        PluginAPI.pluginNode = null; // removed with the rest, the loaded file's <Plugins> makes a new one
    }

    // Helper functions.
    public static AlrotecXmlNode GetXmlNode(GameObject _searchFor)
    {
        foreach (AlrotecXmlNode node in allNodes)
        {
            if (node.boundObject == _searchFor)
            {
                return node;
            }
        }
        Debug.LogWarning("AlrotecXmlNode::GetXmlNode -> no node for game object name = " + _searchFor.name);
        return null;
    }    
}
