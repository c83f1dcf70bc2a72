using UnityEngine;

public class MedialonTypeProgressBar : MonoBehaviour
{
    // Start is called before the first frame update

    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_PROGRESS_BAR;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
