/*
 * Represents one page of the panel. Construction registers the page in a static list and caches,
 * on first use, the pages root object (found by name) and the page prefab held by PageManager. It
 * then instantiates that prefab under the pages root widget, naming and tagging it. A page's
 * background colour is applied to the shared pages root image, so every page shows the most
 * recently set value. Destroy and Remove also refresh the menu's drop-down values.
 */
using RectTransform = UnityEngine.RectTransform;

public class WidgetPage : Widget
{
    /// <summary>
    /// Static caches shared by every page, filled on first construction.
    /// </summary>
    private static UnityEngine.GameObject pagesGameObject;
    private static UnityEngine.GameObject pagePrefab;
    public static System.Collections.Generic.List<WidgetPage> allPages = new System.Collections.Generic.List<WidgetPage>();

    public WidgetPage(AlrotecXmlNode _parent) : base(AlrotecXmlNode.pageNodeName, _parent, "")
    {
        allPages.Add(this);

        if (pagesGameObject == null) pagesGameObject = UnityEngine.GameObject.Find(AlrotecXmlNode.pagesRootNodeName);

        if (pagePrefab == null)
        {
            pagePrefab = UnityEngine.GameObject.Find("PageManager").GetComponent<PageManager>().pagePrefab;
        }

        string name = WidgetHelper.GenerateUniqueName(this);
        if (_parent == null)
        {
            // With no parent, no scene object is created and the name attribute is added with its
            // last flag false.
            UnityEngine.Debug.LogError("WidgetPage() - No parent!!");
        }
        else
        {
            boundObject = UnityEngine.Object.Instantiate(pagePrefab, new UnityEngine.Vector3(0, 0, 0), UnityEngine.Quaternion.identity);
            // Passing false keeps the local position and scale instead of preserving the world
            // position.
            boundObject.transform.SetParent(WidgetPagesRoot.pages.boundObject.transform, false);
            boundObject.GetComponent<RectTransform>().localScale = new UnityEngine.Vector2(1, 1);
            boundObject.GetComponent<RectTransform>().anchoredPosition = new UnityEngine.Vector3(0, 0, 0);
            boundObject.tag = AlrotecXmlNode.pageNodeName;
            boundObject.name = name;
        }

        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, name, (_parent == null ? false : true));

        AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(pagesGameObject.GetComponent<UnityEngine.UI.Image>().color), true);
    }

    public override void Destroy()
    {
        allPages.Remove(this);
        // The refresh runs after the page leaves allPages, so it sees the reduced list.
        menu.UpdateDropDownValues(true); // this attribs of all widgets
        base.Destroy();
    }

    public override void Remove()
    {
        allPages.Remove(this);
        menu.UpdateDropDownValues(true); // this attribs of all widgets
        base.Remove();
    }

    public override void AddToLists()
    {
        allPages.Add(this);
        base.AddToLists();
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // Writes to the shared pages root image, not to this page's own object.
            WidgetPagesRoot.pages.boundObject.GetComponent<UnityEngine.UI.Image>().color = WidgetHelper.StringToColour(_value);
        }

        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// base.SmartUpdateAttrib is not called, so shared variables have no effect on a page.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, AlrotecUnity.SharedVar _varDesc)
    {
        // has no smart attribs
    }
}
