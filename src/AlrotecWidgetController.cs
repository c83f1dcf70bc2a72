/*
 * Moves the selected widgets together while a drag is active, rewriting their x and y position
 * attributes each frame. SetDragWidget decides which widget, if any, arms a drag. Update then
 * records start positions on the first frame, clamps the mouse offset so no selected widget leaves
 * the page, snaps to the grid unless Left Alt is held, and writes the results. The start and end
 * dictionaries hold position strings for the latest drag. addDragToStack is raised once the offset
 * is non-zero; it is public and is never cleared here.
 */
using Battlehub.UIControls;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AlrotecWidgetController : MonoBehaviour
{
    public Widget dragWidget;
    public PanelManager panelManager;

    public int userLevel = 1;

    private Vector2 localMousePosition;
    private float x = 0;
    private float y = 0; 

    private GridControl gridCon;

    private bool startedDrag = false;
    private float maxMoveLeft = 0;
    private float maxMoveRight = 0;
    private float maxMoveUp = 0;
    private float maxMoveDown = 0;
    private Vector2 dragMousePos;
    private Vector3 dragWidgetPos;
    private bool dirtyInspector = false;

    public Dictionary<Widget, string[]> startPosForWidget;
    public Dictionary<Widget, string[]> endPosForWidget;
    public bool addDragToStack = false;
    /// <summary>
    /// Each border sits one eighth of the screen width or height in from an edge, computed once
    /// from the screen size when the component is constructed.
    /// </summary>
    private float rightBoarder = Screen.width - (Screen.width * 0.25f * 0.5f);
    private float leftBoarder = (Screen.width * 0.25f * 0.5f);
    private float topBoarder = Screen.height - (Screen.height * 0.25f * 0.5f);
    private float bottomBoarder = (Screen.height * 0.25f * 0.5f);

    // Start is called before the first frame update
    void Start()
    {
        startPosForWidget = new Dictionary<Widget, string[]>();
        endPosForWidget = new Dictionary<Widget, string[]>();
        dragWidget = null;
        localMousePosition = new Vector2(0.0f, 0.0f );
        if (gridCon == null)
        {
            // The grid size used for snapping is read from the GridControl on the pages root
            // object, which is found by its node name.
            gridCon = GameObject.Find(AlrotecXmlNode.pagesRootNodeName).GetComponent<GridControl>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Widget.selectedWidgets.Count > 0 && dragWidget != null && dragWidget.boundObject != null)
        {
            // The first frame of a drag only captures state and returns, so no widget moves until
            // the next frame; every later offset is added to these captured start positions.
            if (startedDrag == false)
            {
                // reset undo pos's
                startPosForWidget.Clear();
                endPosForWidget.Clear();

                startedDrag = true;
                // Mouse positions are taken in page coordinates from the input reader, and the
                // drag offset is measured from this one.
                dragMousePos = AlrotecUserInputReader.mousePosPage;
                foreach (Widget wid in Widget.selectedWidgets)
                {
                    wid.startdragPos = new Vector2(WidgetHelper.StringToFloat(wid.GetAttrib(XmlAttrib.xPosKey.key)), WidgetHelper.StringToFloat(wid.GetAttrib(XmlAttrib.yPosKey.key)));

                    string[] pos = new string[2];
                    pos[0] = wid.GetAttrib(XmlAttrib.xPosKey.key);
                    pos[1] = wid.GetAttrib(XmlAttrib.yPosKey.key);
                    startPosForWidget.Add(wid, pos);
                }
                return;
            }

            // check that the multi-drag does not go out of Page
            float pageWidth = WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().rect.width;
            float pageHeight = WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().rect.height;
            foreach (Widget wid in Widget.selectedWidgets)
            {
                float widgetWidth = wid.boundObject.GetComponent<RectTransform>().rect.width;
                float widgetHeight = wid.boundObject.GetComponent<RectTransform>().rect.height;
                // The first selected widget resets each limit and any widget with less room lowers
                // it, so the group stops as soon as one member reaches a page edge; widgets at x
                // 20 and 50 give maxMoveLeft 20.
                if (wid.startdragPos.x < maxMoveLeft || wid == Widget.selectedWidgets[0])
                    maxMoveLeft = wid.startdragPos.x;
                if ((pageWidth - (wid.startdragPos.x + widgetWidth)) < maxMoveRight || wid == Widget.selectedWidgets[0])
                    maxMoveRight = (pageWidth - (wid.startdragPos.x + widgetWidth));
                if (wid.startdragPos.y < maxMoveUp || wid == Widget.selectedWidgets[0])
                    maxMoveUp = wid.startdragPos.y;
                if (pageHeight - (wid.startdragPos.y + widgetHeight) < maxMoveDown || wid == Widget.selectedWidgets[0])
                    maxMoveDown = pageHeight - (wid.startdragPos.y + widgetHeight);
            }
            Vector3 newDist = (Vector3)AlrotecUserInputReader.mousePosPage - new Vector3(dragMousePos.x, dragMousePos.y, 0);
            // The vertical component is negated, so a positive y offset moves a widget toward a
            // larger y position attribute.
            newDist = new Vector3(newDist.x, -newDist.y, 0);
            if (newDist.x < 0 && -newDist.x > maxMoveLeft)
                newDist.x = -maxMoveLeft;
            if (newDist.x > 0 && newDist.x > maxMoveRight)
                newDist.x = maxMoveRight;
            if (newDist.y < 0 && -newDist.y > maxMoveUp)
                newDist.y = -maxMoveUp;
            if (newDist.y > 0 && newDist.y > maxMoveDown)
                newDist.y = maxMoveDown;

            // drag multiple selected widgets
            foreach (Widget wid in Widget.selectedWidgets)
            {
                x = Mathf.Floor(wid.startdragPos.x + newDist.x);
                y = Mathf.Floor(wid.startdragPos.y + newDist.y);
                if (Input.GetKey(KeyCode.LeftAlt) == false )
                { 
                    float gridStep = gridCon.gridSize;
                    if (gridStep < 1.0f)
                        gridStep = 1.0f;
                    // x rounds to the nearest multiple of the step with halves going up, while y
                    // rounds to the nearest with halves going down; with step 10, x 15 becomes 20
                    // but y 15 becomes 10, and y 16 becomes 20.
                    x = Mathf.Floor((x + (0.5f * gridStep)) / gridStep) * gridStep; // snap widget to grid
                    y = Mathf.Ceil((y - (0.5f * gridStep)) / gridStep) * gridStep; // snap widget to grid 
                }

                if (!endPosForWidget.ContainsKey(wid))
                {
                    endPosForWidget.Add(wid, new string[2]);
                }
                // End positions hold the snapped values as strings and are overwritten every
                // frame, so they end as the final drop position.
                string[] endPos = { x.ToString(), y.ToString() };
                endPosForWidget[wid] = endPos;
                // Any non-zero clamped offset marks the drag, even when snapping returns a widget
                // to its start position.
                if (newDist.x != 0 || newDist.y != 0)
                    addDragToStack = true;




                wid.UpdateAttrib(XmlAttrib.xPosKey.key, x.ToString());
                wid.UpdateAttrib(XmlAttrib.yPosKey.key, y.ToString());
                // place into inspector
                AlrotecInspector.isDirtyToInspector = true;
                // The inspector is told to refresh the x and y fields, whose keys are joined with
                // a semicolon.
                AlrotecInspector.keyBinding = XmlAttrib.xPosKey.key + ";" + XmlAttrib.yPosKey.key;
            }
        }
        else
        {
            // Clearing the flag while nothing is dragged makes the next drag capture fresh start
            // positions.
            startedDrag = false;
        }
    }

    public void SetDragWidget(Widget _widget)
    {
        if (_widget == null)
        {
            dragWidget = null;
        }
        else if (WidgetHelper.StringToBool(_widget.GetAttrib(XmlAttrib.lockedKey.key)) == false)
        {
            // A locked widget leaves dragWidget at its previous value rather than clearing it.
            dragWidget = _widget;
        }

        // if the parent is a grid - dont allow to drag around page
        if(_widget != null && _widget.parent != null && _widget.parent.nodeName == AlrotecXmlNode.groupNodeName)
        {
            // Children of a grid group can't be dragged, which overrides the assignment above.
            if(((WidgetGroup)_widget.parent).isGridGroup == true)
            {
                dragWidget = null;
            }
        }
    }
}
