// Stand-in for the free on-screen keyboard asset's KeyboardScript (global namespace), not its code: the input field
// that its keys type into, which src/ sets.
using TMPro;
using UnityEngine;

public class KeyboardScript : MonoBehaviour
{
    public TMP_InputField TextField;
}
