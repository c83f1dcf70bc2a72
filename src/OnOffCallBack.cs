/*
 * Writes a switch's or toggle's on/off value into the owning widget's state attribute, then
 * refreshes the matching toggle row in the inspector. While inUse is true the handler returns at
 * once; Update clears it every frame, so setting it mutes callbacks only until the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using TMPro;

public class OnOffCallBack : MonoBehaviour
{
    public bool inUse = false;
    public void OnValueChanged()
    {
        if(inUse)
        {
            return;
        }
        Widget w = Widget.GetWidget(gameObject);
        if (w == null)
        {
            Debug.LogWarning("OnOffCallBack::OnValueChanged -> no widget for gameobject " + gameObject.name);
            return;
        }

        bool value = false;

         // If both components exist, the Toggle value read below wins; a UIManagerToggle object
         // must also carry a Toggle.
         if(gameObject.GetComponent<Michsky.UI.ModernUIPack.SwitchManager>())
        {
            value = gameObject.GetComponent<Michsky.UI.ModernUIPack.SwitchManager>().isOn;
        }
        if (gameObject.GetComponent<UIManagerToggle>())
        {
            value = gameObject.GetComponent<Toggle>().isOn;
        }

        if (Widget.selectedWidgets.Contains(w)) 
        {
            // For a SwitchManager, the stored state is the negation of isOn, so isOn true is
            // written as False; a plain toggle's value is stored as is.
            if(gameObject.GetComponent<Michsky.UI.ModernUIPack.SwitchManager>())
            {
                w.UpdateAttrib(XmlAttrib.stateKey.key, (!value).ToString());
            }
            else
            {
                w.UpdateAttrib(XmlAttrib.stateKey.key, value.ToString());
            }
            
        }
        else
        {
            if (gameObject.GetComponent<Michsky.UI.ModernUIPack.SwitchManager>())
            {
                w.UpdateAttrib(XmlAttrib.stateKey.key, (!value).ToString());
            }
            else
            {
                w.UpdateAttrib(XmlAttrib.stateKey.key, value.ToString());
            }
            
        }

        // Inspector rows are matched by a first-child label equal to the state key and a Toggle in
        // the second child. A row is refreshed only when this widget is selected.
        foreach (GameObject field in AlrotecInspector.fields)
        {
            if (field.transform.GetChild(0).GetComponent<TextMeshProUGUI>() != null && field.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text == XmlAttrib.stateKey.key && field.transform.GetChild(1).GetComponent<UnityEngine.UI.Toggle>() != null)
            {
                if(Widget.selectedWidgets.Contains(w))
                {
                    field.transform.GetChild(1).GetComponent<UnityEngine.UI.Toggle>().isOn = WidgetHelper.StringToBool(w.GetAttrib(XmlAttrib.stateKey.key));
                }
            }
        }
    }

    private void Update()
    {
        if(inUse == true)
        {
            inUse = false;
        }
    }
}
