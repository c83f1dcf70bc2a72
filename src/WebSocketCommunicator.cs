/*
 * Sends editor messages to a WebSocket server as opencap XML commands. Callers queue AlrotecMsg
 * objects with QueueMessage; each frame while connected, Update walks that list, merges messages
 * aimed at the same name, property and type into the last of them, and hands each survivor to
 * SendMessageToServer. That method builds a command string, appends it to txMsgQueueWebsockets and
 * starts SendWebMessage, which drains the string queue one SendAsync at a time. SetupWebClient,
 * started from Start, connects, sends the connect command, marks the link ready and then keeps
 * receiving and logging replies.
 */
using static AlrotecUnity;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;


public class WebSocketCommunicator : MonoBehaviour
{
    public string domain = "ws://127.0.0.1:8765";

    public ClientWebSocket clientWebSocket;
    private string websocketReply = "";

    public PageManager pageManager;

    private float flashTimeS = 0.5f;
    private int timeoutS = 5;

    private bool updateConnectionLED = true;
    public GameObject connectionStatusLED;
    public GameObject connectionStatusLabel;
    public GameObject tickbox;
    private bool connectedToSocket = false;
    private bool connectedToManager = false;
    private bool tryConnect = true;
    public GameObject ipAddressInputField;
    public PanelManager panelManager;

    private void Awake()
    {
        this.txMsgQueueWebsockets = new List<string>();
        this.webTxMsg = new List<AlrotecMsg>();
        // The lists are created in Awake, so QueueMessage works even before Start runs.
        clientWebSocket = new ClientWebSocket();
    }

    private void OnDestroy()
    {
        clientWebSocket.Abort(); // the receive loop ends with the component
    }

    // Start is called before the first frame update
    private void Start()
    {
        this.SetupWebClient();
    }
   // Update is called once per frame
    void Update()
    {
        // websocketConnected is only set after the connect command has been sent, so queued
        // messages never go out before it.
        if (clientWebSocket.State == WebSocketState.Open && this.websocketConnected)
        {
            if (this.webTxMsg.Count > 0)
            {
                for (int i = 0; i < webTxMsg.Count; i++)
                {
                    AlrotecMsg msg = webTxMsg[i];
                    if (msg.type != AlrotecMsgType.NOTHING)
                    {
                        // A later match replaces msg and the earlier one is marked NOTHING. Trace
                        // with A1, B, A2 where A1 and A2 match: at i=0, A2 is sent instead of A1,
                        // then B at i=1; the sent message is marked NOTHING so the outer loop
                        // skips it later.
                        for (int j = i+1; j < webTxMsg.Count; j++)
                        {
                            AlrotecMsg nextMsg = webTxMsg[j];
                            if (nextMsg.name == msg.name && nextMsg.property == msg.property && nextMsg.type == msg.type)
                            {
                                msg.type = AlrotecMsgType.NOTHING;
                                msg = nextMsg;    
                            }
                        }
                        this.SendMessageToServer(msg);
                        msg.type = AlrotecMsgType.NOTHING;
                    }
                }
                // Every entry has been sent or merged by now, so the list is emptied.
                webTxMsg.Clear();
            }
        }
    }

    public List<AlrotecMsg> webTxMsg;
    private bool msgRecieved;
    private bool msgSent;
    /// <summary>
    /// Command strings waiting to go out; the first is removed only after its SendAsync completes.
    /// </summary>
    public List<string> txMsgQueueWebsockets;
    /// <summary>
    /// Set once the connect command is sent; Update sends nothing before then.
    /// </summary>
    private bool websocketConnected;
    public GameObject rxMsgLED = null;
    public GameObject rxMsgLabel = null;
    private float rxMsgLastRecieved;
    private bool rxMsgLedOn;
    private int totalrxMsg;

    public GameObject txMsgLED = null;
    public GameObject txMsgLabel = null;
    private float txMsgLastSent;
    private bool txMsgLedOn;
    private int totaltxMsg;

    public static bool isLive = true;

