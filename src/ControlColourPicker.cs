/*
 * Shows and hides a colour picker panel in response to left clicks. A click on this object's 2D
 * collider opens it, and a click outside the panel's bounds or on nothing closes it. The open
 * state lives in colourActive and is copied onto the picker root and a fixed set of named children
 * each time it changes. The panel's screen position is kept in the static lastPos, which
 * DragColourPicker updates while the handle is dragged, so reopening places the panel where it was
 * last left. LateUpdate runs after every Update, so it sees the isDragging value DragColourPicker
 * set in the same frame.
 */
using UnityEngine;

public class ControlColourPicker : MonoBehaviour
{
    /// <summary>
    /// Panel whose root and named children are toggled; it must carry a RectTransform, and the open
    /// branch also reads its FlexibleColorPicker.
    /// </summary>
    public GameObject colourPicker;
    /// <summary>
    /// Whether the picker is open; set and cleared by the click handling in LateUpdate and by
    /// SetColourPickerState.
    /// </summary>
    private bool colourActive;
    /// <summary>
    /// Static, so one stored position is shared by all instances and can be written by
    /// DragColourPicker.
    /// </summary>
    public static Vector3 lastPos;


    // Start is called before the first frame update
    void Start()
    {
        // A zero position means nothing has stored one yet, so the panel starts at the screen
        // centre; integer division gives (960, 540) for a 1920 by 1080 screen.
        if (lastPos == Vector3.zero)
        {
            lastPos = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        }
        colourActive = false;
        colourPicker.SetActive(false);


        // The named children are switched on while the root stays hidden, so they appear as soon
        // as the root is activated; the flag is then put back to false to record that the picker
        // is closed.
        foreach (Transform child in colourPicker.transform)
        {
            colourActive = true;

            if (child.name == "MainPicker")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "HPicker")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "APickerBackground")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "HexInput")
            {
                child.gameObject.SetActive(colourActive);
            }
            if(child.name == "ColourPickerBackGround")
            {
                child.gameObject.SetActive(colourActive);
            }
            if(child.name == "ColourPickerHandle")
            {
                child.gameObject.SetActive(colourActive);
            }
            if(child.name == "AttribName")
            {
                child.gameObject.SetActive(colourActive);
            }
        }
        colourActive = false;
    }

    //check if mouse clicked
    void LateUpdate()
    {

        if (Input.GetMouseButtonDown(0))
        {
            // The mouse position in pixels is the ray origin and the direction is zero, so only
            // colliders overlapping that point are returned.
            RaycastHit2D[] hits = Physics2D.RaycastAll(Input.mousePosition, Vector2.zero);

            foreach (RaycastHit2D hit in hits)
            {
                //which button was Hit
                if (hit && hit.collider.gameObject == gameObject && !colourActive)
                {
                    // A hit converts to true when it has a collider; a click on this object opens
                    // a closed picker at 130 by 160 and at the last stored position.
                    colourPicker.SetActive(true);
                    colourPicker.GetComponent<FlexibleColorPicker>().color = colourPicker.GetComponent<FlexibleColorPicker>().color;
                    colourPicker.GetComponent<RectTransform>().sizeDelta = new Vector2(130f, 160f);
                    colourPicker.transform.position = lastPos;
                    colourActive = true;



                    break;
                }
                //if its the handle bar we do nothing
                else if (hit.collider.gameObject.tag == "ColourPickerHandle")
                {
                    // Breaking here skips the bounds checks, so pressing the handle keeps an open
                    // picker open while it is dragged.
                    break;
                }



                //if its outside the panels
                if (Input.mousePosition.x < colourPicker.GetComponent<RectTransform>().position.x - colourPicker.GetComponent<RectTransform>().rect.width)
                {
                    // The stored position is treated as the panel's top-right corner: with
                    // position (500, 400) and a 130 by 160 rect, clicks left of x 370, right of
                    // 502, above y 402 or below 240 clear the flag.
                    colourActive = false;

                }
                if (Input.mousePosition.x > colourPicker.GetComponent<RectTransform>().position.x + 2)
                {
                    colourActive = false;
                }

                if (Input.mousePosition.y > colourPicker.GetComponent<RectTransform>().position.y + 2)
                {
                    colourActive = false;
                }

                if (Input.mousePosition.y < colourPicker.GetComponent<RectTransform>().position.y - colourPicker.GetComponent<RectTransform>().rect.height)
                {
                    colourActive = false;
                }

                //We are in the picker so we can leave it
                else if (colourActive == true)
                {
                    // Reached only when the click is not below the panel and the flag is still
                    // set, so the picker stays open and the remaining hits are not examined.
                    colourActive = true;
                    break;
                }
            }


            // The root follows the flag after the loop, so a click that cleared it hides the
            // picker in this same frame.
            colourPicker.SetActive(colourActive);
            // An empty hit array skips the loop entirely, so this is what closes an open picker
            // for a click on empty space, except while a drag is in progress.
            if (hits.Length == 0 && colourActive && !DragColourPicker.isDragging)
            {
                colourActive = false;
                colourPicker.SetActive(false);

            }


            // Copies the flag onto the same named children that Start and SetColourPickerState
            // handle, keeping them in step with the root.
            foreach (Transform child in colourPicker.transform)
            {

                if (child.name == "MainPicker")
                {
                    child.gameObject.SetActive(colourActive);
                }
                if (child.name == "HPicker")
                {
                    child.gameObject.SetActive(colourActive);
                }
                if (child.name == "APickerBackground")
                {
                    child.gameObject.SetActive(colourActive);
                }
                if (child.name == "HexInput")
                {
                    child.gameObject.SetActive(colourActive);
                }
                if (child.name == "ColourPickerBackGround")
                {
                    child.gameObject.SetActive(colourActive);
                }
                if (child.name == "ColourPickerHandle")
                {
                    child.gameObject.SetActive(colourActive);
                }
                if (child.name == "AttribName")
                {
                    child.gameObject.SetActive(colourActive);
                }
            }
        }
    }

    /// <summary>
    /// Checks only the vertical range: returns false when y is below the rect position or above
    /// position plus height, and true otherwise, whatever x is.
    /// </summary>
    bool ClickInSide(Vector2 _pos)
    {
        bool clickInSide = true;
        Vector2 screenPos = _pos;
        RectTransform colourRect = colourPicker.GetComponent<RectTransform>();

        if (screenPos.y < colourRect.position.y)
        {
            clickInSide = false;
        }
        else if (screenPos.y > (colourRect.position.y + colourRect.rect.height))
        {
            clickInSide = false;
        }


        return clickInSide;
    }

    /// <summary>
    /// Forces the picker open or closed from outside, updating the flag, the root and the named
    /// children together so the next click in LateUpdate starts from that state.
    /// </summary>
    public void SetColourPickerState(bool _state)
    {
        colourActive = _state;
        colourPicker.SetActive(_state);
        foreach (Transform child in colourPicker.transform)
        {

            if (child.name == "MainPicker")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "HPicker")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "APickerBackground")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "HexInput")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "ColourPickerBackGround")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "ColourPickerHandle")
            {
                child.gameObject.SetActive(colourActive);
            }
            if (child.name == "AttribName")
            {
                child.gameObject.SetActive(colourActive);
            }
        }
    }
}
