using UnityEngine;

/// <summary>
/// Marker component that tags its object as ALROTEC_MODAL_WINDOW; Start and Update are empty.
/// </summary>
public class AlrotecTypeModalWindow : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_MODAL_WINDOW;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
