/*
 * Each frame, dims the normal colour of a TMP_InputField on this object to half alpha while its
 * text is empty and restores full alpha once it has text. The red, green and blue values are kept,
 * and objects without the component are left alone.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ControlSharedVarTransparency : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    void Update()
    {
        if (gameObject.GetComponent<TMP_InputField>())
        {
            if (gameObject.GetComponent<TMP_InputField>().text == "")
            {
                Color inFieldcol = gameObject.GetComponent<TMP_InputField>().colors.normalColor;
                Color setCol = new Color(inFieldcol.r, inFieldcol.g, inFieldcol.b, 0.5f);
                // ColorBlock is a struct, so it is copied, changed and assigned back for the field
                // to pick up the new colour.
                ColorBlock myCol = gameObject.GetComponent<TMP_InputField>().colors;
                myCol.normalColor = setCol;
                gameObject.GetComponent<TMP_InputField>().colors = myCol;
            }
            else
            {
                Color inFieldcol = gameObject.GetComponent<TMP_InputField>().colors.normalColor;
                Color setCol = new Color(inFieldcol.r, inFieldcol.g, inFieldcol.b, 1f);
                ColorBlock myCol = gameObject.GetComponent<TMP_InputField>().colors;
                myCol.normalColor = setCol;
                gameObject.GetComponent<TMP_InputField>().colors = myCol;
            }
        }
    }
}
