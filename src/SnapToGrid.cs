using UnityEngine;

/// <summary>
/// Start needs a scene object named WidgetManager carrying an AlrotecWidgetController. Update does
/// nothing, so this component has no effect after Start.
/// </summary>
public class SnapToGrid : MonoBehaviour
{
    private AlrotecWidgetController widgetController;

    private float x = 0;
    private float y = 0;
    private GridControl gridCon;

    private bool startedDrag = false;
    private Vector2 localMousePosition;
    private Vector2 dragMousePos;
    private Vector3 dragWidgetPos;

    // Start is called before the first frame update
    void Start()
    {
        widgetController = GameObject.Find("WidgetManager").GetComponent<AlrotecWidgetController>();
        startedDrag = false;
        localMousePosition = new Vector3(0, 0, 0);
        dragMousePos = new Vector2(0, 0);
        dragWidgetPos = new Vector3(0, 0, 0);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
