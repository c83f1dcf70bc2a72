/*
 * Switches the editor between three view modes (widget picker, editor and run) by toggling
 * canvases, the panel colour, the communicator's live flag and the grid. Start only records editor
 * mode in viewMode and caps the frame rate; it does not call setViewMode, so the canvases keep
 * their scene state until a caller switches mode. The private runMode flag links two cases:
 * entering run mode sets it, and the next switch to editor mode reactivates widget objects and
 * clears it. Most of what it touches is static on PanelManager, which must be set up before any
 * switch.
 */
using static AlrotecUnity;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.UI;

public class StateManager : MonoBehaviour
{
    public GameObject widgetPickerCanvas;
    public GameObject editCanvas;
    public GameObject Grid;
    public GameObject pagesParent;

    public PanelManager panelManager;
    /// <summary>
    /// Set on entering run mode and cleared by the next editor switch; it tells the editor case
    /// whether widget objects need reactivating.
    /// </summary>
    bool runMode = false;

    public GameObject pages;
    public enum eViewMode
    {
        vmWidgetPicker,
        vmEditor,
        vmRun
    };

    /// <summary>
    /// Written before any check in setViewMode, so it changes even when the picker case logs an
    /// error and returns.
    /// </summary>
    public eViewMode viewMode;

    // Start is called before the first frame update
    void Start()
    {
        Application.targetFrameRate = 30;
        viewMode = eViewMode.vmEditor;
    }

    // Update is called once per frame
    void Update()
    {
    }


    public void setViewMode(eViewMode _viewMode)
    {
        viewMode = _viewMode;
        switch (_viewMode)
        {
            case eViewMode.vmWidgetPicker:
                // Only the picker case checks the canvases for null; on failure it logs and
                // returns with viewMode already changed.
                if (widgetPickerCanvas != null && editCanvas != null)
                {
                    widgetPickerCanvas.SetActive(true);
                    editCanvas.SetActive(false);

                    foreach (GameObject tooltip in PanelManager.openToolTips)
                    {
                        tooltip.GetComponent<TooltipContent>().CloseTooltip();
                    }
                }
                else
                {
                    Debug.LogError("Check StateManager: widget canvas and/or edit canvas = null");
                    return;
                }
                break;
            case eViewMode.vmEditor:

                widgetPickerCanvas.SetActive(false);
                editCanvas.SetActive(true);

                // Translucent grey marks edit mode; the run case sets the same Image to opaque
                // black.
                panelManager.GetComponent<Image>().color = new Color32(200, 200, 200, 166);
                PanelManager.communicator.SetIsLive(false);
                pagesParent.GetComponent<GridControl>().UpdateGrid();
                // Pivot at the top-left, so the saved position and scale below are applied about
                // that corner.
                PanelManager.allPagesObj.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
                // Any exception while restoring the kept position and scale is caught and logged,
                // so the rest of the switch still runs.
                try
                {
                    PanelManager.allPagesObj.GetComponent<RectTransform>().localPosition = PanelManager.userInputReader.allPagesPrevPosition;
                    PanelManager.allPagesObj.GetComponent<RectTransform>().localScale = PanelManager.userInputReader.allPagesPrevScale;
                } catch { 
                    Debug.LogError("StateManager"); 
                }
                
                panelManager.inspectorPanel.SetActive(true);
                // Only after a run session: every non-page widget with a bound object is shown
                // again, then runMode is cleared so a later editor switch skips this.
                if (runMode)
                {
                    if (runMode)
                    {
                        foreach (Widget widget in Widget.allWidgets)
                        {
                            if (!(widget.nodeName == AlrotecXmlNode.pageNodeName) && widget.boundObject != null)
                            {
                                widget.boundObject.SetActive(true);
                            }
                        }
                        runMode = false;
                    }
                }
                break;
            case eViewMode.vmRun:
                PanelManager.userInputReader.SetTreeViewItemSelected(PanelManager.pageManager.GetCurrentPage(), false, true);
                panelManager.GetComponent<Image>().color = new Color32(0, 0, 0, 255);
                foreach (GameObject tooltip in PanelManager.openToolTips)
                {
                    // A tooltip without TooltipContent is skipped, and an exception from closing
                    // one only logs a warning, so the loop goes on.
                    try
                    {
                        if (tooltip.GetComponent<TooltipContent>())
                        {
                            tooltip.GetComponent<TooltipContent>().CloseTooltip();
                        }
                    }
                    catch { Debug.LogWarning("No tooltip"); }
                }

                widgetPickerCanvas.SetActive(false);
                editCanvas.SetActive(true);
                PanelManager.communicator.SetIsLive(true);
                PanelManager.isUserLevelChanged = true;
                // The edit grid is taken away for run mode; the editor case rebuilds it with
                // UpdateGrid.
                pagesParent.GetComponent<GridControl>().RemoveGrid();
                runMode = true;
                break;

            default:

                Debug.LogError("StateManager::SetViewMode() - Ubknown Mode of " + _viewMode.ToString());
                break;
        }
    }
}
