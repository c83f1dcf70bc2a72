using UnityEngine;

public class Wizard : MonoBehaviour
{
    Michsky.UI.ModernUIPack.ModalWindowManager modalWindow;

    // Start is called before the first frame update
    void Start()
    {
        // The modal window must be on this same GameObject, or opening fails.
        modalWindow = gameObject.GetComponent<Michsky.UI.ModernUIPack.ModalWindowManager>();
        modalWindow.OpenWindow();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
