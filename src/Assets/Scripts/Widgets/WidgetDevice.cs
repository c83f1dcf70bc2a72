/*
 * Wraps a device prefab as an editor widget backed by an XML node, registering each instance in a
 * static list. The constructor seeds default attributes, taking scale from the bound object and a
 * surround colour only when a "Spot Light" child exists, then reparents the object under the panel
 * manager's devices and adds a WorldCanvas child. UpdateAttrib pushes visual changes onto the
 * scene object before handing every key to the base class. Destroy, Remove and AddToLists keep the
 * static list in step with the base bookkeeping, and Copy rebuilds a device from the same prefab
 * by replaying attributes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class WidgetDevice : Widget
{
    /// <summary>
    /// Every constructed device is added here; Destroy and Remove take it out and AddToLists puts
    /// it back.
    /// </summary>
    public static List<WidgetDevice> allDevices = new List<WidgetDevice>();
    public bool isGridGroup = false;
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_DEVICE;

    public WidgetDevice(AlrotecXmlNode _parent, string _prefabName) :
        base(AlrotecXmlNode.DeviceNodeName, _parent, _prefabName)
    {
        //add to list for fast lookup later when changing names
        allDevices.Add(this);

        //add all properties
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledKey, true.ToString(), true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _prefabName, false);

        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString(), true);
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.moveableKey, false.ToString(), true);

        //transform attribute fist
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", true);

        // Scale attributes start from the object's current localScale, so the stored values match
        // what is shown.
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xScaleKey, boundObject.transform.localScale.x.ToString(), true);
        AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yScaleKey, boundObject.transform.localScale.y.ToString(), true);

        // Only prefabs with a "Spot Light" child get a surround colour attribute; UpdateAttrib
        // repeats this check before touching the light.
        if (boundObject.transform.Find("Spot Light"))
        {
            AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.surroundColourKey, WidgetHelper.ColourToString(boundObject.transform.Find("Spot Light").GetComponent<Light>().color), true);
        }

        boundObject.transform.SetParent(panelManager.devices.transform);

        // The child is named WorldCanvas and carries Canvas, CanvasScaler and GraphicRaycaster
        // components.
        GameObject worldCanvas = new GameObject();
        worldCanvas.name = "WorldCanvas";
        worldCanvas.AddComponent<Canvas>();
        worldCanvas.AddComponent<CanvasScaler>();
        worldCanvas.AddComponent<GraphicRaycaster>();
        worldCanvas.transform.SetParent(boundObject.transform);
    }

    public override void Destroy()
    {
        //remove from device list
        allDevices.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        //remove from device list
        allDevices.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allDevices.Add(this);
        base.AddToLists();
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // A name change is mirrored into the TextMeshPro on the "NameTitle" child.
        if(_key == XmlAttrib.nameKey.key)
        {
            boundObject.transform.Find("NameTitle").GetComponent<TextMeshPro>().text = _value;
        }

        if(_key == XmlAttrib.xScaleKey.key)
        {
            // Only the x component is replaced; for a scale of (1,2,1) and value "3" the result is
            // (3,2,1).
            boundObject.transform.localScale = new Vector3(WidgetHelper.StringToFloat(_value), boundObject.transform.localScale.y, boundObject.transform.localScale.z);
        }

        if(_key == XmlAttrib.yScaleKey.key)
        {
            boundObject.transform.localScale = new Vector3(boundObject.transform.localScale.x, WidgetHelper.StringToFloat(_value), boundObject.transform.localScale.z);
        }
        else if (_key == XmlAttrib.surroundColourKey.key)
        {
            if(boundObject.transform.Find("Spot Light"))
                boundObject.transform.Find("Spot Light").GetComponent<Light>().color = WidgetHelper.StringToColour(_value);
        }

        //non visible attributes
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Shared-variable updates have no effect on devices.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
    }

    public void OnCliked()
    {
        // Clicks are forwarded only when the bound object still exists and has an
        // AlrotecConnector.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick();
        }
    }

    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        //xml attrib will be used for each devcice
        Dictionary<string, string> sharedVarDictionary = GetSharedVarToDictionary();

        if (sharedVarDictionary == null)
        {
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");
        }
        WidgetDevice newDevice = null;
        // A null parent puts the copy beside this device under the same parent; otherwise it goes
        // under the given parent.
        if (_parent == null)//standard device
        {
            newDevice = new WidgetDevice(parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }
        else//single row
        {
            newDevice = new WidgetDevice(_parent, boundObject.GetComponent<ReferenceComponent>().prefabName);
        }

        foreach (XmlAttrib a in attributes)
        {          
            //to avoid name clash
            if (a.name.key == XmlAttrib.nameKey.key)
            {
                // The copy gets a fresh name built from the bound object's name instead of the
                // original, so two devices never share it.
                newDevice.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
            }
            else
            {
                newDevice.UpdateAttrib(a.name.key, a.value);
                // Shared variables are copied per key only when the dictionary was obtained.
                if (sharedVarDictionary != null)
                    newDevice.SetSharedVar(a.name.key, sharedVarDictionary[a.name.key]);
            }
        }

        // This runs after the loop, so it overrides the unique name given above.
        if(_keepName)
            newDevice.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));

        // Base copying runs last, after all device attributes are set.
        base.Copy(newDevice);
        return newDevice;
    }
}
