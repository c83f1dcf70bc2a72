using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; 
using Singleton;

public class MedialonTypeTooltip : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_TOOLTIP;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
