using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using System.Text; //Encoding
using System; // StringSplitOptions
using System.Xml; //XmlDocument etc
using System.Xml.XPath; //XPathDocument etc
using System.Security; //SecurityElement
using static AlrotecUnity;
using System.Linq;

/// <summary>
/// Bridges the server's opencap XML protocol to the scene through JavaScript functions imported
/// below. Outgoing commands are collected in txMsgQueueWebsockets. Incoming property changes are
/// applied to the UI and queued in rxMsgQueueWebsockets.
/// </summary>
public class WebSocketFromJava : MonoBehaviour
{

    #region VARIABLES
    public Text text;
    bool msgRecieved = false;
    bool msgSent = false;
    float rxMsgLastRecieved = 0.0f;
    bool rxMsgLedOn = false;
    float flashTimeS = 0.5f;
    int totalrxMsg = 0;
    public GameObject txMsgLED;
    public GameObject txMsgLabel;
    float txMsgLastSent = 0.0f;
    bool txMsgLedOn = false;
    int timeoutS = 5;
    int totaltxMsg = 0;
    public PageManager pageManager;
    public GameObject tickbox;

    public static bool isLive = true;

    //IP address state variables
    private bool connectedToSocket = false;
    private bool connectedToManager = false;
    private bool tryConnect = false;
    public GameObject ipAddressInputField;

    //import objects 
    public PanelManager panelManager;

    private bool updateConnectionLED = true;

    //Socket handling
    Queue<string> recvList = new Queue<string>();

    #region ALROTEC LIB
    public List<AlrotecMsg> txMsgQueueWebsockets;
    public List<AlrotecMsg> rxMsgQueueWebsockets;
    AlrotecMsg replyMsg;
    #endregion

    #endregion

    #region JAVASCRIPT DLL IMPORTS
    /// <summary>
    /// "__Internal" binds these functions to code linked into the player build itself, not to a
    /// separate native library file.
    /// </summary>
    [DllImport("__Internal")]
    private static extern void WebSocketInit();

    [DllImport("__Internal")]
    private static extern void WebSocketSend(string message);

    /// <summary>
    /// Returns null once nothing is pending; the drain loop in RecvEvent stops on that null.
    /// </summary>
    [DllImport("__Internal")]
    private static extern string WebSocketRecv();

    [DllImport("__Internal")]
    private static extern bool CheckConnection();
    #endregion

    /// <summary>
    /// Awake runs before any Start, so other components can add to both queues from their own
    /// Start.
    /// </summary>
    void Awake()
    {
        //start javascript code to connect via websocket to the alrotec server
        WebSocketInit();


        txMsgQueueWebsockets = new List<AlrotecMsg>();
        rxMsgQueueWebsockets = new List<AlrotecMsg>();

    }

    /// <summary>
    /// The coroutine is started by its name string, so renaming RecvEvent breaks it without a
    /// compile error.
    /// </summary>
    void Start()
    {
        //Start a websocket connection via javascript with the following strings.
        WebSocketSend("<opencap type='command'> <connect netid='mopencapapi' timeout='50' user='' password='' sharedgroup='Group1' acceptevents='1' protocolversion='1.1' /> </opencap>");
        //Routines run on the main thread, and yield return null; is like an await until the next update loop. 
        StartCoroutine("RecvEvent");

        return;
    }

    void RecvString(string message)
    {
        //Don't use this function anymore - was here for debugging. 
    }


    #region WEBSOCKET


    /// <summary>
    /// This function sends a string message to the server. Returns nothing 
    /// </summary>
    /// <param name="_msg"></param>
    public void Send(string _msg)
    {
        WebSocketSend(_msg);
    }

    //This function checks for new events in the TX queue. If there are new events, it iterates through them
    // and skips messages of type NOTHING (0). For every other message it checks all messages in the queue after that
    // message. If a message after that message has the same name, property and type, the earlier message is dropped and the later one is sent instead. The idea here is to remove erroneous set object value messages,
    // as we want to set the object to its most final value. 
    void Update()
    {
        // Collapses repeated commands queued this frame. Entries match on name, property and type,
        // never on value, and the last value is sent in the first one's place. Example: [A=1, B=2,
        // A=3] sends A=3 then B=2; the third entry is then skipped because it was marked NOTHING.
        // AlrotecMsg is compared with null elsewhere, so it is a reference type and the marks are
        // seen through the list.
        if (txMsgQueueWebsockets.Count > 0)
        {
            int i = 0;
            while (i < txMsgQueueWebsockets.Count)
            {
                AlrotecMsg msg = txMsgQueueWebsockets[i];

                if (msg.type != AlrotecMsgType.NOTHING)
                {
                    int k = i + 1;
                    while (k < txMsgQueueWebsockets.Count)
                    {
                        AlrotecMsg msgItem = txMsgQueueWebsockets[k];
                        if (msgItem.name == msg.name && msgItem.property == msg.property && msgItem.type == msg.type)
                        {
                            msg.type = AlrotecMsgType.NOTHING;
                            msg = msgItem;
                        }
                        k++;
                    }
                    SendMessageToServer(msg);
                    msg.type = AlrotecMsgType.NOTHING;
                }
                i++;
            }

            // Everything queued this frame is discarded here, including messages
            // SendMessageToServer did not send.
            txMsgQueueWebsockets.Clear();
        }
    }

