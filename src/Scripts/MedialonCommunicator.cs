using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BestHTTP;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO3;

public class RxMsgLED : MonoBehaviour
{
    public MedialonCommunicator medialonCommunicator;
}
