using UnityEngine;

/// <summary>
/// Tags a GameObject as a canvas widget; it has no runtime behaviour.
/// </summary>
public class AlrotecTypeCanvas : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_CANVAS;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
