using UnityEngine;
using UnityEngine.UI; 
public class MedialonTask : MonoBehaviour
{
    public enum MedialonTaskAction {  Start,
        Pause,
        Stop,
        NextPage,
        PrevPage ,
        FirstPage,
        LastPage,
        GotoPage};
    public  MedialonTaskAction taskAction;
    public MedialonTaskAction taskActionTwo;
    public static int defualtDropdownLength { get{ return System.Enum.GetValues(typeof(MedialonTaskAction)).Length;} }
    // Start is called before the first frame update
    void Start()
    {
        if (gameObject.GetComponent<Button>() && gameObject.GetComponent<MedialonConnector>())
        {
            gameObject.GetComponent<Button>().onClick.AddListener(gameObject.GetComponent<MedialonConnector>().onClick); 
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
