using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads .png, .jpg and .jpeg files from the current project's Images folder into the gallery, one
/// icon plus one size label per file.
/// </summary>
public class LoadImagesToGallary : MonoBehaviour
{
    string[] files;

    int totalWidth = 0;

    public GameObject gallary;
    public AlrotecMemoryManager alrotecMemoryManager;
    public Font font;
    [Header("Images loaded in")]
    List<string> imagesInGallary;
    List<GameObject> imageInfomation;
    string project;
    /// <summary>
    /// Keyed by full file path, holding width and height as strings. Static, so every instance
    /// shares it, and ResetImages clears all of it.
    /// </summary>
    public static Dictionary<string, List<string>> dimentions = new Dictionary<string, List<string>>();

    string imageFolderDir = "";
    void Start()
    {
        imagesInGallary = new List<string>();
        imageInfomation = new List<GameObject>();
        w = Screen.width / 4;
        h = Screen.height / 4;
    }
    float w;
    float h;
    int totalheight = -100;
    public void LoadImages()
    {
        try
        {
            // A project change clears the old project's icons before loading, so the gallery never
            // mixes two projects.
            if (project != alrotecMemoryManager.projectName)
            {
                project = alrotecMemoryManager.projectName;
                ResetImages();
            }

            if (project == "")
            {
                return;
            }
            string[] projectNameParts = project.Split('.');

            imageFolderDir = "../" + projectNameParts[0] + "/Images";
            string path = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectPath;
            project = GameObject.Find("Save/Load").GetComponent<AlrotecMemoryManager>().projectName;
            // projectPath is joined without a separator, so it must already end with one.
            string store = path + project + Path.DirectorySeparatorChar + "Images";

            files = Directory.GetFiles(store);
            LoadImageToTexture(files);
        }
        catch
        {
            Debug.LogWarning("LoadImagesFromFIle -> Cannot Load Images From Folder");
        }
    }

    void Update()
    {

    }
    void LoadImageToTexture(string[] _files)
    {
        foreach (string file in _files)
        {
            string ext = Path.GetExtension(file).ToLower();
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
            {
                // Already-shown files are skipped, so repeated calls only append new files. This
                // also keeps dimentions.Add from throwing on a duplicate key.
                if (!imagesInGallary.Contains(file))
                {
                    byte[] fileData = File.ReadAllBytes(file);

                    Texture2D image = new Texture2D(0, 0, TextureFormat.RGBA32, false);

                    image.LoadImage(fileData);
                    image.Apply();
                    Sprite sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0, 0), 1);
                    dimentions.Add(file, new List<string> { image.width.ToString(), image.height.ToString() });
                    // The object is named with the full path because ResetImages finds it again by
                    // that name.
                    GameObject loadedIcon = new GameObject(file, typeof(Image));
                    loadedIcon.GetComponent<Image>().sprite = sprite;

                    GameObject imageInfo = new GameObject("ImageInfo", typeof(Text));
                    imageInfo.GetComponent<Text>().text = "Size: " + image.width + " x " + image.height;
                    imageInfo.GetComponent<Text>().font = font;
                    imageInfo.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                    imageInfo.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                    imageInfo.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                    imageInfo.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 50);
                    imageInfo.transform.SetParent(gallary.transform);

                    loadedIcon.transform.SetParent(gallary.transform);

                    loadedIcon.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
                    loadedIcon.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                    loadedIcon.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                    loadedIcon.AddComponent<BoxCollider2D>();
                    loadedIcon.AddComponent<AlrotecTypeImage>();
                    loadedIcon.AddComponent<ReferenceComponent>();
                    loadedIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(image.width, image.height);
                    // Scales the longer side to 400 units; square images use the height. For
                    // example, 800 x 200 gives a scale of 0.5, shown as 400 x 100.
                    float scale = 0;
                    if (image.width > image.height)
                    {
                        scale = 400.0f / image.width;
                    }
                    else
                    {
                        scale = 400.0f / image.height;
                    }
                    loadedIcon.GetComponent<RectTransform>().localScale = new Vector2(scale, scale);
                    // The collider uses unscaled local size. The offset centres it under the
                    // top-left pivot; integer division truncates odd sizes, so a width of 101
                    // gives 50.
                    loadedIcon.GetComponent<BoxCollider2D>().size = new Vector2(image.width, image.height);
                    loadedIcon.GetComponent<BoxCollider2D>().offset = new Vector2(image.width / 2, -image.height / 2);

                    string[] name = file.Split('\\', '/');
                    loadedIcon.GetComponent<ReferenceComponent>().prefabName = name[name.Length - 1];


                    // Slots advance by 450, so icons land at x = 0, 450 and 900. After that the
                    // total is 1350, and the next icon starts a new row 500 lower.
                    if (totalWidth > 1000)
                    {
                        totalWidth = 0;
                        totalheight = totalheight - 500;
                    }


                    loadedIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(totalWidth, totalheight);
                    // The label sits 150 to the right of the icon's top-left corner and 50 above
                    // it.
                    imageInfo.GetComponent<RectTransform>().anchoredPosition = new Vector2(totalWidth + 150, totalheight + 50);

                    totalWidth = totalWidth + 450;


                    imageInfomation.Add(imageInfo);
                    imagesInGallary.Add(file);
                }
            }
        }
    }

    void ResetImages()
    {
        foreach (string _name in imagesInGallary)
        {
            // First throws if no gallery child carries that path as its name.
            Destroy(gallary.transform.Cast<Transform>().First(t => t.name == _name).gameObject);
        }

        foreach (GameObject _object in imageInfomation)
        {
            Destroy(_object);
        }

        totalheight = -100;
        totalWidth = 0;
        imagesInGallary.Clear();
        imageInfomation.Clear();
        dimentions.Clear();
    }

    public void RefreshImages()
    {
        // LoadImages will not reset again here because the project name has not changed.
        ResetImages();
        LoadImages();
    }

    public void ResetScrollBar()
    {
        gallary.GetComponent<LayoutElement>().minHeight = imagesInGallary.Count * 300;
    }
}
