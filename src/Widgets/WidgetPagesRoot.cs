/// <summary>
/// Singleton widget that wraps the existing scene object PanelManager.allPagesObj instead of
/// instantiating one. It publishes itself through the static pages and pagesGameObject fields, and
/// only its background colour is editable.
/// </summary>
public class WidgetPagesRoot : Widget
{
    public static UnityEngine.GameObject pagesGameObject;
    public static WidgetPagesRoot pages; // are unique    

    public WidgetPagesRoot() : base(AlrotecXmlNode.pagesRootNodeName, null, "")
    {
        boundObject = PanelManager.allPagesObj; // Isnt instanciated is one of the default scene objects
        pagesGameObject = boundObject;

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, AlrotecXmlNode.pagesRootNodeName, false);
        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<UnityEngine.UI.Image>().color), true);

        // A second construction logs a warning and then replaces the previous instance anyway.
        if (pages != null) UnityEngine.Debug.LogWarning("WidgetPages::WidgetPages() - Trying to create mnore than 1!!");
        pages = this;
    }

    public override void Destroy()
    {
        // Clears the singleton, so WidgetPage code that reads pages afterwards gets null.
        pages = null;
        boundObject = null;
        base.Destroy();
    }

    /// <summary>
    /// base.UpdateAttrib is not called here, unlike in the other widgets.
    /// </summary>
    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (_key == XmlAttrib.backgroundColourKey.key)
        {
            boundObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
        }
    }

    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
        // has no smart attribs
    }
}
