/*
 * Defines an NDI receiver widget that displays an incoming NDI video stream. The constructor
 * points both the RawImage and the Klak NdiReceiver at the render texture held by the
 * AlrotecTypeNDIRx component, so the frames the receiver writes are what the widget shows. The
 * source can be set through the NDISourceKey attribute, which passes a name straight to the
 * receiver. It can also be set through a shared variable in SmartUpdateAttrib, where an integer
 * indexes the currently discovered sources and a string is used as a source name. A static list
 * tracks the receivers, and Copy rebuilds one attribute by attribute.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static AlrotecUnity;
using UnityEngine.EventSystems;
using Klak.Ndi;

/// <summary>
/// This subclass covers and manages NDI receiver type Widgets and is a subclass of the widget class.
/// </summary>
public class WidgetNDIRx : Widget
{
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_NDIRX;

    /// <summary>
    /// Registry of receivers: the constructor and AddToLists add to it, and Remove and Destroy take
    /// the receiver out.
    /// </summary>
    private static List<WidgetNDIRx> allNDIRx = new List<WidgetNDIRx>();

    public WidgetNDIRx(AlrotecXmlNode _parent, string _prefabName) : base(AlrotecXmlNode.NDIRxNodeName, _parent, _prefabName)
    {
        allNDIRx.Add(this);

        //apply default values
        AddAttrib(XmlAttrib.eType.atString,             XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this),  true, "");
        AddAttrib(XmlAttrib.eType.atBool,               XmlAttrib.enabledToggleKey, "true",                        true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown,      XmlAttrib.visibleKey, "All",                               true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown,      XmlAttrib.enabledKey, "All",                               true, "");
        AddAttrib(XmlAttrib.eType.atString,             XmlAttrib.prefabNameKey, _prefabName,                      false, "");
        AddAttrib(XmlAttrib.eType.atBool,               XmlAttrib.lockedKey, false.ToString(),                     true, "");
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.xPosKey, "0",                                    true, "");
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.yPosKey, "0",                                    true, "");
        // Default width and height are read from the bound object's RectTransform at creation, so
        // they match the size the prefab was built with.
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.widthKey, this.boundObject.GetComponent<RectTransform>().rect.width.ToString(),    true, "");
        AddAttrib(XmlAttrib.eType.atFloat,              XmlAttrib.heightKey, this.boundObject.GetComponent<RectTransform>().rect.height.ToString(),  true, "");
        AddAttrib(XmlAttrib.eType.atString,             XmlAttrib.toolTipKey, "",                                  true, "");

        string concatString = "";

        string[] names = NdiManager.GetSourceNames();

        for(int i=0;i< names.Length; i++)
        {
            concatString += ";" + names[i];
        }

        AddAttrib(XmlAttrib.eType.atEmptySearchableDropDown,                XmlAttrib.NDISourceKey, "", true, "");
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.keepParentSizeKey, false.ToString(), true, "");
        AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.anchorKey, "0;none;top-left;top-right;bottom-right;bottom-left", true, "");

        this.boundObject.GetComponent<RawImage>().texture = this.boundObject.GetComponent<AlrotecTypeNDIRx>().rt;
        this.boundObject.GetComponent<NdiReceiver>().targetTexture = this.boundObject.GetComponent<AlrotecTypeNDIRx>().rt;
    }

    public override void Destroy()
    {
        allNDIRx.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allNDIRx.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allNDIRx.Add(this);
        base.AddToLists();
    }

    /// <summary>
    /// Handles updating the old attribute and ui changes.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (_key == XmlAttrib.NDISourceKey.key)
        {
            // The stored source name goes straight to the receiver, and it is not checked against
            // the discovered sources here.
            this.boundObject.GetComponent<NdiReceiver>().sourceName = _value;
        }

        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Handles updating the new event handlers.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {
        if(_key == XmlAttrib.NDISourceKey.key)
        {
            // Shared-variable types other than INT and STRING leave the receiver's source
            // unchanged.
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.INT:

                    string[] names = NdiManager.GetSourceNames();

                    // An integer picks a source by its position in the list NdiManager returns at
                    // the time of the update. With three sources, 2 selects the third, while 3 or
                    // −1 is ignored and the current source stays.
                    if (WidgetHelper.StringToInt(_varDesc.GetValue()) >= 0 && WidgetHelper.StringToInt(_varDesc.GetValue()) <= names.Length-1)
                    {
                        this.boundObject.GetComponent<NdiReceiver>().sourceName = names[WidgetHelper.StringToInt(_varDesc.GetValue())];
                    }

                    break;
                case SharedVarType.STRING:

                    
                    this.boundObject.GetComponent<NdiReceiver>().sourceName = _varDesc.GetValue();

                    break;
            }
        }

        // The base handling runs after the source is applied, whichever branch was taken.
        base.SmartUpdateAttrib(_key, _varDesc);
    }
    
    /// <summary>
    /// Forwards a click to the bound object's AlrotecConnector, and does nothing if the object or
    /// the component is missing.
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

        WidgetNDIRx newNDIRx = null;

        // With no parent given, the copy is created under this receiver's own parent.
        if (_parent == null)
        {
            newNDIRx = new WidgetNDIRx(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else
        {
            newNDIRx = new WidgetNDIRx(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        foreach (XmlAttrib attrib in this.attributes)
        {
            // The copy gets a unique name generated from this object's name, and the original name
            // is restored afterwards only when _keepName is true.
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                newNDIRx.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(this.boundObject.name), true);
            }
            else
            {
                // Every other attribute is replayed through UpdateAttrib, so the NDI source is
                // applied to the new receiver, and its shared-variable binding is copied from the
                // mapping.
                newNDIRx.UpdateAttrib(attrib.name.key, attrib.value);
                newNDIRx.SetSharedVar(attrib.name.key, varMapping[attrib.name.key]);
            }
        }

        if (_keepName) { newNDIRx.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key)); }

        base.Copy(newNDIRx, false);

        return newNDIRx;
    }
}
