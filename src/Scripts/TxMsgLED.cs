using UnityEngine;
using UnityEngine.UI;

public class TxMsgLED : MonoBehaviour
{
    /// <summary>
    /// Public so the communicator can be assigned in the Inspector.
    /// </summary>
    public AlrotecCommunicator medialonCommunicator;
    // Update is called once per frame
    void Update()
    {
        
    }
}
