using UnityEngine;

/// <summary>
/// Marker component that tags its object as ALROTEC_PROGRESS_BAR; Start and Update are empty.
/// </summary>
public class AlrotecTypeProgressBar : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_PROGRESS_BAR;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
