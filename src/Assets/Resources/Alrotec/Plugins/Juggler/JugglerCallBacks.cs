using System.Collections.Generic;
using UnityEngine;

// On the Juggler's template or preset List: a row the user picks (ListCallBack passes its text) loads that
// template or preset onto the canvas.
public class JugglerCallBacks : MonoBehaviour
{
    public enum CallBackType
    {
        cbtCHANGE_TEMPLATE,
        cbtCHANGE_PRESET
    };

    public CallBackType callBackType;

    public void OnValueChanged(string _item)
    {
        if (JugglerPlugin.juggler == null)
        {
            return;
        }

        List<string> param = new List<string>();
        param.Add(_item);

        switch (callBackType)
        {
            case CallBackType.cbtCHANGE_TEMPLATE: // as InitTemplate: generic windows in the ribbon, the template on the canvas
                JugglerPlugin.juggler.ChangeNDIToWindow();
                JugglerPlugin.juggler.LoadTemplate(param);
                foreach (JugglerData.Template t in JugglerPlugin.allTemplates)
                {
                    if (t.name == _item)
                    {
                        JugglerData.Template.current = t;
                    }
                }
                JugglerPlugin.juggler.UpdateState(JugglerPlugin.JugglerState.jsMODIFY_TEMPLATE);
                break;
            case CallBackType.cbtCHANGE_PRESET: // as InitPreset: the preset on the canvas, its free NDI inputs in the ribbon
                if (JugglerPlugin.juggler.LoadPreset(param))
                {
                    JugglerPlugin.juggler.ChangeWindowToNDI();
                    JugglerPlugin.juggler.UpdateState(JugglerPlugin.JugglerState.jsMODIFY_PRESET);
                }
                break;
        }
    }
}
