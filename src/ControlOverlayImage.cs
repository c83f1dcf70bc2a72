using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.UI;

/*
 * This script keeps an overlay image in front of its parent (sandbox widget). The idea is that the overlay will completley cover
 * the parent, so the user will be able to drag the widget around and place it without accidentally pressing it and activating the widget. 
 * 
 * On start it opens the notification of its parent if there is one. Every frame it moves the overlay back to the parent's origin and resizes it 
 * to the parent's size, except for notification widgets. 
 * */
public class ControlOverlayImage : MonoBehaviour
{
    //name of the overlay child object
    private string objName = "AlrotecOverlayImage";

    void Start()
    {

        if (GetComponent<NotificationManager>())
        {
            GetComponent<NotificationManager>().UpdateUI();
            GetComponent<NotificationManager>().OpenNotification();
        }
    }

    void Update()
    {
        // Looked up by name each frame, so an overlay added later is picked up and a missing one
        // is skipped.
        GameObject overlay = gameObject.transform.Find(objName)?.gameObject;
        if (overlay)
        {
            if (!gameObject.GetComponent<AlrotecTypeNotification>())
            {
                overlay.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
                // This covers the parent exactly only when the overlay's anchors meet at one point
                // and its pivot matches the parent's.
                overlay.GetComponent<RectTransform>().sizeDelta = new Vector2(gameObject.GetComponent<RectTransform>().rect.width, gameObject.GetComponent<RectTransform>().rect.height);
            }
        }

    }
}
