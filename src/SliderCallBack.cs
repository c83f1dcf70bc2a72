/*
 * Stores a linear or radial slider's value in the owning widget's current-value attribute, then
 * marks that key for an inspector refresh.
 */
using UnityEngine;
using Michsky.UI.ModernUIPack;

public class SliderCallBack : MonoBehaviour
{
    public void SliderValueChanged()
    {

        Widget w = Widget.GetWidget(gameObject);
        // The linear slider is checked first; with neither component, only the inspector flags are
        // set.
        if (gameObject.GetComponent<Michsky.UI.ModernUIPack.SliderManager>())
        {
            float value = gameObject.GetComponent<Michsky.UI.ModernUIPack.SliderManager>().mainSlider.value;
            w.UpdateAttrib(XmlAttrib.currentValueKey.key, value.ToString());
        }
        else if (gameObject.GetComponent<Michsky.UI.ModernUIPack.RadialSlider>())
        {
            float value = gameObject.GetComponent<Michsky.UI.ModernUIPack.RadialSlider>().currentValue;
            w.UpdateAttrib(XmlAttrib.currentValueKey.key, value.ToString());
        }
        AlrotecInspector.keyBinding = XmlAttrib.currentValueKey.key;
        AlrotecInspector.isDirtyToInspector = true;
    }
}
