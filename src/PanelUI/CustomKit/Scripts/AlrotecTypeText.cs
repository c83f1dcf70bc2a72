using UnityEngine;

public class MedialonTypeText : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_TEXT;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
