/*
 * Registers the named actions available to menu widgets and adds menu options to the selected menu
 * widgets.
 */
using UnityEngine;

public class AlrotecTypeMenu : MonoBehaviour
{
    float countX = 0;
    float countY = 0;
    // Start is called before the first frame update
    void Start()
    {

        // Clearing first lets every Start rebuild the same four name-to-action entries.
        WidgetMenu.aviableFunctions.Clear();
        WidgetMenu.aviableFunctions.Add("Save", new System.Action(WidgetMenu.Save));
        WidgetMenu.aviableFunctions.Add("SaveAs", new System.Action(WidgetMenu.SaveAs));
        WidgetMenu.aviableFunctions.Add("NewFile", new System.Action(WidgetMenu.NewFile));
        WidgetMenu.aviableFunctions.Add("OpenFile", new System.Action(WidgetMenu.OpenFile));

    }

    // Update is called once per frame
    void Update()
    {
        
    }
    public GameObject CreateButton()
    {

        // The returned clone has no parent.
        return Instantiate(Resources.Load<GameObject>("ExternalResources/TreeViewControl/Button"));

    }
    /// <summary>
    /// Each selected widget whose object carries this component must be a WidgetMenu, because the
    /// cast throws otherwise.
    /// </summary>
    public void AddMenuOption()
    {
        foreach (var item in Widget.selectedWidgets)
        {
            if(item.boundObject.GetComponent<AlrotecTypeMenu>())
            {
                ((WidgetMenu)item).AddNewMenuOption();
            }
        }
       
    }
}
