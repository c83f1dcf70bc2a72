using UnityEngine;
using UnityEngine.UI;

// The latching button: with twoState on, each click flips it between up (OffImage shown) and down (OnImage shown).
// The flip happens at the end of the frame of the click, so every click handler of that frame (AlrotecConnector
// runs Action when the button was up and ActionTwo when it was down) sees the state the button was clicked in.
public class TwoStateButtonManager : MonoBehaviour
{
    public bool twoState = false;
    public bool down = false;

    private bool clicked = false;

    void Start()
    {
        if (GetComponent<Button>())
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }
    }

    void LateUpdate()
    {
        if (clicked && twoState)
        {
            down = !down;
            ShowState();
        }
        else if (!twoState && down)
        {
            down = false; // latching switched off: back up
            ShowState();
        }
        clicked = false;
    }

    private void OnClick()
    {
        if (enabled)
        {
            clicked = true;
        }
    }

    private void ShowState()
    {
        if (transform.Find("OnImage"))
        {
            transform.Find("OnImage").gameObject.SetActive(down);
        }
        if (transform.Find("OffImage"))
        {
            transform.Find("OffImage").gameObject.SetActive(!down);
        }
    }
}
