using UnityEngine;

/// <summary>
/// Marker component that tags its object as ALROTEC_SLIDER; sliderDirection is set in the
/// inspector.
/// </summary>
public class AlrotecTypeSlider : MonoBehaviour
{
    public bool sliderDirection = true;
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_SLIDER;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
