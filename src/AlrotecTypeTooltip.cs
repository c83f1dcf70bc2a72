using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; 

/// <summary>
/// Marker component that tags its object as ALROTEC_TOOLTIP; Start and Update are empty.
/// </summary>
public class AlrotecTypeTooltip : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_TOOLTIP;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
