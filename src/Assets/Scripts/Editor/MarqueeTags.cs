/*
 * Static tag and layer name strings shared by the editor scripts; LoadInIcons tags every palette
 * icon with spritePicker.
 */
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;

public class MarqueeTags
{
    public static string blockLayer = "Blocking";
    public static string spritePicker = "Sprite";
    public static string colourPicker = "ColourPicker";
    public static string widget = "widget";
    public static string scalerHandler = "ScalerHandle";
    public static string inputFieldSettings = "Inputfield_Settings";
    public static string refresh = "Refresh";
}
