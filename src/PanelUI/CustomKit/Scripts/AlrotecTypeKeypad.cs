using UnityEngine;

public class MedialonTypeKeypad : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_KEYPAD;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
