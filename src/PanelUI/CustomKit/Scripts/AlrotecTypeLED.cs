using UnityEngine;

public class MedialonTypeLED : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_LED;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
