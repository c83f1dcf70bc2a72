/*
 * Defines a menu widget whose entries are MenuOption buttons created under the widget's bound
 * object and tracked in the static allOptions list, which every menu shares. Attribute changes go
 * through UpdateAttrib. It pushes colours, sprites and sizes onto the child buttons, forwards
 * renames and menu actions to the options selected in the inspector tree view, stores the value
 * through the base class, and then calls RefreshMenu to lay the options out again.
 * AddNewMenuOption creates and registers a button and wires its click to SetActiveState, which
 * shows or hides the options whose parent is the clicked one. Copy rebuilds a menu attribute by
 * attribute through the same UpdateAttrib path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static AlrotecUnity;
using UnityEngine.EventSystems;
using Battlehub.UIControls;
using UnityEngine.Events;
using UnityEngine.Networking;
using System;

/// <summary>
/// This subclass covers and manages menu type Widgets and is a subclass of the widget class.
/// </summary>
public class WidgetMenu : Widget
{
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_MENU;

    /// <summary>
    /// Registry of menus: the constructor and AddToLists add to it, and Remove and Destroy take the
    /// menu out again.
    /// </summary>
    public static List<WidgetMenu> allMenus = new List<WidgetMenu>();

    /// <summary>
    /// Holds the options of every menu in one list. The methods here find a menu's own options by
    /// checking whether an option's bound object lies under that menu's bound object.
    /// </summary>
    public static List<MenuOption> allOptions = new List<MenuOption>();

    public static Dictionary<string,System.Action> aviableFunctions = new Dictionary<string,System.Action>();

    public WidgetMenu(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.menuNodeName, _parent, _prefabName)
    {
        // Pruning only happens when a menu is constructed, so options dropped from allNodes stay
        // in allOptions until the next menu is created.
        allOptions.RemoveAll(option => !allNodes.Contains(option)); // keep the options of the menus still in the project
        allMenus.Add(this);

        // The background and highlight colours use alpha 125 of 255, so they are about half
        // transparent, while the text and clicked colours are opaque.
        Color32 menuBackground = new Color32(200, 200, 200, 125);
        Color32 menuText = new Color32(158, 170, 190, 255);
        Color32 highLighted = new Color32(120, 150, 170, 125);
        Color32 clicked = new Color32(158, 170, 190, 255);

        //apply default values
        AddAttrib(XmlAttrib.eType.atString,             XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this),  true, "");
        AddAttrib(XmlAttrib.eType.atBool,               XmlAttrib.enabledToggleKey, "true",                        true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown,      XmlAttrib.visibleKey, "All",                               true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown,      XmlAttrib.enabledKey, "All",                               true, "");
        AddAttrib(XmlAttrib.eType.atString,             XmlAttrib.prefabNameKey, _prefabName,                      false, "");
        AddAttrib(XmlAttrib.eType.atBool,               XmlAttrib.lockedKey, false.ToString(),                     true, "");
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.xPosKey, "0",                                    true, "");
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.yPosKey, "0",                                    true, "");
        AddAttrib(XmlAttrib.eType.atString,             XmlAttrib.toolTipKey, "",                                  true, "");
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.textSizeKey, "20",                               true, "");

        // These give each option button's width and height, and RefreshMenu also uses them as the
        // spacing step between siblings.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.childSizeXKey, "100", true, "");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.childSizeYKey, "30", true, "");
        AddAttrib(XmlAttrib.eType.atMenu,  XmlAttrib.menuKey, "", true, "");
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nodeName, "Button", true, "");
        AddAttrib(XmlAttrib.eType.atActionDropDown, XmlAttrib.actionKey, "", true, "");   
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(menuText), true, "");
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(menuBackground), true, "");
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.highLightedColour, WidgetHelper.ColourToString(highLighted), true, "");
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.clickedColourKey, WidgetHelper.ColourToString(clicked), true, "");
        AddAttrib(XmlAttrib.eType.atImageBool, XmlAttrib.spriteImageKey, "", true, "");
        AddAttrib(XmlAttrib.eType.atEmptySearchableDropDown, XmlAttrib.menuActionKey, "", true, "");
    }

    public override void Destroy()
    {
        allMenus.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allMenus.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allMenus.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Handles updating the old attribute and ui changes.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // A rename targets the options currently selected in the inspector's tree view, not the
        // menu itself. It rewrites the tree item label, the button's Text child, the GameObject
        // name and the option's name attribute so all four match.
        if(_key == XmlAttrib.nodeName.key)
        {
            foreach (Transform child in PanelManager.inspector.transform)
            {
                if (child.gameObject.GetComponent<TreeViewMenu>())
                {
                    foreach (MenuOption selectedMenuOption in child.gameObject.GetComponent<TreeViewMenu>().selectedObjects)
                    {
                        // The label is reached through the fixed child path 0, 1, 2 of the tree
                        // view item, so this depends on that item's hierarchy staying as it is.
                        child.gameObject.GetComponent<TreeViewMenu>().TreeView.GetTreeViewItem(selectedMenuOption).transform.GetChild(0).GetChild(1).GetChild(2).gameObject.GetComponent<Text>().text = _value;
                        selectedMenuOption.boundObject.transform.Find("Text").GetComponent<Text>().text = _value;
                        selectedMenuOption.boundObject.name = _value;

                        foreach (XmlAttrib optionAttrib in selectedMenuOption.attributes)
                        {
                            if (optionAttrib.name == XmlAttrib.nameKey)
                            {
                                optionAttrib.value = _value;
                            }
                        }
                    }
                }
            }
        }
        else if(_key == XmlAttrib.textColourKey.key)
        {
            // Colour keys are applied once per direct child of the bound object, that is, once for
            // each top-level option button.
            foreach (Transform menu in boundObject.transform)
            {
                SetTextColourOfChildren(menu.gameObject, WidgetHelper.StringToColour(_value));
            }
        }
        else if(_key == XmlAttrib.backgroundColourKey.key)
        {
            foreach (Transform menu in boundObject.transform)
            {
                SetButtonColourOfChildren(menu.gameObject, WidgetHelper.StringToColour(_value));
            }
        }
        else if(_key == XmlAttrib.highLightedColour.key)
        {
            foreach(Transform menu in boundObject.transform)
            {
                SetButtonHighlightedOfChildren(menu.gameObject, WidgetHelper.StringToColour(_value));
            }
        }
        else if(_key == XmlAttrib.clickedColourKey.key)
        {
            foreach (Transform menu in boundObject.transform)
            {
                SetButtonClickedOfChildren(menu.gameObject, WidgetHelper.StringToColour(_value));
            }
        }
        else if(_key == XmlAttrib.spriteImageKey.key)
        {
            foreach (Transform menu in boundObject.transform)
            {
                SetButtonImage(menu.gameObject, WidgetHelper.StringToSprite(_value));
            }
        }
        else if(_key == XmlAttrib.childSizeXKey.key)
        {
            // A size change pairs the new value with the stored value of the other dimension. For
            // example, setting X to 120 while Y is stored as 30 sizes every option of this menu to
            // 120 by 30.
            SetSizeOfMenus(boundObject,WidgetHelper.StringToFloat(_value), WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.childSizeYKey.key)));
        }
        else if(_key == XmlAttrib.childSizeYKey.key)
        {
            SetSizeOfMenus(boundObject, WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.childSizeXKey.key)), WidgetHelper.StringToFloat(_value));
        }
        else if(_key == XmlAttrib.menuActionKey.key)
        {
            // The menu-level action value is written into the action attribute of each option
            // selected in the tree view, not kept only on the menu.
            foreach(Transform child in PanelManager.inspector.transform)
            {
                if (child.gameObject.GetComponent<TreeViewMenu>())
                {
                    foreach (MenuOption selectedOption in child.gameObject.GetComponent<TreeViewMenu>().selectedObjects)
                    {
                        selectedOption.UpdateAttrib(XmlAttrib.menuActionKey.key, _value, true);
                    }
                }
            }
        }
        

        // The base update runs before RefreshMenu so that the layout reads a newly stored child
        // size. Every key triggers a full relayout, not only the layout keys.
        base.UpdateAttrib(_key, _value, updateNode);

        RefreshMenu();
    }

    /// <summary>
    /// Handles updating the new event handlers.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    /// <summary>
    /// Forwards a click to the bound object's AlrotecConnector and does nothing if either the
    /// object or the component is missing.
    /// </summary>
    public void OnCliked()
    {
        if(this.boundObject && this.boundObject.GetComponent<AlrotecConnector>())
        {
            this.boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        Dictionary<string, string> varMapping = GetSharedVarToDictionary();

        if (varMapping == null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }

        WidgetMenu newMenu = null;

        if (_parent == null)
        {
            // With no parent given, the copy is created under this menu's own parent. The prefab
            // name comes from the bound object's ReferenceComponent.
            newMenu = new WidgetMenu(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            newMenu = new WidgetMenu(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        PanelManager.communicator.AlterWidgetComponents(newMenu.boundObject, AlrotecCommunicator.isLive);

        foreach (XmlAttrib attrib in this.attributes)
        {
            // The name is never copied as is: a unique name is generated from this object's name,
            // and the original name is forced back afterwards only when _keepName is true.
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                newMenu.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(this.boundObject.name), true);
            }
            else
            {
                // Each other attribute goes through UpdateAttrib, so its UI side effects and a
                // relayout run once per attribute, and its shared-variable binding is taken from
                // the mapping.
                newMenu.UpdateAttrib(attrib.name.key, attrib.value);
                newMenu.SetSharedVar(attrib.name.key, varMapping[attrib.name.key]);
            }
        }

        if (_keepName) { newMenu.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key)); }

        base.Copy(newMenu, false);

        return newMenu;
    }

    /// <summary>
    /// Creates a new Menu Option under this menu and adds it to the inspector tree view.
    /// </summary>
    public void AddNewMenuOption()
    {
        //first create a new instance of the menu.
        GameObject newButton = boundObject.GetComponent<AlrotecTypeMenu>().CreateButton();



        // The button is parented to the menu's bound object, so RefreshMenu and SetSizeOfMenus
        // treat it as one of this menu's options.
        newButton.transform.SetParent(boundObject.transform);


        MenuOption newMenuOption = new MenuOption(this, newButton);
        allOptions.Add(newMenuOption);

        // Clicking the new button toggles the visibility of the options whose parent is this
        // option.
        newButton.GetComponent<Button>().onClick.AddListener(() => { 
            SetActiveState(newMenuOption);
        });

        AddTreeViewItem(newMenuOption);

        
    }

    /// <summary>
    /// Sets width and height on every option in allOptions whose bound object is _parent or any
    /// descendant of it. For a menu's bound object, this reaches options at every nesting level.
    /// </summary>
    public void SetSizeOfMenus(GameObject _parent,float _width,float _height)
    {
        foreach(MenuOption option in allOptions)
        {
            if (!option.boundObject.transform.IsChildOf(_parent.transform)) continue; // options of other menus
            option.UpdateAttrib(XmlAttrib.widthKey.key, _width.ToString(), true);
            option.UpdateAttrib(XmlAttrib.heightKey.key, _height.ToString(), true);
        }
    }

    public void AddTreeViewItem(MenuOption _menuOption)
    {
        foreach (Transform child in PanelManager.inspector.transform)
        {
            if (child.GetComponent<TreeViewMenu>())
            {
                child.GetComponent<TreeViewMenu>().AddTreeViewItem(_menuOption);
            }
        }


        ApplyAttrib(XmlAttrib.nodeName.key);
    }

    /// <summary>
    /// Recomputes the local position of each of this menu's options from its sibling index and the
    /// child size attributes, choosing a layout from the option's parent.
    /// </summary>
    public void RefreshMenu()
    {
        foreach (MenuOption option in allOptions)
        {
            // Skips options whose object has been destroyed and options that belong to another
            // menu.
            if(option.boundObject == null || !option.boundObject.transform.IsChildOf(boundObject.transform))
            {
                continue;
            }

            MenuOption grandparentOption = null;

            // Climbs two levels by casting. If option.parent is not a MenuOption, the first cast
            // throws and the catch leaves grandparentOption null. If the parent is a MenuOption
            // whose own parent is not, the second cast throws before assigning, so
            // grandparentOption still holds the parent itself.
            try
            {
                grandparentOption = (MenuOption)option.parent;

                if(grandparentOption != null)
                {
                    grandparentOption = (MenuOption)grandparentOption.parent;
                }
            }
            catch
            {
                
            }



            // Options directly under the menu form one row with x = sibling index × childSizeX and
            // y = 0. With the default size of 100, the button at index 2 goes to x 200.
            if (option.parent == this)
            {
                option.boundObject.transform.SetParent(boundObject.transform);

                float xPos = option.boundObject.transform.GetSiblingIndex() * WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.childSizeXKey.key));
                option.UpdateAttrib(XmlAttrib.xPosKey.key, xPos.ToString(), true);
                option.UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
            }
            else if(grandparentOption == null || option.parent.boundObject.GetComponent<RectTransform>().position.y == grandparentOption.boundObject.GetComponent<RectTransform>().position.y)
            {
                option.UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);
                option.UpdateAttrib(XmlAttrib.yPosKey.key, (-option.boundObject.transform.GetSiblingIndex() * WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.childSizeYKey.key))).ToString(), true);
            }
            else
            {
                // Otherwise the option is moved under its parent's button and placed in a row at
                // sibling index × childSizeX.
                option.boundObject.transform.SetParent(option.parent.boundObject.transform);
                option.UpdateAttrib(XmlAttrib.xPosKey.key, (option.boundObject.transform.GetSiblingIndex() * WidgetHelper.StringToFloat(GetAttrib(XmlAttrib.childSizeXKey.key))).ToString(), true);
                option.UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
            }
        }
    }

    /// <summary>
    /// toggles the acive state of an instance of a menu
    /// </summary>
    public static void SetActiveState(MenuOption _menuOption)
    {
        // Only options whose parent is exactly _menuOption are toggled, each one flipped from its
        // own current active state.
        foreach(MenuOption option in allOptions)
        {
            if(option.parent == _menuOption)
            {
                option.boundObject.SetActive(!option.boundObject.activeSelf);
            }
        }
    }


    #region Save/New File
    public static void Save()
    {

    }

    public static void SaveAs()
    {

    }

    public static void NewFile()
    {

    }

    public static void OpenFile()
    {

    }
    #endregion
}
