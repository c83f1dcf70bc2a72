using UnityEngine;

public class MedialonTypeList : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_LIST;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
