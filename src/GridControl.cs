using UnityEngine;
using UnityEngine.UI;

// The snap grid of the pages (on the AllPages object): one line every gridSize pixels from the top-left corner,
// the same spacing that AlrotecWidgetController and ScalarControl snap to. Hidden in run mode.
public class GridControl : MonoBehaviour
{
    public float gridSize = 10;
    public GameObject grid;

    private Color lineColour = new Color(1f, 1f, 1f, 0.25f);
    /// <summary>
    /// The page size the current lines were built for.
    /// </summary>
    private Vector2 builtSize;

    void Awake()
    {
        if (grid == null)
        {
            grid = new GameObject("Grid", typeof(RectTransform));
            grid.transform.SetParent(transform, false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // rebuild when the page size changed under a shown grid
        Rect page = GetComponent<RectTransform>().rect;
        // Resizing never builds a grid that is hidden or has no lines yet.
        if (grid.activeSelf && grid.transform.childCount > 0 && (page.width != builtSize.x || page.height != builtSize.y))
        {
            UpdateGrid();
        }
    }

    public void UpdateGrid()
    {
        RemoveGrid();

        Rect page = GetComponent<RectTransform>().rect;
        builtSize = new Vector2(page.width, page.height);

        RectTransform rt = grid.GetComponent<RectTransform>();
        // Top-left anchor and pivot, so lines are placed from the top-left with y going down as
        // negative values.
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = builtSize;
        // Drawn over the page's other children.
        grid.transform.SetAsLastSibling();

        // a line on every snap position, thinned out (by whole multiples) when they would be closer than 4 pixels
        float step = Mathf.Max(gridSize, 1f);
        // Steps stay whole multiples of the spacing: 1 gives 4, 3 gives 6, and 0 or less is taken
        // as 1.
        while (step < 4f)
        {
            step += Mathf.Max(gridSize, 1f);
        }
        // The bound is inclusive: a 100-pixel page with step 10 gets 11 lines, at 0 through 100.
        for (float x = 0; x <= page.width; x += step)
        {
            AddLine(new Vector2(x, 0), new Vector2(1, page.height));
        }
        for (float y = 0; y <= page.height; y += step)
        {
            AddLine(new Vector2(0, -y), new Vector2(page.width, 1));
        }
    }

    public void RemoveGrid()
    {
        if (grid.transform.childCount > 0)
        {
            lineColour = grid.transform.GetChild(0).GetComponent<Image>().color; // keep the colour the preferences gave the lines
        }
        while (grid.transform.childCount > 0)
        {
            GameObject line = grid.transform.GetChild(0).gameObject;
            // Detached first because Destroy is deferred. Otherwise childCount never drops and the
            // loop does not end.
            line.transform.SetParent(null);
            Destroy(line);
        }
    }

    public void SetGridActive(bool _active)
    {
        grid.SetActive(_active);
    }

    private void AddLine(Vector2 _position, Vector2 _size)
    {
        GameObject line = new GameObject("GridLine", typeof(Image));
        line.transform.SetParent(grid.transform, false);
        RectTransform rt = line.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = _position;
        rt.sizeDelta = _size;
        line.GetComponent<Image>().color = lineColour;
    }
}
