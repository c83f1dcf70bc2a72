using UnityEngine;

public class MedialonTypeSwitch : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_ONOFF;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
