/*
 * A handle's drag is computed from the state at the press, not frame by frame. On a press over its
 * collider, outside live mode, it records the widget's X, Y, Width and Height strings and the page
 * mouse position. Each frame after that, Resize rebuilds the four values from those starting
 * values plus the total mouse movement, so snapping never adds up across frames. On release,
 * EndDrag passes the changed attributes to the undo stack in one call. LateUpdate puts the handle
 * back on its corner or edge every frame.
 */
using System.Collections.Generic;
using UnityEngine;

// One resize handle of the "Handles" prefab, which the hierarchy puts on a selected widget. It sits on its corner or
// edge of the widget, and dragging it changes the widget's Width/Height (and X/Y for the top and left sides),
// snapped to the grid unless Left Alt is held; the change goes on the undo stack.
public class ScalarControl : MonoBehaviour
{
    public enum HandlePosition { TopLeft, Top, TopRight, Right, BottomRight, Bottom, BottomLeft, Left };
    public HandlePosition handle = HandlePosition.BottomRight;
    public Sprite cantClickSprite;
    public Sprite defaultSprite;

    private Widget widget;
    private bool dragging = false;
    private Vector2 startMouse;
    /// <summary>
    /// Attribute strings at the press; every Resize starts from them, and they are the "before"
    /// values for undo.
    /// </summary>
    private Dictionary<string, string> startValues = new Dictionary<string, string>();
    private static string[] keys = { XmlAttrib.xPosKey.key, XmlAttrib.yPosKey.key, XmlAttrib.widthKey.key, XmlAttrib.heightKey.key };

    public void SetUpScalers(Widget _widget)
    {
        widget = _widget;
        PositionHandles();
    }

    public void PositionHandles()
    {
        if (widget == null || widget.boundObject == null)
        {
            return;
        }
        Vector2 size = WidgetSize();
        Vector2 side = Side();
        transform.parent.localPosition = Vector3.zero; // the handles hang from the widget's top-left pivot
        GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        // Local y points up, so the side is negated: on a 200×100 widget BottomRight sits at
        // (200,-100) and Top at (100,0).
        transform.localPosition = new Vector3(side.x * size.x, -side.y * size.y, 0);
    }

    // Update is called once per frame
    void Update()
    {
        // No handle reacts while AlrotecCommunicator.isLive is set.
        if (widget == null || widget.boundObject == null || AlrotecCommunicator.isLive)
        {
            return;
        }

        if (!dragging && Input.GetMouseButtonDown(0) && IsUnderMouse())
        {
            dragging = true;
            startMouse = AlrotecUserInputReader.mousePosPage;
            startValues.Clear();
            foreach (string key in keys)
            {
                startValues[key] = widget.GetAttrib(key);
            }
            PanelManager.userInputReader.isHandledGrabbed = true;
            PanelManager.alrotecWidgetController.SetDragWidget(null);
        }
        if (!dragging)
        {
            return;
        }

        // The delta is the total since the press, so the frame of the press (delta zero) and the
        // frame of release also run Resize.
        Resize(AlrotecUserInputReader.mousePosPage - startMouse);

        if (!Input.GetMouseButton(0))
        {
            EndDrag();
        }
    }

    void LateUpdate()
    {
        PositionHandles(); // attributes are final by now (Widget.UpdateAttrib stores them after placing the handles)
    }

