/*
 * Lays out the editor and runtime screens and publishes shared components through static fields.
 * Awake copies inspector-assigned objects into the statics that other classes use and creates the
 * undo stack. Each Update destroys queued objects, applies user level changes in run mode, and
 * either resizes the editing panels or scales the pages to the screen. LateUpdate acts once,
 * reading command line arguments to load a project and choose the view mode before showing the
 * first page. The undo and redo buttons forward to the shared stack.
 */
using Battlehub.UIControls;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PanelManager : MonoBehaviour
{
    /// <summary>
    /// Fixed panel sizes in canvas units; the edit canvas is scaled by dpi over 96, so on high
    /// density screens they cover more pixels.
    /// </summary>
    private int treePanelWidth = 300;
    private int inspectorPanelWidth = 300;
    private int menuPanelHeight = 100;
    private int statusPanelHeight = 100;
    private int viewPanelBorder = 10;
    /// <summary>
    /// Copied from isHttpGet in Awake so it can be read without an instance.
    /// </summary>
    public static bool isExternal;

    public bool isHttpGet;
    public GameObject alrotecMemoryObj;
    public static AlrotecMemoryManager alrotecMemory;
    public static LoadInIcons loadInIcons;
    public GameObject communicatorObj;
    public LoadImagesToGallary loadImagesToGallary;
    public static AlrotecCommunicator communicator;
    public static AlrotecUnity alrotecUnity;
    public static AlrotecWidgetController alrotecWidgetController;
    public GameObject alrotecWidgetControllerObj;
    public StateManager stateManager;
    public static StateManager stateManagerStatic;


    public static BuildManager buildManager;
    public GameObject buildManagerObj;
    public static Menu menu;
    public GameObject treePanel;
    public static TreeView treeView;
    public GameObject userInput;
    public static AlrotecUserInputReader userInputReader;
    public GameObject inspectorPanel;
    public static AlrotecInspector inspector;
    public static GameObject worldCanvas;
    public GameObject devices, environment;
    public GameObject viewPanel, menuPanel, statusPanel;
    public static GameObject allPagesObj;
    public GameObject editCanvas;
    public GameObject iconPanel;
    public static GameObject st_iconPanel;
    public GameObject iconScrollPanel;
    public GameObject pageManagerObj;
    public GameObject settingsMenuBar;
    public static PageManager pageManager;
    public static List<GameObject> openToolTips;
    public static int userLevel = 0;
    public static bool isUserLevelChanged = false;
    public static bool is3D = false;
    public static bool isLoadingFile = false; // set when loading files so we dont try to save widgets when we first create them
    public bool upScale = true; // scale to computer screen
    private float pageAspectRatio, screenAspectRatio, pageHeight, pageWidth;
    /// <summary>
    /// Objects queued here are destroyed on the next Update of this component.
    /// </summary>
    public static List<GameObject> toDestroy = new List<GameObject>();
    private bool isLoadedFile;

    public bool isIconPanel = false;
    private int iconsCount = 0;
    public static StackContainer alrotecStack;
    public static GameObject alrotecStackStorage;
    public GameObject stackObj;
    /// <summary>
    /// Awake runs before any Start, so these static references are set before other components read
    /// them in their Start.
    /// </summary>
    private void Awake()
    {
        isExternal = isHttpGet;
        alrotecMemory = alrotecMemoryObj.GetComponent<AlrotecMemoryManager>();
        communicator = communicatorObj.GetComponent<AlrotecCommunicator>();
        alrotecUnity = communicatorObj.GetComponent<AlrotecUnity>();
        loadInIcons = this.gameObject.GetComponent<LoadInIcons>();
        pageManager = pageManagerObj.GetComponent<PageManager>();
        inspector = inspectorPanel.GetComponent<AlrotecInspector>();
        userInputReader = userInput.GetComponent<AlrotecUserInputReader>();
        alrotecWidgetController = alrotecWidgetControllerObj.GetComponent<AlrotecWidgetController>();
        allPagesObj = GameObject.Find(AlrotecXmlNode.pagesRootNodeName);
        worldCanvas = GameObject.Find("WorldCanvasHud"); 
        treeView = treePanel.GetComponentInChildren<TreeView>();
        buildManager = buildManagerObj.GetComponent<BuildManager>();
        menu = menuPanel.GetComponent<Menu>();
        alrotecStack = new StackContainer();
        alrotecStackStorage = stackObj;
        stateManagerStatic = stateManager;
        
        openToolTips = new List<GameObject>();
        st_iconPanel = iconPanel;

        // A failure to create the marquee plugin is logged and does not stop the rest of Awake.
        try
        {
            menu.CreatePluginNode();
            WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtMarqueePlugin);
        }
        catch
        {
            Debug.Log("PanelManager::Awake() -> failed to load in Marquee plugin");
        }
        loadInIcons = this.gameObject.GetComponent<LoadInIcons>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Height is one 100 unit row per six icons, rounded up by integer division; 13 icons give
        // (13 + 5) / 6 = 3 rows, so 300 units.
        iconScrollPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(iconScrollPanel.GetComponent<RectTransform>().rect.width, ((LoadInIcons.amountOfIcons + 5) / 6) * 100);
    }

    // Update is called once per frame
    void Update()
    {
        // destroy list
        if(toDestroy.Count > 0)
        {
            // The loop always takes the first entry, so the list is empty when it ends.
            while (toDestroy.Count > 0) {
                Destroy(toDestroy[0]);
                toDestroy.RemoveAt(0);
            }
        }


        // The flag is cleared only in run mode, so a level change made in the editor is applied
        // once run mode starts.
        if (isUserLevelChanged && stateManager.viewMode == StateManager.eViewMode.vmRun)
        {
            foreach (Widget wid in Widget.allWidgets)
            {
                // Skips widgets whose bound object is not tagged widget or whose visible attribute
                // is empty; a widget with no bound object is not skipped.
                if (wid.boundObject != null && (wid.boundObject.tag != "widget" || wid.GetAttrib(XmlAttrib.visibleKey.key) == ""))
                {
                    continue;
                }
                wid.ApplyInteractableUserLevel(PanelManager.userLevel);
                wid.ApplyVisableUserLevel(PanelManager.userLevel);

            }
            isUserLevelChanged = false;
        }

        float screenWidth = editCanvas.GetComponent<RectTransform>().rect.width;
        float screenHeight = editCanvas.GetComponent<RectTransform>().rect.height;

        this.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth, screenHeight);
        float dpi = Screen.dpi > 0 ? Screen.dpi : 96; // 0 where the platform can't tell
        // At 144 dpi the scale factor is 144 / 96 = 1.5.
        editCanvas.GetComponent<CanvasScaler>().scaleFactor = dpi / 96;
        if (stateManager.viewMode == StateManager.eViewMode.vmEditor)
        {
            viewPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(allPagesObj.GetComponent<RectTransform>().rect.width, allPagesObj.GetComponent<RectTransform>().rect.height);
            menuPanel.SetActive(true);
            treePanel.SetActive(true);
            statusPanel.SetActive(true);
            settingsMenuBar.SetActive(true);

            // The tree panel takes its width on the left, and the menu, status and view panels
            // share the middle column left after the tree and inspector widths, with the view
            // panel inset by the border on each side.
            treePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(treePanelWidth + 1, screenHeight);
            inspectorPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(inspectorPanelWidth, screenHeight);
            menuPanel.GetComponent<RectTransform>().localPosition = new Vector2(treePanelWidth, 0);
            menuPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth - treePanelWidth - inspectorPanelWidth, menuPanelHeight);
            statusPanel.GetComponent<RectTransform>().localPosition = new Vector2(treePanelWidth, -(screenHeight - statusPanelHeight));
            statusPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth - treePanelWidth - inspectorPanelWidth, menuPanelHeight);
            viewPanel.GetComponent<RectTransform>().localPosition = new Vector2(treePanelWidth + viewPanelBorder, -menuPanelHeight - viewPanelBorder);
            viewPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(screenWidth - treePanelWidth - inspectorPanelWidth - (viewPanelBorder * 2), screenHeight - menuPanelHeight - statusPanelHeight - (viewPanelBorder * 2));

            // Scaling the icon panel by 96 over dpi cancels the canvas scale factor; at 192 dpi
            // the canvas is 2 and the panel 0.5, so icons keep their 96 dpi pixel size.
            iconPanel.GetComponent<RectTransform>().localScale = new Vector2(96 / dpi, 96 / dpi);
            float newX = ((Screen.width - iconPanel.GetComponent<RectTransform>().rect.width - inspectorPanel.GetComponent<RectTransform>().rect.width) * iconPanel.GetComponent<RectTransform>().localScale.x);
            float newY = ((Screen.height - iconPanel.GetComponent<RectTransform>().rect.height - inspectorPanel.GetComponent<RectTransform>().rect.height + 200) * iconPanel.GetComponent<RectTransform>().localScale.y);

            iconPanel.GetComponent<RectTransform>().localPosition = new Vector2(newX, newY);
            // The icon grid height, 50 units per row of eight rounded up, is recomputed only when
            // the icon count changes.
            if(iconsCount != LoadInIcons.amountOfIcons)
            {
                iconPanel.transform.GetChild(0).GetComponent<RectTransform>().sizeDelta = new Vector2(iconPanel.transform.GetChild(0).GetComponent<RectTransform>().rect.width, ((LoadInIcons.amountOfIcons + 7) / 8) * 50);
                iconsCount = LoadInIcons.amountOfIcons;
            }
            


        }
        // Run mode hides the editing panels and first stretches the pages root on each axis
        // separately to fill the screen.
        if (stateManager.viewMode == StateManager.eViewMode.vmRun)
        {
            viewPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            viewPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            viewPanel.GetComponent<RectTransform>().localScale = new Vector2(1, 1);
            allPagesObj.GetComponent<RectTransform>().localScale = new Vector2(Screen.width / allPagesObj.GetComponent<RectTransform>().rect.width, Screen.height / allPagesObj.GetComponent<RectTransform>().rect.height);
            allPagesObj.GetComponent<RectTransform>().localPosition = new Vector2(0, 0);
            treePanel.SetActive(false);
            inspectorPanel.SetActive(false);
            menuPanel.SetActive(false);
            statusPanel.SetActive(false);
            settingsMenuBar.SetActive(false);

            // upScale then replaces that stretch with one uniform scale.
            if (upScale == true)
            {
                allPagesObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                allPagesObj.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                viewPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
                pageHeight = allPagesObj.GetComponent<RectTransform>().rect.height;
                pageWidth = allPagesObj.GetComponent<RectTransform>().rect.width;
                
                try
                {
                    pageAspectRatio = pageWidth / pageHeight;
                    screenAspectRatio = Screen.width / Screen.height;
                }
                catch
                {
                    Debug.Log("Might be a divde by 0");
                }
                float widthScale = 1;
                float heightScale = 1;
                widthScale = Screen.width / pageWidth;
                heightScale = Screen.height / pageHeight;
                // The smaller ratio is used so the whole page fits; an 800 by 600 page on a 1920
                // by 1080 screen gives 2.4 and 1.8, so 1.8 is used and bars remain at the sides.
                if (widthScale > heightScale)
                {
                    allPagesObj.transform.localScale = new Vector2(heightScale, heightScale);
                }
                else
                {
                    allPagesObj.transform.localScale = new Vector2(widthScale, widthScale);
                }
                // The pivot was set to the centre, so the page centre is placed at half the screen
                // width and half the height, with y negated.
                allPagesObj.transform.localPosition = new Vector2(Screen.width / 2, -Screen.height / 2);
            }
        }
    }

    /// <summary>
    /// The flag makes this run once, on the first LateUpdate, which comes after the Start calls of
    /// that frame.
    /// </summary>
    private void LateUpdate()
    {
        if (isLoadedFile == false)
        {
            // get passed in arg
            string[] cmdLine = System.Environment.GetCommandLineArgs();
            string projectArg = "";
            bool inQuotedPath = false;
            StateManager.eViewMode viewMode = StateManager.eViewMode.vmEditor;
            foreach (string arg in cmdLine)
            {
                // A quoted path with spaces arrives split over several arguments; they are joined
                // with single spaces until one ends in a quote, so -projectmrq="My and
                // Project.mrq" become -projectmrq="My Project.mrq".
                if (inQuotedPath)
                {
                    projectArg = projectArg + " " + arg;
                    if (projectArg.Substring(projectArg.Length - 1) == "\"")
                    {
                        inQuotedPath = false;
                    }
                }
                if (arg.Contains("-projectmrq"))
                {
                    projectArg = arg;
                    if (projectArg.Contains("\"") && projectArg.Substring(projectArg.Length - 1) != "\"")
                    {
                        inQuotedPath = true;
                    }
                }
                if (arg.Contains("-screen-fullscreen"))
                {
                    // The value is the argument after the flag; anything other than 1, or no
                    // following argument, turns fullscreen off.
                    int index = Array.IndexOf(cmdLine, arg);
                    if(index + 1 < cmdLine.Length && cmdLine[index+1] == "1")
                        Screen.fullScreen = true;
                    else
                        Screen.fullScreen = false;
                }
                if (arg.Contains("-marqueeruntime"))
                {
                    viewMode = StateManager.eViewMode.vmRun;
                }
            }
            if (projectArg != "")
            {
                // The prefix and every quote are stripped, leaving the bare path.
                projectArg = projectArg.Replace("-projectmrq=", "");
                projectArg = projectArg.Replace("\"", "");

                
                AlrotecXmlNode.RemoveAll(); // clear what was loaded if they opened a file 
                
                
                // Project details, gallery images and icons are loaded before the node tree
                // itself.
                alrotecMemory.ExtractProjectDetails(projectArg);
                loadImagesToGallary.LoadImages();
                loadInIcons.LoadIcons();
                AlrotecXmlNode.Load(projectArg);
            }

            // A runtime build always uses run mode and, without a project argument, opens the file
            // dialog instead.
            if (buildManager.currentBuildType == BuildManager.buildType.bt_MARQUEERUNTIME)
            {
                if (projectArg == "")
                {
                    menu.txt_openPro.GetComponent<Text>().text = "Open Project";
                    menu.OnClickFileOpen();
                }
                viewMode = StateManager.eViewMode.vmRun;
            }
            stateManager.setViewMode(viewMode);
            pageManager.GoToFirstPage();
            isLoadedFile = true;
        }
    }

    public void UndoButton()
    {
        alrotecStack.Undo();
    }
    public void RedoButton()
    {
        alrotecStack.Redo();
    }
}
