/*
 * Binds a list-style panel widget to a UI object that carries one of three list components,
 * CustomDropdown, DropdownMultiSelect or ListCallBack, and keeps its stored attributes and that
 * object in step. The constructor registers every attribute with a default, reading some colours
 * from the prefab's hierarchy. UpdateAttrib applies a plain string value to the hierarchy, and
 * SmartUpdateAttrib applies a typed shared variable. Both then pass the key to the base class,
 * which stores the value. For a ListCallBack object, child 0 of "Scroll Area/List" is the title
 * and children 1 onward are the items, which is why item indices are offset by one throughout. A
 * static registry of live lists is kept in step by the constructor, Destroy, Remove and
 * AddToLists, and Copy builds a new widget by replaying every attribute onto it.
 */
using static AlrotecUnity;
using Michsky.UI.ModernUIPack;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Widget: List
public class WidgetList : Widget
{
    private List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_LIST;

    // Create a new list widget
    public WidgetList(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.listNodeName, _parent, _prefabName)
    {
        // maintain list
        allLists.Add(this);

        // need a list name so we can easily reference this object
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);

        // need to show / hide the list and possibly change it's interactable state on demand so they should be available
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All");//Shared variable enabling/disabling an instance of this widget in the current scene
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All");//Shared variable affecting the interactable state of an instance of this widget in the current scene

