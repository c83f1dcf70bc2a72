using UnityEngine;
using UnityEngine.UI;

public class PluginsMaintainer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Only children present at Start are wired up.
        Transform pluginViewPort = gameObject.transform.GetChild(0);

        // This gets all the child of the scroll and listens for changes on the toggle
        foreach (Transform child in pluginViewPort)
        {
            // Each child needs a Toggle below it. The child's name is passed on as the plugin
            // identifier.
            Toggle toggle = child.GetComponentInChildren<Toggle>();
            toggle.onValueChanged.AddListener((value) =>
            {
                PluginAPI.TogglePlugin(child.name, toggle.isOn);
            });         
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
