/*
 * Serialises a widget's properties to XML and converts colours to and from text. Each widget keeps
 * two string dictionaries, sharedProp and uniqueProperties, which AddXmlDataToFile and GetXMLNode
 * turn into attributes of a Widget element. sharedProp must be filled, for example through
 * CopySharedAttribs, before either serialiser runs, because both iterate it directly.
 * addColourToInspector reads the colours of this object and its children into uniqueProperties in
 * the ColourToString format.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A typed name-value pair; the value is held as a string whatever the type.
/// </summary>
public class WidgetParam
{
    public enum eParamType { ptInt, ptFloat, ptString, ptBool, ptColour, ptDropdown,ptDropdownMultiSelect };
    public eParamType type;
    public string name;
    public string value;
    public WidgetParam(eParamType _type, string _name, string _value)
    {
        type = _type;
        name = _name;
        value = _value;
    }
}

public class XMLData : MonoBehaviour
{
    public static string[] sharedPropertyKeys = { "Name", "Type", "XPos", "YPos", "Width", "Height", "XScale", "YScale", "PrefabName", "MedialonObject", "BOOL_isStatic" };
    /// <summary>
    /// Static, so this default list is shared by every XMLData instance, and changing it affects
    /// all widgets.
    /// </summary>
    public static List<WidgetParam> sharedWidgetParams = new List<WidgetParam>() {
                    new WidgetParam((WidgetParam.eParamType.ptString), "Name", ""),
                    new WidgetParam(WidgetParam.eParamType.ptInt, "XPos","0"),
                    new WidgetParam(WidgetParam.eParamType.ptInt, "YPos","0"),
                    new WidgetParam(WidgetParam.eParamType.ptInt, "Width",""),
                    new WidgetParam(WidgetParam.eParamType.ptInt, "Height","")
    };
    private GameObject editCanvas;

    public Dictionary<string, string> sharedProp;
    public List<WidgetParam> widgetParams;
    public Dictionary<string, string> uniqueProperties = new Dictionary<string, string>();
    public bool isStatic;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    void SetUpSharedProperties()
    {

    }
    public string GetWidgetType(GameObject _obj)
    {
        return "";
    }
    void SetUpUniqueProperties(string _type)
    {

    }
    public void AddXmlDataToFile( ref XmlDocument _Doc, ref XmlNode _parentNode)
    {

        XmlNode NewWidget = _Doc.CreateElement("Widget");

        // Shared attributes go first, and a unique property with the same name replaces its
        // attribute, because XmlAttributeCollection.Append removes an existing attribute of that
        // name.
        foreach (var entry in sharedProp)
        {
            XmlAttribute attr = _Doc.CreateAttribute(entry.Key);
            attr.Value = entry.Value;
            NewWidget.Attributes.Append(attr);
        }

        foreach (var entry in uniqueProperties)
        {
            XmlAttribute attr = _Doc.CreateAttribute(entry.Key);
            attr.Value = entry.Value;
            NewWidget.Attributes.Append(attr);
        }

        _parentNode.AppendChild(NewWidget);

    }
    /// <summary>
    /// Builds the same element as AddXmlDataToFile but inside a new XmlDocument, where it becomes
    /// the document element. A caller must import the returned node before adding it to another
    /// document.
    /// </summary>
    public XmlNode GetXMLNode()
    {
        XmlDocument newDoc = new XmlDocument();
        XmlNode NewWidget = newDoc.CreateElement("Widget");

        foreach (var entry in sharedProp)
        {
            XmlAttribute attr = newDoc.CreateAttribute(entry.Key);
            attr.Value = entry.Value;
            NewWidget.Attributes.Append(attr);
        }

        foreach (var entry in uniqueProperties)
        {
            XmlAttribute attr = newDoc.CreateAttribute(entry.Key);
            attr.Value = entry.Value;
            NewWidget.Attributes.Append(attr);
        }

        newDoc.AppendChild(NewWidget);

        return NewWidget;

    }
    public void ExtractUniqueData(XmlNode _widgetNode)
    {

    }
    /// <summary>
    /// Replaces rather than merges: the dictionary is created on first use and cleared on later
    /// calls, then filled with each key and value.
    /// </summary>
    public void CopySharedAttribs(Dictionary<string, string> _dictonaryToCopy)
    {
        if (sharedProp == null)
            sharedProp = new Dictionary<string, string>();
        else
            sharedProp.Clear();
        foreach (var item in _dictonaryToCopy)
        {
            sharedProp.Add(item.Key, item.Value);

        }

    }

    /// <summary>
    /// Expects four comma-separated bytes in r,g,b,a order, so "255,128,0,255" gives
    /// Color32(255,128,0,255). Fewer than four parts throw IndexOutOfRangeException, and a value
    /// above 255 throws OverflowException.
    /// </summary>
    public Color32 StringToColour(string _colour)
    {
        string[] colourStrings = _colour.Split(','); 
        return new Color32(byte.Parse(colourStrings[0]), byte.Parse(colourStrings[1]), byte.Parse(colourStrings[2]), byte.Parse(colourStrings[3]));
    }
    /// <summary>
    /// Inverse of StringToColour: Color32(255,128,0,255) becomes "255,128,0,255".
    /// </summary>
    public string ColourToString(Color32 colour32)
    {
        return colour32.r.ToString() + "," + colour32.g.ToString() + "," + colour32.b.ToString() + "," + colour32.a.ToString();
    }
    /// <summary>
    /// When this object has an Image or a Button, a second call throws, since Add rejects the
    /// existing ColourImage key; ColourText is simply overwritten.
    /// </summary>
    public void addColourToInspector()
    {
        //auto add colour
        if (gameObject.GetComponent<Image>())
        {
            uniqueProperties.Add("ColourImage", ColourToString(gameObject.GetComponent<Image>().color));
        }
        else if (gameObject.GetComponent<Button>())
        {
            uniqueProperties.Add("ColourImage", ColourToString(gameObject.GetComponent<Button>().colors.normalColor));
        }

        // Each child with an Image or a TextMeshProUGUI overwrites ColourText, so the last such
        // child in order wins.
        foreach (Transform child in transform)
        {
            if (child.GetComponent<UnityEngine.UI.Image>())
            {
                uniqueProperties["ColourText"] = ColourToString(child.GetComponent<UnityEngine.UI.Image>().color);
            }
            else if (child.GetComponent<TextMeshProUGUI>())
            {
                uniqueProperties["ColourText"] = ColourToString(child.GetComponent<TextMeshProUGUI>().color);
            }
        }
    }


}
