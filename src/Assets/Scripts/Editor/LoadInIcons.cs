/*
 * Builds a clickable icon palette inside the icon panel and writes the picked icon's name into a
 * widget attribute. Icons come from two places: image files in the current project's Icons folder,
 * and sprites under the Resources path ExternalResources/Sprites. Loading only runs while the icon
 * panel is active, so Awake briefly shows the panel to fill it. Two guards stop repeat work: a
 * list of already-loaded files (path plus creation time) and the last seen resource count.
 * ResetIcons clears both guards so the next LoadIcons rebuilds everything.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Michsky.UI.ModernUIPack;
using UnityEngine.UI;
using System.IO;

public class LoadInIcons : MonoBehaviour
{
    public bool upSpriteChange;
    public bool downSpriteChange;
    public bool highlightImageChange;
    public bool isShadowImageChange;

    public GameObject panelManager;

    /// <summary>
    /// Static, so it is shared across instances; it is raised once per icon created and zeroed by
    /// ResetIcons.
    /// </summary>
    public static int amountOfIcons = 0;

    /// <summary>
    /// Sprites listed here are left out of the palette when the Resources sprites are loaded.
    /// </summary>
    public Sprite[] currenttextures;

    public Sprite[] loadedImages;
    public Sprite[] loadedSprites;

    /// <summary>
    /// Resource sprite count from the last load; while it matches, LoadIcons skips the Resources
    /// pass.
    /// </summary>
    public int amount;
    string[] files;


    /// <summary>
    /// Files already turned into icons; a file counts as loaded only when both its full path and
    /// its creation time match.
    /// </summary>
    public List<FileInfo> currentIconsDir;
    public List<GameObject> IconObjs;
    public List<Sprite> allSprites;




    public GameObject refreshButton;

    private void Awake()
    {
        currentIconsDir = new List<FileInfo>();
        IconObjs = new List<GameObject>();
        allSprites = new List<Sprite>();

        // LoadIcons does nothing on an inactive panel, so the panel is shown for the load and
        // hidden again afterwards.
        panelManager.GetComponent<PanelManager>().iconPanel.SetActive(true);

        LoadIcons();
        panelManager.GetComponent<PanelManager>().iconPanel.SetActive(false);
        AlrotecInspector.isIconClicked = false;
    }
    private void Start()
    {

    }
    /// <summary>
    /// Last project name seen by LoadIcons; a different name makes it reset the palette before
    /// loading.
    /// </summary>
    string projectName = "";
    void Update()
    {
        Vector2 iconPanelPos = panelManager.GetComponent<PanelManager>().iconPanel.GetComponent<RectTransform>().position;

        // Keeps the refresh button 250 units right of and 50 above the icon panel's position, and
        // shows it only while the panel is visible.
        refreshButton.GetComponent<RectTransform>().position = new Vector2(iconPanelPos.x + 250, iconPanelPos.y + 50);

        refreshButton.SetActive(panelManager.GetComponent<PanelManager>().iconPanel.activeSelf);
    }

    /// <summary>
    /// The clicked icon object's name becomes the attribute value. For buttons, the first set flag
    /// picks the key (up, then down, then highlight), and no flag means no change. Groups write the
    /// shadow key only when isShadowImageChange is set.
    /// </summary>
    public void ChangeSprite(Widget _widget, GameObject _obj)
    {
        if (_widget.boundObject.GetComponent<AlrotecTypeButton>())
        {
            if (upSpriteChange)
            {
                _widget.UpdateAttrib(XmlAttrib.upStateKey.key, _obj.name, true);
            }
            else if (downSpriteChange)
            {
                _widget.UpdateAttrib(XmlAttrib.downStateKey.key, _obj.name, true);
            }
            else if (highlightImageChange)
            {
                _widget.UpdateAttrib(XmlAttrib.highlightImage.key, _obj.name, true);
            }
        }
        else if (_widget.boundObject.GetComponent<AlrotecTypeLED>())
        {
            _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, _obj.name, true);
        }
        else if (_widget.boundObject.GetComponent<AlrotecTypeGroup>())
        {
            if (!isShadowImageChange)
            {
                _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, _obj.name, true);
            }
            else
            {
                _widget.UpdateAttrib(XmlAttrib.shadowImageKey.key, _obj.name, true);
            }
        }
        else if (_widget.boundObject.GetComponent<AlrotecTypeMenu>())
        {
            _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, _obj.name, true);
        }
    }

    void LoadIconsToTexture(string[] _files)
    {
        if (_files.Length == 0)
        {
            return;
        }

        foreach (string file in _files)
        {

            // Lower-casing makes the check case-insensitive, so "A.PNG" gives ".png" and is
            // accepted.
            string ext = Path.GetExtension(file).ToLower();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                FileInfo fi = new FileInfo(file);
                bool isNew = true;
                for (int j = 0; j < currentIconsDir.Count; j++)
                {
                    if (currentIconsDir[j].FullName == fi.FullName && currentIconsDir[j].CreationTime == fi.CreationTime)
                    {
                        isNew = false;
                    }
                }

                if (isNew)
                {
                    byte[] fileData = File.ReadAllBytes(file);
                    // The 0 x 0 size is a placeholder; LoadImage replaces it with the decoded
                    // image's size.
                    Texture2D texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);

                    texture.LoadImage(fileData);
                    texture.Apply();
                    texture.name = fi.Name;
                    // An empty name keeps the texture name, which is the file name with its
                    // extension.
                    LoadSprite(texture, "");

                    currentIconsDir.Add(fi);
                }
            }
        }
    }

    public void LoadSprite(Texture2D _tex, string _name)
    {
        // Pivot at the bottom-left corner, with one pixel per world unit.
        Sprite tempSprite = Sprite.Create(_tex, new Rect(0, 0, _tex.width, _tex.height), new Vector2(0, 0), 1);
        GameObject Icon = new GameObject(_tex.name, typeof(Image));
        Icon.GetComponent<Image>().sprite = tempSprite;
        // Icons go under the icon panel's first child.
        Icon.transform.SetParent(panelManager.GetComponent<PanelManager>().iconPanel.transform.GetChild(0));
        Icon.AddComponent<BoxCollider2D>();
        Icon.GetComponent<BoxCollider2D>().size = new Vector2(24, 24);
        Icon.AddComponent<TooltipContent>();
        Icon.GetComponent<TooltipContent>().description = "Name: " + _tex.name + "   Size: " + _tex.width.ToString() + " x " + _tex.height.ToString();
        Icon.tag = MarqueeTags.spritePicker;
        amountOfIcons++;

        tempSprite.name = _tex.name;

        // A non-empty name overrides the file-based name on both the sprite and the icon object.
        if (_name != "")
        {
            tempSprite.name = _name;
            Icon.name = _name;
        }

        IconObjs.Add(Icon);
        allSprites.Add(tempSprite);
    }

    public void LoadSprite(Sprite _sprite)
    {
        GameObject Icon = new GameObject(_sprite.name, typeof(Image));
        Icon.GetComponent<Image>().sprite = _sprite;

        // A sprite named "X" is shown with the Images sprite whose texture is named "X.img" if
        // there is one, but allSprites still gets the original sprite; this relies on LoadIcons
        // having filled loadedImages first.
        foreach (Sprite s in loadedImages)
        {
            if (_sprite.name + ".img" == s.texture.name)
            {
                Icon.GetComponent<Image>().sprite = s;
                Icon.GetComponent<Image>().sprite.name = _sprite.name;
            }
        }

        Icon.transform.SetParent(panelManager.GetComponent<PanelManager>().iconPanel.transform.GetChild(0));
        Icon.AddComponent<BoxCollider2D>();
        Icon.GetComponent<BoxCollider2D>().size = new Vector2(24, 24);
        Icon.AddComponent<TooltipContent>();
        Icon.GetComponent<TooltipContent>().description = "Name: " + _sprite.name + " Size: " + _sprite.texture.width.ToString() + " x " + _sprite.texture.height.ToString();
        Icon.tag = MarqueeTags.spritePicker;
        amountOfIcons++;
        IconObjs.Add(Icon);
        allSprites.Add(_sprite);
    }

    void ResetIcons()
    {
        foreach (GameObject icon in IconObjs)
        {
            GameObject.Destroy(icon);
        }

        currentIconsDir.Clear();
        IconObjs.Clear();
        allSprites.Clear();
        amount = 0;
        amountOfIcons = 0;

    }

    public void RefreshIcons()
    {
        ResetIcons();
        LoadIcons();
    }
    public void LoadIcons()
    {
        if (panelManager.GetComponent<PanelManager>().iconPanel.activeSelf)
        {
            try
            {
                if (projectName != GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectName)
                {
                    projectName = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectName;
                    ResetIcons();
                }

                string path = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectPath;
                string project = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectName;
                // Plain string joining: projectPath must end with a separator, so "C:/P/" and
                // "Demo" give "C:/P/Demo/Icons".
                string store = path + project + Path.DirectorySeparatorChar + "Icons";

                files = Directory.GetFiles(store);

                LoadIconsToTexture(files);
            }
            catch
            {
            }

            loadedSprites = Resources.LoadAll("ExternalResources/Sprites", typeof(Sprite)).Cast<Sprite>().ToArray();
            loadedImages = Resources.LoadAll("ExternalResources/Sprites/Images", typeof(Sprite)).Cast<Sprite>().ToArray();

            // If the count is the same as last time, for example 12 and 12, the Resources pass is
            // skipped.
            if (amount == loadedSprites.Length)
            {
                return;
            }
            amount = loadedSprites.Length;
            foreach (Sprite item in loadedSprites)
            {
                if (!currenttextures.Contains(item))
                {
                    LoadSprite(item);
                }
            }


        }
    }
}
