using UnityEngine;

/// <summary>
/// Marker component that tags its object as ALROTEC_ONOFF, the same type AlrotecTypeSwitch uses.
/// </summary>
public class AlrotecTypeToggle : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_ONOFF;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
