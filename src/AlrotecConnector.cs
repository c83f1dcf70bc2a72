/*
 * Links a widget GameObject to one or more named shared objects and routes its clicks and incoming
 * messages. Awake picks an AlrotecType from the first recognised component on the widget. Start
 * builds the ordered object list and hands it to the graph component when the type is a graph. A
 * click on a task widget looks up a plugin action named in the widget's action attribute and calls
 * it with the widget's details. AlrotecMessage either applies a Marquee command to every widget
 * whose name matches a pattern, or updates the given widget from the message's shared variable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static AlrotecUnity;
using System.Linq;

//Class denoting widgets that hold a reference to either a sharedVariable in the Alrotec API. 
public class AlrotecConnector : MonoBehaviour //Component added to a widget when it is added 
{
	/// <summary>
	/// Awake sets at most one of these kinds; a widget with no recognised component keeps
	/// ALROTEC_UNKNOWN, the first member and so the field's default value.
	/// </summary>
	public enum AlrotecType
	{
		ALROTEC_UNKNOWN, ALROTEC_GRAPH, ALROTEC_LED, ALROTEC_SLIDER, ALROTEC_PADLOCK, ALROTEC_PROGRESS_BAR, ALROTEC_LIST, ALROTEC_ONOFF, ALROTEC_START_TASK, ALROTEC_PAUSE_TASK, 
		ALROTEC_STOP_TASK, ALROTEC_IMAGE, ALROTEC_INPUT_FIELD, ALROTEC_NOTIFICATION, ALROTEC_BUTTON, ALROTEC_HORIZONTALSELECTOR, ALROTEC_CANVAS,
		ALROTEC_GROUP, ALROTEC_MOVEABLE_WINDOW, ALROTEC_MODAL_WINDOW, ALROTEC_TOOLTIP, ALROTEC_TEXT, ALROTEC_ACTION_NEXT_PAGE, 
		ALROTEC_ACTION_PREVIOUS_PAGE, ALROTEC_ACTION_FIRST_PAGE, ALROTEC_ACTION_LAST_PAGE, ALROTEC_ACTION_GO_TO_PAGE, 
		ALROTEC_KEYPAD, ALROTEC_NDIRX, ALROTEC_DEVICE,
		ALROTEC_MENU, ALROTEC_MENUOPTION
	}

	/// <summary>
	/// AlrotecMessage treats message names starting with this text as bulk attribute updates rather
	/// than shared variable updates.
	/// </summary>
	static string marqueeCmdName = "Marquee";

    /// <summary>
    /// WidgetMemoryManager sets this right after adding the component, which is before Start reads
    /// it.
    /// </summary>
    [SerializeField] public string alrotecObject = "";

    PageManager pageManager;
	public AlrotecUnity alrotecUnity;
    private string lastValue;
    private AlrotecType alrotecType;

	#region PROPERTIES
	public string comment;
	public string toolTip;
	public List<string> extraObjects;
	#endregion

	List<string> alrotecObjects;

	public List<string> allAlrotecObjects;

	/// <summary>
	/// Reads the panel's static AlrotecUnity and PageManager once, so later changes to those fields
	/// are not seen here. The checks run in a fixed order and stop at the first match, so a widget
	/// with both a LED and a slider component is typed as a LED.
	/// </summary>
	void Awake()
	{
		alrotecUnity = PanelManager.alrotecUnity;
		pageManager = PanelManager.pageManager;

		if(gameObject.GetComponent<WindowGraph>())
		{
			alrotecType = AlrotecType.ALROTEC_GRAPH; 
		}
		else if (gameObject.GetComponent<AlrotecTypeLED>())
		{
			alrotecType = AlrotecType.ALROTEC_LED; 
		}
		else if (gameObject.GetComponent<AlrotecTypeSlider>())
		{
			alrotecType = AlrotecType.ALROTEC_SLIDER; 
		}
		else if (gameObject.GetComponent<AlrotecTypeProgressBar>())
		{
			alrotecType = AlrotecType.ALROTEC_PROGRESS_BAR; 
		}
		else if (gameObject.GetComponent<AlrotecTypeSwitch>() || gameObject.GetComponent<AlrotecTypeToggle>())
		{
			alrotecType = AlrotecType.ALROTEC_ONOFF; 
		}
		else if (gameObject.GetComponent<AlrotecTypeList>())
		{
			alrotecType = AlrotecType.ALROTEC_LIST;
		}
		else if (gameObject.GetComponent<AlrotecTypeImage>()) 
		{
			alrotecType = AlrotecType.ALROTEC_IMAGE;
		}
		else if (gameObject.GetComponent<AlrotecTypeInputField>())
		{
			alrotecType = AlrotecType.ALROTEC_INPUT_FIELD; 
		}
		else if (gameObject.GetComponent<AlrotecTypeNotification>())
		{
			alrotecType = AlrotecType.ALROTEC_NOTIFICATION; 
		}
		else if (gameObject.GetComponent<AlrotecTypeToggle>() || gameObject.GetComponent<AlrotecTypeSwitch>())
		{
			alrotecType = AlrotecType.ALROTEC_ONOFF; 
		}
		else if (gameObject.GetComponent<AlrotecTypeHorizontalSelector>())
		{
			alrotecType = AlrotecType.ALROTEC_HORIZONTALSELECTOR; 
		}
		else if (gameObject.GetComponent<AlrotecTypeGroup>())
		{
			alrotecType = AlrotecType.ALROTEC_GROUP; 
		}
		else if (gameObject.GetComponent<AlrotecTypeMovableWindow>())
		{
			alrotecType = AlrotecType.ALROTEC_MOVEABLE_WINDOW; 
		}
		else if (gameObject.GetComponent<AlrotecTypeKeypad>())
		{
			alrotecType = AlrotecType.ALROTEC_KEYPAD; 
		}
		else if (gameObject.GetComponent<AlrotecTypeNDIRx>())
		{
			alrotecType = AlrotecType.ALROTEC_NDIRX; 
		}
		else if (gameObject.GetComponent<AlrotecTypeDevice>())
		{
			alrotecType = AlrotecType.ALROTEC_DEVICE; 
		}
		else if (gameObject.GetComponent<AlrotecTask>())
		{
            // Task widgets are typed by their taskAction; an action not listed below leaves the
            // type as ALROTEC_UNKNOWN.
            switch (gameObject.GetComponent<AlrotecTask>().taskAction)
            {
                case AlrotecTask.AlrotecTaskAction.Start:
                    alrotecType = AlrotecType.ALROTEC_START_TASK;
                    break;

                case AlrotecTask.AlrotecTaskAction.Pause:
                    alrotecType = AlrotecType.ALROTEC_PAUSE_TASK;
                    break;

                case AlrotecTask.AlrotecTaskAction.Stop:
                    alrotecType = AlrotecType.ALROTEC_STOP_TASK;
                    break;
                case AlrotecTask.AlrotecTaskAction.NextPage:
                    alrotecType = AlrotecType.ALROTEC_ACTION_NEXT_PAGE;
                    break;
                case AlrotecTask.AlrotecTaskAction.PrevPage:
                    alrotecType = AlrotecType.ALROTEC_ACTION_PREVIOUS_PAGE;
                    break;
                case AlrotecTask.AlrotecTaskAction.FirstPage:
                    alrotecType = AlrotecType.ALROTEC_ACTION_FIRST_PAGE;
                    break;
                case AlrotecTask.AlrotecTaskAction.LastPage:
                    alrotecType = AlrotecType.ALROTEC_ACTION_LAST_PAGE;
                    break;
                case AlrotecTask.AlrotecTaskAction.GotoPage:
                    alrotecType = AlrotecType.ALROTEC_ACTION_GO_TO_PAGE;
                    break;
            }

        }

    }

    // Start is called before the first frame update
    void Start()
    {

        allAlrotecObjects = new List<string>();
        allAlrotecObjects = AlrotecUnity.GetAllAlrotecObjectNames();

        bool exists = (alrotecObject != "");


        // A null list from the inspector becomes empty so the loop below can run.
        extraObjects = extraObjects ?? new List<string>(); // keeps the extra objects set in the inspector

		// Index 0 always holds alrotecObject, even when it is empty, followed by the extras in
		// order: "Temp" with extras ["Hum", "Pres"] gives ["Temp", "Hum", "Pres"].
		alrotecObjects = new List<string>();
		alrotecObjects.Add(alrotecObject);
		for (int i = 0; i < extraObjects.Count; ++i) 
		{
			alrotecObjects.Add(extraObjects[i]);
		}
			

        lastValue = "";

        // Only graphs receive the object list.
        switch (alrotecType)
        {
            case AlrotecType.ALROTEC_GRAPH:
                gameObject.GetComponent<WindowGraph>().SetAlrotecVars(alrotecObjects);
                break;
        }

    }

    public void onClick() // Onclick is used for buttons. Indicated by AlrotecTask component on the widget
    {
        // Runs only with an AlrotecTask present and a Widget registered for this object.
        if (gameObject.GetComponent<AlrotecTask>())
        {
            Widget thisWidget = Widget.GetWidget(gameObject);
            if (thisWidget == null)
            {
                Debug.Log("AlrotecConnector::OnClick -> no widget for " + gameObject.name);
                return;
            }

			AlrotecMsg msg = null;

            List<string> callbackArgs = new List<string>();

            // The TwoStateButtonManager state picks the action: released (down false) uses
            // actionKey, pressed uses actionTwoKey, and without the manager a click does nothing.
            // The plugin gets [object name, shared variable value] plus, when the attribute splits
            // on ';' into two or more parts, the first two parts: "Play;3" adds "Play" and "3".
            // The first part is also the action name looked up.
            if (gameObject.GetComponent<TwoStateButtonManager>()
                && gameObject.GetComponent<TwoStateButtonManager>().down == false)
            {
                string callback = thisWidget.GetSharedVar(XmlAttrib.actionKey.key);

                callbackArgs.Add(gameObject.name);
                callbackArgs.Add(callback);
                // Exceptions from reading the attribute, finding the action or running it are
                // logged as a warning and not rethrown.
                try
                {
                    string[] items = thisWidget.GetAttrib(XmlAttrib.actionKey.key).Split(';');
                    if (items.Length > 1)
                    {
                        callbackArgs.Add(items[0]);
                        callbackArgs.Add(items[1]);
                    }
                    Func<List<string>, bool> callbackf = PluginAPI.GetActionFromName(items[0]);
                    if (callbackf != null)
                    {
                        if (callbackf(callbackArgs) == false)
                        {
                            Debug.Log("AlrotecConnector::OnClick() -> running plugin function failed");
                        }
                    }
                }
                catch
                {
                    Debug.LogWarning("AlrotecConnector::OnClick()-> plugin action failed");
                }
            }

			if (gameObject.GetComponent<TwoStateButtonManager>()
				&& gameObject.GetComponent<TwoStateButtonManager>().down == true)
			{
                // Same steps as above, using the second action attribute.
                string callback = thisWidget.GetSharedVar(XmlAttrib.actionTwoKey.key);

                callbackArgs.Add(gameObject.name);
                callbackArgs.Add(callback);
                try
                {
                    string[] items = thisWidget.GetAttrib(XmlAttrib.actionTwoKey.key).Split(';');
                    if (items.Length > 1)
                    {
                        callbackArgs.Add(items[0]);
                        callbackArgs.Add(items[1]);
                    }
                    Func<List<string>, bool> callbackf = PluginAPI.GetActionFromName(items[0]);
                    if (callbackf != null)
                    {
                        if (callbackf(callbackArgs) == false)
                        {
                            Debug.Log("AlrotecConnector::OnClick() -> running plugin function failed");
                        }
                    }
                }
                catch
                {
                    Debug.LogWarning("AlrotecConnector::OnClick()-> plugin action failed");
                }
            }


			if (msg != null)
            {
                alrotecUnity.communicator.rxMsgQueue.Add(msg);
            }
        }
    }

    /// <summary>
    /// A name beginning with the Marquee prefix carries "object.attribute=value" in its value:
    /// "Led*.Title=On" sets Title to On on every widget whose name matches Led*. Any other message
    /// updates _widget from its shared variable.
    /// </summary>
    public void AlrotecMessage(Widget _widget, AlrotecMsg _msg)
    {
		if (_msg.name.IndexOf (marqueeCmdName) == 0)
		{
			int mid = _msg.value.IndexOf (".");
			// Both '.' and '=' must come after the first character; otherwise the message is
			// ignored.
			if (mid > 0)
			{
				string objName = _msg.value.Substring (0, mid);
				int setMid = _msg.value.IndexOf("=");
				if (setMid > 0)
				{
					string setattribname = _msg.value.Substring (mid + 1, setMid - mid - 1);
					string setattribvalue = _msg.value.Substring (setMid + 1);

					// Only '*' or '?' makes the name a pattern; otherwise names must be equal.
					bool isPattern = ( objName.Contains ("*") || objName.Contains ("?")) ? true : false;

					foreach (var item in Widget.allWidgets)
					{
						string theirName = item.GetAttrib (XmlAttrib.nameKey.key);
						bool match = true;
						if(isPattern)
						{
							// '?' matches any one character, and '*' ends the comparison as a
							// match, so characters after the first '*' are never checked. "Led?"
							// against "Led7" runs c from 0 to 3 with no mismatch. "Led*" against
							// "Led" reaches c = 3 past the name's end and matches because that
							// character is '*'.
							for (int c = 0; c < objName.Length; ++c)
							{
								if (theirName.Length > c)
								{
									if (objName [c] == '*')
									{
										break;
									}
									if (objName[c] != '?' && theirName[c] != objName[c])
									{
										match = false;
										break;
									}
								}
								else // their name ends before the pattern: only a '*' matches nothing
								{
									match = (objName [c] == '*');
									break;
								}
							}
							// "Led?" passes the loop for "Led12" but is rejected here.
							if (!objName.Contains ("*") && theirName.Length > objName.Length) // a name longer than a pattern without '*'
							{
								match = false;
							}
						}
						else if (theirName != objName)
						{
							match = false;
						}
						if (match)
						{
							item.UpdateAttrib (setattribname, setattribvalue);
						}
					}
				}
			}
		}
		else
		{
			// Non-Marquee messages need a target widget; a null one is logged and the message is
			// dropped.
			if (_widget == null)
			{
				Debug.LogWarning ("AlrotecConnector::AlrotecMessage -> no widget for " + gameObject.name);
				return;
			}
			_widget.UpdateAttribFromSharedVar(_msg.name, _msg.sharedVarObj);
		}
	}

    void Update()
	{
	}
}
