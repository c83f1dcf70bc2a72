using UnityEngine;

/// <summary>
/// Marker component that tags its object as ALROTEC_NOTIFICATION; Start and Update are empty.
/// </summary>
public class AlrotecTypeNotification : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_NOTIFICATION;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
