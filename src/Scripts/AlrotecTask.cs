/*
 * Holds the two actions a button carries. At Start, when both exist, it routes the button's clicks
 * to the AlrotecConnector on the same object. Update is empty.
 */
using UnityEngine;
using UnityEngine.UI; 
public class AlrotecTask : MonoBehaviour
{
    public enum AlrotecTaskAction {  Start,
        Pause,
        Stop,
        NextPage,
        PrevPage ,
        FirstPage,
        LastPage,
        GotoPage};
    public  AlrotecTaskAction taskAction;
    public AlrotecTaskAction taskActionTwo;
    /// <summary>
    /// Counts the enum's members: eight.
    /// </summary>
    public static int defualtDropdownLength { get{ return System.Enum.GetValues(typeof(AlrotecTaskAction)).Length;} }
    // Start is called before the first frame update
    void Start()
    {
        if (gameObject.GetComponent<Button>() && gameObject.GetComponent<AlrotecConnector>())
        {
            gameObject.GetComponent<Button>().onClick.AddListener(gameObject.GetComponent<AlrotecConnector>().onClick); 
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
