using UnityEngine;

public class MedialonTypeModalWindow : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_MODAL_WINDOW;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
