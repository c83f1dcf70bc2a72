using UnityEngine;

public class MedialonTypeHorizontalSelector : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_HORIZONTALSELECTOR;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