        // Prefab name used when cloning
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);

        // is this widget locked so it cannont be selected / edited etc
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString());

        // position
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0");
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0");

        // size
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, Mathf.Floor(boundObject.GetComponent<RectTransform>().rect.width).ToString());
        // A height attribute is only exposed when the prefab is a ListCallBack list;
        // dropdown-style prefabs get width and scale but no stored height.
        if (boundObject.GetComponent<ListCallBack>())
        {
            // The width above and this height are floored to whole units before being stored as
            // text, e.g. a rect 200.7 wide is stored as "200".
            AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, Mathf.Floor(boundObject.GetComponent<RectTransform>().rect.height).ToString());
        }

        // scale
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.scaleKey, boundObject.GetComponent<RectTransform>().localScale.x.ToString());

        // attributes to be changed by app/medialon
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.itemHeightKey, "30");                          // height
        // The tooltip is empty by default.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "");                              // tool tip

        // custom dropdown 
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.currentSelectionKey, "0");                    // current selection
        // Items are kept as one semicolon-separated string; UpdateAttrib and SmartUpdateAttrib
        // split it on ';', so this default yields three items.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.dropdownItemsKey, "FirstItem;SecondItem;ThirdItem");// dropdown items
        // Default text size; UpdateAttrib and SmartUpdateAttrib apply it to the children through
        // SetTextSizeOfChildren.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.textSizeKey, "20");                     // text size

        // colours
        if (boundObject.GetComponent<Image>())
        {
            // When the root has an Image, its current colour becomes the default background.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<Image>().color));    // background colour
        }
        else if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Main") && boundObject.transform.Find("Content").Find("Main").GetComponent<Image>())
        {
            // Otherwise the default background is read from the dropdown's "Content/Main" image,
            // if that path and component exist.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Main").GetComponent<Image>().color));    // background colour
        }
        // Surround and text colours are only read when the dropdown-style "Content/Item
        // List/Scroll Area" path exists.
        if (boundObject.transform.Find("Content") && boundObject.transform.Find("Content").Find("Item List") && boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area"))
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.surroundColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").gameObject.GetComponent<Image>().color));    // surround colour
            // The text colour is found by child position rather than by name, so it depends on the
            // order of children under the prefab root.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(boundObject.transform.GetChild(1).GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>().color));           // text colour
        }
        // list callback
        if (boundObject.GetComponent<ListCallBack>())
        {
            // ListCallBack lists get fixed defaults instead: white at 20% alpha for the
            // background, grey (95,102,115) for the surround, white for text and green for the
            // highlight.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(new Color(1, 1, 1, 0.2f)));        // background colour
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.surroundColourKey, WidgetHelper.ColourToString(new Color32(95, 102, 115, 255)));         // surround colour
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.textColourKey, WidgetHelper.ColourToString(Color.white));                                // text colour
            // Only ListCallBack lists register a highlight colour.
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.highLightedColour, WidgetHelper.ColourToString(Color.green));                             // highlighted colour
        }

        // searchable dropdown
        AddAttrib(XmlAttrib.eType.atEmptySearchableDropDown, XmlAttrib.behaviourKey, "");                                                   // behaviour
    }

    // Override Destroy
    public override void Destroy()
    {
        // The widget leaves the static registry before the base class tears it down.
        allLists.Remove(this);
        base.Destroy();
    }

    // Override Remove
    public override void Remove()
    {
        // Remove also drops the widget from the registry; AddToLists puts it back.
        allLists.Remove(this);
        base.Remove();
    }

    // Add yourself back to the correct lists
    public override void AddToLists()
    {
        // Re-registers this widget before the base class re-adds it to its own lists, undoing
        // Remove.
        allLists.Add(this);
        base.AddToLists();
    }

    // Update attribute text and apply the data to the game object
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Every UI change below sits inside this try; an exception such as a missing child, a
        // missing component or a value that fails to parse is swallowed, so the call still reaches
        // base.UpdateAttrib.
        try
        {
            // item height
            if (_key == XmlAttrib.itemHeightKey.key)
            {
                // List Callback
                if (boundObject.GetComponent<ListCallBack>())
                {
                    // scroll area
                    foreach (Transform tf in boundObject.transform.Find("Scroll Area").Find("List"))
                    {
                        // item
                        if (tf.name == "Item")
                        {
                            // Only children named "Item" are resized, so the title at child 0
                            // keeps its height; each item keeps its current width and takes the
                            // parsed height.
                            tf.GetComponent<RectTransform>().sizeDelta = new Vector2(tf.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
                        }
                    }
                }
                else if (boundObject.GetComponent<CustomDropdown>())
                {
                    // List
                    foreach (Transform tf in boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List"))
                    {
                        // In the CustomDropdown hierarchy every child of List is an item, so all
                        // of them are resized.
                        tf.GetComponent<RectTransform>().sizeDelta = new Vector2(tf.GetComponent<RectTransform>().rect.width, WidgetHelper.StringToFloat(_value));
                    }
                }
            }
            // background colour
            else if (_key == XmlAttrib.backgroundColourKey.key)
            {
                // The presence of a Button on the root selects the dropdown-style hierarchy under
                // "Content"; ListCallBack lists use "Scroll Area" directly under the root.
                if (boundObject.GetComponent<Button>())
                {
                    // List Items
                    for (int i = 0; i < boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").childCount; i++)
                    {
                        // Every entry in the dropdown item list is recoloured, and so is the
                        // "Main" box that shows the current selection.
                        boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").GetChild(i).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                    }
                    // current selection
                    boundObject.transform.Find("Content").Find("Main").gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                }
                else if (boundObject.GetComponent<ListCallBack>())
                {
                    // List Items
                    for (int i = 1; i < boundObject.transform.Find("Scroll Area").Find("List").childCount; i++)
                    {
                        // Starts at child 1 so the title at child 0 is not recoloured.
                        boundObject.transform.Find("Scroll Area").Find("List").GetChild(i).gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                    }
                }
            }
            // surround colour
            else if (_key == XmlAttrib.surroundColourKey.key)
            {
                if (boundObject.GetComponent<Button>())
                {
                    // The surround colour is the image on the dropdown's scroll area.
                    boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                }
                else if (boundObject.GetComponent<ListCallBack>())
                {
                    // For ListCallBack lists, the surround is the image on the root-level "Scroll
                    // Area".
                    boundObject.transform.Find("Scroll Area").gameObject.GetComponent<Image>().color = WidgetHelper.StringToColour(_value);
                }
            }
            // highlighted colour
            else if (_key == XmlAttrib.highLightedColour.key)
            {
                if (boundObject.GetComponent<ListCallBack>())
                {
                    // The highlight colour is only held by ListCallBack, which uses it for the
                    // selected item.
                    boundObject.GetComponent<ListCallBack>().highlightedColour = WidgetHelper.StringToColour(_value);
                }
            }
            // text colour
            else if (_key == XmlAttrib.textColourKey.key)
            {
                if (boundObject.GetComponent<CustomDropdown>())
                {
                    // List Items
                    for (int i = 0; i < boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").childCount; i++)
                    {
                        // Each dropdown item's text is its child named "Text".
                        boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").GetChild(i).Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                    }
                    // current selection
                    boundObject.transform.Find("Content").Find("Main").Find("Selected Text").gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                }
                else if (boundObject.GetComponent<DropdownMultiSelect>())
                {
                    // List Items
                    for (int i = 0; i < boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").childCount; i++)
                    {
                        // A multi-select shows its "Title" text in the main box, where a single
                        // dropdown shows "Selected Text".
                        boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").GetChild(i).Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                    }
                    // current selection
                    boundObject.transform.Find("Content").Find("Main").Find("Title").gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                }
                else if (boundObject.transform.Find("Scroll Area").Find("List"))
                {
                    // List Items
                    for (int i = 1; i < boundObject.transform.Find("Scroll Area").Find("List").childCount; i++)
                    {
                        // Fallback for any object with "Scroll Area/List": child 0 of each item is
                        // its text object, the "Text (TMP)" object that the item builders create.
                        // If "Scroll Area" is missing, Find returns null and the resulting
                        // exception is caught by the outer try.
                        boundObject.transform.Find("Scroll Area").Find("List").GetChild(i).GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().color = WidgetHelper.StringToColour(_value);
                    }
                }
            }
            else if (_key == XmlAttrib.titleKey.key)
            {
                if (boundObject.GetComponent<ListCallBack>())
                {
                    // The title is the text component on child 0 of List.
                    boundObject.transform.Find("Scroll Area").Find("List").GetChild(0).GetComponent<TextMeshProUGUI>().text = _value;
                }
            }
            // current selection
            else if (_key == XmlAttrib.currentSelectionKey.key)
            {
                // Lists
                if (boundObject.GetComponent<CustomDropdown>())
                {
                    // Counts positions for the name-based match in the catch block.
                    int i = 0;
                    try
                    {
                        // A numeric value is taken as an index; a non-numeric value makes
                        // int.Parse throw, which moves to the name match. For example "2" selects
                        // index 2, while "SecondItem" fails to parse and then matches the item at
                        // index 1.
                        boundObject.GetComponent<CustomDropdown>().selectedItemIndex = int.Parse(_value);
                        boundObject.GetComponent<CustomDropdown>().UpdateValues();
                        boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                    }
                    catch
                    {
                        // name based comparison
                        foreach (CustomDropdown.Item item in boundObject.GetComponent<CustomDropdown>().dropdownItems)
                        {
                            // Every item whose name equals the value applies its index, so with
                            // duplicate names the last match is the one left selected.
                            if (item.itemName == _value)
                            {
                                boundObject.GetComponent<CustomDropdown>().selectedItemIndex = i;
                                boundObject.GetComponent<CustomDropdown>().UpdateValues();
                                boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                            }
                            i++;
                        }
                    }
                }
                else if (boundObject.GetComponent<DropdownMultiSelect>())
                {
                    // The value is a semicolon-separated list of item indices. For example "0;2"
                    // on four items turns on items 0 and 2 and turns off 1 and 3.
                    string[] items = _value.Split(';');
                    for (int i = 0; i < boundObject.GetComponent<DropdownMultiSelect>().dropdownItems.Count; i++)
                    {
                        for (int j = 0; j < items.Length; j++)
                        {
                            // Indices are compared as text, so "01" does not match item 1.
                            if (i.ToString() == items[j])
                            {
                                // Turns the item on at the first matching token and stops scanning
                                // tokens for that item.
                                boundObject.GetComponent<DropdownMultiSelect>().dropdownItems[i].isOn = true;
                                break;
                            }
                            else if (j == items.Length - 1)
                            {
                                // An item is turned off only after the last token has been checked
                                // without a match; an empty value splits to one empty token, so
                                // every item is turned off.
                                boundObject.GetComponent<DropdownMultiSelect>().dropdownItems[i].isOn = false;
                            }
                        }
                    }
                    // Pushes the new on/off states to the multi-select so its display follows.
                    boundObject.GetComponent<DropdownMultiSelect>().UpdateValues();
                }
                else if (boundObject.GetComponent<ListCallBack>())
                {
                    try
                    {
                        // Index n selects child n + 1 because the title occupies child 0, e.g. "0"
                        // selects the first item; the final false argument is also passed by the
                        // name fallback and the shared-variable paths, while the item click
                        // handlers pass true.
                        boundObject.GetComponent<ListCallBack>().OnValueChanged(this, boundObject.transform.Find("Scroll Area").Find("List").GetChild(int.Parse(_value) + 1).gameObject, false);
                    }
                    catch
                    {
                        // The name fallback uses the stored items string rather than the item
                        // objects, so it relies on that string matching the current children.
                        string[] items = GetAttrib(XmlAttrib.dropdownItemsKey.key).Split(';');
                        for (int i = 0; i < items.Length; i++)
                        {
                            if (items[i] == _value)
                            {
                                // The first item with a matching name is selected; later
                                // duplicates are ignored.
                                boundObject.GetComponent<ListCallBack>().OnValueChanged(this, boundObject.transform.Find("Scroll Area").Find("List").GetChild(i + 1).gameObject, false);
                                break;
                            }
                        }
                    }
                }
            }
            // Items in the dropdown
            else if (_key == XmlAttrib.dropdownItemsKey.key)
            {
                // A new item list is built from the split string and handed to the dropdown, which
                // rebuilds its entries in SetupDropdown; an empty string yields one item with an
                // empty name.
                if (boundObject.GetComponent<CustomDropdown>())
                {
                    List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
                    string[] array = _value.Split(';');
                    foreach (string i in array)
                    {
                        CustomDropdown.Item item = new CustomDropdown.Item();
                        item.itemName = i;
                        items.Add(item);
                    }
                    boundObject.GetComponent<CustomDropdown>().dropdownItems = items;
                    boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                }
                else if (boundObject.GetComponent<ListCallBack>())
                {
                    // An empty string still splits into one empty entry, so the steps below leave
                    // one blank item.
                    string[] items = _value.Split(';');
                    // An empty value first destroys every "Item" child; because Object.Destroy
                    // takes effect at the end of the frame, those children are still counted
                    // below.
                    if (_value == "")
                    {
                        foreach (Transform tf in boundObject.transform.Find("Scroll Area").Find("List"))
                        {
                            if (tf.gameObject.name == "Item")
                            {
                                Object.Destroy(tf.gameObject);
                            }
                        }
                    }
                    // change the number of item children in the widget
                    int itemCount = boundObject.transform.Find("Scroll Area").Find("List").childCount;
                    // itemCount includes the title, so itemCount - 1 is the number of items. For
                    // example, with 3 names and childCount 2 (title plus one item), 3 - 2 + 1 = 2
                    // items are created. Equal counts create none but still reapply the text size.
                    if (items.Length >= itemCount - 1)
                    {
                        for (int i = 0; i < items.Length - itemCount + 1; i++)
                        {
                            // create a new item

                            GameObject clone = new GameObject("Item");
                            // Adding the Image gives the new object a RectTransform, which the
                            // RectTransform calls below rely on.
                            clone.AddComponent<Image>();
                            clone.GetComponent<Image>().color = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.backgroundColourKey.key));
                            // The Button makes the generated item clickable.
                            clone.AddComponent<Button>();
                           
                            // The delegate captures this clone, so a click reports exactly this
                            // item to ListCallBack, with true as the last argument.
                            clone.GetComponent<Button>().onClick.AddListener(delegate {
                                boundObject.GetComponent<ListCallBack>().OnValueChanged(this, clone, true);
                            });
                            
                            //change the parentage of the clone
                            clone.transform.SetParent(boundObject.transform.Find("Scroll Area").Find("List"));
                            clone.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                            // New items get a fixed height of 50 and keep their current width.
                            clone.GetComponent<RectTransform>().sizeDelta = new Vector2(clone.GetComponent<RectTransform>().rect.width, 50);

                            // text
                            GameObject textObject = new GameObject("Text (TMP)");
                            textObject.transform.SetParent(clone.transform);
                            textObject.AddComponent<TextMeshProUGUI>();
                            // The text is 50 units narrower than the widget, the same reduction
                            // used by the ENUM rebuild; the STRING and ENUM rebuilds of the items
                            // attribute in SmartUpdateAttrib use 55.
                            textObject.GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width - 50, 50);
                            // Text is left-aligned and vertically centred, and long names are cut
                            // with an ellipsis instead of wrapping.
                            textObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineLeft;
                            // A starting font size; ApplyAttrib with the text size key follows
                            // once the items are built so they match the widget's setting.
                            textObject.GetComponent<TextMeshProUGUI>().fontSize = 22.5f;
                            textObject.GetComponent<TextMeshProUGUI>().overflowMode = TextOverflowModes.Ellipsis;
                            textObject.GetComponent<TextMeshProUGUI>().enableWordWrapping = false;
                            textObject.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
                        }
                        // update size
                        ApplyAttrib(XmlAttrib.textSizeKey.key);
                    }
                    else
                    {
                        // Removes surplus items from the end. For example, childCount 5 (title
                        // plus four items) with 2 names loops i = 1, 2, removing children 4 and 3
                        // and leaving the title and two items.
                        for (int i = 1; i < itemCount - items.Length; i++)
                        {
                            Object.Destroy(boundObject.transform.Find("Scroll Area").Find("List").GetChild(itemCount - i).gameObject);
                            // Detaching after Destroy also means the next GetChild(itemCount - i)
                            // in this loop reaches a lower child, since children at lower indices
                            // keep their positions.
                            boundObject.transform.Find("Scroll Area").Find("List").GetChild(itemCount - i).SetParent(null); // out of the list now: Destroy waits for the end of the frame
                        }
                    }
                    // update text to matched appropriate dropdown value
                    for (int i = 1; i < (items.Length + 1); i++)
                    {
                        // Child i holds name i - 1 because child 0 is the title; for example,
                        // names "A;B" set child 1 to "A" and child 2 to "B".
                        boundObject.transform.Find("Scroll Area").Find("List").GetChild(i).Find("Text (TMP)").gameObject.GetComponent<TextMeshProUGUI>().text = items[i - 1];
                    }
                }
                else if (boundObject.GetComponent<DropdownMultiSelect>())
                {
                    // The multi-select list is rebuilt from the split string in the same way as
                    // the single dropdown.
                    List<DropdownMultiSelect.Item> items = new List<DropdownMultiSelect.Item>();
                    string[] array = _value.Split(';');
                    foreach (string i in array)
                    {
                        DropdownMultiSelect.Item item = new DropdownMultiSelect.Item();
                        item.itemName = i;
                        items.Add(item);
                    }
                    boundObject.GetComponent<DropdownMultiSelect>().dropdownItems = items;
                    boundObject.GetComponent<DropdownMultiSelect>().SetupDropdown();
                    // SetupDropdown rebuilds the entries, so the stored background colour is
                    // passed through this method again.
                    UpdateAttrib(XmlAttrib.backgroundColourKey.key, GetAttrib(XmlAttrib.backgroundColourKey.key));
                }
            }
            else if (_key == XmlAttrib.textSizeKey.key)
            {
                // Text size is pushed to every text child of the bound object through the helper.
                SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_value));
            }
        }
        catch { }

        // Runs after the try, so the value is passed to the base class even when applying it to
        // the UI failed.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    // Update attribute text and apply the data to the game object based on shared variable
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        // background colour
        if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // Unlike UpdateAttrib, this method has no try block, so a missing child or component
            // throws to the caller.
            Color32 col = DecodeColour(_varDesc);
            if (boundObject.GetComponent<Button>())
            {
                // List Items
                for (int i = 0; i < boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").childCount; i++)
                {
                    // Same dropdown-style recolouring as UpdateAttrib, using the decoded
                    // shared-variable colour.
                    boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").GetChild(i).gameObject.GetComponent<Image>().color = col;
                }
                // current selection
                boundObject.transform.Find("Content").Find("Main").gameObject.GetComponent<Image>().color = col;
            }
            else if (boundObject.GetComponent<ListCallBack>())
            {
                // List Items
                for (int i = 1; i < boundObject.transform.Find("Scroll Area").Find("List").childCount; i++)
                {
                    // Starts at 1 to leave the title at child 0 untouched.
                    boundObject.transform.Find("Scroll Area").Find("List").GetChild(i).gameObject.GetComponent<Image>().color = col;
                }
            }
        }
        // surround colour
        else if (_key == XmlAttrib.surroundColourKey.key)
        {
            // The surround colour comes from the shared variable and follows the same two
            // hierarchies as UpdateAttrib.
            Color32 col = DecodeColour(_varDesc);
            if (boundObject.GetComponent<Button>())
            {
                boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").gameObject.GetComponent<Image>().color = col;
            }
            else if (boundObject.GetComponent<ListCallBack>())
            {
                // Colours the root-level "Scroll Area" image of a ListCallBack list.
                boundObject.transform.Find("Scroll Area").gameObject.GetComponent<Image>().color = col;
            }
        }
        // text colour
        else if (_key == XmlAttrib.textColourKey.key)
        {
            // Decoded once and applied to every text component below.
            Color32 col = DecodeColour(_varDesc);
            if (boundObject.GetComponent<CustomDropdown>())
            {
                // List Items
                for (int i = 0; i < boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").childCount; i++)
                {
                    // Recolours each dropdown item's "Text", then the selected-text label.
                    boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").GetChild(i).Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = col;
                }
                // current selection
                boundObject.transform.Find("Content").Find("Main").Find("Selected Text").gameObject.GetComponent<TextMeshProUGUI>().color = col;
            }
            else if (boundObject.GetComponent<DropdownMultiSelect>())
            {
                // List Items
                for (int i = 0; i < boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").childCount; i++)
                {
                    // The multi-select recolours its items and its "Title" label.
                    boundObject.transform.Find("Content").Find("Item List").Find("Scroll Area").Find("List").GetChild(i).Find("Text").gameObject.GetComponent<TextMeshProUGUI>().color = col;
                }
                // current selection
                boundObject.transform.Find("Content").Find("Main").Find("Title").gameObject.GetComponent<TextMeshProUGUI>().color = col;
            }
            else if (boundObject.transform.Find("Scroll Area").Find("List"))
            {
                // List Items
                for (int i = 1; i < boundObject.transform.Find("Scroll Area").Find("List").childCount; i++)
                {
                    // Child 0 of each ListCallBack item is its text object.
                    boundObject.transform.Find("Scroll Area").Find("List").GetChild(i).GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().color = col;
                }
            }
        }
        // highlighted colour
        else if (_key == XmlAttrib.highLightedColour.key)
        {
            Color32 col = DecodeColour(_varDesc);
            if (boundObject.GetComponent<ListCallBack>())
            {
                // Only ListCallBack holds a highlight colour.
                boundObject.GetComponent<ListCallBack>().highlightedColour = col;
            }
        }
        else if (_key == XmlAttrib.titleKey.key)
        {
            // Only BOOL, INT and STRING variables can supply a title; any other type returns
            // before base.SmartUpdateAttrib runs.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.BOOL:
                case SharedVarType.INT:
                case SharedVarType.STRING:
                    if (boundObject.GetComponent<ListCallBack>())
                    {
                        // The variable's value is written as text into the title at child 0.
                        boundObject.transform.Find("Scroll Area").Find("List").GetChild(0).GetComponent<TextMeshProUGUI>().text = _varDesc.GetValue();
                    }
                    break;
                default:
                    return;
            }
        }
        // current selection
        else if (_key == XmlAttrib.currentSelectionKey.key)
        {
            // Shared by the STRING and ENUM cases: a running position for the name match, and the
            // enum's selected index that is reused after the items are rebuilt.
            int i = 0;
            // Lists
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:
                    // The variable's value is read as an index, e.g. 1 selects the second item.
                    int value = WidgetHelper.StringToInt(_varDesc.GetValue());
                    if (boundObject.GetComponent<CustomDropdown>())
                    {
                        boundObject.GetComponent<CustomDropdown>().selectedItemIndex = value;
                        boundObject.GetComponent<CustomDropdown>().UpdateValues();
                        boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                    }
                    else if (boundObject.GetComponent<ListCallBack>())
                    {
                        // The +1 skips the title child, as in UpdateAttrib.
                        boundObject.GetComponent<ListCallBack>().OnValueChanged(this, boundObject.transform.Find("Scroll Area").Find("List").GetChild(value + 1).gameObject, false);
                    }
                    // When the selection is driven by an INT and the items attribute is not marked
                    // for inspection, UpdateAttribInspect is called with its default and the
                    // inspector is flagged to rebuild.
                    if (!GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                    {
                        UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    // Leaves the switch so base.SmartUpdateAttrib still runs.
                    break;

                // A STRING value is matched by name for single-choice lists and read as indices
                // for a multi-select.
                case SharedVarType.STRING:
                    if (boundObject.GetComponent<CustomDropdown>())
                    {
                        //name based comparison
                        foreach (CustomDropdown.Item item in boundObject.GetComponent<CustomDropdown>().dropdownItems)
                        {
                            // Every matching name is applied, so with duplicates the last one
                            // wins.
                            if (item.itemName == _varDesc.GetValue())
                            {
                                if (i > boundObject.GetComponent<CustomDropdown>().dropdownItems.Count-1)
                                {
                                    i = boundObject.GetComponent<CustomDropdown>().dropdownItems.Count-1;
                                }
                                boundObject.GetComponent<CustomDropdown>().selectedItemIndex = i;
                                boundObject.GetComponent<CustomDropdown>().UpdateValues();
                                boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                            }
                            // Counts every item, matched or not, so i always equals the position
                            // of the item being examined.
                            i++;
                        }
                    }
                    else if (boundObject.GetComponent<ListCallBack>())
                    {
                        // The name lookup uses the stored items string, and the match at position
                        // j selects child j + 1.
                        string[] items = GetAttrib(XmlAttrib.dropdownItemsKey.key).Split(';');
                        for (int j = 0; j < items.Length; j++)
                        {
                            if (items[j] == _varDesc.GetValue())
                            {
                                // The first matching name is selected, then the loop stops.
                                boundObject.GetComponent<ListCallBack>().OnValueChanged(this, boundObject.transform.Find("Scroll Area").Find("List").GetChild(j+1).gameObject, false);
                                break;
                            }
                        }
                    }

                    else if (boundObject.GetComponent<DropdownMultiSelect>())
                    {
                        // Same on/off rule as UpdateAttrib: "1;3" turns on items 1 and 3 and turns
                        // off the rest.
                        string[] items = _varDesc.GetValue().Split(';');
                        for (int j = 0; j < boundObject.GetComponent<DropdownMultiSelect>().dropdownItems.Count; j++)
                        {
                            for (int k = 0; k < items.Length; k++)
                            {
                                if (j.ToString() == items[k])
                                {
                                    // An item is turned on by its first matching token.
                                    boundObject.GetComponent<DropdownMultiSelect>().dropdownItems[j].isOn = true;
                                    break;
                                }
                                else if (k == items.Length - 1)
                                {
                                    // An item is turned off only when the last token fails to
                                    // match it.
                                    boundObject.GetComponent<DropdownMultiSelect>().dropdownItems[j].isOn = false;
                                }
                            }
                        }
                        // Unlike the UpdateAttrib path, the multi-select is also rebuilt here, so
                        // the stored background colour is reapplied afterwards.
                        boundObject.GetComponent<DropdownMultiSelect>().UpdateValues();
                        boundObject.GetComponent<DropdownMultiSelect>().SetupDropdown();
                        UpdateAttrib(XmlAttrib.backgroundColourKey.key, GetAttrib(XmlAttrib.backgroundColourKey.key));
                    }

                    // Same inspector step as the INT case.
                    if (!GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                    {
                        UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    break;

                // An ENUM variable carries both the item names, taken from element 0 of each entry
                // in GetItems, and the selected index in its value.
                case SharedVarType.ENUM:
                    if (boundObject.GetComponent<CustomDropdown>())
                    {
                        List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
                        List<string[]> array = _varDesc.GetItems();
                        foreach (string[] enumItem in array)
                        {
                            CustomDropdown.Item item = new CustomDropdown.Item();
                            item.itemName = enumItem[0];
                            items.Add(item);
                        }
                        // update the items text
                        boundObject.GetComponent<CustomDropdown>().dropdownItems = items;
                        // update the index
                        boundObject.GetComponent<CustomDropdown>().selectedItemIndex = WidgetHelper.StringToInt(_varDesc.GetValue());
                        // UpdateValues and then SetupDropdown bring the dropdown's display in line
                        // with the new items and index.
                        boundObject.GetComponent<CustomDropdown>().UpdateValues();
                        boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                    }
                    else if (boundObject.GetComponent<ListCallBack>())
                    {
                        //Destroy all existing buttons and rebuild them with new enum
                        while (boundObject.transform.Find("Scroll Area").Find("List").childCount > 1)
                        {
                            boundObject.transform.Find("Scroll Area").Find("List").GetChild(1).SetParent(GameObject.Find("Bin").transform);
                        }
                        // An enum with no items leaves only the title and selects nothing.
                        if (_varDesc.GetItems().Count > 0)
                        {
                            Color32 col = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.backgroundColourKey.key));
                            Transform parentOfItems = boundObject.transform.Find("Scroll Area").Find("List");

                            // Builds one clickable item per enum entry, named from element 0 of
                            // the entry.
                            for (int j = 0; j < _varDesc.GetItems().Count; j++)
                            {
                                // create a new item

                                GameObject clone = new GameObject("Item");
                                clone.AddComponent<Image>();
                                clone.GetComponent<Image>().color = col;
                                clone.AddComponent<Button>();

                                // Each click handler captures its own clone, so a click reports
                                // that item with true as the last argument.
                                clone.GetComponent<Button>().onClick.AddListener(delegate {
                                    boundObject.GetComponent<ListCallBack>().OnValueChanged(this, clone, true);
                                });
                                
                                //change the parentage of the clone
                                clone.transform.SetParent(parentOfItems);
                                // Scale is reset to 1 after parenting; the text object below keeps
                                // the default RectTransform size except for the 50-high size set
                                // on it.
                                clone.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                                // text
                                GameObject textObject = new GameObject("Text (TMP)");
                                textObject.transform.SetParent(clone.transform);
                                textObject.AddComponent<TextMeshProUGUI>();
                                // The text is 50 narrower than the widget, the same reduction as
                                // UpdateAttrib.
                                textObject.GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width - 50, 50);
                                textObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineLeft;
                                // The display text is element 0 of the matching enum entry.
                                textObject.GetComponent<TextMeshProUGUI>().text = _varDesc.GetItems()[j][0];
                                textObject.GetComponent<TextMeshProUGUI>().overflowMode = TextOverflowModes.Ellipsis;

                            }
                            // set current selection
                            i = WidgetHelper.StringToInt(_varDesc.GetValue());
                            // The selection is applied straight after the rebuild so the new items
                            // show it.
                            boundObject.GetComponent<ListCallBack>().OnValueChanged(this, boundObject.transform.Find("Scroll Area").Find("List").GetChild(i + 1).gameObject, false);
                            // update size
                            ApplyAttrib(XmlAttrib.textSizeKey.key);
                        }
                    }
                    // When the items attribute is inspectable, the same variable is also run
                    // through the items branch of this method, which rebuilds the ListCallBack
                    // items again.
                    if (GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                    {
                        // This nested call ends in base.SmartUpdateAttrib for the items key, after
                        // the items string has been built.
                        SmartUpdateAttrib(XmlAttrib.dropdownItemsKey.key, _varDesc);
                        if (boundObject.GetComponent<ListCallBack>() && _varDesc.GetItems().Count > 0)
                        {
                            // the items were rebuilt: set current selection again
                            boundObject.GetComponent<ListCallBack>().OnValueChanged(this, boundObject.transform.Find("Scroll Area").Find("List").GetChild(i + 1).gameObject, false);
                        }
                        // Passes false, the opposite of the INT and STRING branches, and flags the
                        // inspector to rebuild.
                        UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key, false);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    break;

                // Other variable types only adjust the inspector and return without calling
                // base.SmartUpdateAttrib.
                default:
                    if (!GetFullAttrib(XmlAttrib.dropdownItemsKey.key).inspect)
                    {
                        UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key);
                        AlrotecInspector.rebuildInspector = true;
                    }
                    return;
            }
        }
        // dropdown items
        else if (_key == XmlAttrib.dropdownItemsKey.key)
        {
            // Only STRING and ENUM variables can supply items; any other type returns before the
            // base call.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                    if (boundObject.GetComponent<CustomDropdown>())
                    {
                        List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
                        // Each semicolon-separated part becomes one dropdown item.
                        string[] array = _varDesc.GetValue().Split(';');
                        foreach (string i in array)
                        {
                            CustomDropdown.Item item = new CustomDropdown.Item();
                            item.itemName = i;
                            items.Add(item);
                        }
                        boundObject.GetComponent<CustomDropdown>().dropdownItems = items;
                        boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                    }
                    // This check is separate from the CustomDropdown check above, and the
                    // DropdownMultiSelect branch below is the else of this one.
                    if (boundObject.GetComponent<ListCallBack>())
                    {
                        //Destroy all existing buttons and rebuild them with new list
                        foreach (Transform tf in boundObject.transform.Find("Scroll Area").Find("List"))
                        {
                            if (tf.gameObject.name == "Item")
                            {
                                // Object.Destroy takes effect at the end of the frame, so until
                                // then the old items remain children of List next to the new ones
                                // added below.
                                Object.Destroy(tf.gameObject);
                            }
                        }

                        string[] items = _varDesc.GetValue().Split(';');
                        // An empty value clears the items and creates none, where UpdateAttrib
                        // would leave one blank item.
                        if (_varDesc.GetValue() != "")
                        {
                            Color32 col = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.backgroundColourKey.key));
                            Transform parentOfItems = boundObject.transform.Find("Scroll Area").Find("List");
                            // One clickable item is created for each name, in the order the names
                            // appear.
                            for (int i = 0; i < items.Length; i++)
                            {
                                // create a new item
                                GameObject clone = new GameObject("Item");
                                clone.AddComponent<Image>();
                                clone.GetComponent<Image>().color = col;
                                clone.AddComponent<Button>();

                                // The captured clone lets ListCallBack know which item was
                                // clicked.
                                clone.GetComponent<Button>().onClick.AddListener(delegate {
                                    boundObject.GetComponent<ListCallBack>().OnValueChanged(this, clone, true);
                                });

                                //change the parentage of the clone
                                clone.transform.SetParent(parentOfItems);
                                // Scale is reset to 1 after parenting.
                                clone.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                                GameObject textObject = new GameObject("Text (TMP)");
                                textObject.transform.SetParent(clone.transform);
                                textObject.AddComponent<TextMeshProUGUI>();
                                // Text here is 55 narrower than the widget, with wrapping off and
                                // an ellipsis for overflow.
                                textObject.GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width - 55, 50);
                                textObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineLeft;
                                textObject.GetComponent<TextMeshProUGUI>().text = items[i];
                                textObject.GetComponent<TextMeshProUGUI>().overflowMode = TextOverflowModes.Ellipsis;
                                textObject.GetComponent<TextMeshProUGUI>().enableWordWrapping = false;
                            }
                            // update size
                            ApplyAttrib(XmlAttrib.textSizeKey.key);
                        }
                    }
                    else if (boundObject.GetComponent<DropdownMultiSelect>())
                    {
                        List<DropdownMultiSelect.Item> items = new List<DropdownMultiSelect.Item>();
                        string[] array = _varDesc.GetValue().Split(';');
                        foreach (string i in array)
                        {
                            DropdownMultiSelect.Item item = new DropdownMultiSelect.Item();
                            item.itemName = i;
                            items.Add(item);
                        }
                        boundObject.GetComponent<DropdownMultiSelect>().dropdownItems = items;
                        boundObject.GetComponent<DropdownMultiSelect>().SetupDropdown();
                        // The multi-select rebuild needs the stored background colour reapplied
                        // through UpdateAttrib.
                        UpdateAttrib(XmlAttrib.backgroundColourKey.key, GetAttrib(XmlAttrib.backgroundColourKey.key));
                    }
                    break;
                case SharedVarType.ENUM:
                    if (boundObject.GetComponent<CustomDropdown>())
                    {
                        // Collects the enum names into one semicolon-separated string, e.g.
                        // entries named "Low" and "High" give "Low;High".
                        string stringItems = "";
                        List<CustomDropdown.Item> items = new List<CustomDropdown.Item>();
                        List<string[]> array = _varDesc.GetItems();
                        foreach (string[] enumItem in array)
                        {
                            CustomDropdown.Item item = new CustomDropdown.Item();
                            item.itemName = enumItem[0];
                            items.Add(item);

                            // update the items text
                            if (stringItems != "")
                            {
                                stringItems += ";";
                            }
                            stringItems += enumItem[0];
                        }

                        boundObject.GetComponent<CustomDropdown>().dropdownItems = items;
                        // retain the index number
                        boundObject.GetComponent<CustomDropdown>().selectedItemIndex = WidgetHelper.StringToInt(_varDesc.GetValue());
                        // _varDesc is replaced by a variable of the same type and items whose
                        // value is the joined names, so base.SmartUpdateAttrib receives the item
                        // list rather than the index.
                        _varDesc = new SharedVar(_varDesc.GetVarType(), stringItems, _varDesc.GetItems());
                        // UpdateValues and SetupDropdown then show the new items and the kept
                        // index.
                        boundObject.GetComponent<CustomDropdown>().UpdateValues();
                        boundObject.GetComponent<CustomDropdown>().SetupDropdown();
                    }
                    else if (boundObject.GetComponent<ListCallBack>())
                    {
                        //Destroy all existing buttons and rebuild them with new enum
                        while (boundObject.transform.Find("Scroll Area").Find("List").childCount > 1)
                        {
                            // Same move-to-"Bin" rebuild as the selection branch; the title at
                            // child 0 stays.
                            boundObject.transform.Find("Scroll Area").Find("List").GetChild(1).SetParent(GameObject.Find("Bin").transform);
                        }
                        // With no enum entries only the title remains, and _varDesc keeps its
                        // original value.
                        if (_varDesc.GetItems().Count > 0)
                        {
                            string stringItems = "";
                            Color32 col = WidgetHelper.StringToColour(GetAttrib(XmlAttrib.backgroundColourKey.key));
                            Transform parentOfItems = boundObject.transform.Find("Scroll Area").Find("List");
                            // Builds one item per enum entry and adds its name to stringItems.
                            foreach (string[] item in _varDesc.GetItems())
                            {
                                // create a new item
                                GameObject clone = new GameObject("Item");
                                clone.AddComponent<Image>();
                                clone.GetComponent<Image>().color = col;
                                clone.AddComponent<Button>();

                                // Each handler reports its own clone when clicked.
                                clone.GetComponent<Button>().onClick.AddListener(delegate {
                                    boundObject.GetComponent<ListCallBack>().OnValueChanged(this, clone, true);
                                });

                                //change the parentage of the clone
                                clone.transform.SetParent(parentOfItems);
                                clone.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

                                GameObject textObject = new GameObject("Text (TMP)");
                                textObject.transform.SetParent(clone.transform);
                                textObject.AddComponent<TextMeshProUGUI>();
                                // 55 narrower than the widget, matching the STRING rebuild.
                                textObject.GetComponent<RectTransform>().sizeDelta = new Vector2(boundObject.GetComponent<RectTransform>().rect.width - 55, 50);
                                textObject.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.MidlineLeft;
                                textObject.GetComponent<TextMeshProUGUI>().text = item[0];
                                textObject.GetComponent<TextMeshProUGUI>().overflowMode = TextOverflowModes.Ellipsis;
                                textObject.GetComponent<TextMeshProUGUI>().enableWordWrapping = false;

                                // A separator goes before every name except the first.
                                if (stringItems != "")
                                {
                                    stringItems += ";";
                                }
                                stringItems += item[0];
                            }
                            // As in the CustomDropdown branch, the joined names replace the
                            // variable's value for the base call.
                            _varDesc = new SharedVar(_varDesc.GetVarType(), stringItems, _varDesc.GetItems());
                            // update size
                            ApplyAttrib(XmlAttrib.textSizeKey.key);
                        }
                    }
                    else if (boundObject.GetComponent<DropdownMultiSelect>())
                    {
                        // The multi-select takes its names from the enum entries but does not take
                        // its on/off states from the variable's value here.
                        List<DropdownMultiSelect.Item> items = new List<DropdownMultiSelect.Item>();
                        List<string[]> array = _varDesc.GetItems();
                        foreach (string[] enumItem in array)
                        {
                            DropdownMultiSelect.Item item = new DropdownMultiSelect.Item();
                            item.itemName = enumItem[0];
                            items.Add(item);
                        }
                        boundObject.GetComponent<DropdownMultiSelect>().dropdownItems = items;
                        // UpdateValues and SetupDropdown then refresh the multi-select with the
                        // new items.
                        boundObject.GetComponent<DropdownMultiSelect>().UpdateValues();
                        boundObject.GetComponent<DropdownMultiSelect>().SetupDropdown();
                    }
                    break;
                // Unsupported types skip base.SmartUpdateAttrib.
                default:
                    return;
            }

        }
        else if (_key == XmlAttrib.textSizeKey.key)
        {
            // BOOL, INT and STRING values are parsed as a float text size; other types return
            // without calling the base method.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.BOOL:
                case SharedVarType.INT:
                case SharedVarType.STRING:
                    SetTextSizeOfChildren(boundObject, WidgetHelper.StringToFloat(_varDesc.GetValue()));
                    break;
                default:
                    return;
            }
        }
        // Reached by every key not returned early above, including keys this class does not handle
        // itself.
        base.SmartUpdateAttrib(_key, _varDesc);
    }

    // On list clicked
    public void OnCliked()
    {
        // The Unity object check also treats a destroyed bound object as absent, so nothing is
        // forwarded in that case.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            // Forwards the click to the AlrotecConnector component on the same object.
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    // Copy
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        // Maps attribute keys to their shared-variable settings, which are copied onto the new
        // widget attribute by attribute.
        Dictionary<string, string> dictionary = GetSharedVarToDictionary();
        if (dictionary == null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }

        WidgetList list = null;
        // With no parent given, the copy is created under the source's own parent.
        if (_parent == null)
        {
            // The constructor gets the prefab name held by the source's ReferenceComponent, so the
            // copy is built from the same prefab.
            list = new WidgetList(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            list = new WidgetList(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        // Adjusts the new object's components for the communicator's current live state before the
        // attributes are replayed.
        PanelManager.communicator.AlterWidgetComponents(list.boundObject, AlrotecCommunicator.isLive);

        foreach (XmlAttrib attrib in attributes)
        {
            // The copy does not take the source's name; a new unique name is generated from the
            // source object's name so the two widgets stay distinct.
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                list.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name), true);
            }
            else
            {
                // Every other attribute is replayed through UpdateAttrib, so the copy's UI is
                // rebuilt the same way as the source, and its shared-variable setting is copied
                // after it.
                list.UpdateAttrib(attrib.name.key, attrib.value, true);
                list.SetSharedVar(attrib.name.key, dictionary[attrib.name.key]);
            }
        }

        // With _keepName the copy is forced back to the source's name after the attributes are
        // replayed.
        if (_keepName)
        {
            list.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // Runs the base class copy steps on the new widget, passing false, before it is returned.
        base.Copy(list, false);
        return list;
    }
    public void UpdateListWidgetItems()
    {
    }
    /// <summary>
    /// Static and shared by every instance; the constructor and AddToLists add to it, and Destroy
    /// and Remove take from it.
    /// </summary>
    private static List<WidgetList> allLists = new List<WidgetList>();
}
