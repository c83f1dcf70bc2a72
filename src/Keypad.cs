/*
 * Drives an on-screen PIN pad: digit buttons append to a hidden entry shown as asterisks, OK
 * checks it against the semicolon-separated codes in pin1, and Cancel clears it. The words PIN and
 * INCORRECT are put into the same entry string as prompts; UpdatePinText shows them and then
 * empties the entry, so the next digit starts fresh. A match sets PanelManager's user level to the
 * code's position in pin1 and advances the PageManager found by name in Awake.
 */
using UnityEngine;
using TMPro;


public class Keypad : MonoBehaviour
{
    public string pin1;
    public string pin2;
    public string pin3;
    private string enteredPin;
    public GameObject enteredPinText;
    private PageManager pageManager = null;

    void Awake()
    {
        pageManager = GameObject.Find("PageManager").GetComponent<PageManager>();
    }

    void Start()
    {
        enteredPin = "PIN";
        UpdatePinText("");
    }

    void Update()
    {
    }

    /// <summary>
    /// Appends s, then either shows a prompt word and empties the entry, or shows one asterisk per
    /// entered character; for example, an entry of 123 shows ***.
    /// </summary>
    void UpdatePinText(string s)
    {
        enteredPin += s;
        string asterixPin = enteredPin;
        if (enteredPin == "INCORRECT")
        {
            enteredPin = "";
        }
        else if (enteredPin == "PIN")
        {
            enteredPin = "";
        }
        else
        {
            asterixPin = "";
            for (int i = 0; i < enteredPin.Length; i++)
            {
                asterixPin += "*";
            }

        }

        enteredPinText.GetComponent<TextMeshProUGUI>().text = asterixPin;
    }

    void ValidatePinText()
    {
        // Position in the split list becomes the user level; with pin1 set to 1111;2222, entering
        // 2222 sets level 1.
        string[] pins = pin1.Split(';');
        int i = 0;
        foreach (string p in pins)
        {
            if (p == enteredPin)
            {
                enteredPin = "PIN";
                UpdatePinText("");
                PanelManager.userLevel = i;
                PanelManager.isUserLevelChanged = true;
                if (pageManager == null)
                {
                    Debug.LogWarning("Keypad::ValidatePinText() - Cannot find PageManager");
                }
                else
                {
                    pageManager.NextPage();
                }
            }

            i++;
        }

        // A match has already emptied the entry, so only a failed non-empty entry shows INCORRECT;
        // pressing OK with nothing entered changes nothing.
        if (enteredPin != "")
        {
            enteredPin = "INCORRECT";
            UpdatePinText("");
        }
    }



    public void OnClick_0()
    {
        UpdatePinText("0");
    }
    public void OnClick_1()
    {
        UpdatePinText("1");
    }
    public void OnClick_2()
    {
        UpdatePinText("2");
    }
    public void OnClick_3()
    {
        UpdatePinText("3");
    }
    public void OnClick_4()
    {
        UpdatePinText("4");
    }
    public void OnClick_5()
    {
        UpdatePinText("5");
    }
    public void OnClick_6()
    {
        UpdatePinText("6");
    }
    public void OnClick_7()
    {
        UpdatePinText("7");
    }
    public void OnClick_8()
    {
        UpdatePinText("8");
    }
    public void OnClick_9()
    {
        UpdatePinText("9");
    }

    public void OnClick_Ok()
    {
        ValidatePinText();
    }

    public void OnClick_Cancel()
    {
        enteredPin = "PIN";
        UpdatePinText("");
    }
}
