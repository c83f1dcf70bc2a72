using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Net.Sockets;
using System;
using UnityEngine.Events;
using TMPro;
using UnityEngine.SceneManagement;

public class AlrotecUnity : MonoBehaviour
{
    public AlrotecCommunicator communicator;

    public enum AlrotecMsgType
    {
        NOTHING,
        SET_OBJECT_VAL,
        START_TASK,
        PAUSE_TASK,
        STOP_TASK,
        NAVIGATION
    }

    /// <summary>
    /// The XML type mapping in this file never produces DEFUALT, BOOL, LIST or LIST_SELECTION. Any
    /// unrecognised type name becomes STRING.
    /// </summary>
    public enum SharedVarType
    {
        DEFUALT,
        INT,
        STRING,
        FLOAT,
        ENUM,
        TIME,
        DATE,
        BOOL,
        LIST,
        LIST_SELECTION
    }

    // Nessage place holders.
    public class AlrotecMsg
    {
        public AlrotecMsgType type;
        public SharedVar sharedVarObj;
        public string name;
        public string value;
        public string property;

        public XmlNode xmlSubProp;

        /// <summary>
        /// The default message carries property "value". The other constructors take the property
        /// from their argument instead.
        /// </summary>
        public AlrotecMsg()
        {
            type = AlrotecMsgType.NOTHING;
            property = "value";
            name = "";
            value = "";
        }

        public AlrotecMsg(AlrotecMsgType _type, string _name, string _value, string _property = "", XmlNode _xmlSubProp = null)
        {
            type = _type;
            name = _name;
            value = _value;
            property = _property;
            xmlSubProp = _xmlSubProp;
        }

        public AlrotecMsg(AlrotecMsgType _type, string _name, string _value, string _property, SharedVar _sharedVar, XmlNode _xmlSubProp = null)
        {
            type = _type;
            name = _name;
            value = _value;
            property = _property;
            xmlSubProp = _xmlSubProp;
            sharedVarObj = _sharedVar;
        }

        /// <summary>
        /// _xmlSubProp is required despite its default, because its "type" attribute sets the
        /// variable type and a null throws. _node needs "object" and "value" attributes.
        /// </summary>
        public AlrotecMsg(AlrotecMsgType _type, XmlNode _node, XmlNode _xmlSubProp = null)
        {
            type = _type;
            name = _node.Attributes["object"].Value;
            value = _node.Attributes["value"].Value;
            property = "";
            xmlSubProp = _xmlSubProp;

            // Get the variable type.
            string varType = _xmlSubProp.Attributes["type"].Value;

            SharedVarType sharedType = SharedVarType.STRING;

            if (varType == "IntegerData") sharedType = SharedVarType.INT;
            else if (varType == "EnumData") sharedType = SharedVarType.ENUM;
            else if (varType == "RealData") sharedType = SharedVarType.FLOAT;
            else if (varType == "TimeData") sharedType = SharedVarType.TIME;
            else if (varType == "DateData") sharedType = SharedVarType.DATE;

            // Handle the enum type seperatly.
            if (sharedType == SharedVarType.ENUM)
            {
                // Get a list of all enum items.
                XmlNode enumItems = _node.ChildNodes[0].ChildNodes[0];

                // Extract their pairs as a list.
                List<string[]> enumList = new List<string[]>();
                // Write down a list of enum [name, value] pairs.
                foreach (XmlNode node in enumItems)
                {
                    // Items are read from the first child of _node's first child. Each item must
                    // carry "Name" and "Value" attributes and is stored as [name, value] in
                    // document order.
                    enumList.Add(new string[] { node.Attributes["Name"].Value, node.Attributes["Value"].Value });
                }

                sharedVarObj = new SharedVar(sharedType, value, enumList);
            }
            else
            {
                sharedVarObj = new SharedVar(sharedType, value);
            }
        }
    }

    // Store the last message sent rather than spamming the console.
    private AlrotecMsg lastMsgSent;
    // Store the last televised value for checking when its changed (e.g. on a marquee).
    private float currentValue;
    private float lastValue;
    // Need to know when message counters are incremented and by how much.
    private static int rxMsgCount;
    private static int txMsgCount;
    // Need to know when a GameObject was updated from the manager to avoid looping between published value and actual value.
    GameObject gameObjectBeingUpdatedFromManager;

    // Dictionary<string, SharedVar> --> pairs of [object name : value     ]
    //  eg.                                         ("Global/TimeRemain"    ,"30" )
    public static Dictionary<string, SharedVar> allSharedVars;
    /// <summary>
    /// These collections are static but created in Awake. Using them before any Awake throws, and
    /// each Awake replaces them, dropping earlier entries.
    /// </summary>
    public static List<string[]> allSharedTasks;

