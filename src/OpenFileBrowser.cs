/*
 * Opens a file dialog for loading or saving and routes the chosen path to project or image
 * handling. OpenFileBrow sets the filter and stores its description, which the coroutine then
 * reads twice: any description containing Load opens a load dialog, anything else a save dialog,
 * and only the exact descriptions tested there trigger an action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleFileBrowser;
using UnityEngine.UI;

public class OpenFileBrowser : MonoBehaviour
{
    public AlrotecMemoryManager memoryManager;
    public GameObject pageManager, hierachy;
    public string path = "";
    public byte[] bytes;
    private string fileType;

    // Start is called before the first frame update
    void Start()
    {
        FileBrowser.SetDefaultFilter(".jpg");
        FileBrowser.SetExcludedExtensions(".lnk", ".tmp", ".zip", ".rar", ".exe");

        FileBrowser.AddQuickLink("Users", "C:\\Users", null);
    }

    public void OpenFileBrow(string _desciption, string _extension)
    {
        FileBrowser.SetFilters(true, new FileBrowser.Filter(_desciption, _extension));
        // The description doubles as the action selector read by the coroutine.
        fileType = _desciption;
        StartCoroutine(ShowLoadDialogCoroutine());
    }

    /// <summary>
    /// On cancel bytes is cleared but path keeps its previous value; a successful save leaves bytes
    /// as it was.
    /// </summary>
    IEnumerator ShowLoadDialogCoroutine()
    {
        // Single files mode
        if (fileType.Contains("Load"))
        {
            yield return FileBrowser.WaitForLoadDialog(false, null, "Load File", "Load");
            if (FileBrowser.Success)
            {
                bytes = FileBrowserHelpers.ReadBytesFromFile(FileBrowser.Result);
                path = FileBrowser.Result;
                if (fileType == "Load Project")
                {
                    memoryManager.LoadFromFile(path);
                }
                else if (fileType == "Load png")
                {
                    WidgetHelper.LoadImage(path);
                }
            }
            else
            {
                bytes = null;
            }
        }
        else
        {
            yield return FileBrowser.WaitForSaveDialog(false, null, "Save File", "Save");
            if (FileBrowser.Success)
            {
                path = FileBrowser.Result;
                if (fileType == "New Project")
                {

                    // The project files are created first so that the load which follows has
                    // something to read.
                    memoryManager.CreateProjectFiles(path);
                    memoryManager.LoadFromFile(path);
                }
                else if (fileType == "Save Project")
                {
                    memoryManager.SaveAs(path);
                }

            }
            else
            {
                bytes = null;
            }
        }
    }


}
