using UnityEngine;

/// <summary>
/// Tags a GameObject as a keypad widget; it has no runtime behaviour.
/// </summary>
public class AlrotecTypeKeypad : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_KEYPAD;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
