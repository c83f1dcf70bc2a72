/*
 * Moves the picker panel with the mouse while the left button, pressed over an object named
 * ColourPickerHandle, is held down. The static isDragging lets ControlColourPicker keep the panel
 * open during the drag.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragColourPicker : MonoBehaviour
{
    public static bool isDragging;


    // Start is called before the first frame update
    void Start()
    {
        isDragging = false;

    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D[] hits = Physics2D.RaycastAll(Input.mousePosition, Vector2.zero);

            foreach (RaycastHit2D hit in hits)
            {
                if (hit && hit.collider.gameObject.name == "ColourPickerHandle")
                {

                    isDragging = true;
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }


        if (isDragging)
        {
            // Moves this object's parent and stores the point in lastPos so the picker reopens
            // there.
            gameObject.transform.parent.transform.position = Input.mousePosition;
            ControlColourPicker.lastPos = Input.mousePosition;
        }

    }
}
