using System;
using UnityEngine;
using TMPro;

public class updateLabel : MonoBehaviour
{
    public PanelManager panelManager;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        UpdateMousePosLabel();
    }

    public void UpdateMousePosLabel()
    {
        // Converts the screen mouse position to page units relative to the pages object, with y
        // flipped to count downward, e.g. mouse x 300, page x 100, scale 2 gives x: 100.
        if(PanelManager.allPagesObj != null)
        {
            //set text in text box to be mouse coords
            GetComponent<TextMeshProUGUI>().text = "x: " + Math.Floor((Input.mousePosition.x - PanelManager.allPagesObj.GetComponent<RectTransform>().position.x)/ PanelManager.allPagesObj.GetComponent<RectTransform>().localScale.x) + "    y: " + Math.Floor((-Input.mousePosition.y + PanelManager.allPagesObj.GetComponent<RectTransform>().position.y)/ PanelManager.allPagesObj.GetComponent<RectTransform>().localScale.y);
        }
    }

 
}