    private void Resize(Vector2 _delta)
    {
        Vector2 side = Side();
        Vector3 scale = widget.boundObject.transform.localScale;
        // A zero scale counts as 1, which keeps the Width/Height divisions below finite.
        float sx = scale.x == 0 ? 1 : scale.x;
        float sy = scale.y == 0 ? 1 : scale.y;
        float x = WidgetHelper.StringToFloat(startValues[XmlAttrib.xPosKey.key]);
        float y = WidgetHelper.StringToFloat(startValues[XmlAttrib.yPosKey.key]);
        float w = WidgetHelper.StringToFloat(startValues[XmlAttrib.widthKey.key]);
        float h = WidgetHelper.StringToFloat(startValues[XmlAttrib.heightKey.key]);
        // The far edges are in page units including scale: X 100, Width 50 and scale 2 give right
        // 200.
        float right = x + w * sx;
        float bottom = y + h * sy;

        // page y goes up, the Y attribute goes down
        if (side.x == 0) x = Mathf.Min(Snap(x + _delta.x), right - sx);
        // Only the edges on this handle's sides move; 0.5 moves neither on that axis. Min and Max
        // keep at least one scaled unit, so a left handle dragged past the right edge stops at
        // right - sx.
        if (side.x == 1) right = Mathf.Max(Snap(right + _delta.x), x + sx);
        // The mouse delta is subtracted because page y goes up while the Y attribute goes down.
        if (side.y == 0) y = Mathf.Min(Snap(y - _delta.y), bottom - sy);
        if (side.y == 1) bottom = Mathf.Max(Snap(bottom - _delta.y), y + sy);

        Dictionary<string, float> values = new Dictionary<string, float>
        {
            { XmlAttrib.xPosKey.key, x }, { XmlAttrib.yPosKey.key, y },
            { XmlAttrib.widthKey.key, Mathf.Floor((right - x) / sx) }, { XmlAttrib.heightKey.key, Mathf.Floor((bottom - y) / sy) }
        };
        foreach (KeyValuePair<string, float> value in values)
        {
            // Only attributes the widget already has and whose text differs are written, so no
            // widget gains a Width or X it lacked.
            if (widget.ContainsAttrib(value.Key) && widget.GetAttrib(value.Key) != value.Value.ToString())
            {
                widget.UpdateAttrib(value.Key, value.Value.ToString());
            }
        }
        AlrotecInspector.isDirtyToInspector = true;
        // All four keys are named, so the inspector refreshes each of them.
        AlrotecInspector.keyBinding = XmlAttrib.xPosKey.key + ";" + XmlAttrib.yPosKey.key + ";" + XmlAttrib.widthKey.key + ";" + XmlAttrib.heightKey.key;
    }

    private void EndDrag()
    {
        dragging = false;
        PanelManager.userInputReader.isHandledGrabbed = false;

        List<StackContainer.StackItem> items = new List<StackContainer.StackItem>();
        foreach (string key in keys)
        {
            // Only keys whose text differs from the press go in, each with its start and final
            // value.
            if (widget.GetAttrib(key) != startValues[key])
            {
                items.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, key,
                    new Dictionary<Widget, string> { { widget, startValues[key] } }, new Dictionary<Widget, string> { { widget, widget.GetAttrib(key) } }));
            }
        }
        if (items.Count > 0)
        {
            PanelManager.alrotecStack.AddMultipleItem(items);
        }
    }

    private float Snap(float _value)
    {
        // Without a pages root there is no grid, and the value is only floored.
        GridControl gridCon = WidgetPagesRoot.pages != null ? WidgetPagesRoot.pages.boundObject.GetComponent<GridControl>() : null;
        if (gridCon == null || Input.GetKey(KeyCode.LeftAlt))
        {
            return Mathf.Floor(_value);
        }
        // A grid size below 1 counts as 1.
        float gridStep = Mathf.Max(gridCon.gridSize, 1.0f);
        // With grid 10: 223 gives round(22.3)×10 = 220, and 226 gives 230.
        return Mathf.Round(_value / gridStep) * gridStep;
    }

    private bool IsUnderMouse()
    {
        if (!GetComponent<BoxCollider2D>() || !GetComponent<BoxCollider2D>().enabled)
        {
            return false; // scaling is off for this selection
        }
        // A zero-length cast reports every collider at the point, so the handle counts even under
        // another collider.
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(Input.mousePosition, Vector2.zero))
        {
            if (hit.collider.gameObject == gameObject)
            {
                return true;
            }
        }
        return false;
    }

    // where on the widget this handle sits: 0 left/top, 0.5 middle, 1 right/bottom
    private Vector2 Side()
    {
        switch (handle)
        {
            case HandlePosition.TopLeft: return new Vector2(0, 0);
            case HandlePosition.Top: return new Vector2(0.5f, 0);
            case HandlePosition.TopRight: return new Vector2(1, 0);
            case HandlePosition.Right: return new Vector2(1, 0.5f);
            case HandlePosition.BottomRight: return new Vector2(1, 1);
            case HandlePosition.Bottom: return new Vector2(0.5f, 1);
            case HandlePosition.BottomLeft: return new Vector2(0, 1);
            // The remaining case is Left.
            default: return new Vector2(0, 0.5f);
        }
    }

    private Vector2 WidgetSize()
    {
        Rect rect = widget.boundObject.GetComponent<RectTransform>().rect;
        // The attributes are used when present, with the RectTransform size as the fallback.
        float w = widget.ContainsAttrib(XmlAttrib.widthKey.key) ? WidgetHelper.StringToFloat(widget.GetAttrib(XmlAttrib.widthKey.key)) : rect.width;
        float h = widget.ContainsAttrib(XmlAttrib.heightKey.key) ? WidgetHelper.StringToFloat(widget.GetAttrib(XmlAttrib.heightKey.key)) : rect.height;
        return new Vector2(w, h);
    }
}
