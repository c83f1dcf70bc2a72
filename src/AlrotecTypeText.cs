using UnityEngine;

/// <summary>
/// Marker component that tags its object as ALROTEC_TEXT; Start and Update are empty.
/// </summary>
public class AlrotecTypeText : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_TEXT;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
