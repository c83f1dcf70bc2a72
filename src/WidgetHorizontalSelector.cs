/*
 * Binds a horizontal item selector from a prefab to an editable widget node whose attributes are
 * stored as strings. The constructor registers the instance in a shared static list and adds
 * default attributes. UpdateAttrib applies plain string values and SmartUpdateAttrib applies typed
 * shared-variable values. Both write to the prefab's children by fixed child indices or names, and
 * both then hand the key on to the base class. Copy builds a fresh instance and replays every
 * attribute and shared-variable binding onto it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Michsky.UI.ModernUIPack;
using UnityEngine.UI;
using static AlrotecUnity;

public class WidgetHorizontolSelector : Widget
{
    /// <summary>
    /// Tags this widget as the horizontal-selector kind of connector type.
    /// </summary>
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_HORIZONTALSELECTOR;

    /// <summary>
    /// Shared by all instances: the constructor and AddToLists append, while Destroy and Remove
    /// take out. List.Add has no duplicate check, so an instance is listed once for each Add that
    /// no Remove has matched.
    /// </summary>
    private static List<WidgetHorizontolSelector> allHorizontolSelectors = new List<WidgetHorizontolSelector>();

    /// <summary>
    /// The base constructor must have created boundObject from the prefab before the attribute
    /// calls below, because width and height are read from its RectTransform.
    /// </summary>
    public WidgetHorizontolSelector(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.horizontalSelectorNodeName, _parent, _prefabName)
    {
        allHorizontolSelectors.Add(this);

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString(), true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", true);
        // Width and height defaults come from the prefab's own rect, so a new widget starts at the
        // prefab's designed size.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, boundObject.GetComponent<RectTransform>().rect.width.ToString(), true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, boundObject.GetComponent<RectTransform>().rect.height.ToString(), true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "", true);
        // The default selection "Item1" is the first title in the default item string below.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.currentSelectionKey, "Item1", true);
        // Items are one semicolon-separated string, which UpdateAttrib splits into selector
        // entries.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.dropdownItemsKey, "Item1;Item2;Item3", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, "20", true);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(Color.white), true);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.buttonOutlineColourKey, WidgetHelper.ColourToString(Color.white), true);
    }

    public override void Destroy()
    {
        allHorizontolSelectors.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allHorizontolSelectors.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allHorizontolSelectors.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Widget-specific keys are applied to the bound object here, and every key, handled or not, is
    /// then passed to base.UpdateAttrib with the same arguments.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {

        // The arrow colour reaches seven images by hierarchy position: the first child of children
        // 0 and 1, the third child of children 0 and 1, and the first child of each of child 4's
        // first three children. Reordering the prefab's children would recolour other objects or
        // throw.
        if (_key == XmlAttrib.arrowColourKey.key)
        {

            boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);

            boundObject.transform.GetChild(0).GetChild(2).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.GetChild(1).GetChild(2).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);

            boundObject.transform.GetChild(4).GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.GetChild(4).GetChild(1).GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.GetChild(4).GetChild(2).GetChild(0).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);

        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // Child index 2 of the prefab is assumed to hold the TextMeshPro label.
            boundObject.transform.GetChild(2).gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
        }
        else if (_key == XmlAttrib.dropdownItemsKey.key)
        {
            List<HorizontalSelector.Item> itemList = new List<HorizontalSelector.Item>();
            // Each segment becomes one item title, so "Item1;Item2;Item3" gives three items. A
            // trailing ";" adds an empty-titled item, and an empty value gives a single empty
            // item.
            string[] items = _value.Split(';');
            foreach(string item in items)
            {
                HorizontalSelector.Item newItem = new HorizontalSelector.Item();
                newItem.itemTitle = item;
                itemList.Add(newItem);
            }
            // The list is replaced whole, then SetupSelector is called so the component rebuilds
            // from the new items.
            boundObject.GetComponent<HorizontalSelector>().itemList = itemList;
            boundObject.GetComponent<HorizontalSelector>().SetupSelector();
        }
        else if(_key == XmlAttrib.textSizeKey.key)
        {
            SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_value));

        }
        else if(_key == XmlAttrib.currentSelectionKey.key)
        {
            // The value is first read as an index, so "2" selects index 2. A value that is not an
            // integer, such as "Item2", fails the parse and falls to a title search. A title that
            // is itself an integer, like "3", is therefore treated as an index.
            try
            {
                boundObject.GetComponent<HorizontalSelector>().index = int.Parse(_value);
                boundObject.GetComponent<HorizontalSelector>().UpdateUI();
            }
            catch
            {             
                // Every matching title sets the index, so with duplicate titles the last match
                // wins. With no match the index is left as it was.
                int count = 0; 
                foreach(var item in boundObject.GetComponent<HorizontalSelector>().itemList)
                {
                    if(item.itemTitle == _value)
                    {
                        boundObject.GetComponent<HorizontalSelector>().index = count;
                        boundObject.GetComponent<HorizontalSelector>().UpdateUI();
                    }
                    ++count;
                }
            }
        }
        else if (_key == XmlAttrib.buttonOutlineColourKey.key)
        {
            // Unlike the arrow path, outlines are found by the child names "Prev" and "Next", each
            // with an "Outline" child.
            boundObject.transform.Find("Prev").Find("Outline").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
            boundObject.transform.Find("Next").Find("Outline").GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
        }
       
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Handles the same keys from a typed shared variable. For dropdownItems, textSize and
    /// currentSelection, a variable type without a case returns early, so base.SmartUpdateAttrib is
    /// not called for it.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
       
        if (_key == XmlAttrib.arrowColourKey.key)
        {
            Color32 newColour = DecodeColour(_varDesc);
            boundObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = newColour;
            boundObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>().color = newColour;

            boundObject.transform.GetChild(0).GetChild(2).gameObject.GetComponent<Image>().color = newColour;
            boundObject.transform.GetChild(1).GetChild(2).gameObject.GetComponent<Image>().color = newColour;

            boundObject.transform.GetChild(4).GetChild(0).GetChild(0).gameObject.GetComponent<Image>().color = newColour;
            boundObject.transform.GetChild(4).GetChild(1).GetChild(0).gameObject.GetComponent<Image>().color = newColour;
            boundObject.transform.GetChild(4).GetChild(2).GetChild(0).gameObject.GetComponent<Image>().color = newColour;
        }
        else if (_key == XmlAttrib.textColourKey.key)
        {
            boundObject.transform.GetChild(2).gameObject.GetComponent<TextMeshProUGUI>().color = DecodeColour(_varDesc);
        }
        else if (_key == XmlAttrib.dropdownItemsKey.key)
        {
            List<HorizontalSelector.Item> itemList = new List<HorizontalSelector.Item>();
            // STRING values are split on ';' as in UpdateAttrib. ENUM values use the first element
            // of each pair as the title.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                    {
                        string[] items = _varDesc.GetValue().Split(';');
                        foreach (string item in items)
                        {
                            HorizontalSelector.Item newItem = new HorizontalSelector.Item();
                            newItem.itemTitle = item;
                            itemList.Add(newItem);
                        }
                        break;
                    }
                case SharedVarType.ENUM:
                    {
                        foreach(var enumPair in _varDesc.GetItems())
                        {
                            HorizontalSelector.Item newItem = new HorizontalSelector.Item();
                            newItem.itemTitle = enumPair[0];
                            itemList.Add(newItem);
                        }
                        break;
                    }

                default:
                    {
                        Debug.Log("WidgetHorizontalSelector::SmartUpdateAttrib() -> no type for key = " + _key);
                        return;
                    }
            }
            boundObject.GetComponent<HorizontalSelector>().itemList = itemList;
            boundObject.GetComponent<HorizontalSelector>().SetupSelector();
        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            // INT values are parsed as an int and widened when passed on. STRING and FLOAT values
            // are parsed as float.
            int newInt;
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    {
                        newInt = WidgetHelper.StringToInt(_varDesc.GetValue());
                        SetTextSizeOfChildren(boundObject, newInt);
                        break;
                    }
                case SharedVarType.STRING:
                case SharedVarType.FLOAT:
                    {
                        SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                        break;
                    }
                default:
                    {
                        Debug.Log("WidgetHorizontalSelector::SmartUpdateAttrib() -> no type for key = " + _key);
                        return;
                    }

            }
           
        }
        else if (_key == XmlAttrib.currentSelectionKey.key)
        {
            // INT and STRING leave the item list alone and make the dropdownItems attribute
            // inspectable so items can be edited by hand. ENUM replaces the items with the enum
            // names and hides that attribute. Any of these inspector changes flags a rebuild of
            // the inspector.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    if (!GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                    {
                        UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key, true);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    boundObject.GetComponent<HorizontalSelector>().index = WidgetHelper.StringToInt(_varDesc.GetValue());
                
                    break;
                case SharedVarType.STRING:
                {
                    if (!GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                    {
                        UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key, true);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    // The search stops at the first matching title. With no match the index keeps
                    // its old value.
                    for (int i =0; i < boundObject.GetComponent<HorizontalSelector>().itemList.Count; ++i)
                    {
                        if (_varDesc.GetValue() == boundObject.GetComponent<HorizontalSelector>().itemList[i].itemTitle)
                        {
                            boundObject.GetComponent<HorizontalSelector>().index = i;
                            break;
                        }
                    }                       
                    break;
                    }
                case SharedVarType.ENUM:
                    {
                        List<HorizontalSelector.Item> itemList = new List<HorizontalSelector.Item>();
                        foreach (var enumPair in _varDesc.GetItems())
                        {
                            HorizontalSelector.Item newItem = new HorizontalSelector.Item();
                            newItem.itemTitle = enumPair[0];
                            itemList.Add(newItem);
                        }
                        // The item list and SetupSelector come before the index assignment, so the
                        // index refers to the new enum-built list.
                        boundObject.GetComponent<HorizontalSelector>().itemList = itemList;
                        boundObject.GetComponent<HorizontalSelector>().SetupSelector();
                        boundObject.GetComponent<HorizontalSelector>().index = WidgetHelper.StringToInt(_varDesc.GetValue());
                        if (GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                        {
                            UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key, false);
                            AlrotecInspector.rebuildInspector = true;
                        }
                        break;
                    }
                default:
                    {
                        // Other types skip UpdateUI and the base call.
                        return;
                    }
            }
            // The three cases only set the index, and this UpdateUI call makes the shown selection
            // follow it.
            boundObject.GetComponent<HorizontalSelector>().UpdateUI();

        }
      

        base.SmartUpdateAttrib(_key, _varDesc);
    }

    public void OnCliked()
    {
        // Unity's bool conversion is false for a destroyed object, so a destroyed or
        // connector-less widget ignores the click.
        if(boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick(); 
        }
    }

    /// <summary>
    /// A null _parent makes the copy a sibling under this widget's parent. The prefab name is read
    /// from the ReferenceComponent on the bound object.
    /// </summary>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName)
    {
        Dictionary<string, string> sharedVars = this.GetSharedVarToDictionary();
        if (sharedVars == null)
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");

        WidgetHorizontolSelector newNode = null;

        if (_parent == null)
        {
            newNode = new WidgetHorizontolSelector(this.parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            newNode = new WidgetHorizontolSelector(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        // The copy's components are adjusted for the current live flag before any attributes are
        // replayed onto it.
        PanelManager.communicator.AlterWidgetComponents(newNode.boundObject, AlrotecCommunicator.isLive);

        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // The copy gets a new unique name derived from this object's name, so two widgets
                // never share a name unless _keepName is set.
                newNode.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
            }
            else
            {
                newNode.UpdateAttrib(attrib.name.key, attrib.value);
                // Each attribute is bound to the same shared variable as on this widget, looked up
                // by attribute key.
                newNode.SetSharedVar(attrib.name.key, sharedVars[attrib.name.key]);
            }
        }

        if (_keepName)
        {
            // The original name is applied after the replay loop, overriding the generated unique
            // one.
            newNode.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // base.Copy runs last, after the copy's own attributes are set.
        base.Copy(newNode);

        return newNode;
    }

}
