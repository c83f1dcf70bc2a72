/*
 * Each On-method passes one attribute key to ApplyToSelected. It reads the field's text and drops
 * the fraction, and raises a width or height below 1 to 1. If the value changed, it updates the
 * first selected widget and pushes one undo item holding the old and new value.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// On the Juggler's X, Y, width and height displays (input fields): a typed value moves or sizes the selected window,
// as one undo step.
public class DisplayCallBacks : MonoBehaviour
{
    public void OnChangeX()
    {
        ApplyToSelected(XmlAttrib.xPosKey.key);
    }

    public void OnChangeY()
    {
        ApplyToSelected(XmlAttrib.yPosKey.key);
    }

    public void OnChangeW()
    {
        ApplyToSelected(XmlAttrib.widthKey.key);
    }

    public void OnChangeH()
    {
        ApplyToSelected(XmlAttrib.heightKey.key);
    }

    private void ApplyToSelected(string _key)
    {
        Widget window = JugglerPlugin.selected.Count > 0 ? JugglerPlugin.selected[0] : null;
        if (window == null || !GetComponent<TMP_InputField>())
        {
            return;
        }

        // The (int) cast truncates toward zero, so 12.7 gives 12 and -0.5 gives 0.
        string value = ((int)WidgetHelper.StringToFloat(GetComponent<TMP_InputField>().text)).ToString();
        if ((_key == XmlAttrib.widthKey.key || _key == XmlAttrib.heightKey.key) && WidgetHelper.StringToInt(value) < 1)
        {
            value = "1";
        }
        // An unchanged value returns here, so no empty undo step is pushed.
        if (window.GetAttrib(_key) == value)
        {
            return;
        }

        Dictionary<Widget, string> before = new Dictionary<Widget, string> { { window, window.GetAttrib(_key) } };
        window.UpdateAttrib(_key, value, true);
        PanelManager.alrotecStack.AddItem(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, _key, before, new Dictionary<Widget, string> { { window, value } }));
    }
}
