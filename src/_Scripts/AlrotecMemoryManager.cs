/*
 * Keeps the open project's name and parent folder and uses them to save, back up, create and load
 * project files. ExtractProjectDetails splits a chosen path into projectName and projectPath, and
 * Save, SavePlus and the title bar all read those two fields. Save writes to the path that
 * ExtractProjectDetails derives, so SaveAs and LoadFromFile call it first. When no name is set
 * yet, either save falls back to the menu's save-as action.
 */
using System.Collections.Generic;
using UnityEngine;
using Battlehub.UIControls;
using System.IO;
using System;

public class AlrotecMemoryManager : MonoBehaviour
{   
    public WidgetMemoryManager widgetMemoryManager;
    public PageManager pageManager;
    public GameObject pageParent;
    public HierachyManager hierachyManager;
    public PanelManager panelManager;

    public string projectPath;
    public string projectName;

    public GameObject menu;
    public GameObject projectNameText;
    public GameObject projectPathText;


    void Start()
    {
        projectPath = "";
        projectName = "";
    }


    /// <summary>
    /// Example: "C:/Projects/Test/Test.mrq" splits into four parts and ends in ".mrq", so the name
    /// is "Test" and the path is "C:" and "Projects", each followed by the separator. A folder path
    /// "C:/Projects/Test" gives the same result, so Save returns to the same "Test/Test.mrq" either
    /// way.
    /// </summary>
    public bool ExtractProjectDetails(string _file)
    {
        // Extract project name and path.
        string[] psplit = _file.Split('\\', '/');
        
        // This returns before the fields are reset, so a path with too few parts leaves the
        // previous project name and path in place.
        if(psplit.Length < 3) return false;

        projectName = "";
        projectPath = "";

        if (psplit[psplit.Length - 1].ToLower().Contains(".mrq"))
        {
            // Loaded from "Project.mrq"
            projectName = psplit[psplit.Length - 2];
            for (int i = 0; i < psplit.Length - 2; i++) projectPath = projectPath + psplit[i] + Path.DirectorySeparatorChar;
        }
        else
        {
            // Loaded from whole directory f = "C:\Projects - Unity\Test Project"
            projectName = psplit[psplit.Length - 1];
            for (int i = 0; i < psplit.Length - 1; i++) projectPath = projectPath + psplit[i] + Path.DirectorySeparatorChar;
        }

        return true;
    }


    public void Save()
    {
        // Start sets the name to "", so until a path has been extracted there is no folder to
        // write into.
        if (projectName == "")
        {
            menu.GetComponent<Menu>().OnClickFileSaveAs();
            return;
        }

        AlrotecXmlNode.Save(projectPath + projectName + Path.DirectorySeparatorChar + projectName + ".mrq");
    }


    public void SaveAs(string _path)
    {
        CreateProjectFiles(_path);
    }


    public void SavePlus()
    {
        if (projectName == "")
        {
            menu.GetComponent<Menu>().OnClickFileSaveAs();
            return;
        }

        // Create backups folder if not already there.
        if (!Directory.Exists(projectPath + projectName + "/BackUps"))
        {
            Directory.CreateDirectory(projectPath + projectName + "/BackUps");
        }

        // Save a backup of the file including time information.
        string y = DateTime.Now.Year.ToString("0000");
        string m = DateTime.Now.Month.ToString("00");
        string d = DateTime.Now.Day.ToString("00");
        string h = DateTime.Now.Hour.ToString("00");
        string mi = DateTime.Now.Minute.ToString("00");
        string s = DateTime.Now.Second.ToString("00");

        // The backup name carries the zero-padded year, month, day, hour, minute and second,
        // separated by commas. Backups made in different seconds get different files.
        AlrotecXmlNode.Save(projectPath + projectName + "/BackUps/" + projectName + "(" + y + "," + m + "," + d + "," + h + "," + mi + "," + s + ")" + ".mrq");
    }


    public void LoadFromFile(string _file)
    {
        // If the path can't be split, nothing is cleared and the current project stays loaded.
        if (!ExtractProjectDetails(_file)) return;

        panelManager.editCanvas.SetActive(false);

        // Clear selection.
        foreach (Widget wid in Widget.selectedWidgets.ToArray()) PanelManager.userInputReader.SetTreeViewItemSelected(wid, false, true);
        // Clearing after the loop empties the list, whatever deselecting left in it.
        Widget.selectedWidgets.Clear();

        // Clear all widgets
        AlrotecXmlNode.RemoveAll();

        // Create Marquee plugin file loading.
        try
        {
            // The plugin widget is created before Load runs. A failure here is only logged, so the
            // project still loads.
            WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtMarqueePlugin, null, null, "");
        }
        catch
        {
            Debug.Log("PanelManager::Awake() -> failed to load in Marquee plugin");
        }

        // Load project file.
        AlrotecXmlNode.Load(_file);
        
        panelManager.editCanvas.SetActive(true);

        // After loading is complete, navigate to first page.
        pageManager.GoToFirstPage();
    }

    public void CreateProjectFiles(string _path)
    {
        // Create main folder
        if (!ExtractProjectDetails(_path)) return;

        // _path is the project folder itself, so the extracted name is its last part, and Save
        // below writes the .mrq inside it. An existing folder is reused.
        if (!Directory.Exists(_path))
        {
            Directory.CreateDirectory(_path);
        }
        else
        {
            Debug.Log("Project Folder Already Exists");
        }

        // Save main project file
        Save();

        // Create Folders

        // Images
        if (!Directory.Exists(_path + "/Images"))
        {
            Directory.CreateDirectory(_path + "/Images");
        }

        // Icons
        if (!Directory.Exists(_path + "/Icons"))
        {
            Directory.CreateDirectory(_path + "/Icons");
        }

        // BackUps
        if (!Directory.Exists(_path + "/BackUps"))
        {
            Directory.CreateDirectory(_path + "/BackUps");
        }

        // Plugins
        if (!Directory.Exists(_path + "/Plugins"))
        {
            Directory.CreateDirectory(_path + "/Plugins");
        }
        else
        {
            Debug.Log("Images Folder Already Exists");
        }

    }


    public void ClearProject()
    {
        List<GameObject> clearObjects = new List<GameObject>();

        // Children are gathered into a list first, so the removals below don't run while the
        // transform's children are being enumerated.
        foreach (Transform child in pageParent.transform) 
        {
            clearObjects.Add(child.gameObject);
        }

        // Remove all pages
        for (int i = 0; i < clearObjects.Count; i++)
        {
            hierachyManager.hierachy.GetComponent<TreeView>().RemoveChild(pageParent, clearObjects[i], false);
            Destroy(clearObjects[i]);
        }
        clearObjects.Clear();
    }


    private void Update()
    {
        // LeftControl must be held while S is pressed this frame.
        if(Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
        {
            Save();
        }

        // Title Bar Text stuff
        if(projectNameText.GetComponent<TMPro.TextMeshProUGUI>().text != projectName)
        {
            // The check above compares against projectName, but the text written here is title.
            // With an empty name these differ, so this block runs every frame.
            string title = projectName.Replace(".mrq", "");
            if (projectName == "")
            { title = "Not Assigned"; }

            projectNameText.GetComponent<TMPro.TextMeshProUGUI>().text = title;
            projectPathText.GetComponent<TMPro.TextMeshProUGUI>().text = projectPath;
        }
    }
}
