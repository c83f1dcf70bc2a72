/*
 * Lets the user drag a widget around the editor with the left mouse button and writes each new
 * position back as the widget's XPosition and YPosition attributes. A drag starts on the frame in
 * which this object is reported as the clicked widget. On every frame of the drag, the pixel
 * movement of the mouse is scaled into canvas units and, if asked, kept inside the parent's rect.
 * Letting go of the button ends the drag.
 */
using UnityEngine;

public class rtMovableGroup : MonoBehaviour
{
    private Vector2 mousePos;
    private AlrotecUserInputReader alrotecUserInput;
    private GameObject editCanvas;
    public bool isDrag;
    public GameObject pages;
    public bool isMoveable;
    public bool clampToParent = true;
    public static bool isMovingInMarquee;
    private Widget me;

    void Start()
    {
        alrotecUserInput = PanelManager.userInputReader;
        editCanvas = WidgetPagesRoot.pages.boundObject;
    }

    // Update is called once per frame
    void Update()
    {
        // The Widget is looked up on the first Update and again on each frame while it is still
        // null.
        if(me == null)
        {
            me = Widget.GetWidget(gameObject);
        }
        if (!isMoveable)
        {
            return;
        }
        if (AlrotecUserInputReader.WidgetClicked(0) == gameObject)
        {
            // The start position is stored before the drag block runs, so the first drag frame has
            // a zero delta.
            isDrag = true;
            mousePos = Input.mousePosition;
       
        }

        if(isDrag)
        {
            // This flag is static, so it is shared by every instance, and any instance that sees
            // the mouse released clears it.
            isMovingInMarquee = true;
            Vector2 currentMousePos = Input.mousePosition;
            Vector2 delta = (currentMousePos - mousePos);

            // Dividing by the edit canvas scale turns screen pixels into local units: a 30 px move
            // at scale 1.5 gives 20 units.
            Vector2 deltaAdjusted = new Vector2(delta.x / editCanvas.GetComponent<RectTransform>().localScale.x, delta.y / editCanvas.GetComponent<RectTransform>().localScale.y);
            if(JugglerPlugin.juggler != null)
            {
                if(me.parent == JugglerPlugin.canvas)
                {
                    RectTransform canvasRect = JugglerPlugin.canvas.boundObject.GetComponent<RectTransform>();
                    deltaAdjusted /= new Vector2(canvasRect.localScale.x, canvasRect.localScale.y);
                }
            }

            float finalX = this.gameObject.GetComponent<RectTransform>().localPosition.x + deltaAdjusted.x;
            float finalY = this.gameObject.GetComponent<RectTransform>().localPosition.y + deltaAdjusted.y;


            // The parent's top-left corner is the origin and y grows downward as a negative
            // number. For an 800x600 parent and a 200x100 widget, x is kept within 0..600 and y
            // within -500..0.
            if (clampToParent)
            {
                if (finalX < 0)
                {
                    finalX = 0;
                }

                if (finalY > 0)
                {
                    finalY = 0;
                }

                if (finalY < -me.parent.boundObject.GetComponent<RectTransform>().rect.height + this.gameObject.GetComponent<RectTransform>().rect.height)
                {
                    finalY = -me.parent.boundObject.GetComponent<RectTransform>().rect.height + this.gameObject.GetComponent<RectTransform>().rect.height;
                }

                if (finalX > me.parent.boundObject.GetComponent<RectTransform>().rect.width - this.gameObject.GetComponent<RectTransform>().rect.width)
                {
                    finalX = me.parent.boundObject.GetComponent<RectTransform>().rect.width - this.gameObject.GetComponent<RectTransform>().rect.width;
                }
            }

           
            
            me.UpdateAttrib(XmlAttrib.xPosKey.key, ((int)finalX).ToString(), true);
            // The value is negated so that YPosition is stored as a positive offset downward; the
            // cast truncates toward zero.
            me.UpdateAttrib(XmlAttrib.yPosKey.key, ((int)-finalY).ToString(), true);
            mousePos = currentMousePos;
            AlrotecInspector.isDirtyToInspector = true;
            AlrotecInspector.keyBinding = XmlAttrib.xPosKey.key + ";" + XmlAttrib.yPosKey.key;
        }

        // This is checked after the move, so the movement on the release frame is still applied.
        if (Input.GetMouseButtonUp(0))
        {
            isMovingInMarquee = false;
            isDrag = false;
        }

    }
}
