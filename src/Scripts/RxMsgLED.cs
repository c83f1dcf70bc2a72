/*
 * Holds only a reference to an AlrotecCommunicator and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RxMsgLED : MonoBehaviour
{
    public AlrotecCommunicator medialonCommunicator;
}
