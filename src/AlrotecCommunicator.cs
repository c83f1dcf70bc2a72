/*
 * Connects a Unity app to a control server over either a raw TCP socket or a web socket. The two
 * sides exchange XML command strings wrapped in <opencap> elements, and UI LEDs show traffic and
 * link state. Other components queue outgoing AlrotecMsg objects with setMessage; Update coalesces
 * them, sends them and records each in txBufferQueue so its echo can be recognised. Incoming text
 * comes from a background listener thread for TCP or an async receive loop for the web socket, and
 * goes to MessageReceived, which splits it into whole XML messages, updates shared objects and
 * queues new values for getMessage. The TCP link is built in steps across threads: StartConnection
 * creates a client, the listener thread connects it, and Update takes the stream and registers
 * with the server.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System;
using System.Net.WebSockets;
using System.Net.Sockets;
using System.Text;
using System.Xml;

using System.Threading.Tasks;

using Klak.Ndi;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using static AlrotecUnity;


// Client code communicates with the server embedded in
// Medialon Manager using an XML and socket protocol.
// The documentation for the XML API is here :
// http://www.medialon.com/OpenCap/api/OpenCapAPIDocs.xml
// This code only implements a subset of the API commands.


public class AlrotecCommunicator : MonoBehaviour {
    public enum ConnectionType { TCP, WEBSOCKET };

    /// <summary>
    /// Static, so it is shared by every instance. When false, SendMessageToServer(AlrotecMsg) drops
    /// outgoing widget messages, and incoming events still update objects but are not queued in
    /// rxMsgQueue.
    /// </summary>
    public static bool                  isLive = true;
    public static bool                  sendMessages = true;

    /// <summary>
    /// Incoming values waiting for getMessage. MessageReceived keeps at most one entry per object
    /// name by overwriting a pending entry's value.
    /// </summary>
    public List<AlrotecMsg>            rxMsgQueue;
    /// <summary>
    /// Outgoing messages added by setMessage and drained and cleared by Update on every frame.
    /// </summary>
    public List<AlrotecMsg>            txMsgQueue;

    /// <summary>
    /// Messages already sent, keyed by the message object, with the time they were sent. Update
    /// drops entries older than 0.5 s; MessageReceived uses the rest to recognise server events
    /// that only echo our own sends.
    /// </summary>
    public Dictionary<AlrotecMsg, float> txBufferQueue;
    public Dictionary<AlrotecMsg, float> rxBufferQueue;

    List<string>                        txMsgPython;
    List<XmlDocument>                   xmlData;
    /// <summary>
    /// Object and value taken from the last Success reply. One later event with the same name and
    /// value is kept out of rxMsgQueue, and the name is then cleared.
    /// </summary>
    AlrotecMsg                         replyMsg;

    public List<string>                 sharedGroups;

    public ConnectionType               choosenConnection;

    /// <summary>
    /// Set by the receiving thread or loop and read in Update, which moves the time and counter
    /// onto the main-thread UI.
    /// </summary>
    private bool                        msgRecieved;
    private bool                        msgSent;
    private string                      websocketReply = "";

    public string domainFolderHttpGet, projectNameHttpGet;

    public ClientWebSocket              clientWebSocket;
    private bool                        websocketConnected;

    //Communication
    public GameObject                   rxMsgLED;
    public GameObject                   rxMsgLabel;
    /// <summary>
    /// Time of the last received message, in seconds since level load. It drives both the Rx LED
    /// flash and the keep-alive and re-register timers.
    /// </summary>
    private float                       rxMsgLastRecieved = 0.0f;
    /// <summary>
    /// Seconds an LED stays green after traffic. For example, a message at t=10.0 leaves the LED
    /// green at t=10.3 and grey at t=10.6.
    /// </summary>
    private float                       flashTimeS = 0.5f;
    private bool                        rxMsgLedOn;
    private int                         totalrxMsg = 0;

    public GameObject                   txMsgLED;
    public GameObject                   txMsgLabel;
    private float                       txMsgLastSent = 0.0f;
    private bool                        txMsgLedOn;
    private int                         totaltxMsg = 0;

    /// <summary>
    /// Seconds of silence in both directions before Update sends a keep-alive or re-registers. It
    /// is also the delay before a lost web socket reconnects.
    /// </summary>
    private int                         timeoutS = 5;

    public PageManager                  pageManager;

    public GameObject                   connectionStatusLED;
    public GameObject                   connectionStatusLabel;
    public GameObject                   tickbox;
    /// <summary>
    /// True once the TCP client has connected or the web socket has opened. CloseClient and failed
    /// sends clear it, which makes Update start a new connection.
    /// </summary>
    private bool                        connectedToSocket = false;
    public bool                         connectedToManager = false;

    /// <summary>
    /// Set on the main thread by StartConnection and cleared by the listener thread after one
    /// connect attempt. While it is set, Update does not create another client.
    /// </summary>
    private bool                        tryConnect = false;
    private bool                        refreshGroups = false;
    private volatile bool               listening = true;  // false once destroyed: the listener thread ends, no new connection is made

    /// <summary>
    /// Lets Update recolour the status LED only after a state change instead of on every frame.
    /// </summary>
    private bool                        updateConnectionLED = true;

    public GameObject                   ipAddressInputField;

    public PanelManager panelManager;

    public Text                         text;
    public GameObject                   addNotification;
    private float                       waitingMessagesFrequency;

#region Socket communication
    [Header("Network")]
    public string ipAddress = "127.0.0.1";
    public int port = 9255;

    // the buffer is big enough for simple messages
    byte[] m_Buffer = new byte[10000];

    /// <summary>
    /// Raised when the client registers that the server is gone.
    /// </summary>
    protected System.Action OnClientStarted;
    /// <summary>
    /// Invoked at the end of CloseClient when a handler has been assigned.
    /// </summary>
    protected System.Action OnClientClosed;

    /// <summary>
    /// Byte count of the last TCP read. Zero or fewer bytes are not passed on.
    /// </summary>
    private int m_BytesReceived;
    /// <summary>
    /// Holds received text that has not yet formed a complete &lt;/opencap&gt; element, carried
    /// over between reads.
    /// </summary>
    private string m_ReceivedMessage = "";
#endregion
    /// <summary>
    /// Awake runs before any Start, so the queues exist before other components can call setMessage
    /// or getMessage. DontDestroyOnLoad keeps the connection open across scene loads.
    /// </summary>
    private void Awake() {
        DontDestroyOnLoad(gameObject);

        rxMsgQueue  = new List<AlrotecMsg>();
        txMsgQueue = new List<AlrotecMsg>();

        txBufferQueue  = new Dictionary<AlrotecMsg, float>();
        rxBufferQueue  = new Dictionary<AlrotecMsg, float>();

        txMsgPython = new List<string>();
    }

    /// <summary>
    /// For TCP, connectToOpenCap runs here before any stream exists, so its sends are dropped by
    /// the stream check in SendMessageToServer. Update calls it again once the listener thread has
    /// connected and the stream has been taken.
    /// </summary>
    private void Start() {

        AlrotecUnity.ResetAlrotecObjects();

        switch (choosenConnection) {
            case ConnectionType.TCP:
                StartConnection();
                // The listener thread owns the blocking Connect and the socket reads, so the frame
                // loop never waits on the network.
                new Thread(new ThreadStart(ListenServerMessages)).Start();
                connectToOpenCap();
                break;
            case ConnectionType.WEBSOCKET:
                StartConnection();
                break;
        }

        try
        {
            if (PanelManager.isExternal)
            {
                // In external mode the project XML is fetched over HTTP. In web socket mode,
                // Update retries the fetch every 5 s while httpFailed is set.
                StartCoroutine(OnResponse());
            }
        }
        catch
        {
            httpFailed = true;
        }
        
        // The live tickbox starts unticked.
        tickbox.GetComponent<Toggle>().isOn = false;
    }

    private void OnDestroy() {
        listening = false;  // the listener thread closes the TCP client as it ends
        if (clientWebSocket != null)
        {
            // Aborting the socket makes its pending ReceiveAsync fail. Since listening is already
            // false, the catch in SetupWebClient does not reconnect.
            clientWebSocket.Abort();
        }
    }

    private bool httpFailed;

    public void GetHttp()
    {
        
    }
    //sends http request to get URL data - For XML path/name
    public IEnumerator OnResponse()
    {

        // The request URL is the folder and the project name joined by a slash.
        UnityWebRequest www = UnityWebRequest.Get(domainFolderHttpGet + "/" + projectNameHttpGet);

        //meaning that until its raed to send packages, its paused
        yield return www.SendWebRequest();
        
        // Either failure only sets httpFailed, which Update uses to retry the request.
        if (www.isNetworkError || www.isHttpError)
        {
            httpFailed = true;
            Debug.Log(www.error);
        }
        else
        {
            httpFailed = false;
            //no error
            AlrotecXmlNode.LoadXmlString(www.downloadHandler.text);      //sends text data to be decoded (this has timeout issues)
            Debug.Log(www.downloadHandler.text);
            var result = www.downloadHandler.data;                 //sends raw data to be decoded
        }
        
    }

    public void GetImages(string _name, Widget _widget)
    {
        //Load in images - this now will be done proper as need to know when they are done loading
        StartCoroutine(GetTexture(_name, _widget));
    }

    //Load in images over webrequest
    private IEnumerator GetTexture(string _name, Widget _widget)
    {
        // Contains matches the extension anywhere in the name. Any other name is ignored and no
        // request is made.
        if (_name.Contains(".png") || _name.Contains(".jpg"))
        {
            // Icons are loaded from an Icons subfolder beneath domainFolderHttpGet.
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(domainFolderHttpGet + "/Icons/" + _name);
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Texture2D myTexture = new Texture2D(1, 1);
                myTexture = DownloadHandlerTexture.GetContent(www);

                // The texture is registered under its file name first, so ApplyAllAttribs can find
                // the sprite when it reapplies the widget's attributes.
                PanelManager.loadInIcons.LoadSprite(myTexture, _name);

                _widget.ApplyAllAttribs();
            }
        }
    }


    float tNow = 0;
    private float connectToServerTime;
    void Update() {

        // One time value is used for the whole frame, so the buffer expiry, timers and LEDs all
        // compare against the same instant.
        tNow = Time.timeSinceLevelLoad;
                // Flush out the hanging messages from the queue
                lock (txBufferQueue)
                {
                    if (txBufferQueue.Count > 0)
                    {
                        // Expired keys are collected first and removed afterwards, because
                        // removing from a Dictionary while enumerating it throws.
                        Dictionary<AlrotecMsg, float> txRemoveQueue = new Dictionary<AlrotecMsg, float>();
                        foreach (KeyValuePair<AlrotecMsg, float> entry in txBufferQueue)
                        {
                            // For example, a message sent at t=3.0 is still echo-matched at t=3.4
                            // and dropped from the buffer at t=3.6.
                            if (tNow - entry.Value > 0.5f)
                            {
                                txRemoveQueue.Add(entry.Key, entry.Value);
                            }
                        }

                        foreach (KeyValuePair<AlrotecMsg, float> entry in txRemoveQueue)
                        {
                            txBufferQueue.Remove(entry.Key);
                        }
                    }
                }

        switch (choosenConnection)
        {
            case ConnectionType.TCP:
                // Connect to Medialon
                if (connectedToSocket && m_NetStream == null)
                {
                    try
                    {
                        TcpClient client = m_Client; // taken once: the listener thread may close it meanwhile
                        // The same lock guards Connect on the listener thread and Close in
                        // CloseClient, so GetStream never runs in the middle of either.
                        lock (client)
                        {
                            m_NetStream = client.GetStream();
                        }

                        connectToOpenCap();
                        txMsgLastSent = tNow; // the retry below waits from this connect, not from the last frame's send
                    }
                    catch
                    {
                        // GetStream fails when the client was closed or is not connected. Clearing
                        // the flag sends Update down the reconnect branch on the next frame.
                        connectedToSocket = false;
                        updateConnectionLED = true;
                    }
                }

                if (connectedToSocket)
                {
                    if (connectedToManager)
                    {
                        // Only when both directions have been silent for more than timeoutS is a
                        // bare newline sent, to keep the link alive.
                        if (tNow - rxMsgLastRecieved > timeoutS && tNow - txMsgLastSent > timeoutS)
                        {
                            SendMessageToServer("\n");  //keep alive message
                        }
                    }
                    else
                    {
                        // With a socket but no registration confirmed, the registration commands
                        // are sent again after 5 s of silence. connectedToManager is then set
                        // without waiting for a reply.
                        if (tNow - txMsgLastSent > timeoutS && tNow - rxMsgLastRecieved > timeoutS)
                        {
                            connectToOpenCap();
                            connectedToManager = true;
                        }
                    }
                } // End of connected to socket
                else if (!tryConnect)
                {
                    try
                    {
                        StartConnection();
                    }
                    catch
                    {
                        Debug.Log("Cannot Connect");
                    }
                }

                if (txMsgQueue.Count > 0)
                {
                    // Coalescing: each message is replaced by any later one with the same name,
                    // property and type, and only the last of such a run is sent. For example,
                    // [A=1, B=5, A=2] sends A=2 and then B=5; the skipped entries are marked
                    // NOTHING so the outer loop passes over them.
                    for (int i = 0; i < txMsgQueue.Count; i++)
                    {
                        AlrotecMsg thisMsg = txMsgQueue[i];
                        if (thisMsg.type != AlrotecMsgType.NOTHING)
                        {
                            for (int j = i + 1; j < txMsgQueue.Count; j++)
                            {
                                AlrotecMsg nextMsg = txMsgQueue[j];
                                if (nextMsg.name == thisMsg.name && nextMsg.property == thisMsg.property && nextMsg.type == thisMsg.type)
                                {
                                    thisMsg.type = AlrotecMsgType.NOTHING;
                                    thisMsg = nextMsg;
                                }
                            }

                            // The message-based overload applies the isLive check, the enum
                            // mapping and the XML wrapping.
                            SendMessageToServer(thisMsg);
                            thisMsg.type = AlrotecMsgType.NOTHING;

                            lock (txBufferQueue) {
                                // At more than 2000 entries, one entry is removed before adding.
                                // The break ends the enumeration straight after the Remove, before
                                // the changed Dictionary would throw.
                                if (txBufferQueue.Count > 2000)
                                {
                                    foreach (KeyValuePair<AlrotecMsg, float> entry in txBufferQueue)
                                    {
                                        txBufferQueue.Remove(entry.Key);
                                        break;
                                    }
                                }
                                txBufferQueue.Add(thisMsg, Time.timeSinceLevelLoad);
                            }
                        }
                    }

                    txMsgQueue.Clear();
                }
                break; // End of TCP
            case ConnectionType.WEBSOCKET:
                try
                {
                    // The outer try only catches exceptions raised while starting the coroutine.
                    if (PanelManager.isExternal && httpFailed && tNow - connectToServerTime > 5f)
                    {
                        StartCoroutine(OnResponse());
                        connectToServerTime = tNow;
                    }
                }
                catch
                {

                }

                // Coalescing works as in the TCP branch. Here the buffer has no size cap, and it
                // relies on the 0.5 s expiry at the top of Update.
                if (txMsgQueue.Count > 0)
                {
                    for (int i = 0; i < txMsgQueue.Count; i++)
                    {
                        AlrotecMsg thisMsg = txMsgQueue[i];
                        if (thisMsg.type != AlrotecMsgType.NOTHING)
                        {
                            for (int j = i + 1; j < txMsgQueue.Count; j++)
                            {
                                AlrotecMsg nextMsg = txMsgQueue[j];
                                if (nextMsg.name == thisMsg.name && nextMsg.property == thisMsg.property && nextMsg.type == thisMsg.type)
                                {
                                    thisMsg.type = AlrotecMsgType.NOTHING;
                                    thisMsg = nextMsg;
                                }
                            }



                            SendMessageToServer(thisMsg);
                            thisMsg.type = AlrotecMsgType.NOTHING;

                            lock (txBufferQueue) {
                                txBufferQueue.Add(thisMsg, Time.timeSinceLevelLoad);
                            }
                        }
                    }

                    txMsgQueue.Clear();
                }
                break;  // End of Web socket
        }


        // Visual LED Indication of message reiceved
        if (msgRecieved)
        {
            rxMsgLastRecieved = tNow;
            msgRecieved = false;
            // Labels are updated here because the counters can change on the listener thread, and
            // Unity UI must be touched from the main thread.
            rxMsgLabel.GetComponent<Text>().text = "Rx: " + totalrxMsg.ToString();
        }

        if (msgSent)
        {
            txMsgLastSent = tNow;
            msgSent = false;
            txMsgLabel.GetComponent<Text>().text = "Tx: " + totaltxMsg.ToString();
        }

        // handle message LED
        float msgToc = tNow - rxMsgLastRecieved;
        bool isRxMsgLogo = true;
        if (msgToc > flashTimeS)
        {
            isRxMsgLogo = false;
        }

        // The Image colour is written only when the on or off state changes, not on every frame.
        if (isRxMsgLogo != rxMsgLedOn)
        {
            if (isRxMsgLogo)
            {
                rxMsgLED.GetComponent<Image>().color = new Color(0, 1, 0, 1);
            }
            else
            {
                rxMsgLED.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
            rxMsgLedOn = isRxMsgLogo;
        }

        // handle message LED
        float txToc = tNow - txMsgLastSent;
        bool isTxMsgLogo = true;
        if (txToc > flashTimeS)
        {
            isTxMsgLogo = false;
        }

        if (isTxMsgLogo != txMsgLedOn)
        {
            if (isTxMsgLogo)
            {
                txMsgLED.GetComponent<Image>().color = new Color(0, 1, 0, 1);
            }
            else
            {
                txMsgLED.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
            txMsgLedOn = isTxMsgLogo;
        }


        // handle connection status
        if (updateConnectionLED)
        {
            // Red means no socket, orange means a socket without confirmed registration, and green
            // means both.
            if (!connectedToSocket)
            {
                connectionStatusLED.GetComponent<Image>().color = new Color(1, 0, 0, 1);
            }
            else if (!connectedToManager)
            {
                connectionStatusLED.GetComponent<Image>().color = new Color(1, 0.5f, 0, 1);
            }
            else
            {
                connectionStatusLED.GetComponent<Image>().color = new Color(0, 1, 0, 1);
            }
            updateConnectionLED = false;
        }
    }

    // This method acquires the shared variables from Medialon. It can either fetch them
    // from a model hierarchy or it can explicitly specify a list of shared variables.
    public void connectToOpenCap() {
        // Both lists are emptied because the getobjectlist replies rebuild them: tasks come back
        // through DecodeTasksFromXml, so a repeated registration produces no duplicates.
        AlrotecUnity.allSharedVars.Clear();
        AlrotecUnity.allSharedTasks.Clear();
        // Connect to OpenCap. Register to the objects root, a shared variable group, and a task
        // sharedgroup must be unique to this client, because the server assigns a unique name to it, which it sends us

            AlrotecInspector.keyBinding = XmlAttrib.alrotecObjectKey.key;
            // The inspector is refreshed against the key binding before any registration replies
            // arrive.
            PanelManager.inspector.GetComponent<AlrotecInspector>().UpdateFields(true);

            switch (choosenConnection)
            {
                case ConnectionType.TCP:
                    try
                    {
                        // The connect command is sent first. The group registrations and object
                        // list requests follow in the order of sharedGroups.
                        string msg1 = "<opencap type='command'> <connect netid='mopencapapi' timeout='50' user='' password='' sharedgroup='' acceptevents='1' protocolversion='1.1' /> </opencap>";
                        SendMessageToServer(msg1);

                        //Register Shared groups
                        for (int i = 0; i < sharedGroups.Count; i++)
                        {
                            string msg2 = "<opencap type='command'><registergroup sharedgroup='" + sharedGroups[i] + "' acceptevents='1' />" + "</opencap>";
                            SendMessageToServer(msg2);

                            // Asks for the objects under each group, with objecttype 3. The
                            // Success reply that has no object attribute is decoded as a task
                            // list.
                            string msg3 = "<opencap type='command'><getobjectlist parentobject='" + sharedGroups[i] + "' " + "objecttype='3'/>" + "</opencap>";
                            SendMessageToServer(msg3);
                        }
                    }
                    catch
                    {
                        Debug.Log("Cannot fully connect to tcp");
                    }
                    break;
                case ConnectionType.WEBSOCKET:
                    //Ensure medialon is live and connected by sending message
                    try
                    {
                        string msg1 = "<opencap type='command'> <connect netid='mopencapapi' timeout='50' user='' password='' sharedgroup='' acceptevents='1' protocolversion='1.1' /> </opencap>";
                        // Each command is recorded in txMsgPython before it is sent over the web
                        // socket.
                        txMsgPython.Add(msg1);
                        SendWebMessage(msg1);

                        //Register Shared groups
                        for (int i = 0; i < sharedGroups.Count; i++)
                        {
                            // Empty group names are skipped in this branch only; the TCP branch
                            // sends them.
                            if (sharedGroups[i] != "")
                            {

                                string msg2 = "<opencap type='command'><registergroup sharedgroup='" + sharedGroups[i] + "' acceptevents='1' />" + "</opencap>";
                                txMsgPython.Add(msg2);

                                string msg3 = "<opencap type='command'><getobjectlist parentobject='" + sharedGroups[i] + "' " + "objecttype='3'/>" + "</opencap>";
                                txMsgPython.Add(msg3);

                                // SendWebMessage is async void and not awaited. The semaphore
                                // inside it keeps these sends in the order they were called.
                                SendWebMessage(msg2);
                                SendWebMessage(msg3);
                            } 
                        }
                    }
                    catch
                    {
                        Debug.Log("Cannot fully connect to tcp");
                    }
                    break;
            }
    }


    // Internal variables
    private TcpClient m_Client = null;
    /// <summary>
    /// Set only by Update, from the main thread, and cleared by CloseClient. A null value means
    /// "not ready to write".
    /// </summary>
    private NetworkStream m_NetStream = null;

    public void StartConnection() {
        switch(choosenConnection)
        {
            case ConnectionType.TCP:
                // A fresh client for every attempt, because a closed TcpClient cannot connect
                // again. The listener thread sees tryConnect and performs the Connect.
                m_Client = new TcpClient();
                tryConnect = true;
                break;
            case ConnectionType.WEBSOCKET:
                // An open socket is kept. A socket in any other state cannot connect again, so a
                // new one replaces it.
                if(clientWebSocket == null || clientWebSocket.State != WebSocketState.Open)
                {
                    clientWebSocket = new ClientWebSocket();
                }

                
                SetupWebClient();
                
                break;
        }
    }

    /// <summary>
    /// Lets other code feed received text into the same reassembly and decoding path as the
    /// sockets.
    /// </summary>
    public void RecvString(string _msg)
    {
        MessageReceived(_msg);
    }

    //Web socket functions

    async void SetupWebClient()
    {
        ClientWebSocket socket = clientWebSocket; // taken once: a group change replaces it meanwhile
        try
        {
            var server = new Uri("ws://localhost:8765");
            await socket.ConnectAsync(server, CancellationToken.None);
            connectedToSocket = true;
            // The receive loop below ends only by an exception, such as an abort, a closed socket
            // or a failed read, and that leads to the catch.
            if (socket.State == WebSocketState.Open)
            {
                updateConnectionLED = true;
                connectToOpenCap();
                websocketConnected = true;
                Decoder decoder = Encoding.UTF8.GetDecoder(); // keeps a character that two reads split
                while (true)
                {
                    // Each read takes at most 1024 bytes. A longer server message arrives over
                    // several reads, and MessageReceived joins the pieces by looking for
                    // </opencap>.
                    var bytesReceived = new ArraySegment<byte>(new byte[1024]);
                    var result = await socket.ReceiveAsync(bytesReceived, CancellationToken.None);
                    var chars = new char[Encoding.UTF8.GetMaxCharCount(result.Count)];
                    var msg = new string(chars, 0, decoder.GetChars(bytesReceived.Array, 0, result.Count, chars, 0));
                    websocketReply = msg;
                    
                    // An empty read, such as a close frame with no payload, is not passed to the
                    // parser.
                    if (websocketReply != "")
                    {
                        MessageReceived(msg);
                    }
                }
            }
            // Reached only when ConnectAsync returns without the socket being Open, because the
            // receive loop never ends normally.
            Debug.Log("Connected");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed" + ex.Message);
            websocketConnected = false;
            if (socket == clientWebSocket && listening && choosenConnection == ConnectionType.WEBSOCKET) // the link in use is lost (not replaced by a group change): show it and connect again
            {
                connectedToSocket = false;
                connectedToManager = false;
                updateConnectionLED = true;
                // The delay is timeoutS * 1000 = 5000 ms. The conditions are checked again
                // afterwards, because a group change or OnDestroy may have happened during the
                // wait.
                await Task.Delay(timeoutS * 1000);
                if (socket == clientWebSocket && listening && choosenConnection == ConnectionType.WEBSOCKET)
                {
                    StartConnection();
                }
            }
        }
    }


    SemaphoreSlim webSendLock = new SemaphoreSlim(1, 1); // a web socket takes one send at a time

    async void SendWebMessage(String _msg)
    {
        // When the socket is not open the message is dropped, and connectedToSocket is cleared so
        // the status LED can show the lost link.
        if (clientWebSocket.State == WebSocketState.Open)
        {
            var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(_msg));
            await webSendLock.WaitAsync(); // the next message waits for the one before it
            try
            {
                await clientWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch
            {
                Debug.LogWarning("Cannot send -> SendWebMessage()");
            }
            // The release sits after the try/catch, so a failed send still frees the semaphore and
            // later messages are not blocked forever.
            webSendLock.Release();
        }
        else
        {
            connectedToSocket = false;
        }
    }


    // this method should be called by threading
    public void ListenServerMessages() {
        // Polls every 10 ms until OnDestroy clears listening. Each pass first handles a pending
        // connect request, then reads only data that is already waiting.
        while (listening)
        {
            try
            {

                if (tryConnect)
                {
                    try
                    {
                        TcpClient client = m_Client; // taken once: the main thread may close it meanwhile
                        if (client == null)
                            throw new SocketException();

                        // The lock is on the client object, so CloseClient on the main thread
                        // waits for a Connect in progress to return instead of closing it midway.
                        lock (client)
                        {
                            client.Connect(ipAddress, port);
                        }
                        Debug.Log("Client Started");
                        connectedToSocket = true;
                        updateConnectionLED = true;

                        // A successful connect asks the inspector to rebuild.
                        AlrotecInspector.rebuildInspector = true;
                    }
                    catch (Exception)   // also a client that the main thread closed meanwhile: this attempt ends either way
                    {
                        CloseClient();
                    }

                    // Cleared after success or failure. Update uses it to decide whether to create
                    // a new client.
                    tryConnect = false;
                }

                // Socket.
                if ((m_Client != null) && m_Client.Connected && m_NetStream != null && m_NetStream.DataAvailable == true)
                {
                    m_BytesReceived = m_NetStream.Read(m_Buffer, 0, m_Buffer.Length);

                    if (m_BytesReceived > 0)
                    {
                        // The bytes are decoded as ASCII. A message larger than the 10000-byte
                        // buffer arrives over several reads and is joined in MessageReceived.
                        string receivedString = Encoding.ASCII.GetString(m_Buffer, 0, m_BytesReceived);
                        MessageReceived(receivedString);
                    }
                }

                // Longer poll time and non-busy polling at the same time
                Thread.Sleep(10);
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is SocketException)   // the connection failed: close it, Update connects again
            {
                CloseClient();
            }
            catch
            {

            }
        }
        // Runs once the loop ends, so the socket is closed from this thread when the component is
        // destroyed.
        CloseClient();
    }

    /// <summary>
    /// Writes raw text only to the TCP stream; web socket traffic goes through SendWebMessage
    /// instead. The counters are raised before the connection check, so dropped messages also count
    /// towards the Tx label.
    /// </summary>
    public void SendMessageToServer(string sendMsg) {
        msgSent = true;
        totaltxMsg++;

        if (m_Client == null || m_Client.Connected == false || m_NetStream == null) {
            Debug.Log("Socket Error: Establish Server connection first");
            return;
        }

        byte[] txMsgBuf = Encoding.ASCII.GetBytes(sendMsg);
        try
        {
            m_NetStream.Write(txMsgBuf, 0, txMsgBuf.Length);
        }
        catch
        {
            // A failed write closes the client, and Update then reconnects.
            CloseClient();
        }
    }

    // This method wraps the request into XML and sends it down the socket as a byte stream.
    public void SendMessageToServer(AlrotecMsg sendMsg) {
        // In edit mode, widget changes are not sent and are not counted as traffic.
        if(!isLive)
        {
            return;
        }

        msgSent = true;
        totaltxMsg++;

        string xmlMessage;

        // If this is an enumerated value, map the name to the value we need to send to Medialon
        if (sendMsg.sharedVarObj != null && sendMsg.sharedVarObj.GetVarType() == SharedVarType.ENUM) { // get the correct integer value for the named item
            // For example, with an item {"Off", "0"}, the value "Off" is sent as "0". A value that
            // matches no name is sent unchanged.
            foreach (string[] item in sendMsg.sharedVarObj.GetItems()) {
                if (item[0] == sendMsg.value) { // item[0] is the name, item[1] is the value as a string
                    sendMsg.value = item[1];
                    break;
                }
            }
        }

        switch (sendMsg.type) {
            case AlrotecMsgType.SET_OBJECT_VAL:
                // Escape replaces XML special characters such as quotes and '<', so a name or
                // value cannot end the single-quoted attribute early.
                xmlMessage = "<opencap type='command'> <setproperty object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' property='" + System.Security.SecurityElement.Escape(sendMsg.property) + "' value='" + System.Security.SecurityElement.Escape(sendMsg.value) + "'/> </opencap>";
                break;
            case AlrotecMsgType.START_TASK:
                xmlMessage = "<opencap type='command'> <perform object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' action='starttask'/> </opencap>";
                break;
            case AlrotecMsgType.PAUSE_TASK:
                xmlMessage = "<opencap type='command'> <perform object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' action='pausetask'/> </opencap>";
                break;
            case AlrotecMsgType.STOP_TASK:
                xmlMessage = "<opencap type='command'> <perform object='" + System.Security.SecurityElement.Escape(sendMsg.name) + "' action='stoptask'/> </opencap>";
                break;
            // Message types that are not handled here, NOTHING among them, are not sent.
            default:
                return;
        }

        // Characters outside ASCII are replaced by '?' in this encoding.
        byte[] txMsgBuf = Encoding.ASCII.GetBytes(xmlMessage);

        switch (choosenConnection)
        {
            case ConnectionType.TCP:
                if (m_NetStream == null) // still connecting: nothing to write to, and the connecting client is left alone
                {
                    Debug.Log("Socket Error: Establish Server connection first");
                    break;
                }
                try
                {
                    m_NetStream.Write(txMsgBuf, 0, txMsgBuf.Length);
                }
                catch
                {
                    CloseClient();
                }
                break;
            case ConnectionType.WEBSOCKET:
                txMsgPython.Add(xmlMessage);
                this.SendWebMessage(xmlMessage);
                break;
        }
    }

    // This method sends the command that unregisters from Medialon.
    public void Disconnect() {
        // Sent only over the TCP stream, through the string overload.
        string msg = "<opencap type='command'><disconnect /></opencap>";

        SendMessageToServer(msg);
    }

    /// <summary>
    /// Called when a message is received and the client wants it.
    /// </summary>
    /// <param name="_msg"></param>
    private void MessageReceived(string _msg) {
        // A non-empty buffer means an earlier message is still incomplete. This is only logged,
        // and the new text is appended after it.
        if(m_ReceivedMessage != "")
        {
            Debug.Log("MedialonCommunicator::MessageReceived() -> not empty");
        }

        msgRecieved = true;
        totalrxMsg++;

        // Part Of Larger Messages Case
        m_ReceivedMessage += _msg;

        int endIndex = 0;

        // While we still have a complete message i.e. closed xml element 
        do
        {
            // For example, given "<opencap type='reply' .../></opencap><opencap type='ev", the
            // first element is processed and "<opencap type='ev" waits for the next read.
            endIndex = m_ReceivedMessage.IndexOf("</opencap>");
            int len = endIndex + "</opencap>".Length;

            // If we have a complete ending element
            if (endIndex != -1)
            {
				// We now have a message to process, so pack it into an xml document
                string messageToProcess = m_ReceivedMessage.Substring(0, len);

                // Shorten the current xml message and remove it from rxMessage
                // to not reread the xml elements again
                try
                {
                   m_ReceivedMessage = m_ReceivedMessage.Remove(0, len);
                } 
                catch
                {
                    Debug.Log("ASSERT : m_ReceivedMessage.Remove(0, len)");
                    m_ReceivedMessage = "";
                }

                // Trim removes whitespace, such as the newlines between messages, so the buffer is
                // empty again after the last whole message.
                m_ReceivedMessage = m_ReceivedMessage.Trim();

				// Start decoding the xml message ...
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.LoadXml(messageToProcess);

                }
                catch
                {
                    Debug.Log("Bad XML: " + messageToProcess);
                    // Inside a do-while, continue jumps to the condition, where endIndex still
                    // holds the old index, so the loop searches the shortened buffer again.
                    continue;
                }

                XmlElement root = xmlDoc.DocumentElement;

                string type = root.GetAttribute("type");
                if (type == "reply")
                {
                    // A reply with any other result string is ignored.
                    if (root.GetAttribute("resultstring") == "Success")
                    {
                        connectedToSocket = true;
                        connectedToManager = true;
                        updateConnectionLED = true;

                        try
                        {
                            // A Success reply to setproperty carries object and value on its first
                            // child. When those are missing, the exception sends the reply to task
                            // decoding instead.
                            replyMsg = new AlrotecMsg(AlrotecMsgType.SET_OBJECT_VAL, root.ChildNodes[0].Attributes["object"].Value, root.ChildNodes[0].Attributes["value"].Value, "");
                        }
                        catch
                        {
                            DecodeTasksFromXml(root);
                        }
                    }

                }
                else if (type == "event")
                {
                    foreach (XmlNode childNode in root.ChildNodes)
                    {
                        if (childNode.Name == "propertychanges")
                        {
                            foreach (XmlNode _propertyNode in childNode)
                            {
                                if (_propertyNode.Name == "property")
                                {
                                    XmlNode subpropNode = null;
                                    {
                                        // If a property has several subprop children, the last one
                                        // is used.
                                        foreach (XmlNode childPropertyNode in _propertyNode)
                                        {
                                            if (childPropertyNode.Name == "subprop")
                                            {
                                                subpropNode = childPropertyNode;
                                            }
                                        }
                                    }

                                    string objectName = _propertyNode.Attributes["object"].Value;
                                    string objectValue = _propertyNode.Attributes["value"].Value;

                                    // Shared objects are updated for every property, whether or
                                    // not the app is live.
                                    AlrotecUnity.SetAlrotecObject(_propertyNode);

                                    if (isLive)
                                    {
                                        AlrotecMsg rxMsg = new AlrotecMsg(AlrotecMsgType.SET_OBJECT_VAL, _propertyNode, subpropNode);
                                        if (objectName == "NAVIGATION") // page navigation from Manager: NextPage, PrevPage, FirstPage, LastPage or GoToPage;<page name>
                                        {
                                            // The value is split at ';'. For example,
                                            // "GoToPage;Main" gives "GoToPage" and "Main", and
                                            // "NextPage" gives "NextPage" and an empty string.
                                            rxMsg = new AlrotecMsg(AlrotecMsgType.NAVIGATION, objectValue.Split(';')[0], objectValue.Contains(";") ? objectValue.Split(';')[1] : "");
                                        }

                                        bool duplicateRx = false;

                                        lock (txBufferQueue)
                                        {
                                            foreach (KeyValuePair<AlrotecMsg, float> entry in txBufferQueue)
                                            {
                                                // A received value counts as an echo of our own send
                                                // when the name matches and either the text matches
                                                // or the value converted by
                                                // WidgetHelper.StringToFloat and written back out
                                                // matches. The matched entry is removed, so each
                                                // send absorbs only one echo.
                                                if (entry.Key.name == rxMsg.name &&
                                                    (entry.Key.value == rxMsg.value ||
                                                    WidgetHelper.StringToFloat(rxMsg.value).ToString() == entry.Key.value))
                                                {
                                                    txBufferQueue.Remove(entry.Key);
                                                    duplicateRx = true;
                                                    break;
                                                }
                                            }
                                        }

                                        lock (rxMsgQueue)
                                        {
                                            if (!duplicateRx)
                                            {
                                                // A value for an object that is already pending
                                                // overwrites the queued value, so the consumer only
                                                // sees the latest value.
                                                for (int i = 0; i < rxMsgQueue.Count; i++)
                                                {
                                                    if (rxMsg.name == rxMsgQueue[i].name)
                                                    {
                                                        duplicateRx = true;
                                                        rxMsgQueue[i].value = rxMsg.value;
                                                    }
                                                }
                                            }

                                            if (!duplicateRx)
                                            {
                                                // An event that repeats the object and value of the
                                                // last Success reply is not queued.
                                                if (replyMsg == null || rxMsg.name != replyMsg.name || rxMsg.value != replyMsg.value)
                                                {
                                                    rxMsgQueue.Add(rxMsg);
                                                }
                                            }

                                            if (replyMsg != null)
                                            {
                                                // Clearing the name after the first property
                                                // processed limits the reply suppression to a single
                                                // event.
                                                replyMsg.name = "";
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Message has been decoded, Rest
                endIndex = m_ReceivedMessage.IndexOf("</opencap>");
            }
        } 
        while (endIndex != -1);
    }

    /// <summary>
    /// This method fetches a copy of the pending messages in a
    /// synchronized fashion, therefore it is ok to call it from another
    /// thread than Unity's main MonoBehaviour thread.
    /// </summary>
    /// <returns></returns>
    public List<AlrotecMsg> getMessage() {
        // The copy and the clear happen under one lock, so a message that arrives meanwhile ends
        // up either in this batch or in the next one, and is never lost between them.
        List<AlrotecMsg> recvMsgQueue = new List<AlrotecMsg>();

        lock (rxMsgQueue)
        {
            for (int i = 0; i < rxMsgQueue.Count; i++)
            {
                recvMsgQueue.Add(rxMsgQueue[i]);
            }

            rxMsgQueue.Clear();
        }

        return recvMsgQueue;
    }

    /// <summary>
    /// This method takes in a message in a synchronized fashion.
    /// </summary>
    /// <param name="msg"></param>
    public void setMessage(AlrotecMsg msg) {
        // The lock pairs with the locks in getMessage and MessageReceived on the other queue, so
        // callers on any thread can add messages.
        lock (txMsgQueue)
        {
            txMsgQueue.Add(msg);
        }
    }

    /// <summary>
    /// This method closes the connection.
    /// </summary>
    public void CloseClient() {
        connectedToSocket = false;
        connectedToManager = false;
        updateConnectionLED = true;

        // The stream is cleared first, so the send methods stop writing before the client is
        // closed.
        m_NetStream = null;

        TcpClient client = m_Client; // taken once: the other thread may close it and set null meanwhile
        if (client != null)
        {
            lock (client)
            {
                client.Close();

                // m_Client is set to null only when it is still this client, so a newer client
                // created by StartConnection meanwhile is kept.
                if (m_Client == client)
                {
                    m_Client = null;
                }
            }
        }
        if (OnClientClosed != null)
        {
            OnClientClosed();
        }
    }

    public async void CLoseWebsockset()
    {
        connectedToSocket = false;
        connectedToManager = false;
        updateConnectionLED = true;

        // Closing the output leaves the old socket in a state that is not Open. StartConnection
        // then creates a new socket, and when the old receive loop fails its catch finds it has
        // been replaced and does not reconnect.
        if (clientWebSocket != null && (clientWebSocket.State == WebSocketState.Open || clientWebSocket.State == WebSocketState.CloseReceived)) // an aborted socket can't be closed, only replaced
        {
            await clientWebSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
        }
        StartConnection();
    }


    // String Methods
    public void ConnectionTickBox()
    {
        // Deactivating and reactivating the tickbox runs its OnDisable and OnEnable again before
        // its state is read.
        tickbox.SetActive(false);
        tickbox.SetActive(true);
        isLive = tickbox.GetComponent<Toggle>().isOn;
        // The page grid is shown only in edit mode, that is, when not live.
        PanelManager.allPagesObj.GetComponent<GridControl>().SetGridActive(!isLive);

        var currentPage = pageManager.GetCurrentPage();
        // Without a current page with bound child widgets there is nothing to enable or disable.
        if (currentPage == null || currentPage.boundObject == null || currentPage.boundObject.transform.childCount == 0) {
            return;
        }

        if (currentPage.boundObject != null)
        {
            foreach (Transform element in currentPage.boundObject.transform)
            {
                AlterWidgetComponents(element.gameObject, isLive);
            }
        }
    }

    public void SetIsLive(bool _value) {
        isLive = _value;
        tickbox.GetComponent<Toggle>().isOn = isLive;
    }

    public void AlterWidgetComponents(GameObject widget, bool state)
    {
        // Only objects tagged "widget" are changed. Recursion also stops at any untagged child, so
        // widgets nested under it are not reached.
        if (widget.tag != "widget") return;

        //Button
        if (widget.GetComponent<Button>())
        {
            // Button, Slider and RadialSlider are checked in that order, and only the first one
            // found is toggled. TwoStateButtonManager is toggled independently of them.
            widget.GetComponent<Button>().enabled = state;
        }
        //Slider
        else if (widget.GetComponent<Slider>())
        {
            widget.GetComponent<Slider>().enabled = state;
        }
        //Knob
        else if (widget.GetComponent<Michsky.UI.ModernUIPack.RadialSlider>())
        {
            widget.GetComponent<Michsky.UI.ModernUIPack.RadialSlider>().enabled = state;
        }
        //ToggleButton
        if (widget.GetComponent<TwoStateButtonManager>())
        {
            widget.GetComponent<TwoStateButtonManager>().enabled = state;
        }

        //Child object - For nested widget toggling on/off
        if (widget.transform.childCount > 0)
        {
            foreach (Transform element in widget.transform)
            {
                AlterWidgetComponents(element.gameObject, state);
            }
        }

        //If Handle is still visible this will delete it
        if (widget.transform.Find("Handles"))
        {
            // Find looks only at direct children named "Handles". Destroy takes effect at the end
            // of the frame.
            Destroy(widget.transform.Find("Handles").gameObject);
        }
    }

    private void DecodeTasksFromXml(XmlNode _root) {
        // Each level is checked first, so indexing [0] cannot fail. The object nodes are expected
        // as children of the first grandchild of the reply root.
        if (_root.ChildNodes.Count > 0 && _root.ChildNodes[0].ChildNodes.Count > 0 && _root.ChildNodes[0].ChildNodes[0].ChildNodes.Count > 0) {
            foreach (XmlNode node in _root.ChildNodes[0].ChildNodes[0]) {
                try {
                    // A node without one of these attributes throws when read. The empty catch
                    // then skips it and continues with the next node.
                    bool isTask = node.Attributes["Type"].Value == "Task";
                    if (isTask) {
                        string name = node.Attributes["Name"].Value;
                        string value = node.Attributes["Value"].Value;
                        string description = node.Attributes["Description"].Value;

                        bool findMatch = false;
                        foreach(var task in AlrotecUnity.allSharedTasks) {
                            // A task whose name is already in the list is not added again, even if
                            // its value or description differ.
                            if(task[0] == name) {
                                findMatch = true;
                                break;
                            }
                        }

                        if(!findMatch) {
                            string[] taskByReply = new string[] {name, value, description };
                            AlrotecUnity.allSharedTasks.Add(taskByReply);
                            // Asks the menu to rebuild its shared list after a new task has been
                            // added.
                            PanelManager.menu.updateSharedList = true;
                        }
                    }

                }
                catch {
                }
            }
        }
    }

    public void RefreshGroups() {
        // Regrouping is handled by the menu's ApplySettings.
        PanelManager.menu.ApplySettings();
    }

    public async void GetHttpRequestString(Uri _uri)
    {
        string responseString = "";

        using (var httpClient = new System.Net.Http.HttpClient())
        {
            System.Net.Http.HttpResponseMessage response = await httpClient.GetAsync(_uri);

            // On a non-success status, responseString stays empty and is still passed to
            // LoadXmlString.
            if (response.IsSuccessStatusCode)
            {
                responseString = await response.Content.ReadAsStringAsync();
            }
        }
        AlrotecXmlNode.LoadXmlString(responseString);
    }
}
