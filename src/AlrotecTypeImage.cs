/*
 * Sizes an image widget either to fill its canvas or to fit its own rect, keeping its 2D collider
 * in step.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using Klak.Ndi;

public class AlrotecTypeImage : MonoBehaviour
{
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_IMAGE;

    public string path;
    public bool fullScreen;

    public int resolutionX = 100;
    public int resolutionY = 100;

    public GameObject editCanvas;

    void Start()
    {
        // Start overwrites any editor values, setting fullScreen to false and the resolution to
        // 100x100.
        fullScreen = false;

        // Prefers the object named EditCanvas and falls back to NotificationCanvas; the chosen
        // canvas's CanvasScaler supplies the full-screen size.
        editCanvas = GameObject.Find("EditCanvas");
        if (!editCanvas) editCanvas = GameObject.Find("NotificationCanvas");
        resolutionX = 100;
        resolutionY = 100;

    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public void setToBackGround(GameObject widget)
    {
        // In full screen, a 1920x1080 reference resolution makes the widget 1920x1080, centred at
        // its parent's origin, with its collider disabled. Otherwise the collider is enabled and
        // resized to the rect's width and height.
        if (fullScreen)
        {

            widget.GetComponent<RectTransform>().sizeDelta = new Vector2(editCanvas.GetComponent<CanvasScaler>().referenceResolution.x, editCanvas.GetComponent<CanvasScaler>().referenceResolution.y);
            widget.GetComponent<BoxCollider2D>().enabled = false;
            widget.transform.localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            widget.GetComponent<BoxCollider2D>().enabled = true;
            widget.GetComponent<BoxCollider2D>().size = new Vector2(widget.GetComponent<RectTransform>().rect.width, widget.GetComponent<RectTransform>().rect.height);
        }
    }
}
