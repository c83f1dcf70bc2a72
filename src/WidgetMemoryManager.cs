/*
 * Turns one saved widget description, an XML node, into a live widget on the given page. Shared
 * attributes are copied into a dictionary and the geometry is parsed. The prefab named by Type and
 * PrefabName is loaded from Resources and parented to the page's bound object. The widget then
 * gets a collider, AlrotecConnector, snapping, tooltip, XMLData and, for buttons, an AlrotecTask,
 * plus a near-transparent overlay child that ControlOverlayImage keeps in place. Nodes of Type
 * "Image" produce only the notification.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Globalization;
using SimpleFileBrowser;

public class WidgetMemoryManager : MonoBehaviour
{
    string prefabPath = "Alrotec/Prefabs/Widgets/";
    public GameObject hierachyManager;
    public GameObject pageManager;
    public OpenFileBrowser fileBrowser;
    public GameObject notification;

    public List<GameObject> widgetsAddedInOneGo;

    public void addWidgetComponents(XmlNode _node, WidgetPage _currentPage, bool _isLoading)
    {
        //Instantiate an object from the string node. 
        //Parent it to the current page
        //Set values on it from the XML
        Dictionary<string, string> xmlAttribs = new Dictionary<string, string>();

        // An attribute absent from the node throws inside the try and is skipped, so the
        // dictionary holds only keys that are present; the direct lookups below throw
        // KeyNotFoundException for any required key that is missing.
        foreach (string item in XMLData.sharedPropertyKeys)
        {
            try { xmlAttribs.Add(item, _node.Attributes[item].Value); }
            catch (System.Exception) { }
        }

        //Create a notification so the user knows something happened.

        if (notification.gameObject.activeSelf)
        {
            notification.GetComponent<Michsky.UI.ModernUIPack.NotificationManager>().description = "Widget Name: " + xmlAttribs["Name"];
            notification.GetComponent<Michsky.UI.ModernUIPack.NotificationManager>().OpenNotification();
        }

        // Invariant culture makes "12.5" parse as 12.5 whatever the machine's locale.
        float xPos = float.Parse(xmlAttribs["XPos"], CultureInfo.InvariantCulture);
        float yPos = float.Parse(xmlAttribs["YPos"], CultureInfo.InvariantCulture);
        float xScale = float.Parse(xmlAttribs["XScale"], CultureInfo.InvariantCulture);
        float yScale = float.Parse(xmlAttribs["YScale"], CultureInfo.InvariantCulture);
        float width = float.Parse(xmlAttribs["Width"], CultureInfo.InvariantCulture);
        float height = float.Parse(xmlAttribs["Height"], CultureInfo.InvariantCulture);
        // bool.Parse accepts only True or False, ignoring case, and throws on anything else.
        bool isStatic = bool.Parse(xmlAttribs["BOOL_isStatic"]);

        #region XML AND PLACING OBJECT     

        if (xmlAttribs["Type"] != "Image")
        {
            //we load the prefab from the widget type folder and the prefab name

            GameObject loadedObject = Resources.Load(prefabPath + xmlAttribs["Type"] + "/" + xmlAttribs["PrefabName"]) as GameObject;

            // If no prefab exists at that path, Resources.Load gives null and Instantiate throws.
            GameObject newWidget = Instantiate(loadedObject, new Vector3(0, 0, 0), Quaternion.identity);
            string widgetName = xmlAttribs["Type"];
            // Loading keeps the saved name and position; a freshly added widget is named after its
            // type and placed at the page origin.
            if (_isLoading)
            {
                widgetName = xmlAttribs["Name"];
            }

            newWidget.name = widgetName;
            newWidget.transform.SetParent(_currentPage.boundObject.transform);
            newWidget.transform.localScale = new Vector3(xScale, yScale, 1);

            // Zero out the z position and set the width/height
            if (_isLoading)
            {
                newWidget.GetComponent<RectTransform>().localPosition = new Vector3(xPos, yPos, 0);
            }
            else
            {
                newWidget.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            }

            newWidget.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

            newWidget.AddComponent<ReferenceComponent>();
            newWidget.GetComponent<ReferenceComponent>().prefabObj = loadedObject;

            newWidget.AddComponent<BoxCollider2D>();
            newWidget.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
            // The pivot is set to the top-left corner further down, so the collider centre sits
            // half a width right and half a height down: a 200 by 100 widget gives offset (100,
            // -50).
            newWidget.GetComponent<BoxCollider2D>().offset = new Vector2(width / 2, -height / 2);

            // AddComponent runs the connector's Awake at once but its Start only later, so
            // alrotecObject set on the next line is in place when Start builds the object list.
            newWidget.AddComponent<AlrotecConnector>();
            newWidget.GetComponent<AlrotecConnector>().alrotecObject = xmlAttribs["MedialonObject"];

            //add snap to grid component
            newWidget.AddComponent<SnapToGrid>();
            newWidget.AddComponent<Michsky.UI.ModernUIPack.TooltipContent>();
            newWidget.GetComponent<Michsky.UI.ModernUIPack.TooltipContent>().description = newWidget.name;
            newWidget.tag = "widget";

            //Add a alrotec task if the widget type is a button.
            if (xmlAttribs["Type"] == "Button")
            {
                newWidget.AddComponent<AlrotecTask>();
            }

            // Add XMLData component and its variables
            if (newWidget.GetComponent<XMLData>() == null)
                newWidget.AddComponent<XMLData>();

            newWidget.GetComponent<XMLData>().CopySharedAttribs(xmlAttribs);
            newWidget.GetComponent<XMLData>().ExtractUniqueData(_node);

            newWidget.GetComponent<XMLData>().isStatic = isStatic;

            // A throwaway template with an Image is cloned into the overlay child and then
            // destroyed, leaving only the clone, under the name ControlOverlayImage looks for.
            GameObject overlayTemplate = new GameObject("AlrotecOverlayImage", typeof(UnityEngine.UI.Image));
            GameObject extraImage = Instantiate(overlayTemplate,
                new Vector3(newWidget.transform.position.x, newWidget.transform.position.y), Quaternion.identity);
            Destroy(overlayTemplate);
            extraImage.name = "AlrotecOverlayImage";
            extraImage.transform.SetParent(newWidget.transform);

            extraImage.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidget.GetComponent<RectTransform>().rect.size.x, newWidget.GetComponent<RectTransform>().rect.size.y);
            extraImage.GetComponent<RectTransform>().localScale = new Vector2(1f, 1f);

            extraImage.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 1f);
            extraImage.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 1f);

            newWidget.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 1f);
            newWidget.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 1f);

            newWidget.GetComponent<RectTransform>().pivot = new Vector2(0, 1f);
            // Horizontal selectors use a bottom-left pivot, so the collider is shifted up instead
            // of down and the widget moves by half its size: 200 by 100 moves it by (100, -50).
            if (newWidget.GetComponent<AlrotecTypeHorizontalSelector>())
            {
                newWidget.GetComponent<RectTransform>().pivot = new Vector2(0, 0); 
                newWidget.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
                newWidget.GetComponent<BoxCollider2D>().offset = new Vector2(width / 2, height / 2);
                newWidget.transform.localPosition = newWidget.transform.localPosition + new Vector3(width / 2, -height / 2, 0);
            }

            extraImage.GetComponent<RectTransform>().pivot = new Vector2(0, 1f);
            extraImage.transform.localPosition = new Vector3(0, 0, 0);

            // Red with alpha 1 of 255, so the overlay is close to invisible while still covering
            // the widget.
            extraImage.GetComponent<UnityEngine.UI.Image>().color = new Color32(255, 1, 1, 1);
            if (loadedObject.GetComponent<UnityEngine.UI.Image>())
            {
                extraImage.GetComponent<UnityEngine.UI.Image>().sprite = loadedObject.GetComponent<UnityEngine.UI.Image>().sprite;
                // Both colour attributes are optional: a missing attribute or text child throws
                // and is ignored, leaving the prefab colours. If only the text colour fails, the
                // image colour already set stays.
                try
                {
                    newWidget.GetComponent<UnityEngine.UI.Image>().color = newWidget.GetComponent<XMLData>().StringToColour(_node.Attributes["ColourImage"].Value);
                    newWidget.GetComponentInChildren<TMPro.TextMeshProUGUI>().color = newWidget.GetComponent<XMLData>().StringToColour(_node.Attributes["ColourText"].Value);
                }
                catch
                {

                }
            }

            // Moves and resizes the overlay to the widget every frame, except on notification
            // widgets.
            newWidget.gameObject.AddComponent<ControlOverlayImage>();

        }

        #endregion


    }
}
