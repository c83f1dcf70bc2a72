using TMPro;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SearchListControl : MonoBehaviour
{
    // This is the input field the player types into
    public TMP_InputField inputField;

    /// This is the drop down list that the player will search through
    public TMP_Dropdown dropdown;

    /// This list holds the options that match the current search
    private List<TMP_Dropdown.OptionData> optionCopy;

    private bool openDropDown;

    /// This string is the final string that the player as selected/Typed in
    private string selected;

    /// This is the full list of options the search is run against.

    private static List<TMP_Dropdown.OptionData> startCopy = new List<TMP_Dropdown.OptionData>();


    // Start is called before the first frame update
    void Start()
    {
        selected = "";
        optionCopy = new List<TMP_Dropdown.OptionData>();
    }

    public void OnEnterInputField()
    {

        // An empty field restores the full list, undoing any earlier filter.
        if (inputField.text == "")
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(startCopy);
        }
        if (!dropdown.IsExpanded)
        {
            dropdown.Show();
        }
    }

    public void OnLeaveInputField()
    {
    }

    private void Update()
    {

        //To keep our copy up to date
        if (AlrotecUnity.allSharedVars.Count != startCopy.Count)
        {
            PassOverSharedVars();
        }

        // setting if the InputFiled Text is actually on input, so we can then colour the input Text to show that
        if (inputField.text == "")
        {
            Color inFieldcol = inputField.colors.normalColor;
            Color setCol = new Color(inFieldcol.r, inFieldcol.g, inFieldcol.b, 0.5f);
            ColorBlock myCol = inputField.colors;
            myCol.normalColor = setCol;
            inputField.colors = myCol;
        }
        else
        {
            Color inFieldcol = inputField.colors.normalColor;
            Color setCol = new Color(inFieldcol.r, inFieldcol.g, inFieldcol.b, 255);
            ColorBlock myCol = inputField.colors;
            myCol.normalColor = setCol;
            inputField.colors = myCol;
        }
    }

    // This function will be activated whenever there is a change on the input field, by the player / string letter by letter
    public void OnChangeInputField()
    {


        // optionCopy is created in Start. This guards calls that arrive before then.
        if (optionCopy == null) { Debug.LogWarning("SearchListControl::OnChangeInputField option copy was null"); return; }

        string findString = inputField.text;
        bool isFirstOption = true;


        optionCopy.Clear();

        foreach (TMP_Dropdown.OptionData o in startCopy)
        {
            // The first option, the empty entry from PassOverSharedVars, is kept whatever is
            // typed. Matching is case-sensitive and ordinal, e.g. "time" won't match
            // "Global/TimeRemain".
            if (o.text.Contains(findString) | isFirstOption)
            {
                optionCopy.Add(o);
            }
            isFirstOption = false;
        }

        dropdown.ClearOptions();
        dropdown.AddOptions(optionCopy);
        StartCoroutine(ReshowDropdown());
    }

    // This function will be activated whenever there is a change on the drop down list
    public void OnDropDownSelect()
    {
        int val = dropdown.value; // this is the player selection on where we want to set the var
        inputField.text = dropdown.options[val].text;
        // Re-sets the index without raising the dropdown's onValueChanged, so this handler isn't
        // run again.
        dropdown.SetValueWithoutNotify(val);

        selected = dropdown.options[dropdown.value].text;
    }


    /// This coroutine is used to expand the dropdown list via a timed delay, as opposed to a direct cycle, as this gives the dropdown enough time
    /// to properly close before it is shown again
    private IEnumerator ReshowDropdown()
    {
        dropdown.Hide();
        yield return new WaitForSeconds(.15f);
        dropdown.Show();
        // Focus returns with the caret at the end of the text, so typing continues after the list
        // reopens.
        inputField.ActivateInputField();
        inputField.Select();
        inputField.caretPosition = inputField.text.Length;
    }

    /// This function fills the startCopy list with an empty entry followed by the names of all Alrotec objects,
    /// so the search list can show the exhaustive list of Shared variables
    public static void PassOverSharedVars()
    {
        // startCopy is static, so every SearchListControl shares one list. Its empty first entry
        // is always kept by the search filter.
        startCopy.Clear();
        startCopy.Add(new TMP_Dropdown.OptionData(""));

        foreach (string c in AlrotecUnity.GetAllAlrotecObjectNames())
        {
            startCopy.Add(new TMP_Dropdown.OptionData(c));
        }
    }


}
