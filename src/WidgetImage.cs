/*
 * Shows an image file from the project's Images folder as a widget, building the GameObject,
 * sprite and components in code instead of from a prefab. If reading or decoding the file fails, a
 * bundled fallback texture is shown instead. The widget then registers default attributes, taking
 * its size from a gallery dimension cache or the loaded texture. UpdateAttrib and
 * SmartUpdateAttrib add a fullscreen toggle that saves geometry into oldDimension and later
 * restores it. Copy rebuilds a new image from the stored file path and replays all attributes.
 */
using Michsky.UI.ModernUIPack;
using SimpleFileBrowser;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static AlrotecUnity;

public class WidgetImage : Widget
{
    private AlrotecConnector.AlrotecType type = AlrotecConnector.AlrotecType.ALROTEC_IMAGE;

    /// <summary>
    /// Holds x, y, width and height, in that order, saved when fullscreen is turned on. A null
    /// first entry means nothing has been saved, so turning fullscreen off does nothing until it
    /// has been turned on.
    /// </summary>
    private string[] oldDimension;

    private static List<WidgetImage> allImages = new List<WidgetImage>();

    /// <summary>
    /// _filePath is passed to the base as the prefab name and is the image's path relative to the
    /// project's Images folder.
    /// </summary>
    public WidgetImage(AlrotecXmlNode _parent, string _filePath) : base(AlrotecXmlNode.imageNodeName, _parent, _filePath)
    {
        allImages.Add(this);
        oldDimension = new string[4];
        if (PanelManager.isExternal)
        {
            PanelManager.communicator.GetImages(_filePath, this);
        }

        Texture2D myImg = null;

		try
		{
			//Gets project path from memory manager.
			String projectPath = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectPath;
			// The path is projectPath + projectName + "/Images/" + file. No separator is inserted
			// between projectPath and projectName, so projectPath has to end with one.
			String projectName = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectName;

			//Loads file and loads texture bytes.
			byte[] fileData = FileBrowserHelpers.ReadBytesFromFile(projectPath + projectName + "/Images/" + _filePath);
	        boundObject = new GameObject("Image", typeof(Image));
	        boundObject.transform.SetParent(_parent.boundObject.transform);
			// The texture starts at 0x0. LoadImage resizes it to the decoded file's dimensions,
			// and Apply uploads the pixels.
			myImg = new Texture2D(0, 0, TextureFormat.RGBA32, false);
	        ImageConversion.LoadImage(myImg, fileData);
			myImg.Apply();

			// The sprite covers the whole texture with a bottom-left pivot at one pixel per unit.
			Sprite mySprite = Sprite.Create(myImg, new Rect(0, 0, myImg.width, myImg.height), new Vector2(0, 0), 1f);

	        boundObject.GetComponent<Image>().sprite = mySprite;

	        // Collider, connector, grid snapping, type marker and a disabled tooltip are the same
	        // set the fallback branch attaches.
	        boundObject.AddComponent<BoxCollider2D>();
	        boundObject.AddComponent<AlrotecConnector>();
	        boundObject.AddComponent<SnapToGrid>();
	        boundObject.AddComponent<AlrotecTypeImage>();
	        toolTip = boundObject.AddComponent<TooltipContent>();
	        toolTip.enabled = false;

	        boundObject.tag = "widget";
	        boundObject.name = _filePath;


	        boundObject.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
	        // Set Top Left Corner be The Anchor
	        boundObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
	        // With the anchor and pivot at the top left, the widget's x and y are measured from
	        // the parent's top-left corner.
	        boundObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
	        boundObject.GetComponent<RectTransform>().pivot = new Vector2(0, 1);

	        // Set Final size Of Image Based On Size
	        boundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(myImg.width, myImg.height);

			// Standard Value For Widget Tool Tip
			this.toolTip = boundObject.GetComponent<TooltipContent>();
			toolTip.enabled = false;


			// The "Widget Added" notification is shown only for interactive additions, not while a
			// file is being loaded.
			if (!PanelManager.isLoadingFile)
			{
				addWidgetNotification.GetComponent<NotificationManager>().title = "Widget Added: " + nodeName;
				addWidgetNotification.GetComponent<NotificationManager>().UpdateUI();
				addWidgetNotification.GetComponent<NotificationManager>().OpenNotification();
			}
		}
		catch
		{
			// Any exception above, including a missing "Save/Load" object or an unreadable file,
			// lands here. The partly built object is destroyed and rebuilt with the fallback
			// texture. This branch sets no sizeDelta and shows no notification.
			if (boundObject) GameObject.Destroy(boundObject);
			myImg = Resources.Load<Texture2D>(@"ExternalResources/Images/failedImage");
			Debug.LogWarning("WidgetImage:: failed to create image game object (check path)");

	        boundObject = new GameObject("Image", typeof(Image));
	        boundObject.transform.SetParent(_parent.boundObject.transform);

			Sprite mySprite = Sprite.Create(myImg, new Rect(0, 0, myImg.width, myImg.height), new Vector2(0, 0), 1f);

	        boundObject.GetComponent<Image>().sprite = mySprite;

	        boundObject.AddComponent<BoxCollider2D>();
	        boundObject.AddComponent<AlrotecConnector>();
	        boundObject.AddComponent<SnapToGrid>();
	        boundObject.AddComponent<AlrotecTypeImage>();
	        toolTip = boundObject.AddComponent<TooltipContent>();
	        toolTip.enabled = false;

	        boundObject.tag = "widget";
	        boundObject.name = _filePath;


	        boundObject.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
	        // Set Top Left Corner be The Anchor
	        boundObject.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
	        boundObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
	        boundObject.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
		}

		// If any call in this block throws, the remaining attributes are not added and
		// construction still completes.
		try
		{
			AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, WidgetHelper.GenerateUniqueName(this), true);
			AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.enabledToggleKey, "true", true);
			AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.visibleKey, "All", true);
			AddAttrib(XmlAttrib.eType.atEmptyDropDown, XmlAttrib.enabledKey, "All", true);
			AddAttrib(XmlAttrib.eType.atString, XmlAttrib.prefabNameKey, _filePath, false);
			AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.lockedKey, false.ToString(), true);
			AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.xPosKey, "0", true);
			AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.yPosKey, "0", true);
			List<string> Dimensions = new List<string>();

			// Cached gallery dimensions keyed by file path take priority. Otherwise the size of
			// the loaded or fallback texture is used, with index 0 as width and index 1 as height.
			if(LoadImagesToGallary.dimentions.ContainsKey(_filePath))
			{
				Dimensions = LoadImagesToGallary.dimentions[_filePath];
			}
			else
			{
				Dimensions.Add(myImg.width.ToString());
				Dimensions.Add(myImg.height.ToString());
			}

			AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.widthKey, Dimensions[0], true);
			AddAttrib(XmlAttrib.eType.atFloat, XmlAttrib.heightKey, Dimensions[1], true);
			AddAttrib(XmlAttrib.eType.atString, XmlAttrib.toolTipKey, "", true);
			AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.fullscreenKey, false.ToString(), true);
			// The default background colour is whatever colour the Image component currently has.
			AddAttrib(XmlAttrib.eType.atColour, XmlAttrib.backgroundColourKey, WidgetHelper.ColourToString(boundObject.GetComponent<Image>().color), true);
        }
        catch
        {

        }
    }


    public override void Destroy()
    {
        allImages.Remove(this);
        base.Destroy();
    }

    public override void Remove()
    {
        allImages.Remove(this);
        base.Remove();
    }

    public override void AddToLists()
    {
        allImages.Add(this);
        base.AddToLists();
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
      
        // Turning fullscreen on saves the current geometry, locks the widget, moves it to (0,0)
        // and sizes it to the parent's rect. Turning it off unlocks the widget and restores the
        // saved values. These nested UpdateAttrib calls go back through this method and the base,
        // so the stored attributes change too.
        if (_key == XmlAttrib.fullscreenKey.key)
        {
            if (WidgetHelper.StringToBool(_value))
            {
                oldDimension[0] = GetAttrib(XmlAttrib.xPosKey.key);
                oldDimension[1] = GetAttrib(XmlAttrib.yPosKey.key);
                oldDimension[2] = GetAttrib(XmlAttrib.widthKey.key);
                oldDimension[3] = GetAttrib(XmlAttrib.heightKey.key);
                UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());              
                UpdateAttrib(XmlAttrib.xPosKey.key, "0");
                UpdateAttrib(XmlAttrib.yPosKey.key, "0");
                UpdateAttrib(XmlAttrib.widthKey.key, parent.boundObject.GetComponent<RectTransform>().rect.width.ToString());
                UpdateAttrib(XmlAttrib.heightKey.key, parent.boundObject.GetComponent<RectTransform>().rect.height.ToString());
            }
            else if(oldDimension[0] != null)
            {
                UpdateAttrib(XmlAttrib.lockedKey.key, false.ToString());
                UpdateAttrib(XmlAttrib.xPosKey.key, oldDimension[0]);
                UpdateAttrib(XmlAttrib.yPosKey.key, oldDimension[1]);
                UpdateAttrib(XmlAttrib.widthKey.key, oldDimension[2]);
                UpdateAttrib(XmlAttrib.heightKey.key, oldDimension[3]);
            }     
          
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            boundObject.GetComponent<Image>().color = WidgetHelper.StringToColour( _value);
        }
        else if (_key == XmlAttrib.interactableKey.key)
        {
            // Interactability only enables or disables the 2D collider.
            boundObject.GetComponent<BoxCollider2D>().enabled = WidgetHelper.StringToBool(_value);
        }
        base.UpdateAttrib(_key, _value, updateNode);
    }

    /// <summary>
    /// Each key's value is applied to the image before the base call. For fullscreen and
    /// interactable, only STRING and INT variables are accepted, read as booleans, and other types
    /// return without calling base.SmartUpdateAttrib.
    /// </summary>
    public override void SmartUpdateAttrib(string _key, SharedVar _varDesc)
    {

        if (_key == XmlAttrib.fullscreenKey.key)
        {
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                case SharedVarType.INT:
                    // Same save, lock and resize or restore sequence as the plain fullscreen
                    // update, with the flag read from the variable's value.
                    if (WidgetHelper.StringToBool(_varDesc.GetValue()))
                    {
                        oldDimension[0] = GetAttrib(XmlAttrib.xPosKey.key);
                        oldDimension[1] = GetAttrib(XmlAttrib.yPosKey.key);
                        oldDimension[2] = GetAttrib(XmlAttrib.widthKey.key);
                        oldDimension[3] = GetAttrib(XmlAttrib.heightKey.key);
                        UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
                        UpdateAttrib(XmlAttrib.xPosKey.key, "0");
                        UpdateAttrib(XmlAttrib.yPosKey.key, "0");
                        UpdateAttrib(XmlAttrib.widthKey.key, parent.boundObject.GetComponent<RectTransform>().rect.width.ToString());
                        UpdateAttrib(XmlAttrib.heightKey.key, parent.boundObject.GetComponent<RectTransform>().rect.height.ToString());
                    }
                    else if (oldDimension[0] != null)
                    {
                        UpdateAttrib(XmlAttrib.lockedKey.key, false.ToString());
                        UpdateAttrib(XmlAttrib.xPosKey.key, oldDimension[0]);
                        UpdateAttrib(XmlAttrib.yPosKey.key, oldDimension[1]);
                        UpdateAttrib(XmlAttrib.widthKey.key, oldDimension[2]);
                        UpdateAttrib(XmlAttrib.heightKey.key, oldDimension[3]);
                    }
                    break;
                default:
                    return;
            }

     
        }
        else if (_key == XmlAttrib.backgroundColourKey.key)
        {
            // The background colour is decoded directly from the shared variable.
            boundObject.GetComponent<Image>().color = DecodeColour(_varDesc);
        }
        else if (_key == XmlAttrib.interactableKey.key)
        {
            switch (_varDesc.GetVarType())
            {
                case SharedVarType.STRING:
                case SharedVarType.INT:
                    boundObject.GetComponent<BoxCollider2D>().enabled = WidgetHelper.StringToBool(_varDesc.GetValue());
                    break;
                default:
                    return;
            }
        }

        base.SmartUpdateAttrib(_key, _varDesc);
    }

    public void OnCliked()
    {
        // Unity's bool conversion is false for a destroyed object, so clicks on a destroyed or
        // connector-less widget are ignored.
        if (boundObject && boundObject.GetComponent<AlrotecConnector>())
        {
            boundObject.GetComponent<AlrotecConnector>().onClick(); 
        }
    }
    /// <summary>
    /// The copy reloads the image from disk using the stored prefabName, which holds the original
    /// file path. A null _parent places it under this widget's parent.
    /// </summary>
    public override Widget Copy(AlrotecXmlNode _parent, bool _keepName = false)
    {
        Dictionary<string, string> sharedVars = this.GetSharedVarToDictionary();
        if (sharedVars == null)
            Debug.LogWarning("WidgetButton::Copy -> no shared var dictionary");

        WidgetImage newNode = null;

        if(_parent == null)
        {
            newNode = new WidgetImage(this.parent, GetAttrib(XmlAttrib.prefabNameKey.key));
        }
        else
        {
            newNode = new WidgetImage(_parent, GetAttrib(XmlAttrib.prefabNameKey.key));
        }

        // Attributes are replayed in stored order, so a fullscreen value of true runs the
        // fullscreen sequence on the copy against the position and size already replayed before
        // it.
        foreach (XmlAttrib attrib in attributes)
        {
            if (attrib.name.key == XmlAttrib.nameKey.key)
            {
                // A fresh unique name is derived from this object's name. _keepName later
                // overrides it with the original.
                newNode.UpdateAttrib(XmlAttrib.nameKey.key, WidgetHelper.GenerateUniqueName(boundObject.name));
            }
            else
            {
                newNode.UpdateAttrib(attrib.name.key, attrib.value);
                // Each attribute is bound to the same shared variable as on this widget, looked up
                // by attribute key.
                newNode.SetSharedVar(attrib.name.key, sharedVars[attrib.name.key]);
            }
        }

        if (_keepName)
        {
            newNode.ForceNameChange(GetAttrib(XmlAttrib.nameKey.key));
        }

        // base.Copy runs only after the copy's attributes and name are final.
        base.Copy(newNode);

        return newNode;
    }

    
}
