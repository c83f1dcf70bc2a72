/*
 * Reports colour picker changes to the inspector by polling the picker each frame and comparing
 * its colour with the previous frame's.
 */
using UnityEngine;

public class ColourPickerCallBack : MonoBehaviour
{
    AlrotecInspector inspector;
    FlexibleColorPicker colorPicker;
    /// <summary>
    /// Starts at (0,0,0,0), so any other initial picker colour counts as a change on the first
    /// frame if the picker is open.
    /// </summary>
    Color32 previousColour;
    Color32 currentColour;
    public string keyBinding = "";
    // Start is called before the first frame update
    void Start()
    {
        colorPicker = gameObject.GetComponent<FlexibleColorPicker>();
        inspector = GameObject.Find("Panel-Right-Inspector").GetComponent<AlrotecInspector>();
    }

    // Update is called once per frame
    void Update()
    {
        currentColour = colorPicker.color;
        if (currentColour.r != previousColour.r ||
        currentColour.g != previousColour.g ||
        currentColour.b != previousColour.b ||
        currentColour.a != previousColour.a  )
        {  
            // A change counts only while the picker's first child is active. previousColour is
            // updated regardless, so changes made while it is hidden are never reported later.
            if (colorPicker.gameObject.transform.GetChild(0).gameObject.activeSelf)
            {
                AlrotecInspector.isDirty = true;
                AlrotecInspector.keyBinding = keyBinding;

            }
           
        }
        previousColour = currentColour;
    }
}
