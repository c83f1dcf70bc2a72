using UnityEngine;

public class MedialonTypeCanvas : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_CANVAS;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
