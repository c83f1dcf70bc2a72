using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The preferences window: the controls that Menu reads the settings from. Each control's name starts with its
// settings key and "_" (e.g. "Width_InputField"), so NodeSettings finds and binds it.
public class PreferencesModalWindow : MonoBehaviour
{
    public GameObject if_PageWidth;
    public GameObject if_PageHeight;
    public TMP_InputField if_GridSpacing;
    public GameObject if_IpAddress;
    public TMP_InputField if_Port;
    /// <summary>
    /// NodeSettings reads a control with a "Scroll Area" child as a ';'-separated list.
    /// </summary>
    public GameObject l_sharedGroups;
    public GameObject l_userLevelNames;
    public GameObject c_GridColour;
    public Toggle jugglerToggle;
}