    // Used to convert device names to value IDs. 
    // Now just lumped into the values above.
    public static Dictionary<string,string> allSharedDevices;


    /// <summary>
    /// Clears variables only; tasks and the connection are left as they are.
    /// </summary>
    public static void ResetAlrotecObjects(){
        allSharedVars.Clear();
    }

    public static void FullResetSharedGroups(){
        allSharedVars.Clear();
        allSharedTasks.Clear();

        PanelManager.communicator.Disconnect();
        PanelManager.communicator.connectToOpenCap();
    }

    private void Awake()
    {
        allSharedVars = new Dictionary<string, SharedVar>();
        allSharedTasks = new List<string[]>();
    }


    /// <summary>
    /// Only &lt;property&gt; nodes are handled and others are ignored. The type comes from the
    /// first child's "type" attribute, so that child must exist.
    /// </summary>
    public static void SetAlrotecObject(XmlNode _node)
    {
        if (_node.Name == "property")
        {
            string shareName = _node.Attributes["object"].Value;
            string varVal = _node.Attributes["value"].Value;

            // Get the variable type.
            string varType = _node.ChildNodes[0].Attributes["type"].Value;

            SharedVarType type = SharedVarType.STRING;

            if (varType == "IntegerData") type = SharedVarType.INT;
            else if (varType == "EnumData") type = SharedVarType.ENUM;
            else if (varType == "RealData") type = SharedVarType.FLOAT;
            else if (varType == "TimeData") type = SharedVarType.TIME;
            else if (varType == "DateData") type = SharedVarType.DATE;


            SharedVar sharedVarObj;

            // Handle the enum type seperatly.
            if (type == SharedVarType.ENUM)
            {
                // Get a list of all enum items.
                XmlNode enumItems = _node.ChildNodes[0].ChildNodes[0];

                // Extract their pairs as a list.
                List<string[]> enumList = new List<string[]>();
                // Write down a list of enum [name, value] pairs.
                foreach (XmlNode node in enumItems)
                {
                    enumList.Add(new string[] { node.Attributes["Name"].Value, node.Attributes["Value"].Value });
                }

                // Create a new SharedVar object.
                sharedVarObj = new SharedVar(type, varVal, enumList);
            }
            else
            {
                sharedVarObj = new SharedVar(type, varVal);
            }

            // Check if the list contains an entry to the property.
            if (allSharedVars.ContainsKey(shareName))
            {
                // An existing name gets a new SharedVar object, so code holding the old one won't
                // see the new value.
                allSharedVars[shareName] = sharedVarObj;
            }
            else
            {
                allSharedVars.Add(shareName, sharedVarObj);
                // The menu's name list only changes when a new name appears, not on value changes.
                PanelManager.menu.updateSharedList = true;
            }
        }
    }


    private void UpdateAlrotecObject()
    {
        
    }


    /// <summary>
    /// An unknown name gives "", the same as a variable whose value is empty.
    /// </summary>
    public static string GetAlrotecObject(string _xmlObjName)
    {
        if (allSharedVars.ContainsKey(_xmlObjName))
        {
            return allSharedVars[_xmlObjName].GetValue();
        }
        return "";
    }


    public static List<string> GetAllAlrotecObjectNames()
    {
        List<string> returnList = new List<string>();

        try
        {
            // Getting all the names is easy just extract all the keys.
            foreach(KeyValuePair<string,SharedVar> ent in allSharedVars){
                returnList.Add(ent.Key);
            }
        }
        catch
        {
            Debug.LogWarning("AlrotecUnity::GetAllMV -> failed to convert dictonary to list");
        }
        

        return returnList;
    }


    public static List<string> GetAllTaskNames()
    {
        List<string> returnList = new List<string>();

        try
        {
            foreach (string[] item in allSharedTasks)
            {
                // The task name is the first element of each entry. An empty entry throws, is
                // caught, and the names gathered so far are returned.
                returnList.Add(item[0]);
            }
        }
        catch
        {
            Debug.LogWarning("AlrotecUnity::GetAllTasks -> failed to convert get list");
        }

        return returnList;
    }


    public void LoadScene(int _index)
    {
        SceneManager.LoadScene(_index);
    }


    // Start is called before the first frame update
    void Start()
    {
        lastMsgSent = new AlrotecMsg();
        lastValue = -1;
    }

