using UnityEngine;

public class ReferenceComponent : MonoBehaviour
{

    public GameObject prefabObj;
    string type;
    public string prefabName;
    string prefabDirectory;
    // Start is called before the first frame update
    void Start()
    {
        // Without a prefab, prefabName keeps whatever value the Inspector gave it.
        if(prefabObj != null)
        {
            prefabName = prefabObj.name;
        }
    }
        

    
}
