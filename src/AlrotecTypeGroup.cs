/*
 * Moves a group panel under its proper parent when other code sets reParent. In world space the
 * panel is attached to the named device's WorldCanvas. Otherwise it goes under the object named
 * after the current page, which is skipped when PanelManager.is3D is set, and all stored
 * attributes are reapplied. Start resets the local scale to 1.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Klak;
using Michsky.UI.ModernUIPack;

public class
AlrotecTypeGroup : MonoBehaviour
{
    AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_GROUP;
    public bool reParent = false;
    public bool isWorldSpace = false;
    public string deviceName = "";
    void Start()
    {
        //fixes bug where scale is not correct on instatiation
        gameObject.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        if (isWorldSpace)
        {
            if (reParent)
            {
                    
                if (PanelManager.worldCanvas.activeSelf)
                {

                    AttachPanelToDevice();
                }
            }
                
            // The request is cleared here even when the world canvas was inactive, so it is
            // dropped, not retried.
            reParent = false;
            return;
        }

        if (reParent && !PanelManager.is3D)
        {
            transform.SetParent(GameObject.Find(PanelManager.pageManager.currentPageName).transform);
            Widget.GetWidget(gameObject).ApplyAllAttribs();
        }

        reParent = false;
    }
    /// <summary>
    /// Uses the first device whose bound object is named deviceName: it parents the panel to that
    /// object's WorldCanvas child and moves the panel to the device's world position. An empty name
    /// or no match leaves the panel where it is.
    /// </summary>
    public void AttachPanelToDevice()
    {
        if (deviceName != "")
        {
            foreach (Widget item in WidgetDevice.allDevices)
            {
                if (item.boundObject.name == deviceName)
                {
                    transform.SetParent(item.boundObject.transform.Find("WorldCanvas"));
                    gameObject.GetComponent<RectTransform>().position = new Vector3(item.boundObject.transform.position.x, item.boundObject.transform.position.y, item.boundObject.transform.position.z);
                    break;
                }
            }
        }


    }
}
