using UnityEngine;

public class MedialonTypeMovableWindow : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_MOVEABLE_WINDOW;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
