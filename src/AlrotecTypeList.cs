using UnityEngine;

/// <summary>
/// Tags a GameObject as a list widget; it has no runtime behaviour.
/// </summary>
public class AlrotecTypeList : MonoBehaviour
{
    // Start is called before the first frame update

    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_LIST;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
