/*
 * Relays edits made in inspector controls back to the selected widgets. Each handler records the
 * changed key in AlrotecInspector's static keyBinding and sets a dirty flag there.
 * OnUpdateSharedVar also records an undo item and binds the keyBinding attribute of every selected
 * widget to the shared variable name typed in the field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Michsky.UI.ModernUIPack;
using Klak.Ndi;


public class InspectorCallBack : MonoBehaviour
{
    static bool addedToStak = false;
    static int wait = 0;
    AlrotecInspector inspector;
    PanelManager panelManager;
    public string keyBinding { get; set; }

    void Start()
    {
        if (GameObject.Find("Panel-Screen"))
        {
            inspector = GameObject.Find("Panel-Screen").gameObject.GetComponent<AlrotecInspector>();
        }
    }
    /// <summary>
    /// Falls back to PanelManager.inspector when no Panel-Screen object existed at Start.
    /// </summary>
    public void OnValueChange()
    {
        if (!inspector)
        {
            inspector = PanelManager.inspector;
        }
        AlrotecInspector.isDirty = true;
        AlrotecInspector.keyBinding = keyBinding;

    }
    public void OnUpdateSharedVar()
    {
        string value = gameObject.transform.Find("FilteredInputField").GetComponent<TMP_InputField>().text;


        // The undo item snapshots each selected widget's previous value before any widget is
        // changed below. Because wait is set to 1 and then decremented straight away, the flag
        // resets within the same call, so every call pushes a new item.
        if (!addedToStak)
        {
            Dictionary<Widget, string> previousVal = new Dictionary<Widget, string>();
            Dictionary<Widget, string> currentVal = new Dictionary<Widget, string>();

            foreach (Widget item in Widget.selectedWidgets)
            {
                // Dictionary.Add throws if the same widget appears twice in selectedWidgets.
                previousVal.Add(item, item.GetSharedVar(keyBinding));
                currentVal.Add(item, value);
            }
            StackContainer.StackItem newItem = new StackContainer.StackItem(StackContainer.ItemType.itSHARED_VAR_UPDATED, keyBinding, previousVal, currentVal);


            
            PanelManager.alrotecStack.AddItem(newItem);
            addedToStak = true;
            wait = 1; // one call binds every selected widget
        }
        wait--;
        if (wait == 0)
            addedToStak = false;

        foreach (Widget item in Widget.selectedWidgets)
        {

            item.UpdateAttribSharedVar(keyBinding, value);

            
            // Only a name found in allSharedVars copies that variable's type and value to the
            // widget; an unknown name is still bound.
            if (AlrotecUnity.allSharedVars.ContainsKey(value))
            {
                item.UpdateSharedVarType(keyBinding, AlrotecUnity.allSharedVars[value].GetVarType());
                
                item.SmartUpdateAttrib(keyBinding, AlrotecUnity.allSharedVars[value]);
            }
            // Clearing the binding on the current-selection key restores the dropdown items from
            // the inspector and requests a full inspector rebuild.
            if (value == "" && keyBinding == XmlAttrib.currentSelectionKey.key)
            {
                item.UpdateAttribInspect(XmlAttrib.dropdownItemsKey.key, true);
                
                item.ApplyAttrib(XmlAttrib.dropdownItemsKey.key);

                AlrotecInspector.rebuildInspector = true;
            }

        }
        AlrotecInspector.keyBinding = keyBinding;
        AlrotecInspector.isDirtyToInspector = true;
    }
    public void OnPageDropDownChanged()
    {
        AlrotecInspector.isDirty = true;
        AlrotecInspector.keyBinding = XmlAttrib.actionKey.key;
    }
}
