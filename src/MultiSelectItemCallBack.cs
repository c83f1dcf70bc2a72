/*
 * Flips the isOn flag of one entry in a multi-select dropdown. The entry's index is the item's
 * position among its siblings. The dropdown is looked up five levels up the hierarchy.
 */
using UnityEngine;
public class MultiSelectItemCallBack : MonoBehaviour {

    public void OnValueChange()
    {
        int itemIndex = 0;
        for(int i=0; i<gameObject.transform.parent.childCount; i++)
        {
           
            if(gameObject.transform.parent.GetChild(i) == gameObject.transform)
            {
                break;
            }
            itemIndex++;
        }

        // If that ancestor has no DropdownMultiSelect, the click changes nothing.
        if(gameObject.transform.parent.parent.parent.parent.parent.GetComponent <Michsky.UI.ModernUIPack.DropdownMultiSelect>())
        {
            gameObject.transform.parent.parent.parent.parent.parent.GetComponent<Michsky.UI.ModernUIPack.DropdownMultiSelect>().dropdownItems[itemIndex].isOn = !gameObject.transform.parent.parent.parent.parent.parent.GetComponent<Michsky.UI.ModernUIPack.DropdownMultiSelect>().dropdownItems[itemIndex].isOn;
        }
    }
}