    private async void SetupWebClient()
    {
        try
        {
            Uri uri = new Uri(domain);
            await this.clientWebSocket.ConnectAsync(uri, System.Threading.CancellationToken.None);
            if (clientWebSocket.State == WebSocketState.Open)
            {
                var bytesToSend = new System.ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes("<opencap type='command'> <connect netid='mopencapapi' timeout='50' user='' password='' sharedgroup='Group1' acceptevents='1' protocolversion='1.1' /> </opencap>"));
                await this.clientWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
                // Marks the link ready right after the connect command, before any reply is read.
                this.websocketConnected = true;
                var message = new System.IO.MemoryStream(); // the parts of one message
                while (true)
                {
                    var bytesReceived = new System.ArraySegment<byte>(new byte[1024]);
                    WebSocketReceiveResult result = await this.clientWebSocket.ReceiveAsync(bytesReceived, System.Threading.CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) // the server closed the link: answer it and stop receiving
                    {
                        await this.clientWebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, System.Threading.CancellationToken.None);
                        return;
                    }
                    message.Write(bytesReceived.Array, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    Debug.Log(System.Text.Encoding.UTF8.GetString(message.ToArray()));
                    string responseMessage = System.Text.Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                }

            }
            Debug.Log("Connected");

        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed" + e.Message);
        }
    }

    /// <summary>
    /// For an enum shared variable, the value is swapped for the second element of the item whose
    /// first element matches it; for example, an item [x, y] turns value x into y. A value with no
    /// match is sent unchanged. The swap is written back into sendMsg.value.
    /// </summary>
    public void SendMessageToServer(AlrotecMsg sendMsg)
    {
        this.msgSent = true;
        totaltxMsg++;
        string txMsg = "";
        if (sendMsg.sharedVarObj != null && sendMsg.sharedVarObj.GetVarType() == SharedVarType.ENUM)
        {
            foreach (var item in sendMsg.sharedVarObj.GetItems())
            {
                if (item[0] == sendMsg.value)
                {
                    sendMsg.value = item[1];
                    break;
                }
            }
        }

        // Names, properties and values go through SecurityElement.Escape, so quotes and angle
        // brackets cannot break the XML attributes. Any other type returns here without queuing a
        // command.
        switch (sendMsg.type)
        {
            case AlrotecMsgType.SET_OBJECT_VAL:
                txMsg = "<opencap type='command'> <setproperty object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' property='" + System.Security.SecurityElement.Escape(sendMsg.property) + "' value='" + System.Security.SecurityElement.Escape(sendMsg.value) + "'/> </opencap>";
                break;

            case AlrotecMsgType.START_TASK:
                txMsg = "<opencap type='command'> <perform object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' action='starttask'/> </opencap>";
                break;

            case AlrotecMsgType.PAUSE_TASK:
                txMsg = "<opencap type='command'> <perform object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' action='pausetask'/> </opencap>";
                break;

            case AlrotecMsgType.STOP_TASK:
                txMsg = "<opencap type='command'> <perform object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' action='stoptask'/> </opencap>";
                break;

            default:
                return;
        }
        txMsgQueueWebsockets.Add(txMsg);
        SendWebMessage(txMsg);
    }
    /// <summary>
    /// True while one SendWebMessage loop is draining the queue, which keeps at most one SendAsync
    /// pending on the socket.
    /// </summary>
    private bool webSending;
    private async void SendWebMessage(string _msg)
    {
        if (clientWebSocket.State != WebSocketState.Open || webSending) return; // a running send loop sends this one too

        webSending = true;
        while (txMsgQueueWebsockets.Count > 0)
        {
            System.ArraySegment<byte> bytesToSend = new System.ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(txMsgQueueWebsockets[0]));
            await this.clientWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
            // Strings added while this send was awaited are picked up by the same loop.
            txMsgQueueWebsockets.RemoveAt(0);
        }
        webSending = false;
    }

    /// <summary>
    /// Only appends to webTxMsg; nothing is sent until the next Update while connected.
    /// </summary>
    public void QueueMessage(AlrotecMsg msg)
    {
        lock (this.webTxMsg)
        {
            webTxMsg.Add(msg);
        }
    }
}
