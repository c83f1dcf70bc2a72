using UnityEngine;

/// <summary>
/// Tags a GameObject as an LED widget; it has no runtime behaviour.
/// </summary>
public class AlrotecTypeLED : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_LED;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