    /// <summary>
    /// Drains every string the JavaScript side holds each frame but handles only one per frame, so
    /// a backlog of five strings takes five frames.
    /// </summary>
    IEnumerator RecvEvent()
    {
        while (true)
        {
            string jsMsg;
            while ((jsMsg = WebSocketRecv()) != null)
            {
                recvList.Enqueue(jsMsg);
            }

            if (recvList.Count > 0)
            {
                string recvStr = recvList.Dequeue();
                MessageReceived(recvStr);
            }

            yield return null; //Wait until the next frame

        }
    }

    /// <summary>
    /// Takes a alrotec message and converts it into an XML protocol message and, when connected, sends it to the server.
    /// </summary>
    /// <param name="sendMsg"></param>
    public void SendMessageToServer(AlrotecMsg sendMsg)
    {
        // Counted before the type switch, so NOTHING messages and messages dropped while
        // disconnected are included.
        msgSent = true;
        totaltxMsg++;

        string txStr = "";

        // ENUM values are translated in place from item[0] to item[1] before the XML is built; a
        // value with no matching item is sent unchanged.
        if (sendMsg.sharedVarObj != null)
        {
            if (sendMsg.sharedVarObj.GetVarType() == SharedVarType.ENUM)
            {
                foreach(var item in sendMsg.sharedVarObj.GetItems())
                {
                    if (item[0] == sendMsg.value)
                    {
                        sendMsg.value = item[1];
                        break;
                    }
                }
            }
        }

        switch (sendMsg.type)
        {
            case AlrotecMsgType.SET_OBJECT_VAL:
                // SecurityElement.Escape turns &, <, >, " and ' into entities, which keeps each
                // value inside its single-quoted attribute.
                txStr = $"<opencap type='command'> <setproperty object='{SecurityElement.Escape(sendMsg.name)}' property='{SecurityElement.Escape(sendMsg.property)}' value='{SecurityElement.Escape(sendMsg.value)}'/> </opencap>";
                break;
            case AlrotecMsgType.START_TASK:
                txStr = $"<opencap type='command'> <perform object='{SecurityElement.Escape(sendMsg.name)}' action='starttask'/> </opencap>";
                break;
            case AlrotecMsgType.PAUSE_TASK:
                txStr = $"<opencap type='command'> <perform object='{SecurityElement.Escape(sendMsg.name)}' action='pausetask'/> </opencap>";
                break;
            case AlrotecMsgType.STOP_TASK:
                txStr = $"<opencap type='command'> <perform object='{SecurityElement.Escape(sendMsg.name)}' action='stoptask'/> </opencap>";
                break;
            default:
                return; // We get AlrotecMsgType.NOTHING here

        }

        // When the connection is down the message is neither kept nor retried.
        if (CheckConnection())
        {
            Send(txStr);
        }
    }


