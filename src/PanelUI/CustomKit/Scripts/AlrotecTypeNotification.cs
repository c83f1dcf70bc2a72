using UnityEngine;

public class MedialonTypeNotification : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_NOTIFICATION;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
