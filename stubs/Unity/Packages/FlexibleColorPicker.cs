// Stand-in for the Flexible Color Picker store asset (global namespace), not its code: the colour that src/ sets and
// reads. No picking UI: a host or test sets color as the user would.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color color = Color.white;
    public Color startingColor = Color.white;
}
