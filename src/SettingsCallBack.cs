using TMPro;
using UnityEngine;
using UnityEngine.UI;

// On a preferences control (or list): applies its setting, the key being the object name before the first "_".
public class SettingsCallBack : MonoBehaviour
{
    void Start()
    {
        if (GetComponent<TMP_InputField>())
        {
            // This fires when editing ends, not on every keystroke.
            GetComponent<TMP_InputField>().onEndEdit.AddListener(delegate { UpdateSetings(); });
        }
        else if (GetComponent<Toggle>())
        {
            GetComponent<Toggle>().onValueChanged.AddListener(delegate { UpdateSetings(); });
        }
    }

    public void UpdateSetings()
    {
        // A name without "_" passes the whole name as the key.
        PanelManager.menu.UpdateSettingsData(false, gameObject.name.Split('_')[0]);
    }
}
