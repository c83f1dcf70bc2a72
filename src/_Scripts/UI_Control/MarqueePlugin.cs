/*
 * Registers named button actions that send start, pause and stop task messages to a scene object
 * and move between pages through the page manager. Each action takes a list of strings and returns
 * whether it ran. The task actions need the target object name first and the task value second.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
public class MarqueePlugin : PluginAPI
{
    public static MarqueePlugin marquee;

    /// <summary>
    /// Each construction overwrites the static marquee reference, registers the eight actions in
    /// the shared action table, then sets its name attribute to Marquee.
    /// </summary>
    public MarqueePlugin(AlrotecXmlNode _parent) : base(AlrotecXmlNode.marqueePluginNodeName, _parent, "")
    {
        marquee = this;
        AddButtonAction("Manager.StartTask", StartTask);
        AddButtonAction("Manager.PauseTask", PauseTask);
        AddButtonAction("Manager.StopTask", StopTask);
        AddButtonAction("Marquee.FirstPage", FirstPage);
        AddButtonAction("Marquee.PrevPage", PrevPage);
        AddButtonAction("Marquee.NextPage", NextPage);
        AddButtonAction("Marquee.LastPage", LastPage);
        AddButtonAction("Marquee.GoToPage", GoToPage);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, "Marquee", false, "");
    }

    public bool StartTask(List<string> _params)
    {
        if (_params == null) return false;
        if (_params.Count < 2) return false;
        // Fails when fewer than two entries are passed or no active object has the given name;
        // otherwise the second entry is sent with the message.
        GameObject receiver = GameObject.Find(_params[0]);
        if (receiver == null) return false;
        PanelManager.alrotecUnity.SendMsg(receiver, AlrotecUnity.AlrotecMsgType.START_TASK, _params[1]);
        return true;
    }

    public bool PauseTask(List<string> _params)
    {
        if (_params == null) return false;
        if (_params.Count < 2) return false;
        GameObject receiver = GameObject.Find(_params[0]);
        if (receiver == null) return false;
        PanelManager.alrotecUnity.SendMsg(receiver, AlrotecUnity.AlrotecMsgType.PAUSE_TASK, _params[1]);
        return true;
    }

    public bool StopTask(List<string> _params)
    {
        if (_params == null) return false;
        if (_params.Count < 2) return false;
        GameObject receiver = GameObject.Find(_params[0]);
        if (receiver == null) return false;
        PanelManager.alrotecUnity.SendMsg(receiver, AlrotecUnity.AlrotecMsgType.STOP_TASK, _params[1]);
        return true;
    }

    public bool NextPage(List<string> _params)
    {
        // The page moves ignore the parameters and always report success.
        PanelManager.pageManager.NextPage();
        return true;
    }

    public bool PrevPage(List<string> _params)
    {
        PanelManager.pageManager.PrevPage();
        return true;
    }

    public bool FirstPage(List<string> _params)
    {
        PanelManager.pageManager.GoToFirstPage();
        return true;
    }

    public bool LastPage(List<string> _params)
    {
        PanelManager.pageManager.GoToLastPage();
        return true;
    }

    public bool GoToPage(List<string> _params)
    {
        // The page name is read from the fourth entry, so at least four are needed; for example
        // ["a", "b", "c", "Intro"] goes to the page named Intro.
        if (_params != null && _params.Count > 3)
        {
            string pageName = _params[3];
            PanelManager.pageManager.GoToPage(pageName, true);
        }
        else
        {
            Debug.LogWarning("MarqueePluging::GoToPage() -> no parmaeters passed in");
            return false;
        }

        return true;
    }
}