    public void SendMsg(GameObject _sender, AlrotecMsgType _type, string _name, string _value = "", string _property = "value", SharedVar _sharedVar = null)
    {
        // Drops anything a connector sends while Update is passing it a manager message, so the
        // value isn't echoed back. While no delivery runs the field is null, so a null sender also
        // sends nothing. txMsgCount counts only messages past this check.
        if (_sender == this.gameObjectBeingUpdatedFromManager) return;

        AlrotecMsg newMsg = new AlrotecMsg(_type, _name, _value, _property, _sharedVar);
        txMsgCount++;

        // Loop through all the widgets and see if they have a alroteccontroller attached.
        foreach (Widget wid in Widget.allWidgets)
        {
            try
            {
                // The sender's own bound object is skipped. A failure on one widget is logged and
                // the loop goes on.
                if (wid.boundObject != null && wid.boundObject.GetComponent<AlrotecConnector>() 
                    && wid.boundObject != _sender)
                {
                    wid.boundObject.GetComponent<AlrotecConnector>().AlrotecMessage(wid, newMsg);
                }
            }
            catch
            {
                Debug.LogWarning("AlrotecUnity -> SendMsg() failed on " + wid.GetAttrib(XmlAttrib.nameKey.key));
            }
        }
        lastMsgSent = newMsg;

        if (GetComponent<WebSocketFromJava>()) // a WebGL build: the browser's link sends it
        {
            GetComponent<WebSocketFromJava>().txMsgQueueWebsockets.Add(newMsg);
            return;
        }
        // Reached only without WebSocketFromJava, and then an AlrotecCommunicator must be on this
        // object.
        gameObject.GetComponent<AlrotecCommunicator>().setMessage(newMsg);
    }


    // Called when a marquee objects receives a message.
    public void MarqueeMessage(string _sharedVar, string _value)
    {
        // Extract the nav name and widget name.
        string[] vals = _sharedVar.Split('.');
        // Check it had details on the nav name.
        if (vals.Length == 2)
        {
            // Get rid of the controlling character.
            vals[0] = vals[0].Replace("~", string.Empty);
            // Get the widget.
            Widget wid = Widget.GetWidget(vals[0]);
            // Expects "widget.attribute": "~Clock.text" updates attribute "text" of widget
            // "Clock". Names with any other number of dots are ignored, every "~" is removed, and
            // unknown widgets are skipped.
            if (wid != null)
            {
                // Update the widget's value.
                wid.UpdateAttrib(vals[1], _value, true);
            }
        }
    }


    // Update is called once per frame
    void Update()
    {
        // Look out for icoming data = should just be control messages.
        List<AlrotecMsg> msg = gameObject.GetComponent<AlrotecCommunicator>().getMessage();
        if (GetComponent<WebSocketFromJava>()) // a WebGL build: and what the browser's link received
        {
            // Copied before the queue is cleared, so each message is handled once, after the
            // communicator's messages.
            msg.AddRange(GetComponent<WebSocketFromJava>().rxMsgQueueWebsockets);
            GetComponent<WebSocketFromJava>().rxMsgQueueWebsockets.Clear();
        }
        for (int i = 0; i < msg.Count; i++)
        {
            // Navigation names are matched exactly, and unknown names do nothing. Navigation
            // messages are never passed to connectors.
            if(msg[i].type == AlrotecMsgType.NAVIGATION){
                if(msg[i].name == "NextPage") PanelManager.pageManager.NextPage();
                if(msg[i].name == "PrevPage") PanelManager.pageManager.PrevPage();
                if(msg[i].name == "FirstPage") PanelManager.pageManager.GoToFirstPage();
                if(msg[i].name == "LastPage") PanelManager.pageManager.GoToLastPage();
                if(msg[i].name == "GoToPage") PanelManager.pageManager.GoToPage(msg[i].value, true);
            } else {
                foreach(Widget wid in Widget.allWidgets){
                    if(wid.boundObject != null && wid.boundObject.GetComponent<AlrotecConnector>()){
                        // Marks the target during delivery so SendMsg ignores anything it sends in
                        // response. The mark is cleared afterwards.
                        gameObjectBeingUpdatedFromManager = wid.boundObject;
                        wid.boundObject.GetComponent<AlrotecConnector>().AlrotecMessage(wid,msg[i]);
                        gameObjectBeingUpdatedFromManager = null;
                    }
                }
            }
        }
    }

    public void CheckMoving(bool moving)
    {
    }


    // Holder for all shared variable information.
    public class SharedVar
    {
        private string value;
        private SharedVarType type;
        /// <summary>
        /// Stays null unless the three-argument constructor is used.
        /// </summary>
        private List<string[]> enumItems;

        public SharedVar(SharedVarType _type, string _value)
        {
            this.type = _type;
            this.value = _value;
        }

        public SharedVar(SharedVarType _type, string _value, List<string[]> _enumItems)
        {
            this.type = _type;
            this.value = _value;
            this.enumItems = _enumItems;
        }

        public string GetValue()
        {
            return value;
        }

        public void SetValue(string _value)
        {
            this.value = _value;
        }

        public SharedVarType GetVarType()
        {
            return this.type;
        }

        public List<string[]> GetItems()
        {
            // Returns the stored list itself, so a caller's changes alter this variable's items.
            return this.enumItems;
        }
    }
}