    /// <summary>
    /// This function processes any messages from the server in the recvList. This function
    /// decodes the xml text into alrotec messages - and processes them appropriately
    /// </summary>
    /// <param name="_msg"></param>
    void MessageReceived(string _msg)
    {
        msgRecieved = true;
        totalrxMsg++;

        int openCapEndPos = 0;

        // One frame may hold several concatenated opencap documents. len adds the 10 characters of
        // "</opencap>", so an end tag found at index 30 cuts out characters 0 to 39. Text after
        // the last end tag is dropped when the loop ends and is not kept for the next call.
        while ((openCapEndPos = _msg.IndexOf("</opencap>")) != -1)
        {
            int len = openCapEndPos + 10;

            string xmlStr = _msg.Substring(0, len);

            try
            {
                // The document is removed before it is parsed, so the continue on bad XML still
                // moves on to the next document instead of looping on the same one.
                _msg = _msg.Remove(0, len);
            }
            catch
            {
                Debug.Log("ASSERT : m_ReceivedMessage.Remove(0, len)");
                _msg = "";
            }

            _msg = _msg.Trim();

            XmlDocument doc = new XmlDocument();

            //Bad XML from server... just 'continue;'
            try
            {
                doc.LoadXml(xmlStr);
            }
            catch (Exception)
            {
                Debug.Log("Bad XML: " + xmlStr);
                continue;
            }


            XmlElement root = doc.DocumentElement;//openCapNode
            string mType = root.GetAttribute("type");
            if (mType == "reply")
            {
                string result = root.GetAttribute("resultstring");
                if (result == "Success")
                {
                    connectedToManager = true;
                    updateConnectionLED = true;
                    try
                    {
                        // A Success reply whose first child has object and value attributes is
                        // kept as replyMsg, so its echoed property change can be skipped below.
                        // Any other shape throws and is read as a task list; replyMsg then keeps
                        // its previous value.
                        replyMsg = new AlrotecMsg(AlrotecMsgType.SET_OBJECT_VAL, root.ChildNodes[0].Attributes["object"].Value,
                            root.ChildNodes[0].Attributes["value"].Value);
                    }
                    catch
                    {
                        DecodeTasksFromXml(root);
                        continue;
                    }
                    Debug.Log("reply success");

                }
                else if (result == "Operation Pending")
                {
                    Debug.Log("Pending");
                }
                else
                {
                    Debug.Log("Failed");
                }
            }

            else if (mType == "event")
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name == "propertychanges")
                    {
                        foreach (XmlNode propertyNode in node)
                        {
                            if (propertyNode.Name == "property")
                            {
                                XmlNode subpropNode = null;
                                foreach (XmlNode childPropertyNode in propertyNode)
                                {
                                    if (childPropertyNode.Name == "subprop")
                                    {
                                        subpropNode = childPropertyNode;
                                    }
                                }

                                // The object and value attributes are required; nothing in this
                                // method catches the exception when one is missing.
                                string objectName = propertyNode.Attributes["object"].Value;
                                string objectValue = propertyNode.Attributes["value"].Value;


                                AlrotecUnity.SetAlrotecObject(propertyNode);

          
                                text.text = propertyNode.OuterXml;

                                // When isLive is false the UI is still updated above, but nothing
                                // is queued.
                                if (isLive)
                                {
                                    AlrotecMsg msg = new AlrotecMsg(AlrotecMsgType.SET_OBJECT_VAL, propertyNode, subpropNode);
                                    bool objectFoundInBuffer = false;

                                    // The lock only excludes other code that locks this same list.
                                    lock (rxMsgQueueWebsockets)
                                    {
                                        // An entry already queued under the same name gets the new
                                        // value instead of a second entry being added; property is
                                        // not compared.
                                        for (int j = 0; j < rxMsgQueueWebsockets.Count; j++)
                                        {
                                            if (msg.name == rxMsgQueueWebsockets[j].name)
                                            {
                                                objectFoundInBuffer = true;
                                                rxMsgQueueWebsockets[j].value = msg.value;
                                            }
                                        }
                                        if (!objectFoundInBuffer)
                                        {
                                            // A change that repeats the last reply's name and
                                            // value is not queued. Clearing replyMsg.name
                                            // afterwards limits this to the first property change
                                            // after a reply.
                                            if (replyMsg != null && msg.name == replyMsg.name && msg.value == replyMsg.value)
                                            {

                                            }
                                            else
                                            {
                                                rxMsgQueueWebsockets.Add(msg);
                                            }
                                        }
                                        if (replyMsg != null)
                                            replyMsg.name = "";
                                    }

                                }
                            }
                        }
                    }
                }
            }


            openCapEndPos = _msg.IndexOf("</opencap>");

        };

    }

    /// <summary>
    /// This functions adds tasks to the AllTasks collection for dropdown menus to use, 
    /// taking tasks from an XML message.
    /// This is called by xml messages that were detected from MessageReceived() 
    /// </summary>
    /// <param name="_root"></param>
    void DecodeTasksFromXml(XmlNode _root)
    {

        // Expected shape: root, first child, first grandchild holding the task properties. These
        // count checks keep the indexing from throwing.
        if (_root.ChildNodes.Count > 0)
        {
            if (_root.ChildNodes[0].ChildNodes.Count > 0)
            {
                if (_root.ChildNodes[0].ChildNodes[0].ChildNodes.Count > 0)
                {
                    foreach (XmlNode prop in _root.ChildNodes[0].ChildNodes[0])
                    {
                        // A node missing Type, Name, Value or Description throws and only that
                        // node is skipped. A non-element node has null Attributes and is skipped
                        // the same way.
                        try
                        {
                            if (prop.Attributes["Type"].Value == "Task")
                            {
                                string name = prop.Attributes["Name"].Value;
                                string value = prop.Attributes["Value"].Value;
                                string description = prop.Attributes["Description"].Value;

                                bool foundMatch = false;

                                // Tasks are keyed on name; the first one seen keeps its value and
                                // description.
                                foreach (string[] task in AlrotecUnity.allSharedTasks)
                                {
                                    if (task[0] == name)
                                    {
                                        foundMatch = true;
                                        break;
                                    }
                                }

                                if (!foundMatch)
                                {
                                    string[] taskArray = { name, value, description };
                                    AlrotecUnity.allSharedTasks.Add(taskArray);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }


    }

    #endregion

}
