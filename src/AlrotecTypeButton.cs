/*
 * Swaps a button's label colour while its highlight is showing. Each frame Update checks the
 * CanvasGroup on the "Highlighted" child. While that group is visible and the left mouse button is
 * up, the OffImage text takes the OnImage text colour and changeTextColour is set. Once the
 * highlight fades or the button is pressed, the widget reapplies its stored off-text colour
 * attribute once, and the flag clears.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using UnityEngine.Networking;
using JetBrains.Annotations;
using Klak;

public class AlrotecTypeButton : MonoBehaviour
{
    public bool upSpriteChange;
    public bool downSpriteChange;
    public GameObject panelManager;
    public static int amountOfIcons = 0;
    public Texture2D[] currenttextures;
    public int amount = 0;
    string projectName = "";
    private string[] files;

    public List<string> currentIconsDir;
    List<UnityEngine.GameObject> IconObjs;

    bool changeTextColour;
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
        if(transform.Find("Highlighted") && transform.Find("Highlighted").GetComponent<CanvasGroup>())
        {
            // Holding the left mouse button counts as leaving the highlight, so a press restores
            // the off colour even while the pointer is over the button.
            if (transform.Find("Highlighted").GetComponent<CanvasGroup>().alpha > 0.00f && !Input.GetMouseButton(0))
            {
                if (gameObject.transform.Find("OffImage") && gameObject.transform.Find("OnImage"))
                {
                    gameObject.transform.Find("OffImage").Find("Text").GetComponent<TextMeshProUGUI>().color = gameObject.transform.Find("OnImage").Find("Text").GetComponent<TextMeshProUGUI>().color;

                }
                changeTextColour = true;
            }
            else 
            {
                if (changeTextColour)
                {
                    if (gameObject.transform.Find("OffImage") && gameObject.transform.Find("OnImage"))
                    {
                        Widget.GetWidget(gameObject).ApplyAttrib(XmlAttrib.offTextColourKey.key);
                        changeTextColour = false;
                    }
                }
            }
        }
     
    }

}
