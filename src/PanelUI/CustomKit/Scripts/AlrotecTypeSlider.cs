using UnityEngine;

public class MedialonTypeSlider : MonoBehaviour
{
    public bool sliderDirection = true;
    MedialonConnector.MedialonType type = MedialonConnector.MedialonType.MEDIALON_SLIDER;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
