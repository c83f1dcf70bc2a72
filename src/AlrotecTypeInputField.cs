/*
 * Pushes an input widget's current text into its widget's text attribute when the value changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Klak.Ndi;

public class AlrotecTypeInputField : MonoBehaviour
{
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_INPUT_FIELD;

    /// <summary>
    /// Reads from the first of Text, TextMeshProUGUI or TMP_InputField found on this object, in
    /// that order; if none is present an empty string is written.
    /// </summary>
    public void OnChange()
    {
        string text = "";
        if (gameObject.GetComponent<Text>())
        {
            text = gameObject.GetComponent<Text>().text;
        }
        else if (gameObject.GetComponent<TextMeshProUGUI>())
        {
            text = gameObject.GetComponent<TextMeshProUGUI>().text;
        }
        else if (gameObject.GetComponent<TMP_InputField>())
        {
            text = gameObject.GetComponent<TMP_InputField>().text;
        }
        Widget.GetWidget(gameObject).UpdateAttrib(XmlAttrib.textKey.key, text, true);
    }

}
