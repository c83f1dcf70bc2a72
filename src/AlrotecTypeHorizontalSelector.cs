using UnityEngine;

/// <summary>
/// Tags a GameObject as a horizontal selector widget; it has no runtime behaviour.
/// </summary>
public class AlrotecTypeHorizontalSelector : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_HORIZONTALSELECTOR;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
