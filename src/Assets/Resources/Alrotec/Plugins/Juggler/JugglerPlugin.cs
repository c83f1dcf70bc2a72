/*
 * Lets the user lay out numbered video input windows on a scaled canvas, group them into templates
 * (named layouts) and presets (a template's windows, each carrying an NDI receiver), and save
 * presets to XML. The constructor registers the "Juggler.*" button actions, attributes and
 * behaviours and builds three modal dialogs. ApplyAllBehaviours then binds the tagged widgets
 * (canvas, window ribbon, preset and template lists, state and geometry displays) into static
 * fields that every method shares. Each frame CheckUserInput dispatches on the static state to the
 * drag, drop, resize and multi-select handlers, which move windows between ribbon slots and the
 * canvas and maintain selected, whose index 0 is the primary selection. Edits are pushed as
 * StackItems on the shared undo stack, and the Undo and Redo overrides replay the two
 * plugin-specific item types.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;
using Klak.Ndi;
using TMPro;
using System.Net;
using Michsky.UI.ModernUIPack;
using UnityEngine.EventSystems;

/// <summary>
/// Host plugin for the window layout editor. Almost all of its state is static, so templates,
/// presets, the selection and the bound widgets are reached through the class rather than the
/// instance. The constructor publishes the live instance through juggler.
/// </summary>
public class JugglerPlugin : PluginAPI
{
    // static stuff //
    #region static
    public static JugglerPlugin juggler;
    // enums //
    public enum JugglerState
    {
        /// <summary>
        /// CheckUserInput switches on these values each frame. DEFAULT, CHANGE_TEMPLATE and
        /// MODIFY_TEMPLATE run the empty OnResize; both DROPPING states run OnDropWindow; the
        /// resize state runs OnResizeFromHandle; MODIFY_PRESET and CREATING_PRESET run
        /// OnDragWindow; SELECTING_MULTIPLE runs MultiSelectMode. CREATING_TEMPLATE has no case, so
        /// nothing runs per frame in it. The state widget shows these names via ToString, so
        /// renaming a value changes the displayed text.
        /// </summary>
        jsDEFAULT,
        jsCREATING_TEMPLATE,
        jsCHANGE_TEMPLATE,
        jsMODIFY_TEMPLATE,
        jsMODIFY_PRESET,
        jsDROPPING_WINDOW_ON_CANVAS,
        lsRESIZING_FROM_HANDLE, // after state < jsDROPPING_WINDOW_ON_CANVAS!!//
        jsCREATING_PRESET,
        jsDROPPING_NDI_ON_CANVAS,
        jsSELECTING_MULTIPLE,
    }
    /// <summary>
    /// Written directly only in OnDragWindow. Everywhere else it goes through UpdateState so the
    /// state widget's text stays in step.
    /// </summary>
    public static JugglerState state
    {
        set; get;
    }

    // variables //
    public static List<JugglerData.Template> allTemplates = new List<JugglerData.Template>();
    /// <summary>
    /// Parallel to the presets dropdown in the same way: InitPreset appends to both, RemovePreset
    /// removes the same index from both, and SavePresets writes presets in this order.
    /// </summary>
    public static List<JugglerData.Preset> allPresets = new List<JugglerData.Preset>();
    /// <summary>
    /// Created in the constructor as a child of the plugin node and passed as the parent of every
    /// new Template, so templates are written under it.
    /// </summary>
    public static AlrotecXmlNode templateNode = null;
    public static AlrotecXmlNode presetsNode = null;
    /// <summary>
    /// The preset list widget, bound either by ConstructWidget or by a "presets" behaviour. Its
    /// dropdown items hold the preset names joined with ';'.
    /// </summary>
    public static Widget presets = null;
    /// <summary>
    /// The template list widget, bound like presets. It may stay null, which InitTemplate and
    /// RemoveTemplate check before use.
    /// </summary>
    public static Widget templatesList = null;
    /// <summary>
    /// Displays the current state name. It is null until a "state" behaviour binds it, so
    /// UpdateState checks it before writing.
    /// </summary>
    public static Widget stateWidget = null;
    /// <summary>
    /// The window group currently being dragged out of a ribbon slot. OnDragWindow sets it, and
    /// OnDropWindow acts only while it is non-null with a live bound object.
    /// </summary>
    private static Widget toDrop = null;
    /// <summary>
    /// A clone of toDrop taken before it is re-parented for dragging. OnDropWindow clones it again
    /// as the before-key of the re-parent undo item.
    /// </summary>
    private static Widget toDropCloned = null;
    /// <summary>
    /// The group whose children are the windows placed in the current layout. Its localScale
    /// converts pointer positions into canvas units in the resize, drop and LED sizing code.
    /// </summary>
    public static Widget canvas;
    /// <summary>
    /// The window ribbon. Each child is a numbered slot group whose text holds the input number and
    /// which holds at most one window group. GetWindowSpawner and DeleteSelectedWindow find slots
    /// by matching that text.
    /// </summary>
    public static Widget availableWindowMenu = null;
    /// <summary>
    /// Index 0 is the primary selection. The constructor seeds a single null so selected[0] can be
    /// read without a count check. MultiSelectMode removes that null when it adds a window and
    /// re-adds it when the list empties, and DeleteSelectedWindow appends it after emptying the
    /// list.
    /// </summary>
    public static List<Widget> selected = new List<Widget>();
    /// <summary>
    /// Input fields mirroring the primary selection's x, y, width and height. CheckUserInput writes
    /// them each frame unless the field has focus, so a value being typed is not overwritten.
    /// </summary>
    private static Widget selectedXPosDisplay = null;
    private static Widget selectedYPosDisplay = null;
    private static Widget selectedWidthDisplay = null;
    private static Widget selectedHeightDisplay = null;
    /// <summary>
    /// Latch for MultiSelectMode: it goes false after a press is handled and back to true on mouse
    /// up, so holding the button toggles a window only once.
    /// </summary>
    private static bool canSelect = true;
    /// <summary>
    /// True between resizes. The first OnResizeFromHandle frame of a drag captures the
    /// before-values and clears it, and mouse release sets it back.
    /// </summary>
    private static bool firstWindowScale = true;
    /// <summary>
    /// Set when a ribbon slot click recolours the ribbon and cleared by CheckUserInput on mouse up.
    /// This stops UpdateSelected from recolouring again while the same press is held, and it also
    /// stops the recursive call inside UpdateSelected from recolouring.
    /// </summary>
    private static bool waitForUpClick = false;
    /// <summary>
    /// Alternates on each ribbon slot click: false means the next click highlights the slot and
    /// locks and fades the others, true means it restores and unlocks them all.
    /// </summary>
    private static bool ribbonGroupClicked = false;
    /// <summary>
    /// Set when OnDragWindow records before-values on a press, cleared once the matching x/y undo
    /// items are pushed on mouse up.
    /// </summary>
    private static bool isDragging = false;
    /// <summary>
    /// Chooses the OnResizeFromHandle branch: true scales height from the width change by a fixed
    /// ratio, false follows the pointer on both axes. The aspect-ratio button flips it.
    /// </summary>
    private static bool keepAspect = true;
    private static bool isDraggingCanvas = false;
    /// <summary>
    /// Written into a window's owner attribute to claim it. UpdateSelected refuses a window whose
    /// owner is non-empty and differs from this value.
    /// </summary>
    public static string myIP = "";
    // modal and preset window management GameObjects //
    public static GameObject createTemplateModalWindow = null;
    /// <summary>
    /// The preset modal: its Yes button runs InitPreset(""), which reads the typed name and the
    /// chosen template from the modal's own fields.
    /// </summary>
    public static GameObject createTemplatePresetWindow = null;
    public static GameObject eraseCheckWindow = null;

    /// <summary>
    /// Height-to-width ratio captured on the first aspect-locked resize frame. Zero means not yet
    /// captured, and it is reset to zero on release. Example: a 400x300 window gives 0.75.
    /// </summary>
    private float ratio = 0.0f;
    /// <summary>
    /// The previous pointer position in canvas units. OnResizeFromHandle subtracts it from the
    /// current position to get the per-frame delta, then replaces it.
    /// </summary>
    private static Vector3 selectedPos;

    /// <summary>
    /// Looked up by the object name "OnScreenKeyboard" on first use and cached. It stays null, and
    /// ShowKeyboard only logs, if no such object exists.
    /// </summary>
    public GameObject keyBoard;

    // undo/redo value tracking //
    private Dictionary<Widget, string> xBeforeValues;
    /// <summary>
    /// Before/after maps for x, y, width, height and scale, held on the instance because one
    /// gesture spans several frames and methods. OnDragWindow creates them all on press, and
    /// OnDropWindow or OnDragWindow fill the after side on release. OnResizeFromHandle and
    /// DeleteSelectedWindow replace them with their own.
    /// </summary>
    private Dictionary<Widget, string> xAfterValues;
    private Dictionary<Widget, string> yBeforeValues;
    private Dictionary<Widget, string> yAfterValues;
    private Dictionary<Widget, string> wBeforeValues;
    private Dictionary<Widget, string> wAfterValues;
    private Dictionary<Widget, string> hBeforeValues;
    private Dictionary<Widget, string> hAfterValues;
    private Dictionary<Widget, string> sBeforeValues;
    private Dictionary<Widget, string> sAfterValues;

    /// <summary>
    /// Number of placeholder slots ConstructWidget builds for an "availablewindows" group.
    /// ChangeWindowToNDI and ChangeNDIToWindow size the ribbon from the maxInput attribute instead.
    /// </summary>
    public int maxWindows = 16;
    #endregion


    // functions //
    #region functions
    public JugglerPlugin(AlrotecXmlNode _parent, XmlNode _xmlNode = null) : base(AlrotecXmlNode.jugglerPluginNodeName, _parent, "")
    {
        // Published before anything else so that callbacks created below, and LoadTemplate calls
        // made through juggler, reach this instance.
        juggler = this;
        // stateWidget is not bound yet at this point, so only the static state changes here.
        // ApplyAllBehaviours writes the text once the state widget is found.
        UpdateState(JugglerState.jsDEFAULT);

        #region add button actions
        // Maps action strings to handlers. A widget whose actionKey holds one of these strings, as
        // ConstructWidget sets for the list buttons, triggers the handler, which receives the
        // action's string parameters and returns a bool.
        AddButtonAction("Juggler.AlignTop", AlignTop);
        AddButtonAction("Juggler.AlignBottom", AlignBottom);
        AddButtonAction("Juggler.AlignLeft", AlignLeft);
        AddButtonAction("Juggler.AlignRight", AlignRight);
        AddButtonAction("Juggler.CanvasAlignTop", AlingToTopOfCanvas);
        AddButtonAction("Juggler.CanvasAlignBottom", AlingToBottomOfCanvas);
        AddButtonAction("Juggler.CanvasAlignLeft", AlingToLeftOfCanvas);
        AddButtonAction("Juggler.CanvasAlignRight", AlingToRightOfCanvas);
        AddButtonAction("Juggler.DeleteSelectedWindow", DeleteSelectedWindow);
        AddButtonAction("Juggler.AddLayer", AddLayer);
        AddButtonAction("Juggler.RemoveLayer", RemoveLayer);
        AddButtonAction("Juggler.CreateTemplate", CreateTemplate);
        AddButtonAction("Juggler.RemoveTemplate", RemoveTemplate);
        AddButtonAction("Juggler.AddWindow", AddWindow);
        AddButtonAction("Juggler.RemoveWindow", RemoveWindow);
        AddButtonAction("Juggler.ResizeWindow", ResizeWindow);
        AddButtonAction("Juggler.StopResizeWindow", StopResizeWindow);
        AddButtonAction("Juggler.PublishTemplate", PublishTemplate);
        AddButtonAction("Juggler.CreatePreset", CreatePreset);
        AddButtonAction("Juggler.RemovePreset", RemovePreset);
        AddButtonAction("Juggler.ToggleTouchMode", ToggleTouchMode);
        AddButtonAction("Juggler.MultiSelect", SelectMultipleTool);
        AddButtonAction("Juggler.SingleSelect", SelectSingleTool);
        AddButtonAction("Juggler.EraseAllWindows", EraseAllWindows);
        AddButtonAction("Juggler.AlignCentreX", AlignCentreX);
        AddButtonAction("Juggler.AlignCentreY", AlignCentreY);
        AddButtonAction("Juggler.SendToFront", BringToFront);
        AddButtonAction("Juggler.SendToBack", PutToBack);
        AddButtonAction("Juggler.IncrementLayer", IncrementLayer);
        AddButtonAction("Juggler.DecrementLayer", DecrementLayer);
        AddButtonAction("Juggler.SwapLayer", SwapLayerPosition);
        AddButtonAction("Juggler.Undo", Undo);
        AddButtonAction("Juggler.Redo", Redo);
        AddButtonAction("Juggler.Save", SavePresets);
        AddButtonAction("Juggler.Load", LoadPresetsFromFile);
        AddButtonAction("Juggler.CommsToggle", CommsToggle);
        AddButtonAction("Juggler.AspectRationToggle", ToggleKeepAspectRatio);
        AddButtonAction("Juggler.1To1View", SetViewTo1To1);
        AddButtonAction("Juggler.FullView", SetViewFull);
        AddButtonAction("Juggler.ZoomIn", ZoomIn);
        AddButtonAction("Juggler.ZoomOut", ZoomOut);
        AddButtonAction("Juggler.CanvasDragOn", CanvasDragOn);
        AddButtonAction("Juggler.CanvasDragOff", CanvasDragOff);

        #endregion

        #region add xml attribs
        // Plugin attributes with their default values. The last argument is the same flag for all
        // but the name attribute.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.nameKey, "Juggler", false);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.ipAddresKey, "127.0.0.1", true);
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.portKey, "23", true);
        // Read by ChangeWindowToNDI and ChangeNDIToWindow as the number of ribbon slots; the
        // default gives slots 1 to 16.
        AddAttrib(XmlAttrib.eType.atString, XmlAttrib.maxInputKey, "16", true);
        // Touch mode flag. ShowKeyboard returns early unless it parses as true, and
        // ToggleTouchMode flips it.
        AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.toggleTouchKey, false.ToString(), true);
        #endregion

        #region add behaviours
        // Behaviour values matched by ApplyAllBehaviours and UpdateBehaviour on the part after the
        // dot, e.g. "juggler.canvas" becomes "canvas".
        AddBehaviour("juggler.canvas");
        AddBehaviour("juggler.presets");
        AddBehaviour("juggler.templates");
        AddBehaviour("juggler.window-ribbon");
        AddBehaviour("juggler.state");
        AddBehaviour("juggler.selected-x-pos");
        AddBehaviour("juggler.selected-y-pos");
        AddBehaviour("juggler.selected-width");
        AddBehaviour("juggler.selected-height");
        #endregion

        // selected is static and may still hold widgets from an earlier instance, so it is reset
        // to the single null placeholder.
        selected.Clear();
        selected.Add(null);
        // Uses whichever address the resolver lists first for the local host name, which may be
        // IPv4 or IPv6. This string becomes the owner value written to windows.
        myIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
       
        // modal window initialization //
        createTemplateModalWindow = Object.Instantiate(Resources.Load("Alrotec\\Plugins\\Juggler\\JugglerWidgets\\CreateTemplatesModal") as GameObject, Vector3.zero, Quaternion.identity);
        // The three dialogs are instantiated from Resources prefabs at the origin, then
        // re-parented and laid out below.
        createTemplatePresetWindow = Object.Instantiate(Resources.Load("Alrotec\\Plugins\\Juggler\\JugglerWidgets\\CreatePresetModal") as GameObject, Vector3.zero, Quaternion.identity);
        eraseCheckWindow = Object.Instantiate(Resources.Load("Alrotec\\Plugins\\Juggler\\JugglerWidgets\\EraseCheckWindow") as GameObject, Vector3.zero, Quaternion.identity);

        // Unity's overloaded comparison treats a missing or destroyed object as false. When either
        // the template or the preset modal is missing, none of the layout or button wiring below
        // runs.
        if (createTemplateModalWindow == false || createTemplatePresetWindow == false)
        {
            Debug.LogWarning("JugglerPlugin::JugglerPlugin() -> no modal template or preset found");
        }
        else
        {
            RectTransform mpRect = WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>();
            // create template modal setup //
            createTemplateModalWindow.transform.SetParent(Widget.panelManager.gameObject.transform.Find("Panel-Centre-View"));
            // Template modal: pivot and anchors at the top-left corner, 640x250, then placed by
            // world position at (700, 450).
            createTemplateModalWindow.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
            createTemplateModalWindow.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            createTemplateModalWindow.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            createTemplateModalWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 250);
            createTemplateModalWindow.transform.position = new Vector3(700, 450, 0);

            // create preset modal setup //
            createTemplatePresetWindow.transform.SetParent(Widget.panelManager.gameObject.transform.Find("Panel-Centre-View"));
            // Preset modal: pivot and anchors centred, same 640x250 size, placed at the screen
            // centre.
            createTemplatePresetWindow.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
            createTemplatePresetWindow.GetComponent<RectTransform>().anchorMin = new Vector2(.5f, .5f);
            createTemplatePresetWindow.GetComponent<RectTransform>().anchorMax = new Vector2(.5f, .5f);
            createTemplatePresetWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 250);
            // With a 1920x1080 screen this puts the modal's centre at (960, 540).
            createTemplatePresetWindow.transform.position = new Vector3(Screen.width/2, Screen.height/2, 0);

            // erase all check modal setup //
            eraseCheckWindow.transform.SetParent(Widget.panelManager.gameObject.transform.Find("Panel-Centre-View"));
            eraseCheckWindow.GetComponent<RectTransform>().pivot = new Vector2(.5f, .5f);
            eraseCheckWindow.GetComponent<RectTransform>().anchorMin = new Vector2(.5f, .5f);
            eraseCheckWindow.GetComponent<RectTransform>().anchorMax = new Vector2(.5f, .5f);
            // The erase check window is sized to the whole screen and centred.
            eraseCheckWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
            eraseCheckWindow.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            // Hidden until EraseAllWindows activates it.
            eraseCheckWindow.SetActive(false);

            // set on click listeners on modal and preset input fields //
            TMP_InputField tempalteIF = createTemplateModalWindow.transform.Find("Content").Find("Name").Find("InputField (TMP)").GetComponent<TMP_InputField>();
            // Selecting the name field opens the on-screen keyboard bound to this field. The
            // listener fires on every select, and ShowKeyboard does nothing unless touch mode is
            // on.
            tempalteIF.onSelect.AddListener((string a) => ShowKeyboard(true, tempalteIF));

            TMP_InputField presetIF = createTemplatePresetWindow.transform.Find("Content").Find("Name").Find("InputField (TMP)").GetComponent<TMP_InputField>();
            presetIF.onSelect.AddListener((string a) => ShowKeyboard(true, presetIF));

            // set listeners on confirm modal yes and no and preset modal yes and no buttons //
            createTemplateModalWindow.transform.Find("Content").Find("Bttns").Find("Yes").GetComponent<Button>().onClick.AddListener(delegate { InitTemplate("");  });
            // Cancel resets the state to default and hides the modal.
            createTemplateModalWindow.transform.Find("Content").Find("Bttns").Find("No").GetComponent<Button>().onClick.AddListener(delegate { CancelCreatingTemplate(); });
            createTemplateModalWindow.SetActive(false);

            // Yes builds the preset from the modal's inputs; No hides it and returns the state to
            // default.
            createTemplatePresetWindow.transform.Find("Content").Find("Bttns").Find("Yes").GetComponent<Button>().onClick.AddListener(delegate { InitPreset(""); });
            createTemplatePresetWindow.transform.Find("Content").Find("Bttns").Find("No").GetComponent<Button>().onClick.AddListener(delegate { CancelCreatingPreset(); });
            createTemplatePresetWindow.SetActive(false);

            // Confirming erases first and then hides the check window; declining only hides it.
            eraseCheckWindow.transform.Find("Content").Find("Bttns").Find("Yes").GetComponent<Button>().onClick.AddListener(delegate { EraseAllWindowsIsConfirmed(); eraseCheckWindow.SetActive(false); });
            eraseCheckWindow.transform.Find("Content").Find("Bttns").Find("No").GetComponent<Button>().onClick.AddListener(delegate { eraseCheckWindow.SetActive(false); });
        }


        // create xml nodes for templates and presets in Xml for saving //
        templateNode = new AlrotecXmlNode(AlrotecXmlNode.jugglerTemplatesNodeName, this);
        // Both nodes are created under this plugin after the modals, and before behaviours are
        // applied.
        presetsNode = new AlrotecXmlNode(AlrotecXmlNode.jugglerPresetsNodeName, this);

        // Binds widgets that already exist when the plugin is created. Widgets created later are
        // bound through UpdateBehaviour instead.
        ApplyAllBehaviours();
    }

    public override void UpdateAttrib(string _key, string _value, bool updateNode = true)
    {
        // Passes straight through; ToggleTouchMode's write of the touch flag goes through here.
        base.UpdateAttrib(_key, _value, updateNode);
    }

    // plugin switched off: its modals go and nothing treats juggler as running //
    public override void Destroy()
    {
        // The modals are separate scene objects rather than widgets, so they are destroyed
        // explicitly.
        Object.Destroy(createTemplateModalWindow);
        Object.Destroy(createTemplatePresetWindow);
        Object.Destroy(eraseCheckWindow);
        juggler = null;
        // These statics outlive the instance. Clearing them means a later instance starts with no
        // templates or presets and no current template or preset. canvas, presets,
        // availableWindowMenu, stateWidget and selected are not cleared here and stay as they are
        // until the next constructor or behaviour binding replaces them.
        allTemplates.Clear();
        allPresets.Clear();
        JugglerData.Template.current = null;
        JugglerData.Preset.current = null;
        // CheckUserInput and the behaviour code null-check these displays before writing to them.
        selectedXPosDisplay = null;
        selectedYPosDisplay = null;
        selectedWidthDisplay = null;
        selectedHeightDisplay = null;

        // Base clean-up runs last, after the plugin's own references are dropped.
        base.Destroy();
    }

    // manage the current juggler state. Any button press/drag will require juggler state //
    public void UpdateState(JugglerState _newState)
    {
        // The static state changes even when no display is bound.
        state = _newState;

        // update the display //
        if (stateWidget != null)
        {
            // Shows the enum's identifier, for example "jsMODIFY_PRESET".
            stateWidget.UpdateAttrib(XmlAttrib.textKey.key, _newState.ToString(), true);
        }
    }

    /// <summary>
    /// Makes _w the primary selection if this host may own it. It writes myIP into the owner
    /// attribute, removes the previous primary's highlight and ownership, and gives _w an opaque
    /// blue shadow. Clicking a numbered ribbon slot also selects the canvas window with that
    /// number. _setTransparency toggles the hit colliders of all other canvas windows and dims
    /// their NDI image.
    /// </summary>
    public void UpdateSelected(Widget _w, bool _setTransparency = false)
    {
        // cant select it if it's being used by someone else!! //
        string lastOwner = _w.GetAttrib(XmlAttrib.ownerKey.key);

        // An empty owner means free. A window owned by a different address is left untouched and
        // the selection does not change.
        if (lastOwner != "" && lastOwner != myIP)
        {
            return;
        }

        // The claim is written before the old selection is released, so the newly selected window
        // is never left without an owner.
        _w.UpdateAttrib(XmlAttrib.ownerKey.key, myIP, true);

        // clear previous selected //
        if (selected[0] != null && selected[0] != _w)
        {
            // A fully transparent shadow removes the highlight, and the empty owner frees the old
            // window for other hosts.
            selected[0].UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,0,0", true);
            selected[0].UpdateAttrib(XmlAttrib.ownerKey.key, "", true);
        }
            
        // update selected and set new selected colour //
        selected[0] = _w;

        // selected[0] is _w at this point, so the check only matters when _w itself is null.
        if (selected[0] != null)
        {
            selected[0].UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,255", true);
        }

        // try to find window if we selected a group showing an Input on the ribbon menu //
        if (selected[0] != null && selected[0].GetAttrib(XmlAttrib.textKey.key) != "" && ((Widget)selected[0].parent).GetAttrib(XmlAttrib.behaviourKey.key) == "juggler.window-ribbon")
        {
            // The slot's text is an input number. GetWindow compares it with canvas window names
            // after stripping "Input_-_"; for example slot text "3" finds "Input_-_3". No matching
            // canvas window means the slot stays selected with no further change.
            Widget correspondingWindow = GetWindow(selected[0].GetAttrib(XmlAttrib.textKey.key));

            if (correspondingWindow == null)
            {
                return;
            }

            // Runs once per press. The recursive call below enters with waitForUpClick already
            // true, so it skips this block.
            if (waitForUpClick == false)
            {
                waitForUpClick = true;

                // update all the colours accordingly //
                foreach(Widget w in availableWindowMenu.children)
                {
                    // First click: the chosen slot gets a bright background, and every other slot
                    // is locked with background and text faded to alpha 75. Second click: all
                    // slots return to alpha 255 and unlocked.
                    if (ribbonGroupClicked == false)
                    {
                        if (w == selected[0])
                        {
                            w.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,200,255", true);
                        }
                        else
                        {
                            // Locking the other slots stops their windows from being dragged out
                            // while one input is being edited.
                            w.UpdateAttrib(XmlAttrib.lockedKey.key, "True", true);
                            w.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,75", true);
                            w.UpdateAttrib(XmlAttrib.textColourKey.key, "255,255,255,75", true);
                        }
                    }
                    else
                    {
                        if (w == selected[0])
                        {
                            w.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,255", true);
                        }
                        else
                        {
                            w.UpdateAttrib(XmlAttrib.lockedKey.key, "False", true);
                            w.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,255", true);
                            w.UpdateAttrib(XmlAttrib.textColourKey.key, "255,255,255,255", true);
                        }
                    }
                    
                }

                // Flipped after the loop, so the loop above picks its branch from the value before
                // this click.
                ribbonGroupClicked = !ribbonGroupClicked;

                // Selects the canvas window with transparency on. Because the slot is still
                // selected[0] when this runs, the recursive call clears the slot's shadow and
                // owner before making the window primary.
                UpdateSelected(correspondingWindow, true);
            }
                        
        }
        
        // Update transparency of corresponding ndi water mark on input!!! //
        if (_setTransparency)
        {
            // Skips the selected window and toggles, rather than sets, each other window's
            // collider, so a second call restores them. Paired with the ribbon toggle, the first
            // click disables the others and the second re-enables them.
            foreach (AlrotecXmlNode window in canvas.children)
            {
                if (window != selected[0])
                {
                    // With its collider off a window can no longer be hit by pointer picks, so
                    // clicks pass through to the selected one.
                    window.boundObject.GetComponent<BoxCollider2D>().enabled = !window.boundObject.GetComponent<BoxCollider2D>().enabled;

                    foreach (AlrotecXmlNode child in window.children)
                    {
                        if (child.nodeName == AlrotecXmlNode.NDIRxNodeName)
                        {
                            Color tempWatermarkColour = child.boundObject.GetComponent<RawImage>().color;
                            // Compares booleans through their strings. It is true when the
                            // collider has just been turned off, which sets the watermark alpha to
                            // 0.2; otherwise alpha goes back to 1.
                            if (window.boundObject.GetComponent<BoxCollider2D>().enabled.ToString() == false.ToString())
                            {
                                tempWatermarkColour.a = 0.2f;
                            }
                            else
                            {
                                tempWatermarkColour.a = 1;
                            }

                            child.boundObject.GetComponent<RawImage>().color = tempWatermarkColour;
                            break;
                        }
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Shows or hides the on-screen keyboard and points it at _InputField. It only acts when touch
    /// mode is on.
    /// </summary>
    public void ShowKeyboard(bool _value, TMP_InputField _InputField)
    {
        if (WidgetHelper.StringToBool(GetAttrib(XmlAttrib.toggleTouchKey.key)) == false)
        {
            return;
        }

        // Looked up once and cached in the field, because GameObject.Find searches the whole
        // scene.
        if (keyBoard == null)
        {
            keyBoard = GameObject.Find("OnScreenKeyboard");
        }

        if (keyBoard)
        {
            // Shows or hides the keyboard layout child, connects the keyboard script to the field
            // that will receive keystrokes, and moves the keyboard to the last sibling so it draws
            // above the modals.
            keyBoard.transform.Find("kb_eng_sml").gameObject.SetActive(_value);
            keyBoard.GetComponent<KeyboardScript>().TextField = _InputField;
            keyBoard.transform.SetAsLastSibling();
        }
        else
        {
            Debug.LogWarning("JugglerPLuging::SHowKeyboard() -> no keyboard");
        }
    }

    // functions links to button actions //
    #region button actions

    private bool Undo(List<string> _params)
    {
        // Delegates to the shared stack, which calls this plugin's Undo(StackItem) override for
        // the plugin-specific item types.
        PanelManager.alrotecStack.Undo();
        return true;
    }

    private bool Redo(List<string> _params)
    {
        PanelManager.alrotecStack.Redo();
        return true;
    }

    // alignment stuff //
    #region alignment
    private void Alignment(string _key, string _value)
    {
        // Writes one identical value to each non-null selected widget. The callers compute that
        // value from the primary selection.
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                w.UpdateAttrib(_key, _value, true);
            }
        }
    }

    /// <summary>
    /// Gives each selected window the primary's y, so their top edges meet because y is measured
    /// from the top. One undo item holds the old and new y of each window.
    /// </summary>
    private bool AlignTop(List<string> _params = null)
    {
        if (selected.Count == 0 || selected[0] == null)
        {
            return true;
        }

        // The reference value comes from selected[0] only, whatever order the other windows were
        // added in.
        float value = WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.yPosKey.key));

        Dictionary<Widget, string> BeforeValues = new Dictionary<Widget, string>();
        Dictionary<Widget, string> AfterValues = new Dictionary<Widget, string>();

        // Old values are captured before Alignment writes anything, so undo restores each window's
        // own y.
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                BeforeValues.Add(w, w.GetAttrib(XmlAttrib.yPosKey.key));
            }
        }

        // value goes back to text through float formatting, so "12" becomes "12" and "12.5" stays
        // "12.5".
        Alignment(XmlAttrib.yPosKey.key, value.ToString());


        foreach (Widget w in selected)
        {
            AfterValues.Add(w, w.GetAttrib(XmlAttrib.yPosKey.key));
        }

        // All windows' y changes go into one itATTRIB_UPDATED item, so a single undo reverts the
        // whole alignment.
        StackContainer.StackItem si = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, BeforeValues, AfterValues);
        PanelManager.alrotecStack.AddItem(si);

        return true;
    }

    private bool AlignBottom(List<string> _params = null)
    {
        if (selected.Count == 0 || selected[0] == null)
        {
            return true;
        }

        // The primary's y and its height (read inside the loop) together define the shared bottom
        // edge.
        float value = WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.yPosKey.key));

        Dictionary<Widget, string> BeforeValues = new Dictionary<Widget, string>();
        Dictionary<Widget, string> AfterValues = new Dictionary<Widget, string>();

        foreach (Widget w in selected)
        {
            if (w != null)
            {
                BeforeValues.Add(w, w.GetAttrib(XmlAttrib.yPosKey.key));
            }
        }

        foreach (Widget w in selected)
        {
            // Keeps bottom edges level: new y = primary y + (primary height − own height).
            // Example: primary at y 100 with height 200 and another window of height 50 gives y
            // 250, so both end at 300.
            float newVal = value + (WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.heightKey.key)) - WidgetHelper.StringToFloat(w.GetAttrib(XmlAttrib.heightKey.key)));
            w.UpdateAttrib(XmlAttrib.yPosKey.key, newVal.ToString(), true);
            AfterValues.Add(w, w.GetAttrib(XmlAttrib.yPosKey.key));
        }

        StackContainer.StackItem si = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, BeforeValues, AfterValues);
        PanelManager.alrotecStack.AddItem(si);

        return true;
    }

    private bool AlignRight(List<string> _params = null)
    {
        if (selected.Count == 0 || selected[0] == null)
        {
            return true;
        }

        // Right edges are aligned using the primary's x and width.
        float value = WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.xPosKey.key));
        List<float> widgetWidths = new List<float>();
        Dictionary<Widget, string> BeforeValues = new Dictionary<Widget, string>();
        Dictionary<Widget, string> AfterValues = new Dictionary<Widget, string>();

        foreach (Widget w in selected)
        {
            if (w != null)
            {
                BeforeValues.Add(w, w.GetAttrib(XmlAttrib.xPosKey.key));
                // Widths are collected in selection order and read back below by the same index.
                widgetWidths.Add(WidgetHelper.StringToFloat(w.GetAttrib(XmlAttrib.widthKey.key)));
            }
        }

        for (int i = 0; i < selected.Count; i++)
        {
            // New x = primary x + (primary width − own width). Example: primary at x 40 with width
            // 300 and another window of width 100 gives x 240, so both end at 340.
            float newVal = value + (WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.widthKey.key)) - widgetWidths[i]);
            selected[i].UpdateAttrib(XmlAttrib.xPosKey.key, newVal.ToString(), true);
            AfterValues.Add(selected[i], newVal.ToString());
        }

        StackContainer.StackItem si = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, BeforeValues, AfterValues);
        PanelManager.alrotecStack.AddItem(si);

        return true;
    }

    private bool AlignLeft(List<string> _params = null)
    {
        if (selected.Count == 0 || selected[0] == null)
        {
            return true;
        }

        float value = WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.xPosKey.key));

        Dictionary<Widget, string> BeforeValues = new Dictionary<Widget, string>();
        Dictionary<Widget, string> AfterValues = new Dictionary<Widget, string>();

        foreach (Widget w in selected)
        {
            if (w != null)
            {
                BeforeValues.Add(w, w.GetAttrib(XmlAttrib.xPosKey.key));
            }
        }

        // Left edges meet at the primary's x; the after-values are the same value for each window.
        Alignment(XmlAttrib.xPosKey.key, value.ToString());

        foreach (Widget w in selected)
        {
            AfterValues.Add(w, value.ToString());
        }

        StackContainer.StackItem si = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, BeforeValues, AfterValues);
        PanelManager.alrotecStack.AddItem(si);

        return true;
    }

    /// <summary>
    /// Sets each selected window's x to the mean x of the non-null selection. Example: windows at x
    /// 100 and 300 both move to 200. Widths are not used, so left edges meet rather than centres.
    /// </summary>
    private bool AlignCentreX(List<string> _params = null)
    {
        if (selected.Count == 0 || selected[0] == null)
        {
            return true;
        }

        Dictionary<Widget, string> BeforeValues = new Dictionary<Widget, string>();
        Dictionary<Widget, string> AfterValues = new Dictionary<Widget, string>();

        float xPos = 0;

        // Starts at the full list size and is reduced once per null entry, so the null placeholder
        // does not count toward the mean.
        int count = selected.Count;

        foreach (Widget w in selected)
        {
            if (w == null)
            {
                count--;
                continue;
            }

            BeforeValues.Add(w, w.GetAttrib(XmlAttrib.xPosKey.key));

            xPos += WidgetHelper.StringToFloat(w.GetAttrib(XmlAttrib.xPosKey.key));
        }

        // count is at least one here, because the guard above ensured selected[0] is not null.
        xPos /= count;

        Alignment(XmlAttrib.xPosKey.key, xPos.ToString());

        foreach (Widget w in selected)
        {
            AfterValues.Add(w, xPos.ToString());
        }

        StackContainer.StackItem si = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, BeforeValues, AfterValues);
        PanelManager.alrotecStack.AddItem(si);

        return true;
    }

    private bool AlignCentreY(List<string> _params = null)
    {
        if (selected.Count == 0 || selected[0] == null)
        {
            return true;
        }

        Dictionary<Widget, string> BeforeValues = new Dictionary<Widget, string>();
        Dictionary<Widget, string> AfterValues = new Dictionary<Widget, string>();

        float yPos = 0;

        int count = selected.Count;

        foreach (Widget w in selected)
        {
            if (w == null)
            {
                count--;
                continue;
            }

            BeforeValues.Add(w, w.GetAttrib(XmlAttrib.yPosKey.key));

            yPos += WidgetHelper.StringToFloat(w.GetAttrib(XmlAttrib.yPosKey.key));
        }

        yPos /= count;

        Alignment(XmlAttrib.yPosKey.key, yPos.ToString());

        foreach (Widget w in selected)
        {
            AfterValues.Add(w, yPos.ToString());
        }

        StackContainer.StackItem si = new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, BeforeValues, AfterValues);
        PanelManager.alrotecStack.AddItem(si);

        return true;
    }

    #endregion

    // snapping stuff //
    #region snapping
    private bool AlingToLeftOfCanvas(List<string> _params)
    {
        // Snaps the left edge to canvas x 0. The snapping handlers change attributes directly and
        // push nothing on the undo stack.
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                w.UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);
            }
        }

        return true;
    }

    private bool AlingToRightOfCanvas(List<string> _params)
    {
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                // Puts the right edge on the canvas's right edge: canvas width − window width.
                // Example: canvas 1920 and window 640 gives x 1280.
                w.UpdateAttrib(XmlAttrib.xPosKey.key, (WidgetHelper.StringToFloat(canvas.GetAttrib(XmlAttrib.widthKey.key)) - WidgetHelper.StringToFloat(w.GetAttrib(XmlAttrib.widthKey.key))).ToString(), true);
            }
        }

        return true;
    }

    private bool AlingToTopOfCanvas(List<string> _params)
    {
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                w.UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
            }
        }

        return true;
    }

    private bool AlingToBottomOfCanvas(List<string> _params)
    {
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                // Bottom snap: canvas height − window height. Example: canvas 1080 and window 360
                // gives y 720.
                w.UpdateAttrib(XmlAttrib.yPosKey.key, (WidgetHelper.StringToFloat(canvas.GetAttrib(XmlAttrib.heightKey.key)) - WidgetHelper.StringToFloat(w.GetAttrib(XmlAttrib.heightKey.key))).ToString(), true);
            }
        }

        return true;
    }
    #endregion

    // layering stuff //
    #region layer
    private bool BringToFront(List<string> _params)
    {
        // Layer commands need exactly one non-null selection and return false otherwise.
        if (selected.Count != 1 || selected[0] == null)
        {
            return false;
        }

        // Becoming the last sibling draws the window above the others. Its layer attribute is then
        // set to the new sibling index.
        selected[0].SetAsLastSibling();
        selected[0].UpdateAttrib(XmlAttrib.layerKey.key, selected[0].GetSiblingIndex().ToString(), true);

        // update every window in canvas, just to make sure all layers are right otherwise an update drops on the swap wont work properly //
        foreach (AlrotecXmlNode child in canvas.children)
        {
            child.UpdateAttrib(XmlAttrib.layerKey.key, child.GetSiblingIndex().ToString(), true);
        }

        return true;
    }

    private bool PutToBack(List<string> _params)
    {
        if (selected.Count != 1 || selected[0] == null)
        {
            return false;
        }

        selected[0].SetAsFirstSibling();
        selected[0].UpdateAttrib(XmlAttrib.layerKey.key, selected[0].GetSiblingIndex().ToString(), true);

        // update every window in canvas, just to make sure all layers are right otherwise an update drops on the swap wont work properly //
        foreach (AlrotecXmlNode child in canvas.children)
        {
            child.UpdateAttrib(XmlAttrib.layerKey.key, child.GetSiblingIndex().ToString(), true);
        }


        return true;
    }

    private bool IncrementLayer(List<string> _params)
    {
        // Also refused when the window is already the last sibling, since there is nothing above
        // it to swap with.
        if (selected.Count != 1 || selected[0] == null || selected[0].GetSiblingIndex() == (canvas.children.Count - 1))
        {
            return false;
        }

        // The index is read before anything moves, because both sibling moves below are expressed
        // relative to it.
        int currIndex = selected[0].GetSiblingIndex();

        selected[0].UpdateAttrib(XmlAttrib.layerKey.key, (currIndex + 1).ToString(), true);

        foreach (AlrotecXmlNode child in canvas.children)
        {
            // Swaps with the window directly above. Example: A, B, C at 0, 1, 2 with A selected: B
            // moves to 0 and then A to 1. Both layer attributes are written to match.
            if (((Widget)child).GetSiblingIndex() == (currIndex + 1))
            {
                ((Widget)child).SetSiblingIndex(currIndex);
                ((Widget)child).UpdateAttrib(XmlAttrib.layerKey.key, currIndex.ToString(), true);
                break;
            }
        }

        // The selected window is moved after the neighbour, so each ends at the other's old index.
        selected[0].SetSiblingIndex(currIndex + 1);

        return true;
    }

    private bool DecrementLayer(List<string> _params)
    {
        // Refused when the window is already first, as it has no lower neighbour.
        if (selected.Count != 1 || selected[0] == null || selected[0].GetSiblingIndex() == 0)
        {
            return false;
        }

        int currIndex = selected[0].GetSiblingIndex();

        selected[0].UpdateAttrib(XmlAttrib.layerKey.key, (currIndex - 1).ToString(), true);

        foreach (AlrotecXmlNode child in canvas.children)
        {
            if (((Widget)child).GetSiblingIndex() == (currIndex - 1))
            {
                ((Widget)child).SetSiblingIndex(currIndex);
                ((Widget)child).UpdateAttrib(XmlAttrib.layerKey.key, currIndex.ToString(), true);
                break;
            }
        }

        selected[0].SetSiblingIndex(currIndex - 1);

        return true;
    }

    private bool SwapLayerPosition(List<string> _params)
    {
        // Needs exactly two entries in selected. Their sibling indices are exchanged and each
        // layer attribute is rewritten from the index it ends up with.
        if (selected.Count != 2)
        {
            return false;
        }

        // The second window's index is saved before it moves, because moving it shifts the indices
        // of the siblings in between.
        int currIndex = selected[1].GetSiblingIndex();

        selected[1].SetSiblingIndex(selected[0].GetSiblingIndex());
        selected[0].SetSiblingIndex(currIndex);
        selected[1].UpdateAttrib(XmlAttrib.layerKey.key, selected[1].GetSiblingIndex().ToString(), true);
        selected[0].UpdateAttrib(XmlAttrib.layerKey.key, selected[0].GetSiblingIndex().ToString(), true);

        return true;
    }
    #endregion

    // View Scale Stuff //
    #region zoom
    private bool SetViewTo1To1(List<string> _params)
    {
        // Resets the canvas to unscaled and lets the user pan it. This handler returns false.
        canvas.UpdateAttrib(XmlAttrib.xScaleKey.key, "1", true);
        canvas.UpdateAttrib(XmlAttrib.yScaleKey.key, "1", true);
        canvas.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString(), true);

        return false;
    }

    private bool SetViewFull(List<string> _params)
    {
        // Re-applies the canvas's behaviour attribute, then pins x to 0 and centres it vertically
        // in its parent. The canvas is made non-movable.
        canvas.ApplyAttrib(XmlAttrib.behaviourKey.key);
        canvas.UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);

        // posY = (parent height − canvas height × y scale) / 2. Example: parent 700 and canvas
        // 1080 at scale 0.5 gives (700 − 540) / 2 = 80.
        float posY = WidgetHelper.StringToFloat(((Widget)canvas.parent).GetAttrib(XmlAttrib.heightKey.key));
        float height = WidgetHelper.StringToFloat(canvas.GetAttrib(XmlAttrib.heightKey.key)) * canvas.boundObject.transform.localScale.y;
        posY -= height;
        posY /= 2;

        canvas.UpdateAttrib(XmlAttrib.yPosKey.key, posY.ToString(), true);
        canvas.UpdateAttrib(XmlAttrib.moveableKey.key, false.ToString(), true);

        return false;
    }

    private bool ZoomOut(List<string> _params)
    {
        Vector2 scale = canvas.boundObject.transform.localScale;
        // Starts from the live transform scale, so repeated presses compound: scale 1 becomes
        // about 0.833, then about 0.694.
        scale /= 1.2f;

        canvas.UpdateAttrib(XmlAttrib.xScaleKey.key, scale.x.ToString(), true);
        canvas.UpdateAttrib(XmlAttrib.yScaleKey.key, scale.y.ToString(), true);
        canvas.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString(), true);

        return true;
    }

    private bool ZoomIn(List<string> _params)
    {
        Vector2 scale = canvas.boundObject.transform.localScale;
        // Same compounding upward: two presses from 1 give 1.2 and then 1.44. The canvas becomes
        // movable so the enlarged view can be panned.
        scale *= 1.2f;

        canvas.UpdateAttrib(XmlAttrib.xScaleKey.key, scale.x.ToString(), true);
        canvas.UpdateAttrib(XmlAttrib.yScaleKey.key, scale.y.ToString(), true);
        canvas.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString(), true);

        return true;
    }
    #endregion
    private bool CanvasDragOn(List<string> _params)
    {
        // Enables the canvas's own mover and freezes each window, so a drag pans the whole canvas
        // instead of picking up a window.
        isDraggingCanvas = true;

        canvas.boundObject.GetComponent<rtMovableGroup>().enabled = true;

        foreach (AlrotecXmlNode child in canvas.children)
        {
            // Each window is made immovable and locked while the canvas is being panned.
            child.UpdateAttrib(XmlAttrib.moveableKey.key, false.ToString(), true);
            child.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString(), true);
        }

        return true;
    }

    private bool CanvasDragOff(List<string> _params)
    {
        isDraggingCanvas = false;

        foreach (AlrotecXmlNode child in canvas.children)
        {
            // Windows become movable and unlocked again before the canvas mover is disabled.
            child.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString(), true);
            child.UpdateAttrib(XmlAttrib.lockedKey.key, false.ToString(), true);
        }

        canvas.boundObject.GetComponent<rtMovableGroup>().enabled = false;

        return true;
    }

    private bool ToggleKeepAspectRatio(List<string> _params)
    {
        // Only flips the flag; OnResizeFromHandle reads it on every resize frame.
        keepAspect = !keepAspect;

        return true;
    }

    // window management //
    #region window management
    private Widget GetWindowSpawner(Widget _tofind)
    {
        if (availableWindowMenu == null)
        {
            Debug.LogWarning("JugglerPLugin::GetWindowSpawner() -> no available window widget");
            return null;
        }

        // A window's name minus "Input_-_" is its input number, which equals a slot's text.
        // Example: "Input_-_7" finds slot "7". Returns null when there is no ribbon or no slot
        // matches.
        string tofindname = _tofind.GetAttrib(XmlAttrib.nameKey.key).Replace("Input_-_", "");

        foreach (AlrotecXmlNode child in availableWindowMenu.children)
        {
            string name = ((Widget)child).GetAttrib(XmlAttrib.textKey.key);

            if (name == tofindname)
            {                
                return child as Widget;
            }
        }

        return null;
    }
    public Widget GetWindowSpawner(string _number)
    {
        if (availableWindowMenu == null)
        {
            Debug.LogWarning("JugglerPLugin::GetWindowSpawner() -> no available window widget");
            return null;
        }

        foreach (AlrotecXmlNode child in availableWindowMenu.children)
        {
            string name = ((Widget)child).GetAttrib(XmlAttrib.textKey.key);

            // Exact string match, so "07" does not find slot "7". LoadPresetsFromFile normalises
            // through an int first.
            if (name == _number)
            {
                return child as Widget;
            }
        }

        return null;
    }
    /// <summary>
    /// Sends each selected window back to its ribbon slot, reset to 100x75 at (0,0), and removes it
    /// from the current preset's template. The before and after geometry of the window and its
    /// child widgets is recorded as one multi-item undo step.
    /// </summary>
    public bool DeleteSelectedWindow(List<string> _params = null)
    {
        List<Widget> toDel = new List<Widget>();

        Dictionary<Widget, string> parentBefore = new Dictionary<Widget, string>();
        Dictionary<Widget, string> parentAfter = new Dictionary<Widget, string>();

        xBeforeValues = new Dictionary<Widget, string>();
        xAfterValues = new Dictionary<Widget, string>();
        yBeforeValues = new Dictionary<Widget, string>();
        yAfterValues = new Dictionary<Widget, string>();
        wBeforeValues = new Dictionary<Widget, string>();
        wAfterValues = new Dictionary<Widget, string>();
        hBeforeValues = new Dictionary<Widget, string>();
        hAfterValues = new Dictionary<Widget, string>();
        sBeforeValues = new Dictionary<Widget, string>();
        sAfterValues = new Dictionary<Widget, string>();

        // clone all selected window and label WIDGETS to make a proper list for isolated undo/redo actions //

        foreach (Widget w in selected)
        {
            if (w == null)
            {
                continue;
            }

            // The key is a clone, so the snapshot keeps the pre-delete state while the live widget
            // is re-parented below. The value is the current parent's object name.
            parentBefore.Add(w.Clone() as Widget, w.parent.boundObject.name);
            xBeforeValues.Add(w, w.GetAttrib(XmlAttrib.xPosKey.key));
            yBeforeValues.Add(w, w.GetAttrib(XmlAttrib.yPosKey.key));
            wBeforeValues.Add(w, w.GetAttrib(XmlAttrib.widthKey.key));
            hBeforeValues.Add(w, w.GetAttrib(XmlAttrib.heightKey.key));

            // Child geometry is read by position. ChangeWindowToNDI adds the panel, NDI receiver,
            // LED and label in that order, so [2] is the LED, whose x/y are saved, while [0] and
            // [1] give widths and heights.
            xBeforeValues.Add((Widget)w.children[2], ((Widget)w.children[2]).GetAttrib(XmlAttrib.xPosKey.key));
            yBeforeValues.Add((Widget)w.children[2], ((Widget)w.children[2]).GetAttrib(XmlAttrib.yPosKey.key));
            wBeforeValues.Add((Widget)w.children[0], ((Widget)w.children[0]).GetAttrib(XmlAttrib.widthKey.key));
            hBeforeValues.Add((Widget)w.children[0], ((Widget)w.children[0]).GetAttrib(XmlAttrib.heightKey.key));
            wBeforeValues.Add((Widget)w.children[1], ((Widget)w.children[1]).GetAttrib(XmlAttrib.widthKey.key));
            hBeforeValues.Add((Widget)w.children[1], ((Widget)w.children[1]).GetAttrib(XmlAttrib.heightKey.key));

            // Only the x scale is stored; the reset below sets all three axes to 1.
            sBeforeValues.Add(w, w.boundObject.transform.localScale.x.ToString());
        }

        // Consumes selected from the front until it is empty. Null entries are dropped without any
        // other effect.
        while (selected.Count > 0)
        {
            if (selected[0] == null)
            {
                selected.RemoveAt(0);
                continue;
            }

            // remove window from template and destory //
            JugglerData.Preset.current.template.windows.Remove(selected[0]);
            toDel.Add(selected[0]);

            // Strips the prefix to get the input number, which locates the ribbon slot below.
            string name = selected[0].GetAttrib(XmlAttrib.nameKey.key).Replace("Input_-_", "");

            // The window's width and height are set to ignore their shared variables before they
            // are reset to the slot size below.
            selected[0].UpdateIgnoreSharedVar(XmlAttrib.widthKey.key, true);
            selected[0].UpdateIgnoreSharedVar(XmlAttrib.heightKey.key, true);

            foreach (AlrotecXmlNode child in availableWindowMenu.children)
            {
                if (((Widget)child).GetAttrib(XmlAttrib.textKey.key) == name)
                {
                    // The window is re-parented into the slot whose text matches its number. If no
                    // slot matches, it stays on the canvas but still leaves the selection.
                    selected[0].SetParent(child as Widget);
                    selected[0].UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,0,0", true);
                    selected[0].UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);
                    selected[0].UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
                    selected[0].UpdateAttrib(XmlAttrib.widthKey.key, "100", true);
                    selected[0].UpdateAttrib(XmlAttrib.heightKey.key, "75", true);
                    // Sets the removed flag and clears the added flag. ChangeWindowToNDI binds
                    // both flags to shared variables.
                    selected[0].UpdateAttrib(XmlAttrib.removedWindowKey.key, "1", true);
                    selected[0].UpdateAttrib(XmlAttrib.addedWindowKey.key, "0", true);
                    // The canvas zoom may have been applied to the window's transform, so it is
                    // reset to 1 to fit the 100x75 slot.
                    selected[0].boundObject.transform.localScale = new Vector3(1, 1, 1);

                    

                    // Child layout inside the slot: the LED goes to (slot width − 30, slot height
                    // − 30), which is (70, 45) for a 100x75 slot, and is hidden. The label is
                    // hidden. Any other child takes the slot's size.
                    foreach ( AlrotecXmlNode childchild in selected[0].children)
                    {
                        // led handle goes back to the corner of the associated menu window //
                        if (childchild.nodeName == AlrotecXmlNode.ledNodeName)
                        {
                            ((Widget)childchild).UpdateAttrib(XmlAttrib.xPosKey.key, (WidgetHelper.StringToFloat(((Widget)child).GetAttrib(XmlAttrib.widthKey.key)) - 30).ToString(), true);
                            ((Widget)childchild).UpdateAttrib(XmlAttrib.yPosKey.key, (WidgetHelper.StringToFloat(((Widget)child).GetAttrib(XmlAttrib.heightKey.key)) - 30).ToString(), true);
                            childchild.boundObject.SetActive(false);
                        }
                        else if (childchild.nodeName == AlrotecXmlNode.inputFieldNodeName)
                        {
                            childchild.boundObject.SetActive(false);
                        }
                        // if window, we need to change width and height based on the associated menu window //
                        else
                        {
                            ((Widget)childchild).UpdateAttrib(XmlAttrib.widthKey.key, ((Widget)child).GetAttrib(XmlAttrib.widthKey.key), true);
                            ((Widget)childchild).UpdateAttrib(XmlAttrib.heightKey.key, ((Widget)child).GetAttrib(XmlAttrib.heightKey.key), true);
                        }
                    }

                    

                    // Snapshot after re-parenting, keyed by a fresh clone with the slot's object
                    // name, to pair with the before-snapshot.
                    parentAfter.Add(selected[0].Clone() as Widget, selected[0].parent.boundObject.name);

                    xAfterValues.Add(selected[0], "0");
                    yAfterValues.Add(selected[0], "0");
                    wAfterValues.Add(selected[0], "100");
                    hAfterValues.Add(selected[0], "75");

                    xAfterValues.Add((Widget)selected[0].children[2], ((Widget)selected[0].children[2]).GetAttrib(XmlAttrib.xPosKey.key));
                    yAfterValues.Add((Widget)selected[0].children[2], ((Widget)selected[0].children[2]).GetAttrib(XmlAttrib.yPosKey.key));
                    wAfterValues.Add((Widget)selected[0].children[0], ((Widget)selected[0].children[0]).GetAttrib(XmlAttrib.widthKey.key));
                    hAfterValues.Add((Widget)selected[0].children[0], ((Widget)selected[0].children[0]).GetAttrib(XmlAttrib.heightKey.key));
                    wAfterValues.Add((Widget)selected[0].children[1], ((Widget)selected[0].children[1]).GetAttrib(XmlAttrib.widthKey.key));
                    hAfterValues.Add((Widget)selected[0].children[1], ((Widget)selected[0].children[1]).GetAttrib(XmlAttrib.heightKey.key));

                    sAfterValues.Add(selected[0], "1");
                }
            }

            // Removed whether or not a slot matched, so the loop always moves forward.
            selected.RemoveAt(0);            
        }

        List<StackContainer.StackItem> allItems = new List<StackContainer.StackItem>();
        // Seven items pushed together: re-parent (carrying the moved widgets), x, y, width,
        // height, the plugin's remove item and scale. The plugin item's undo adds the windows back
        // to the current preset and re-shows their children.
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itRE_PARENT, "", parentBefore, parentAfter));
        allItems[0].affectedWidgets = toDel;
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, xBeforeValues, xAfterValues));
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, yBeforeValues, yAfterValues));
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.widthKey.key, wBeforeValues, wAfterValues));
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.heightKey.key, hBeforeValues, hAfterValues));
        allItems.Add(new StackContainer.StackItem(PluginAPI.PluginStackTypes.JUGGLER_REMOVE_WINDOW_FROM_CANVAS, toDel));
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.scaleKey.key, sBeforeValues, sAfterValues));
        PanelManager.alrotecStack.AddMultipleItem(allItems);


        // The loop above emptied the list, so the null placeholder is put back.
        selected.Add(null);
        return true;
    }

    public void EraseAllWindowsIsConfirmed()
    {
        // no preset on the canvas yet: nothing to erase //
        if (JugglerData.Preset.current == null)
        {
            return;
        }

        // Holds clones of the erased windows, because the originals are destroyed while the loop
        // runs.
        List<Widget> toDel = new List<Widget>();

        // Counts the erased windows. It is reset to 0 before the second loop, where it indexes
        // toDel alongside the foreach.
        int i = 0;
        while (JugglerData.Preset.current.template.windows.Count > 0)
        {
            // The clone keeps the name and x/y readable after the original is destroyed, which the
            // undo records below need.
            toDel.Add(JugglerData.Preset.current.template.windows[0].Clone() as Widget); // the window removed below
            JugglerData.Preset.current.template.windows[0].Destroy();
            JugglerData.Preset.current.template.windows.RemoveAt(0);
            i++;
        }

        // Every selected window was destroyed, so the selection is reset to the placeholder.
        selected.Clear();
        selected.Add(null);

        // Rebuilds the ribbon now that the preset has no windows, so each slot gets a fresh window
        // group.
        ChangeWindowToNDI();

        // make lists for events //
        List<Widget> parents = new List<Widget>();
        Dictionary<Widget, string> parentsBefore = new Dictionary<Widget, string>();
        Dictionary<Widget, string> parentsAfter = new Dictionary<Widget, string>();
        Dictionary<Widget, string> xBefore = new Dictionary<Widget, string>();
        Dictionary<Widget, string> xAfter = new Dictionary<Widget, string>();
        Dictionary<Widget, string> yBefore = new Dictionary<Widget, string>();
        Dictionary<Widget, string> yAfter = new Dictionary<Widget, string>();

        i = 0;
        foreach (Widget w in toDel)
        {
            // Finds each erased window's slot by number. Its first child is the fresh window
            // ChangeWindowToNDI just built, and that window is what the undo items refer to.
            Widget toParent = GetWindowSpawner(w);
            parents.Add(((Widget)toParent.children[0]));
            parentsBefore.Add(toDel[i].Clone() as Widget, toDel[i].parent.boundObject.name);
            parentsAfter.Add(((Widget)toParent.children[0]).Clone() as Widget, ((Widget)toParent.children[0]).boundObject.name);
            // The fresh window is keyed with the erased window's old x/y as before-values and 0 as
            // after-values, so undo places it where the erased window stood.
            xBefore.Add((Widget)toParent.children[0], toDel[i].GetAttrib(XmlAttrib.xPosKey.key));
            xAfter.Add((Widget)toParent.children[0], "0");
            yBefore.Add((Widget)toParent.children[0], toDel[i].GetAttrib(XmlAttrib.yPosKey.key));
            yAfter.Add((Widget)toParent.children[0], "0");

            i++;
        }


        List<StackContainer.StackItem> allItems = new List<StackContainer.StackItem>();
        // Re-parent, x, y and the plugin remove item, pushed as one step whose affected widgets
        // are the fresh slot windows.
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itRE_PARENT, "", parentsBefore, parentsAfter));
        allItems[0].affectedWidgets = parents;
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, xBefore, xAfter));
        allItems.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, yBefore, yAfter));
        allItems.Add(new StackContainer.StackItem(PluginAPI.PluginStackTypes.JUGGLER_REMOVE_WINDOW_FROM_CANVAS, parents));
        PanelManager.alrotecStack.AddMultipleItem(allItems);
    }

    public bool EraseAllWindows(List<string> _params)
    {
        // Only shows the confirmation. Erasing happens in EraseAllWindowsIsConfirmed when the user
        // clicks Yes.
        eraseCheckWindow.SetActive(true);
        eraseCheckWindow.GetComponent<ModalWindowManager>().OpenWindow();
        eraseCheckWindow.GetComponent<ModalWindowManager>().UpdateUI();

        return true;
    }
    #endregion
    private bool AddLayer(List<string> _params = null)
    {
        return true;
    }

    private bool RemoveLayer(List<string> _params = null)
    {
        return true;
    }

    // sets touch mode for osk //
    private bool ToggleTouchMode(List<string> _params)
    {
        // Inverts the stored touch flag and writes it back as "True" or "False".
        bool isEnabled = !WidgetHelper.StringToBool(GetAttrib(XmlAttrib.toggleTouchKey.key));
        UpdateAttrib(XmlAttrib.toggleTouchKey.key, isEnabled.ToString(), true);

        return true;
    }

    // allows tablet to manage local changes //
    private bool CommsToggle(List<string> _params)
    {
        // Flips the communicator's static live flag; this plugin does not read it anywhere else.
        AlrotecCommunicator.isLive = !AlrotecCommunicator.isLive;
        return true;
    }
    // presets stuff //
    #region preset
    private bool SavePresets(List<string> _params)
    {
        // Rewrites the PresetList section of the plugin's XML file from allPresets, keeping the
        // rest of the file. Any exception is caught, logged and reported as false.
        try
        {    
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the XmlDocument from fetching external resources such as DTDs
            // while loading.
            xmlDoc.XmlResolver = null;
            // <projectPath><projectName>/Plugins/<plugin node name>/<plugin node name>.xml;
            // projectPath is concatenated as-is, so it must end with a separator.
            string path = PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + AlrotecXmlNode.jugglerPluginNodeName + "/" + AlrotecXmlNode.jugglerPluginNodeName + ".xml";
            // An existing file is loaded. Otherwise, if the project folder exists, a new document
            // is built from the plugin's own XML and the folder is created. If neither holds,
            // DocumentElement is null and the access below throws into the catch.
            if (System.IO.File.Exists(path))
            {
                xmlDoc.Load(path);
            }
            else if (System.IO.Directory.Exists(PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName))
            {
                // not saved with the project yet: start the file as the project save writes it //
                XmlNode pluginRoot = xmlDoc.CreateElement(AlrotecXmlNode.jugglerPluginNodeName);
                // AddXml fills the new root element with this plugin's own serialised node before
                // it becomes the document root.
                AddXml(ref xmlDoc, ref pluginRoot);
                xmlDoc.AppendChild(pluginRoot);
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            }

            // remove all Preset secion //
            XmlElement rootNode = xmlDoc.DocumentElement;

            // A root with exactly one child gets an empty PresetList appended. With any other
            // child count nothing is added, and presets are written only if a PresetList already
            // exists.
            if (rootNode.ChildNodes.Count == 1)
            {
                XmlNode presetList = xmlDoc.CreateElement("PresetList");

                rootNode.AppendChild(presetList);
            }

            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name == "PresetList")
                {
                    // empty this section //
                    node.RemoveAll();

                    // Each preset becomes <Preset name="..."> holding its template's windows
                    // serialised by their own AddXml, in allPresets order.
                    foreach (JugglerData.Preset p in allPresets)
                    {
                        XmlNode preset = xmlDoc.CreateElement("Preset");
                        XmlAttribute attr = xmlDoc.CreateAttribute(XmlAttrib.nameKey.key);
                        attr.Value = p.name;
                        preset.Attributes.Append(attr);

                        foreach (Widget w in p.template.windows)
                        {
                            // Windows are written in list order; LoadPresetsFromFile restores them
                            // in the same order.
                            w.AddXml(ref xmlDoc, ref preset);
                        }

                        node.AppendChild(preset);
                    }

                }

            }

            xmlDoc.Save(path);

            return true;
        }
        catch
        {
            // The catch takes every exception, so a failed save only logs and returns false.
            Debug.LogError("JugglerPlugin::SavePresets() -> failed to save");
            return false;
        }
    }

    /// <summary>
    /// Replaces all presets with those in the plugin's XML file. Canvas windows are destroyed, each
    /// Preset element is rebuilt through InitPreset, and its windows are pulled from the matching
    /// ribbon slots and restored. The first preset is then loaded and the preset dropdown
    /// refreshed.
    /// </summary>
    private bool LoadPresetsFromFile(List<string> _params)
    {
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string path = PanelManager.alrotecMemory.projectPath + PanelManager.alrotecMemory.projectName + "/Plugins/" + AlrotecXmlNode.jugglerPluginNodeName + "/" + AlrotecXmlNode.jugglerPluginNodeName + ".xml";
            // A missing or malformed file throws here, before anything is cleared, so the current
            // presets survive a failed load.
            xmlDoc.Load(path);

            // initialization stuff //
            allPresets.Clear();            
            JugglerData.Preset.current = null;
            // The loop ends only once each Destroy has removed the node from canvas.children.
            while (canvas.children.Count > 0)
            {
                canvas.children[0].Destroy();
            }

            XmlElement rootNode = xmlDoc.DocumentElement;

            // A root with a single child holds no PresetList to read. Presets are already cleared
            // at this point and the dropdown is not refreshed.
            if (rootNode.ChildNodes.Count == 1)
            {
                return true;
            }

            // load associated template data //
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name == "PresetList")
                {
                    foreach (XmlNode presetNode in node.ChildNodes)
                    {
                        // Passing the stored name makes InitPreset skip the modal's template
                        // dropdown, so each loaded preset gets a new empty template and a rebuilt
                        // ribbon.
                        InitPreset(presetNode.Attributes[XmlAttrib.nameKey.key].Value);

                        foreach(XmlNode child in presetNode.ChildNodes)
                        {
                            Widget w = null;

                            // Attributes are processed in document order. The name attribute must
                            // come before x, y, width and height, because w stays null until the
                            // name has been seen.
                            foreach(XmlAttribute attrib in child.Attributes)
                            {
                                if (attrib.Name == XmlAttrib.nameKey.key)
                                {
                                    // "Input_-_3" becomes 3 and then "3", the slot's text. The
                                    // slot's first child is the window the preceding InitPreset
                                    // built; it is moved to the canvas and added to the current
                                    // preset's template.
                                    int num = WidgetHelper.StringToInt(attrib.Value.Replace("Input_-_", ""));
                                    w = GetWindowSpawner(num.ToString()).children[0] as Widget;
                                    w.SetParent(canvas);
                                    JugglerData.Preset.current.template.windows.Add(w);
                                }
                                else if (attrib.Name == XmlAttrib.xPosKey.key)
                                {
                                    w.UpdateAttrib(XmlAttrib.xPosKey.key, attrib.Value, true);
                                }
                                else if (attrib.Name == XmlAttrib.yPosKey.key)
                                {
                                    w.UpdateAttrib(XmlAttrib.yPosKey.key, attrib.Value, true);
                                }
                                else if (attrib.Name == XmlAttrib.widthKey.key)
                                {
                                    w.UpdateAttrib(XmlAttrib.widthKey.key, attrib.Value, true);
                                }
                                else if (attrib.Name == XmlAttrib.heightKey.key)
                                {
                                    w.UpdateAttrib(XmlAttrib.heightKey.key, attrib.Value, true);
                                }
                            }

                            // Each child of the restored window is shown, and the LED's anchor is
                            // re-applied so it sits in the corner for the restored size.
                            foreach(AlrotecXmlNode c in w.children)
                            {
                                c.boundObject.SetActive(true);

                                if (c.nodeName == AlrotecXmlNode.ledNodeName)
                                {
                                    ((Widget)c).ApplyAttrib(XmlAttrib.anchorKey.key);
                                }
                            }
                        }

                    }
                }
            }

            // load first available preset if one exists //
            if (allPresets.Count > 0)
            {
                // Loads the first preset by name, which places its windows on the canvas.
                List<string> param = new List<string>();
                param.Add(allPresets[0].name);
                LoadPreset(param);
            }

            // after loading all elements available in preset dropdown menu update drop down ITEMS. This wont cause changes in items call back //
            presets.ApplyAttrib(XmlAttrib.dropdownItemsKey.key);

            return true;
        }
        catch
        {
            Debug.LogError("JugglerPlugin::LoadPresets() -> failed to load");
            return false;
        }
    }

    private bool SelectMultipleTool(List<string> _params)
    {
        // Switches per-frame handling to MultiSelectMode, which toggles canvas windows on each
        // click.
        UpdateState(JugglerState.jsSELECTING_MULTIPLE);
        return true;
    }

    private bool SelectSingleTool(List<string> _params)
    {        
        // Leaves multi-select by keeping only the last entry of selected, which is the most
        // recently added window or the null placeholder.
        UpdateState(JugglerState.jsMODIFY_PRESET);

        // Read before the list is cleared; selected always holds at least the placeholder here, so
        // the index is valid.
        Widget temp = selected[selected.Count - 1];
        foreach (Widget w in selected)
        {
            if (w != null)
            {
                w.UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,0", true);
            }
        }

        // All shadows were made transparent above, and the kept window is re-highlighted below if
        // it is not null.
        selected.Clear();
        selected.Add(temp);

        if (selected[0] != null)
        {
            selected[0].UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,255", true);
        }

        return true;
    }


    private bool CreatePreset(List<string> _params = null)
    {        
        // Shows the preset modal, re-centred in case the screen size changed, and rebuilds its
        // template dropdown.
        createTemplatePresetWindow.SetActive(true);
        createTemplatePresetWindow.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        // "NONE" occupies index 0, so dropdown index i refers to allTemplates[i − 1]. InitPreset
        // matches by text, and "NONE" matches no template.
        options.Add(new TMP_Dropdown.OptionData("NONE"));
        foreach (JugglerData.Template t in allTemplates)
        {
            TMP_Dropdown.OptionData temp = new TMP_Dropdown.OptionData(t.name);
            options.Add(temp);
        }

        createTemplatePresetWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>().ClearOptions();
        createTemplatePresetWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>().AddOptions(options);
        createTemplatePresetWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>().RefreshShownValue();

        return true;
    }

    private void CancelCreatingPreset()
    {
        // Dismisses the preset modal without creating anything.
        UpdateState(JugglerState.jsDEFAULT);
        createTemplatePresetWindow.SetActive(false);
    }

    private void InitPreset(string _name = "")
    {
        // Creates a preset, appends it to allPresets and the dropdown, and selects it. With _name
        // empty, the name and source template come from the modal. The preset gets either a new
        // empty template or the chosen template's windows loaded through LoadTemplate, and the
        // ribbon is rebuilt as NDI windows.
        UpdateState(JugglerState.jsCREATING_PRESET);

        // Hides the windows of the current template and preset, so they do not remain visible
        // behind the new preset.
        ClearCanvas();

        TMP_Dropdown d = createTemplatePresetWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>();

        JugglerData.Template templateLoadedFrom = null;
        string name = "";

        // Only modal-driven calls read the dropdown. Calls with a name, as from
        // LoadPresetsFromFile, leave templateLoadedFrom null.
        if (_name == "")
        {
            name = d.options[d.value].text;

            foreach (JugglerData.Template tp in allTemplates)
            {
                if (tp.name == name)
                {
                    templateLoadedFrom = tp;
                    break;
                }
            }
        }

        // Hides the modal early when no template was chosen; the unconditional hide further down
        // covers the other case.
        if (templateLoadedFrom == null)
        {
            createTemplatePresetWindow.SetActive(false);
        }

        // The typed name is used as-is; an empty or duplicate name is not rejected.
        string presetName = _name == "" ? createTemplatePresetWindow.transform.Find("Content").Find("Name").Find("InputField (TMP)").GetComponent<TMP_InputField>().text : _name;
        JugglerData.Preset p = new JugglerData.Preset(presetName, templateLoadedFrom);

        // Appended before the dropdown text is rebuilt, so the new name is last in both.
        allPresets.Add(p);
        createTemplatePresetWindow.SetActive(false);

        string templateNames = "";

        // Joins all preset names with ';'. Example: presets A, B and C give "A;B;C".
        foreach (JugglerData.Preset t in allPresets)
        {
            if (templateNames != "")
            {
                templateNames += ";";
            }

            templateNames += t.name;
        }

        // update items on widget //
        if (p == null)
        {
            Debug.LogWarning("JugglerPLugin::InitTemplate() -> no widget for list");
            return;
        }

        // update drow down items //
        presets.UpdateAttrib(XmlAttrib.dropdownItemsKey.key, templateNames, true);

        

        // create template for preset //
        if (templateLoadedFrom == null)
        {
            // Without a source template the preset gets a new empty template named after it,
            // placed under templateNode.
            p.template = new JugglerData.Template(presetName, "Template", templateNode);
        }
        else
        {
            // The state is jsCREATING_PRESET here, so LoadTemplate takes its LoadWindow branch
            // rather than copying windows with AddWindow.
            List<string> l = new List<string>();
            l.Add(name);
            juggler.LoadTemplate(l);
        }

        // Rebuilds the ribbon; slots whose input already sits in the current preset get no window
        // group.
        ChangeWindowToNDI();

        // Selects the new preset, which is the last item.
        presets.UpdateAttrib(XmlAttrib.currentSelectionKey.key, (allPresets.Count - 1).ToString(), true);
    }
    /// <summary>
    /// Finds a preset by the name in _params[0], makes it current and re-places each of its windows
    /// from the geometry it had when the call began. It returns false when no preset matches and
    /// logs a warning unless the name is "NONE".
    /// </summary>
    public bool LoadPreset(List<string> _params = null)
    {
        // error checking //
        if (_params.Count == 0)
        {
            Debug.LogWarning("JugglerPlugin::LoadTemplate() -> no parameters");
            return false;
        }

        // find template with name //
        JugglerData.Preset p = null;

        foreach (JugglerData.Preset t in allPresets)
        {
            if (t.name == _params[0])
            {
                p = t;
                break;
            }
        }

        // The canvas is cleared before the lookup, so an unknown name leaves it empty.
        ClearCanvas();

        if (p == null)
        {
            if (_params[0] != "NONE")
            {
                Debug.LogWarning("JugglerPlugin::LoadTemplate() -> no Template for name = " + _params[0]);
            }            
            return false;
        }

        // Set before the windows load, because other code reaches the active preset through
        // Preset.current.
        JugglerData.Preset.current = p;

        // Each window's x, y, width and height are read into this list before any LoadWindow call,
        // so each call gets the values as they were at the start.
        List< List<string> > attribs = new List<List<string>>();

        // store widget attributs //
        foreach (Widget w in p.template.windows)
        {
            List<string> attrib = new List<string>();
            attrib.Add(w.GetAttrib(XmlAttrib.xPosKey.key));
            attrib.Add(w.GetAttrib(XmlAttrib.yPosKey.key));
            attrib.Add(w.GetAttrib(XmlAttrib.widthKey.key));
            attrib.Add(w.GetAttrib(XmlAttrib.heightKey.key));

            attribs.Add(attrib);
        }

        // load window in canvas with stored attrib, this allow window to be considered unique //
        for (int i = 0; i < attribs.Count; i++)
        {
            // Strings go back to floats; the loop index i goes to LoadWindow as the window's
            // position in the list.
            p.template.LoadWindow(WidgetHelper.StringToFloat(attribs[i][0]), WidgetHelper.StringToFloat(attribs[i][1]), WidgetHelper.StringToFloat(attribs[i][2]), WidgetHelper.StringToFloat(attribs[i][3]), i);
        }

        return true;
    }

    /// <summary>
    /// Removes the preset selected in the preset list from both the list text and allPresets. Its
    /// windows are sent back to their ribbon slots at 100x75, with every child except the NDI
    /// receiver hidden. No undo item is recorded.
    /// </summary>
    private bool RemovePreset(List<string> _params = null)
    {
        int currSelected = WidgetHelper.StringToInt(((WidgetList)presets).GetAttrib(XmlAttrib.currentSelectionKey.key));
        string[] olditems = ((WidgetList)presets).GetAttrib(XmlAttrib.dropdownItemsKey.key).Split(';');
        string newDropDown = "";

        // Rebuilds the item text without the selected index. Example: "A;B;C" with selection 1
        // becomes "A;C".
        for (int i = 0; i < olditems.Length; i++)
        {
            if (i != currSelected)
            {
                if (newDropDown != "")
                {
                    newDropDown += ";";
                }

                newDropDown += olditems[i];
            }
        }

        ((WidgetList)presets).UpdateAttrib(XmlAttrib.dropdownItemsKey.key, newDropDown);

        // The same selection index is used on allPresets, relying on the dropdown and allPresets
        // having the same order.
        foreach (Widget w in allPresets[currSelected].template.windows)
        {
            Widget findparent = GetWindowSpawner(w);
            if (findparent != null)
            {
                w.SetParent(findparent);
                w.UpdateAttrib(XmlAttrib.xPosKey.key, "0", true);
                w.UpdateAttrib(XmlAttrib.yPosKey.key, "0", true);
                w.UpdateAttrib(XmlAttrib.widthKey.key, "100", true);
                w.UpdateAttrib(XmlAttrib.heightKey.key, "75", true);

                foreach (AlrotecXmlNode child in w.children)
                {
                    if (child.nodeName != AlrotecXmlNode.NDIRxNodeName)
                    {
                        child.boundObject.SetActive(false);
                    }
                }
            }
        }

        // Removal comes last, because the loop above still reads the preset's template.
        allPresets.RemoveAt(currSelected);


        return true;
    }
    #endregion

    // template stuff //
    #region template
    private bool CreateTemplate(List<string> _params = null)
    {
        // Shows the template modal and fills its dropdown with "NONE" followed by each template
        // name. The user picks an existing template to copy, or NONE for an empty one.
        UpdateState(JugglerState.jsDEFAULT);
        createTemplateModalWindow.SetActive(true);

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        // As in CreatePreset, index 0 is "NONE" and index i is allTemplates[i − 1].
        options.Add(new TMP_Dropdown.OptionData("NONE"));
        foreach(JugglerData.Template t in allTemplates)
        {
            TMP_Dropdown.OptionData temp = new TMP_Dropdown.OptionData(t.name);
            options.Add(temp);
        }

        createTemplateModalWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>().ClearOptions();
        createTemplateModalWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>().AddOptions(options);
        createTemplateModalWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>().RefreshShownValue();

        return true;
    }

    private void CancelCreatingTemplate()
    {
        UpdateState(JugglerState.jsDEFAULT);
        createTemplateModalWindow.SetActive(false);
    }

    /// <summary>
    /// Creates a template named from the modal and selects it in the template list, then copies the
    /// windows of the template chosen in the modal's dropdown into it. It ends in jsMODIFY_TEMPLATE
    /// with the ribbon holding generic windows.
    /// </summary>
    private void InitTemplate(string _name = "")
    {        
        // The ribbon is rebuilt with plain windows first, since templates are built from generic
        // windows rather than NDI inputs.
        ChangeNDIToWindow();
        UpdateState(JugglerState.jsCREATING_TEMPLATE);

        ClearCanvas();

        string nameNew = _name;
        if (nameNew == "")
        {
            nameNew = createTemplateModalWindow.transform.Find("Content").Find("Name").Find("InputField (TMP)").GetComponent<TMP_InputField>().text;
        }        

        // The new template is placed under templateNode and appended to allTemplates.
        JugglerData.Template t = new JugglerData.Template(nameNew, "Template", templateNode);
        allTemplates.Add(t);
        createTemplateModalWindow.SetActive(false);

        string templateNames = "";

        foreach (JugglerData.Template tp in allTemplates)
        {
            if (templateNames != "")
            {
                templateNames += ";";
            }

            templateNames += tp.name;
        }

        if (templatesList != null)
        {
            templatesList.UpdateAttrib(XmlAttrib.dropdownItemsKey.key, templateNames, true);
            // The new template is last in allTemplates, so selecting Count − 1 highlights it.
            templatesList.UpdateAttrib(XmlAttrib.currentSelectionKey.key, (allTemplates.Count - 1).ToString(), true);
        }

            // The dropdown still holds the choice made in the modal after the modal is hidden.
            TMP_Dropdown d = createTemplateModalWindow.transform.Find("Content").Find("Templates").Find("Dropdown").GetComponent<TMP_Dropdown>();          

            string name = d.options[d.value].text;

            List<string> param = new List<string>();
            param.Add(name);
            // The state is still jsCREATING_TEMPLATE, so LoadTemplate copies the chosen template's
            // windows into Template.current with AddWindow. Choosing "NONE" finds nothing, so the
            // new template stays empty.
            juggler.LoadTemplate(param);

        // Editing state begins only after the copy, so LoadTemplate took the copy branch above.
        UpdateState(JugglerState.jsMODIFY_TEMPLATE);
    }

    /// <summary>
    /// Like RemovePreset for templates: drops the selected item from the template list text and
    /// from allTemplates at the same index, destroying the template's windows. It returns false
    /// when no template list is bound.
    /// </summary>
    private bool RemoveTemplate(List<string> _params = null)
    {
        if (templatesList == null)
        {
            return false;
        }

        int currSelected = WidgetHelper.StringToInt(((WidgetList)templatesList).GetAttrib(XmlAttrib.currentSelectionKey.key));
        string[] olditems = ((WidgetList)templatesList).GetAttrib(XmlAttrib.dropdownItemsKey.key).Split(';');
        string newDropDown = "";

        for (int i = 0; i < olditems.Length; i++)
        {
            if (i != currSelected)
            {
                if (newDropDown != "")
                {
                    newDropDown += ";";
                }

                newDropDown += olditems[i];
            }
        }

        ((WidgetList)templatesList).UpdateAttrib(XmlAttrib.dropdownItemsKey.key, newDropDown);

        // The windows are destroyed rather than moved back to the ribbon.
        foreach (Widget w in allTemplates[currSelected].windows)
        {
            w.Destroy();
        }

        allTemplates.RemoveAt(currSelected);

        return true;
    }

    /// <summary>
    /// Finds a template by the name in _params[0] and places its windows on the canvas. While a
    /// template is being created it copies them into Template.current; in any other state it
    /// reloads them into the found template itself.
    /// </summary>
    public bool LoadTemplate(List<string> _params = null)
    {
        // error checking //
        if (_params.Count == 0)
        {
            Debug.LogWarning("JugglerPlugin::LoadTemplate() -> no parameters");
            return false;
        }
        
        // find template with name //
        JugglerData.Template t = null;

        foreach (JugglerData.Template tp in allTemplates)
        {
            if (tp.name == _params[0])
            {
                t = tp;
                break;
            }
        }

        // The canvas is cleared before the lookup, so an unknown name leaves the canvas empty.
        ClearCanvas();

        if (t == null)
        {
            if (_params[0] != "NONE")
            {
                Debug.LogWarning("JugglerPlugin::LoadTemplate() -> no Template for name = " + _params[0]);
            }
            return false;
        }

        List< List<string> > attribs = new List<List<string>>();

        // store widget attributs //
        foreach (Widget w in t.windows)
        {
            List<string> attrib = new List<string>();
            attrib.Add(w.GetAttrib(XmlAttrib.xPosKey.key));
            attrib.Add(w.GetAttrib(XmlAttrib.yPosKey.key));
            attrib.Add(w.GetAttrib(XmlAttrib.widthKey.key));
            attrib.Add(w.GetAttrib(XmlAttrib.heightKey.key));

            attribs.Add(attrib);
        }

        // load window in canvas with stored attrib, this allow window to be considered unique //
        if (state == JugglerState.jsCREATING_TEMPLATE)
        {
            // Copy branch: each window's geometry becomes a new window of the template being
            // created.
            for (int i = 0; i < attribs.Count; i++)
            {
                // Values are rounded to whole pixels. Example: x "12.6" becomes 13 and width
                // "99.4" becomes 99.
                JugglerData.Template.current.AddWindow((int)Mathf.Round(WidgetHelper.StringToFloat(attribs[i][0])), (int)Mathf.Round(WidgetHelper.StringToFloat(attribs[i][1])), (int)Mathf.Round(WidgetHelper.StringToFloat(attribs[i][2])), (int)Mathf.Round(WidgetHelper.StringToFloat(attribs[i][3])));
            }
        }
        else
        {
            // Reload branch: the found template's windows are re-placed with their stored geometry
            // and list index, as in LoadPreset.
            for (int i = 0; i < attribs.Count; i++)
            {
                t.LoadWindow(WidgetHelper.StringToFloat(attribs[i][0]), WidgetHelper.StringToFloat(attribs[i][1]), WidgetHelper.StringToFloat(attribs[i][2]), WidgetHelper.StringToFloat(attribs[i][3]), i);
            }
        }

       

        return true;
    }

    /// <summary>
    /// Hides the windows of the current template and the current preset; they stay in their lists
    /// and are not destroyed.
    /// </summary>
    private void ClearCanvas()
    {
        if (JugglerData.Template.current != null)
        {
            foreach (Widget w in JugglerData.Template.current.windows)
            {
                w.boundObject.SetActive(false);
            }
        }

        if (JugglerData.Preset.current != null)
        {
            foreach (Widget w in JugglerData.Preset.current.template.windows)
            {
                w.boundObject.SetActive(false);
            }
        }
    }
    #endregion

    // canvas stuff //
    #region canvas
    private bool AddWindow(List<string> _params = null)
    {
        // Adds a window to the current template. It only works while a template is being created
        // or modified and a page is open.
        if (state != JugglerState.jsMODIFY_TEMPLATE && state != JugglerState.jsCREATING_TEMPLATE)
        {
            return false;
        }

        // Without an open page there is nowhere to show the window, so nothing is added.
        if (PanelManager.pageManager.GetCurrentPage() == null)
        {
            return false;
        }

        try
        {
            // The fourth parameter is read as "x,y,w,h". x goes through int.Parse, so a fractional
            // x such as "10.5" throws and takes the fallback below.
            string[] xywh = _params[3].Split(','); // button argument "x,y,w,h" (ActionDown "Juggler.AddWindow;x,y,w,h") //
            JugglerData.Template.current.AddWindow(int.Parse(xywh[0]), WidgetHelper.StringToInt(xywh[1]), WidgetHelper.StringToInt(xywh[2]), WidgetHelper.StringToInt(xywh[3]));            
        }
        catch
        {
            // A missing parameter or failed parse gives a 100x100 window at the canvas origin.
            JugglerData.Template.current.AddWindow(0, 0, 100, 100);
        }       

        return  true;
    }

    /// <summary>
    /// Deletes the primary selection from the current template outright, without sending it back to
    /// the ribbon.
    /// </summary>
    private bool RemoveWindow(List<string> _params = null)
    {
        if (selected[0] == null || JugglerData.Template.current == null)
        {
            return false;
        }

        JugglerData.Template.current.windows.Remove(selected[0]);
        selected[0].Destroy();
        // Setting the slot to null keeps the placeholder invariant: the selection is empty and
        // selected[0] is still readable.
        selected[0] = null;
        return true;
    }

    /// <summary>
    /// Enters handle resizing when any parameter is given, and records the pointer as the delta
    /// origin. With no parameters it returns false and the state does not change.
    /// </summary>
    private bool ResizeWindow(List<string> _params)
    {
        if (_params.Count > 0)
        {
            UpdateState(JugglerState.lsRESIZING_FROM_HANDLE);
            // The pointer's page position divided by the canvas scale. Example: (600, 300) at
            // scale 0.5 gives (1200, 600), so the delta is measured in canvas units.
            selectedPos = new Vector3(AlrotecUserInputReader.mousePosPage.x / canvas.boundObject.transform.localScale.x, AlrotecUserInputReader.mousePosPage.y / canvas.boundObject.transform.localScale.y, 0);
            return true;
        }

        return false;
    }

    private bool StopResizeWindow(List<string> _params)
    {
        // Returns to template editing; OnResizeFromHandle instead ends in jsMODIFY_PRESET when it
        // sees the mouse released.
        UpdateState(JugglerState.jsMODIFY_TEMPLATE);

        return true;
    }
    #endregion

    private bool PublishTemplate(List<string> _params)
    {
        return true;
    }
    #endregion

    #region construction
    /// <summary>
    /// Builds the plugin's composite widgets from a named group. "presets" and "templates" each
    /// become a list with add and remove buttons, "canvas" is bound, and "availablewindows" becomes
    /// a scrollable ribbon of placeholder slots. Returning true tells the caller the widget was
    /// handled.
    /// </summary>
    public override bool ConstructWidget(Widget _widget, string _name)
    {
        // The match ignores case, and the widget must be a group.
        if(_name.ToLower() == "presets" && _widget.nodeName == AlrotecXmlNode.groupNodeName)
        {
            _widget.UpdateAttrib(XmlAttrib.widthKey.key, "250");
            _widget.UpdateAttrib(XmlAttrib.heightKey.key, "350");
            
            _widget.UpdateAttrib(XmlAttrib.textKey.key, "Presets");
            _widget.UpdateAttrib(XmlAttrib.textSizeKey.key, "25");
            _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");

            // A 250x250 list under the 50-pixel title band, with a blue highlight.
            // JugglerCallBacks set to change-preset reacts to the list's selection.
            Widget presetList = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtLIST, null, _widget, "List View");
            presetList.UpdateAttrib(XmlAttrib.nameKey.key, "presetslist");
            presetList.UpdateAttrib(XmlAttrib.dropdownItemsKey.key, "");
            presetList.UpdateAttrib(XmlAttrib.widthKey.key, "250");
            presetList.UpdateAttrib(XmlAttrib.heightKey.key, "250");
            presetList.UpdateAttrib(XmlAttrib.yPosKey.key, "50");
            presetList.UpdateAttrib(XmlAttrib.highLightedColour.key, WidgetHelper.ColourToString(Color.blue));
            // The callback component is added to the list's bound object, then its type is set
            // through a second lookup.
            presetList.boundObject.AddComponent<JugglerCallBacks>();
            presetList.boundObject.GetComponent<JugglerCallBacks>().callBackType = JugglerCallBacks.CallBackType.cbtCHANGE_PRESET;
            presets = presetList;
           

            // A 50-pixel control row at y 300, below the list, with its shadow alpha set to 0.
            Widget listControls = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, _widget, "StandardGroup");
            listControls.UpdateAttrib(XmlAttrib.widthKey.key, "250");
            listControls.UpdateAttrib(XmlAttrib.heightKey.key, "50");
            listControls.UpdateAttrib(XmlAttrib.yPosKey.key, "300");            
            listControls.UpdateAttrib(XmlAttrib.textKey.key, "");
            // Keeps the group's own shadow colour and changes only its alpha.
            Color32 tempShadowColour = WidgetHelper.StringToColour(listControls.GetAttrib(XmlAttrib.shadowColourKey.key));
            tempShadowColour.a = 0;
            listControls.UpdateAttrib(XmlAttrib.shadowColourKey.key, WidgetHelper.ColourToString(tempShadowColour));
            listControls.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");

            // Three 25-pixel buttons at x 145, 180 and 215. The map button has no action; the plus
            // and trash buttons carry the create and remove preset actions.
            Widget rearrange = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtBUTTON, null, listControls, "Blue_Basic");
            rearrange.UpdateAttrib(XmlAttrib.widthKey.key, "25");
            rearrange.UpdateAttrib(XmlAttrib.heightKey.key, "25");
            rearrange.UpdateAttrib(XmlAttrib.xPosKey.key, "145");
            rearrange.UpdateAttrib(XmlAttrib.yPosKey.key, "12");
            rearrange.UpdateAttrib(XmlAttrib.onTextKey.key, "");
            rearrange.UpdateAttrib(XmlAttrib.offTextKey.key, "");
            rearrange.UpdateAttrib(XmlAttrib.upStateKey.key, "Map");
            rearrange.UpdateAttrib(XmlAttrib.downStateKey.key, "Map");


            Widget add = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtBUTTON, null, listControls, "Blue_Basic");
            add.UpdateAttrib(XmlAttrib.widthKey.key, "25");
            add.UpdateAttrib(XmlAttrib.heightKey.key, "25");
            add.UpdateAttrib(XmlAttrib.xPosKey.key, "180");
            add.UpdateAttrib(XmlAttrib.yPosKey.key, "12");
            add.UpdateAttrib(XmlAttrib.onTextKey.key, "");
            add.UpdateAttrib(XmlAttrib.offTextKey.key, "");
            add.UpdateAttrib(XmlAttrib.upStateKey.key, "Plus");
            add.UpdateAttrib(XmlAttrib.downStateKey.key, "Plus");
            // The action string must match a name registered in the constructor.
            add.UpdateAttrib(XmlAttrib.actionKey.key, "Juggler.CreatePreset");

            Widget remove = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtBUTTON, null, listControls, "Blue_Basic");
            remove.UpdateAttrib(XmlAttrib.widthKey.key, "25");
            remove.UpdateAttrib(XmlAttrib.heightKey.key, "25");
            remove.UpdateAttrib(XmlAttrib.xPosKey.key, "215");
            remove.UpdateAttrib(XmlAttrib.yPosKey.key, "12");
            remove.UpdateAttrib(XmlAttrib.onTextKey.key, "");
            remove.UpdateAttrib(XmlAttrib.offTextKey.key, "");
            remove.UpdateAttrib(XmlAttrib.upStateKey.key, "TrashCan_Simple_Icons_UI");
            remove.UpdateAttrib(XmlAttrib.downStateKey.key, "TrashCan_Simple_Icons_UI");
            remove.UpdateAttrib(XmlAttrib.actionKey.key, "Juggler.RemovePreset");

            return true;
        }

        // Mirror of the presets branch, wired to template change, CreateTemplate and
        // RemoveTemplate.
        if (_name.ToLower() == "templates" && _widget.nodeName == AlrotecXmlNode.groupNodeName)
        {
            _widget.UpdateAttrib(XmlAttrib.widthKey.key, "250");
            _widget.UpdateAttrib(XmlAttrib.heightKey.key, "350");

            _widget.UpdateAttrib(XmlAttrib.textKey.key, "Templates");
            _widget.UpdateAttrib(XmlAttrib.textSizeKey.key, "25");
            _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");

            Widget templateList = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtLIST, null, _widget, "List View");
            templateList.UpdateAttrib(XmlAttrib.nameKey.key, "templatelist");
            templateList.UpdateAttrib(XmlAttrib.dropdownItemsKey.key, "");
            templateList.UpdateAttrib(XmlAttrib.widthKey.key, "250");
            templateList.UpdateAttrib(XmlAttrib.heightKey.key, "250");
            templateList.UpdateAttrib(XmlAttrib.yPosKey.key, "50");
            templateList.UpdateAttrib(XmlAttrib.highLightedColour.key, WidgetHelper.ColourToString(Color.blue));
            // Change-template callback, so picking an item loads that template.
            templateList.boundObject.AddComponent<JugglerCallBacks>();
            templateList.boundObject.GetComponent<JugglerCallBacks>().callBackType = JugglerCallBacks.CallBackType.cbtCHANGE_TEMPLATE;
            templatesList = templateList;

            Widget listControls = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, _widget, "StandardGroup");
            listControls.UpdateAttrib(XmlAttrib.widthKey.key, "250");
            listControls.UpdateAttrib(XmlAttrib.heightKey.key, "50");
            listControls.UpdateAttrib(XmlAttrib.yPosKey.key, "300");            
            listControls.UpdateAttrib(XmlAttrib.textKey.key, "");
            Color32 tempShadowColour = WidgetHelper.StringToColour(listControls.GetAttrib(XmlAttrib.shadowColourKey.key));
            tempShadowColour.a = 0;
            listControls.UpdateAttrib(XmlAttrib.shadowColourKey.key, WidgetHelper.ColourToString(tempShadowColour));
            listControls.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");

            Widget rearrange = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtBUTTON, null, listControls, "Blue_Basic");
            rearrange.UpdateAttrib(XmlAttrib.widthKey.key, "25");
            rearrange.UpdateAttrib(XmlAttrib.heightKey.key, "25");
            rearrange.UpdateAttrib(XmlAttrib.xPosKey.key, "145");
            rearrange.UpdateAttrib(XmlAttrib.yPosKey.key, "12");
            rearrange.UpdateAttrib(XmlAttrib.onTextKey.key, "");
            rearrange.UpdateAttrib(XmlAttrib.offTextKey.key, "");
            rearrange.UpdateAttrib(XmlAttrib.upStateKey.key, "Map");
            rearrange.UpdateAttrib(XmlAttrib.downStateKey.key, "Map");


            Widget add = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtBUTTON, null, listControls, "Blue_Basic");
            add.UpdateAttrib(XmlAttrib.widthKey.key, "25");
            add.UpdateAttrib(XmlAttrib.heightKey.key, "25");
            add.UpdateAttrib(XmlAttrib.xPosKey.key, "180");
            add.UpdateAttrib(XmlAttrib.yPosKey.key, "12");
            add.UpdateAttrib(XmlAttrib.onTextKey.key, "");
            add.UpdateAttrib(XmlAttrib.offTextKey.key, "");
            add.UpdateAttrib(XmlAttrib.upStateKey.key, "Plus");
            add.UpdateAttrib(XmlAttrib.downStateKey.key, "Plus");
            add.UpdateAttrib(XmlAttrib.actionKey.key, "Juggler.CreateTemplate");

            Widget remove = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtBUTTON, null, listControls, "Blue_Basic");
            remove.UpdateAttrib(XmlAttrib.widthKey.key, "25");
            remove.UpdateAttrib(XmlAttrib.heightKey.key, "25");
            remove.UpdateAttrib(XmlAttrib.xPosKey.key, "215");
            remove.UpdateAttrib(XmlAttrib.yPosKey.key, "12");
            remove.UpdateAttrib(XmlAttrib.onTextKey.key, "");
            remove.UpdateAttrib(XmlAttrib.offTextKey.key, "");
            remove.UpdateAttrib(XmlAttrib.upStateKey.key, "TrashCan_Simple_Icons_UI");
            remove.UpdateAttrib(XmlAttrib.downStateKey.key, "TrashCan_Simple_Icons_UI");
            remove.UpdateAttrib(XmlAttrib.actionKey.key, "Juggler.RemoveTemplate");


            return true;
        }
        
        // The canvas branch only binds the field and clears its title and sprite; scaling and
        // shared variables are set up by the behaviour code.
        if(_name.ToLower() == "canvas" && _widget.nodeName == AlrotecXmlNode.groupNodeName)
        {
            canvas = _widget;

            _widget.UpdateAttrib(XmlAttrib.textKey.key, "");
            _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");
            return true;
        }

        // A scrollable 1200x200 viewport over 1600x200 content, filled with maxWindows placeholder
        // slots.
        if (_name.ToLower() == "availablewindows" && _widget.nodeName == AlrotecXmlNode.groupNodeName)
        {
            availableWindowMenu = _widget;

            // Scrolling is enabled before the content size is set.
            _widget.UpdateAttrib(XmlAttrib.scrollableKey.key, true.ToString());
            _widget.UpdateAttrib(XmlAttrib.widthKey.key, "1200");
            _widget.UpdateAttrib(XmlAttrib.heightKey.key, "200");
            _widget.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");

            // With the default 16 slots at 100 wide, the 1600-pixel content width fits every slot
            // side by side.
            _widget.UpdateAttrib(XmlAttrib.scrollableWidthKey.key, "1600");
            _widget.UpdateAttrib(XmlAttrib.scrollableHeightKey.key, "200");
                       
            // Each slot is a movable 100x75 group holding a locked panel of the same size.
            for (int i = 0; i < maxWindows; i++)
            {
                Widget ndiSelect = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, _widget, "StandardGroup");
                ndiSelect.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString());
                ndiSelect.UpdateAttrib(XmlAttrib.textKey.key, "");
                ndiSelect.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "1,1,1,255");
                ndiSelect.UpdateAttrib(XmlAttrib.shadowColourKey.key, "1,1,1,0");
                ndiSelect.UpdateAttrib(XmlAttrib.widthKey.key, "100");
                ndiSelect.UpdateAttrib(XmlAttrib.heightKey.key, "75");
                ndiSelect.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");

                Widget Window = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtWINDOW, null, ndiSelect, "Panel");
                Window.UpdateAttrib(XmlAttrib.widthKey.key, "100");
                Window.UpdateAttrib(XmlAttrib.heightKey.key, "75");
                Window.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
            }

            // Child cell size matches the slots; the 60-pixel top padding leaves room above the
            // row.
            _widget.UpdateAttrib(XmlAttrib.childSizeXKey.key, "100");
            _widget.UpdateAttrib(XmlAttrib.childSizeYKey.key, "75");
            _widget.UpdateAttrib(XmlAttrib.paddingLeftKey.key, "0");
            _widget.UpdateAttrib(XmlAttrib.paddingTopKey.key, "60");

            
        }
        

        return false;
    }
    #endregion

    #region undo
    /// <summary>
    /// Reverses the two plugin-specific stack items and passes any other item to the base. Undoing
    /// a removal puts the windows back in the current preset and shows their children. Undoing a
    /// drop hides every child except the NDI receiver.
    /// </summary>
    public override bool Undo(StackContainer.StackItem _stackItem)
    {
        switch (_stackItem.pluginStackType)
        {
            // affectedWidgets is the list the remove operation attached, and each window is added
            // back to the current preset's template.
            case PluginAPI.PluginStackTypes.JUGGLER_REMOVE_WINDOW_FROM_CANVAS:
                foreach (Widget w in _stackItem.affectedWidgets)
                {
                    JugglerData.Preset.current.template.windows.Add(w);

                    foreach (AlrotecXmlNode child in w.children)
                    {
                        child.boundObject.SetActive(true);
                    }
                }
                return true;

            // After an undone drop the NDI receiver stays visible and the other children are
            // hidden.
            case PluginAPI.PluginStackTypes.JUGGLER_DROP_WINDOW_ON_CANVAS:
                foreach (Widget w in _stackItem.affectedWidgets)
                {
                    foreach (AlrotecXmlNode child in w.children)
                    {
                        if (child.nodeName != AlrotecXmlNode.NDIRxNodeName)
                        {
                            child.boundObject.SetActive(false);
                        }
                    }
                }
                return true;
        }

        // Attribute and re-parent items are handled by the base.
        return base.Undo(_stackItem);
    }
    
    /// <summary>
    /// Mirror of Undo: redoing a removal takes the windows out of the current preset and hides
    /// every child but the NDI receiver. Redoing a drop shows all children.
    /// </summary>
    public override bool Redo(StackContainer.StackItem _stackItem)
    {
        switch (_stackItem.pluginStackType)
        {
            // The current preset must be set, because Remove is called on its template's windows.
            case PluginAPI.PluginStackTypes.JUGGLER_REMOVE_WINDOW_FROM_CANVAS:
                foreach (Widget w in _stackItem.affectedWidgets)
                {
                    JugglerData.Preset.current.template.windows.Remove(w);

                    foreach (AlrotecXmlNode child in w.children)
                    {
                        if (child.nodeName != AlrotecXmlNode.NDIRxNodeName)
                        {
                            child.boundObject.SetActive(false);
                        }
                    }
                }
                return true;

            // Redone drops show all of their children, matching what OnDropWindow showed.
            case PluginAPI.PluginStackTypes.JUGGLER_DROP_WINDOW_ON_CANVAS:
                foreach (Widget w in _stackItem.affectedWidgets)
                {
                    foreach (AlrotecXmlNode child in w.children)
                    {
                        child.boundObject.SetActive(true);
                    }
                }
                return true;
        }

        return base.Redo(_stackItem);
    }
    #endregion

    /// <summary>
    /// Runs each frame: dispatches to the handler for the current state, clears the ribbon click
    /// latch on release and mirrors the primary selection into the display fields. The base check
    /// runs last.
    /// </summary>
    public override void CheckUserInput()
    {
        switch (state)
        {
            // These three states share OnResize, which is empty, so nothing is handled per frame
            // in them.
            case JugglerState.jsDEFAULT:
            case JugglerState.jsCHANGE_TEMPLATE:
            case JugglerState.jsMODIFY_TEMPLATE:
                OnResize();
                break;

            case JugglerState.jsDROPPING_WINDOW_ON_CANVAS:
                OnDropWindow();
                break;

            // The resize handler gets the primary selection and returns at once if it is null.
            case JugglerState.lsRESIZING_FROM_HANDLE:
                OnResizeFromHandle(selected[0]);
                break;
           
            case JugglerState.jsMODIFY_PRESET:
            case JugglerState.jsCREATING_PRESET:
                OnDragWindow();
                break;

            case JugglerState.jsDROPPING_NDI_ON_CANVAS:
                OnDropWindow();
                break;

            // A press is handled once per hold: canSelect goes false in MultiSelectMode and back
            // to true on release.
            case JugglerState.jsSELECTING_MULTIPLE:
                if (Input.GetMouseButtonDown(0) && canSelect == true)
                {
                    MultiSelectMode();
                }

                if (Input.GetMouseButtonUp(0))
                {
                    canSelect = true;
                }
                break;

        }

        

        // Releases the latch UpdateSelected set, so the next ribbon click can recolour again.
        if (waitForUpClick == true && Input.GetMouseButtonUp(0))
        {
            waitForUpClick = false;
        }

        // monitor selected attributs //
        if (selected.Count > 0 && selected[0] != null)
        {

            // A focused field is skipped, so the value being typed is not overwritten.
            if (selectedXPosDisplay != null && selectedXPosDisplay.boundObject.GetComponent<TMP_InputField>().isFocused == false)
            {
                selectedXPosDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.xPosKey.key), true);
            }

            if (selectedYPosDisplay != null && selectedYPosDisplay.boundObject.GetComponent<TMP_InputField>().isFocused == false)
            {
                selectedYPosDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.yPosKey.key), true);
            }

            if (selectedWidthDisplay != null && selectedWidthDisplay.boundObject.GetComponent<TMP_InputField>().isFocused == false)
            {
                // Width and height are shown truncated to whole numbers. Example: "123.9" is shown
                // as 123.
                selectedWidthDisplay.UpdateAttrib(XmlAttrib.textKey.key, ((int)WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.widthKey.key))).ToString(), true);
            }

            if (selectedHeightDisplay != null && selectedHeightDisplay.boundObject.GetComponent<TMP_InputField>().isFocused == false)
            {
                selectedHeightDisplay.UpdateAttrib(XmlAttrib.textKey.key, ((int)WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.heightKey.key))).ToString(), true);
            }
        }

        // Base handling runs after the plugin's own input handling.
        base.CheckUserInput();
    }

    /// <summary>
    /// Toggles the clicked canvas window in or out of selected, with an opaque or transparent blue
    /// shadow. Only groups whose parent has the "juggler.canvas" behaviour count.
    /// </summary>
    private void MultiSelectMode()
    {
        // Picks the object under the primary button.
        GameObject clickedObject = AlrotecUserInputReader.WidgetClicked(0, false);
        Widget widgetClicked = null;

        if (clickedObject)
        {
            widgetClicked = Widget.GetWidget(clickedObject);
        }

        // The parent check excludes ribbon slots and the canvas itself; only windows placed on the
        // canvas can be toggled.
        if (widgetClicked != null && widgetClicked.nodeName == AlrotecXmlNode.groupNodeName && ((Widget)widgetClicked.parent).GetAttrib(XmlAttrib.behaviourKey.key) == "juggler.canvas")
        {
            // A second click deselects. If that empties the list, the placeholder comes back.
            if (selected.Contains(widgetClicked))
            {
                selected.Remove(widgetClicked);
                widgetClicked.UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,0", true);

                // keep the empty selection's placeholder //
                if (selected.Count == 0)
                {
                    selected.Add(null);
                }
            }
            else
            {
                // Drops the placeholder, if present, before the real window is added, so selected
                // holds only windows.
                selected.Remove(null);
                selected.Add(widgetClicked);
                widgetClicked.UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,255", true);
            }
        }

        

        // Set even when the click hit nothing valid, so a held button does nothing until release.
        canSelect = false;
    }


    /// <summary>
    /// Returns the canvas window whose name minus "Input_-_" equals _inputNumber, or null.
    /// </summary>
    private Widget GetWindow(string _inputNumber)
    {
        foreach (AlrotecXmlNode window in canvas.children)
        {
            // make sure to only focus on valid windows and not the first windows of the canvas //
            if (((Widget)window).GetAttrib(XmlAttrib.nameKey.key).Replace("Input_-_", "") == _inputNumber)
            {
                return window as Widget;
            }
        }

        return null;
    }

    // replaces all available windows with NDI page so that user can drag and drop //
    public void ChangeWindowToNDI()
    {
        // Rebuilds the ribbon as NDI inputs: one numbered slot per input up to maxInput. A slot
        // gets a ready-made window group unless that input is already in the current preset.
        if (availableWindowMenu == null || canvas == null)
        {
            Debug.LogWarning("JugglerPlugin::ChangeWindowToNDI() -> no avaiblewindow widget or no canvas widegt");
            return;
        }

        // The ribbon children are copied to a list first, so destroying them does not alter the
        // collection being enumerated.
        List<Widget> destroyWindows = new List<Widget>();
        // clear all windows available if possible //
        foreach (AlrotecXmlNode window in availableWindowMenu.children)
        {
            destroyWindows.Add(window as Widget);
        }

        while (destroyWindows.Count > 0)
        {
            destroyWindows[0].Destroy();
            destroyWindows.RemoveAt(0);
        }

        // Slot count comes from the maxInput attribute, default 16.
        int maxIn = WidgetHelper.StringToInt(GetAttrib(XmlAttrib.maxInputKey.key));

        // detect windows already on canvas //
        List<int> windowOntemplate = new List<int>();
        // Requires a current preset, since its template's windows are read without a null check.
        foreach (Widget w in JugglerData.Preset.current.template.windows)
        {
            string name = w.GetAttrib(XmlAttrib.nameKey.key).Replace("Input_-_", "");
            // Input numbers become zero-based indices to compare with the loop counter. Example:
            // "Input_-_3" gives 2.
            windowOntemplate.Add(WidgetHelper.StringToInt(name) - 1);
        }

        int ndiSource = 0;

        List<string> pedefinedND = new List<string>()
        {
            "NDI-HOST.example (KlakNDI - Alpha)",
            "NDI-HOST.example (KlakNDI - Color)",
            "NDI-HOST.example (KlakNDI - Quad View)",
            "NDI-HOST.example (KlakNDI - Shutter)"
        };

        // Slot i shows the one-based number i + 1, which GetWindowSpawner and DeleteSelectedWindow
        // compare with window names.
        for (int i = 0; i < maxIn; i++)
        {            
            Widget ndiSelect = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, availableWindowMenu, "StandardGroup");
            ndiSelect.UpdateAttrib(XmlAttrib.textKey.key, (i + 1).ToString());
            ndiSelect.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");
            ndiSelect.UpdateAttrib(XmlAttrib.widthKey.key, "100");
            ndiSelect.UpdateAttrib(XmlAttrib.heightKey.key, "75");
            ndiSelect.UpdateAttrib(XmlAttrib.shadowColourKey.key, "1,1,1,0");
            ndiSelect.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,255");
            
            // Inputs already on the canvas keep their existing window, so their slot stays empty.
            if (!windowOntemplate.Contains(i))
            {
                Widget child = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, ndiSelect, "StandardGroup");
                child.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString());
                child.UpdateAttrib(XmlAttrib.textKey.key, "");
                child.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,0");
                child.UpdateAttrib(XmlAttrib.shadowColourKey.key, "1,1,1,0");
                child.UpdateAttrib(XmlAttrib.widthKey.key, "100");
                child.UpdateAttrib(XmlAttrib.heightKey.key, "75");
                // Width, height and enabled are set to ignore their shared variables while the
                // window sits in the ribbon. OnDropWindow turns that off when it lands on the
                // canvas.
                child.UpdateIgnoreSharedVar(XmlAttrib.widthKey.key, true);
                child.UpdateIgnoreSharedVar(XmlAttrib.heightKey.key, true);
                child.UpdateIgnoreSharedVar(XmlAttrib.enabledToggleKey.key, true);
                child.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");
                child.boundObject.GetComponent<rtMovableGroup>().clampToParent = false;
                child.ForceNameChange("Input_-_" + (i + 1)); // each preset has input windows of its own, of the same names //
                // Attributes the plain group lacks: layer, owner and the added/removed flags, each
                // bound to a shared variable below.
                child.AddAttrib(XmlAttrib.eType.atString, XmlAttrib.layerKey, "0", true);
                child.AddAttrib(XmlAttrib.eType.atString, XmlAttrib.ownerKey, "", true);
                child.AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.addedWindowKey, "0", true);
                child.AddAttrib(XmlAttrib.eType.atBool, XmlAttrib.removedWindowKey, "0", true);


                // The number is zero-padded to two digits for the shared variable names. Example:
                // i = 0 gives "01" and i = 11 gives "12".
                string numForShare = (i + 1) < 10 ? "0" + (i + 1).ToString() : (i + 1).ToString();                
                // Each window attribute is bound to its own variable, such as window_01_x,
                // window_01_width or window_01_owner.
                child.UpdateAttribSharedVar(XmlAttrib.enabledToggleKey.key, "window_" + numForShare + "_enabled");
                child.UpdateAttribSharedVar(XmlAttrib.xPosKey.key, "window_" + numForShare + "_x");
                child.UpdateAttribSharedVar(XmlAttrib.yPosKey.key, "window_" + numForShare + "_y");
                child.UpdateAttribSharedVar(XmlAttrib.widthKey.key, "window_" + numForShare + "_width");
                child.UpdateAttribSharedVar(XmlAttrib.heightKey.key, "window_" + numForShare + "_height");
                child.UpdateAttribSharedVar(XmlAttrib.layerKey.key, "window_" + numForShare + "_layer");
                child.UpdateAttribSharedVar(XmlAttrib.ownerKey.key, "window_" + numForShare + "_owner");
                child.UpdateAttribSharedVar(XmlAttrib.addedWindowKey.key, "window_" + numForShare + "_added");
                child.UpdateAttribSharedVar(XmlAttrib.removedWindowKey.key, "window_" + numForShare + "_removed");
                // Applied once after binding, so the flags take their values immediately.
                child.ApplyAttrib(XmlAttrib.addedWindowKey.key);
                child.ApplyAttrib(XmlAttrib.removedWindowKey.key);

                // A locked panel the size of the group that follows its parent's size.
                Widget window = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtWINDOW, null, child, "Panel");
                window.UpdateAttrib(XmlAttrib.widthKey.key, "100");
                window.UpdateAttrib(XmlAttrib.heightKey.key, "75");
                window.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
                window.UpdateAttrib(XmlAttrib.keepParentSizeKey.key, true.ToString());

                // The NDI receiver's source is bound to window_NN_input and then given a default
                // source. It also keeps its parent's size.
                Widget ndi = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtNDIRx, null, child, "NDIRx");
                ndi.UpdateAttrib(XmlAttrib.widthKey.key, "100");
                ndi.UpdateAttrib(XmlAttrib.heightKey.key, "75");
                ndi.UpdateAttrib(XmlAttrib.xPosKey.key, "0");
                ndi.UpdateAttrib(XmlAttrib.yPosKey.key, "0");
                ndi.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
                ndi.UpdateAttribSharedVar(XmlAttrib.NDISourceKey.key, "window_" + numForShare + "_input");
                ndi.UpdateAttrib(XmlAttrib.NDISourceKey.key, "NDI-HOST.example (Test Pattern)", true);
                ndi.UpdateAttrib(XmlAttrib.keepParentSizeKey.key, true.ToString());

                if (ndiSource == pedefinedND.Count - 1)
                {
                    ndiSource = 0;
                }
                else
                {
                    ndiSource++;
                }

                Widget led = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtLED, null, child, "LEDOutlineSquareWhite");
                // Sized so it appears 30 pixels on screen whatever the zoom. Example: canvas scale
                // 0.5 gives 60.
                led.UpdateAttrib(XmlAttrib.widthKey.key, (30 / canvas.boundObject.transform.localScale.x).ToString(), true);
                led.UpdateAttrib(XmlAttrib.heightKey.key, (30 / canvas.boundObject.transform.localScale.y).ToString(), true);
                // Offset from the group's size: a 100x75 group gives (0, −25). The anchor
                // attribute set below is applied when the window is dropped or loaded.
                led.UpdateAttrib(XmlAttrib.xPosKey.key, (WidgetHelper.StringToFloat(child.GetAttrib(XmlAttrib.widthKey.key)) - 100).ToString(), true);
                led.UpdateAttrib(XmlAttrib.yPosKey.key, (WidgetHelper.StringToFloat(child.GetAttrib(XmlAttrib.heightKey.key)) - 100).ToString(), true);
                led.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Triangle-BR");
                led.UpdateAttrib(XmlAttrib.anchorKey.key, "3;none;top-left;top-right;bottom-right;bottom-left");
                led.UpdateAttrib(XmlAttrib.colour0Key.key, "158,170,190,255");
                // The LED and the label stay hidden while the window is in the ribbon; dropping or
                // loading shows them.
                led.boundObject.SetActive(false);

                // A small label holding the input number beside the window's left edge.
                Widget input = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtINPUT_FIELD, null, child, "Label_1");
                input.UpdateAttrib(XmlAttrib.textKey.key, (i + 1).ToString());
                input.UpdateAttrib(XmlAttrib.xPosKey.key, "-15");
                input.UpdateAttrib(XmlAttrib.yPosKey.key, "0");
                input.UpdateAttrib(XmlAttrib.widthKey.key, "20");
                input.UpdateAttrib(XmlAttrib.heightKey.key, "20");
                input.UpdateAttrib(XmlAttrib.textSizeKey.key, "15");
                input.boundObject.SetActive(false);
            }            
        }
    }

    // replaces NDI windows to available generic windows so that user can drag and drop NDI onto template //
    public void ChangeNDIToWindow()
    {
        // Rebuilds the ribbon with generic, translucent windows for building templates. One slot
        // is made for each input not already used on the canvas.
        if(availableWindowMenu == null)
        {
            return;
        }

        // Copied before destroying, as in ChangeWindowToNDI.
        List<Widget> destroyWindows = new List<Widget>();
        // clear all windows available if possible //
        foreach (AlrotecXmlNode window in availableWindowMenu.children)
        {
            destroyWindows.Add(window as Widget);
        }

        while (destroyWindows.Count > 0)
        {
            destroyWindows[0].Destroy();
            destroyWindows.RemoveAt(0);
        }


        int currNum = canvas.children.Count;

        // Free slots = maxInput − canvas children. Example: 16 inputs with 5 windows on the canvas
        // give 11 slots.
        int maxIn = WidgetHelper.StringToInt(GetAttrib(XmlAttrib.maxInputKey.key)) - currNum;

        for (int i = 0; i < maxIn; i++)
        {
            Widget ndiSelect = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, availableWindowMenu, "StandardGroup");
            // These slots are numbered from 0, not 1 as in ChangeWindowToNDI.
            ndiSelect.UpdateAttrib(XmlAttrib.textKey.key, i.ToString());
            ndiSelect.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");
            ndiSelect.UpdateAttrib(XmlAttrib.widthKey.key, "100");
            ndiSelect.UpdateAttrib(XmlAttrib.heightKey.key, "75");
            ndiSelect.UpdateAttrib(XmlAttrib.shadowColourKey.key, "1,1,1,0");

            Widget child = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtGROUP, null, ndiSelect, "StandardGroup");
            child.UpdateAttrib(XmlAttrib.moveableKey.key, true.ToString());
            child.UpdateAttrib(XmlAttrib.textKey.key, "");
            // A background alpha of 110 makes these windows translucent in the ribbon.
            child.UpdateAttrib(XmlAttrib.backgroundColourKey.key, "74,85,107,110");
            child.UpdateAttrib(XmlAttrib.shadowColourKey.key, "1,1,1,0");
            child.UpdateAttrib(XmlAttrib.widthKey.key, "100");
            child.UpdateAttrib(XmlAttrib.heightKey.key, "75");
            child.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Stop_Simple_Icons_UI");
            child.boundObject.GetComponent<rtMovableGroup>().clampToParent = false;            

            Widget window = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtWINDOW, null, child, "Panel");
            window.UpdateAttrib(XmlAttrib.widthKey.key, "100");
            window.UpdateAttrib(XmlAttrib.heightKey.key, "75");
            window.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString()); 

            Widget ndi = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtNDIRx, null, child, "NDIRx");
            ndi.UpdateAttrib(XmlAttrib.widthKey.key, "100");
            ndi.UpdateAttrib(XmlAttrib.heightKey.key, "75");
            ndi.UpdateAttrib(XmlAttrib.xPosKey.key, "0");
            ndi.UpdateAttrib(XmlAttrib.yPosKey.key, "0");
            ndi.UpdateAttrib(XmlAttrib.lockedKey.key, true.ToString());
            // The receiver exists but stays hidden; AddNDIOnToWindow shows it and sets its source.
            ndi.boundObject.SetActive(false);

            Widget led = WidgetHelper.CreateFromType(WidgetHelper.WidgetTypes.wtLED, null, child, "LEDOutlineSquareWhite");
            led.UpdateAttrib(XmlAttrib.widthKey.key, "30");
            led.UpdateAttrib(XmlAttrib.heightKey.key, "30");
            // The LED sits in the bottom-right corner at (70, 45) for a 100x75 window.
            led.UpdateAttrib(XmlAttrib.xPosKey.key, (WidgetHelper.StringToFloat(child.GetAttrib(XmlAttrib.widthKey.key)) - 30).ToString(), true);
            led.UpdateAttrib(XmlAttrib.yPosKey.key, (WidgetHelper.StringToFloat(child.GetAttrib(XmlAttrib.heightKey.key)) - 30).ToString(), true);
            led.UpdateAttrib(XmlAttrib.spriteImageKey.key, "Triangle-BR");
        }
    }

    // drag and drop NDI or Window from config onto the canvas //
    public void OnDragWindow()
    {
        // Runs each frame in the preset states. A press on a window in a ribbon slot starts a drag
        // to the canvas; a press on a canvas window selects it; a press on an LED starts resizing.
        // When a drag is released, the x/y undo pair is pushed.
        GameObject clickedObject = AlrotecUserInputReader.WidgetClicked(0, false);
        Widget widgetClicked = null;

        if (clickedObject)
        {
            widgetClicked = Widget.GetWidget(clickedObject);
        }

        // Clicking empty space or a widget with no bound object falls through to the release
        // handling below.
        if (widgetClicked != null && widgetClicked.boundObject != null)
        {
            // clone to compare parents when undoing //

            if (widgetClicked.nodeName == AlrotecXmlNode.groupNodeName && widgetClicked.parent.nodeName == AlrotecXmlNode.groupNodeName 
                    && widgetClicked.GetAttrib(XmlAttrib.behaviourKey.key) != "juggler.canvas")
            {
                // New before/after maps for this gesture; OnDropWindow or the release branch fills
                // the after side.
                isDragging = true;
                xBeforeValues = new Dictionary<Widget, string>();
                yBeforeValues = new Dictionary<Widget, string>();
                xAfterValues = new Dictionary<Widget, string>();
                yAfterValues = new Dictionary<Widget, string>();
                wBeforeValues = new Dictionary<Widget, string>();
                wAfterValues = new Dictionary<Widget, string>();
                hBeforeValues = new Dictionary<Widget, string>();
                hAfterValues = new Dictionary<Widget, string>();
                sBeforeValues = new Dictionary<Widget, string>();
                sAfterValues = new Dictionary<Widget, string>();

                // Geometry and scale are captured before anything moves.
                xBeforeValues.Add(widgetClicked, widgetClicked.GetAttrib(XmlAttrib.xPosKey.key));
                yBeforeValues.Add(widgetClicked, widgetClicked.GetAttrib(XmlAttrib.yPosKey.key));
                wBeforeValues.Add(widgetClicked, widgetClicked.GetAttrib(XmlAttrib.widthKey.key));
                hBeforeValues.Add(widgetClicked, widgetClicked.GetAttrib(XmlAttrib.heightKey.key));
                sBeforeValues.Add(widgetClicked, widgetClicked.boundObject.transform.localScale.x.ToString());

                // check if we drag from NDI //
                if (((Widget)widgetClicked.parent.parent).GetAttrib(XmlAttrib.behaviourKey.key) == "juggler.window-ribbon")
                {
                    // The direct assignment and UpdateState set the same value; the call also
                    // refreshes the state widget.
                    state = JugglerState.jsDROPPING_NDI_ON_CANVAS;
                    UpdateState(state);

                    // The clicked group's parent is the ribbon slot, and each of its children is
                    // shown.
                    foreach (AlrotecXmlNode child in widgetClicked.parent.children)
                    {
                        child.boundObject.SetActive(true);
                    }

                    // Snapshot taken while the window is still in its slot, for the re-parent undo
                    // item.
                    toDropCloned = widgetClicked.Clone() as Widget;

                    // drag and drop master //
                    widgetClicked.SetParent(PanelManager.pageManager.GetComponent<PageManager>().GetCurrentPage());
                    // Moving to the pointer at once keeps the window under the cursor, since it is
                    // now parented to the page.
                    widgetClicked.boundObject.transform.position = Input.mousePosition;

                    toDrop = widgetClicked;
                    toDrop.UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,255", true);
                }
                // we know that we clicked on a generic window, just set within template! //
                else if (widgetClicked.boundObject.GetComponent<rtMovableGroup>() && widgetClicked.GetAttrib(XmlAttrib.behaviourKey.key) != "juggler.canvas")
                {
                    // A canvas window is picked: only the selection changes, and its position is
                    // recorded on release.
                    UpdateSelected(widgetClicked);
                }              
            }
            else if (widgetClicked.nodeName == AlrotecXmlNode.ledNodeName)
            {
                // Clicking an LED selects its parent window and switches to handle resizing.
                UpdateSelected(widgetClicked.parent as Widget);
                UpdateState(JugglerState.lsRESIZING_FROM_HANDLE);

                // Delta origin in canvas units, as in ResizeWindow.
                selectedPos = new Vector3(AlrotecUserInputReader.mousePosPage.x / canvas.boundObject.transform.localScale.x, AlrotecUserInputReader.mousePosPage.y / canvas.boundObject.transform.localScale.y, 0);
            }
        }
        else if (Input.GetMouseButtonUp(0) && selected[0] != null && isDragging == true && xAfterValues.ContainsKey(selected[0]) == false)
        {
            // Runs once per drag: the ContainsKey test stops a second push when the release branch
            // runs again.
            xAfterValues.Add(selected[0], selected[0].GetAttrib(XmlAttrib.xPosKey.key));
            yAfterValues.Add(selected[0], selected[0].GetAttrib(XmlAttrib.yPosKey.key));

            List<StackContainer.StackItem> sis = new List<StackContainer.StackItem>();
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, xBeforeValues, xAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, yBeforeValues, yAfterValues));
            PanelManager.alrotecStack.AddMultipleItem(sis);

            // Cleared so later releases without a new press push nothing.
            isDragging = false;
        }
    }

    // drop NDI or Window back to canvas. This can be a window already on canvas, or a new window from template! //
    public void OnDropWindow()
    {
        // mouse button up only //
        if (Input.GetMouseButtonUp(0) && toDrop != null && toDrop.boundObject)
        {
            // On release, places toDrop. While a template is being edited it goes onto the canvas
            // if the pointer is over it, otherwise back to the ribbon. While a preset is being
            // edited it goes onto the canvas at the pointer. All geometry changes are then pushed
            // as one undo step, and the state ends as jsMODIFY_PRESET in both cases.
            List<Widget> affectedWidget = new List<Widget>();
            Dictionary<Widget, string> parentBefore = new Dictionary<Widget, string>();
            Dictionary<Widget, string> parentAfter = new Dictionary<Widget, string>();
            affectedWidget.Add(toDrop);
            // Keyed by a clone of the pre-drag snapshot; the value is the name of toDrop's parent
            // at the moment of release.
            parentBefore.Add(toDropCloned.Clone() as Widget, toDrop.parent.boundObject.name);

            // check if we're over a window in the runninng template //
            if (state == JugglerState.jsDROPPING_WINDOW_ON_CANVAS)
            {
                toDrop.UpdateAttrib(XmlAttrib.shadowColourKey.key, "0,0,255,0", true);
                // Unlike OnDragWindow's pick, this call passes true as the second argument.
                GameObject clicked = AlrotecUserInputReader.WidgetClicked(0, true);
                Widget clickedW = Widget.GetWidget(clicked);

                // if we didn't click on canvas, put window back on menu //
                if (clickedW == null || clickedW.GetAttrib(XmlAttrib.behaviourKey.key).ToLower() != "juggler.canvas")
                {
                    // Dropped outside the canvas: the window goes back to the ribbon widget
                    // itself.
                    toDrop.SetParent(availableWindowMenu);
                }
                // we did click on canvas, add window to template //
                else
                {
                    // Canvas position = local position − canvas position, with local y negated
                    // because y attributes grow downward. Example: local (300, −200) and canvas at
                    // (50, 40) give (250, 160).
                    float posX = toDrop.boundObject.transform.localPosition.x - WidgetHelper.StringToFloat(clickedW.GetAttrib(XmlAttrib.xPosKey.key));
                    float posY = (-toDrop.boundObject.transform.localPosition.y) - WidgetHelper.StringToFloat(clickedW.GetAttrib(XmlAttrib.yPosKey.key));


                    if (JugglerData.Template.current == null)
                    {
                        // With no template open, the create-template modal is opened and the
                        // window goes back to the ribbon. The method returns here, so no undo
                        // items are pushed and the state stays as it was.
                        CreateTemplate(null);
                        toDrop.SetParent(availableWindowMenu);
                        return;
                    }


                    // we put the window within the template package //
                    JugglerData.Template.current.windows.Add(toDrop);
                    // then parent to the canvas as we are just dropping windows on the canvas //
                    toDrop.SetParent(canvas);
                    // update position //
                    toDrop.UpdateAttrib(XmlAttrib.xPosKey.key, ((int)posX).ToString(), true);
                    toDrop.UpdateAttrib(XmlAttrib.yPosKey.key, ((int)posY).ToString(), true);
                    // The layer attribute matches the window's sibling index on the canvas.
                    toDrop.UpdateAttrib(XmlAttrib.layerKey.key, toDrop.boundObject.transform.GetSiblingIndex().ToString(), true);
                    // Marked as added and not removed; the flags are bound to shared variables for
                    // ribbon windows.
                    toDrop.UpdateAttrib(XmlAttrib.addedWindowKey.key, "1", true);
                    toDrop.UpdateAttrib(XmlAttrib.removedWindowKey.key, "0", true);

                    // The last entry is the window just added, so the dropped window becomes the
                    // primary selection.
                    UpdateSelected(JugglerData.Template.current.windows[JugglerData.Template.current.windows.Count - 1]);
                }

                UpdateState(JugglerState.jsMODIFY_TEMPLATE);
            }
            else
            {
                // Preset drop: the position is converted from page to canvas units by subtracting
                // the canvas parent's and the canvas's offsets, then dividing by the zoom.
                // Example: local x 700, parent x 100, canvas x 0 and scale 0.5 give 1200. This
                // branch lands on the canvas wherever the pointer is released.
                float posX = toDrop.boundObject.transform.localPosition.x - WidgetHelper.StringToFloat(((Widget)canvas.parent).GetAttrib(XmlAttrib.xPosKey.key)) - WidgetHelper.StringToFloat(canvas.GetAttrib(XmlAttrib.xPosKey.key));
                float posY = (-toDrop.boundObject.transform.localPosition.y) - WidgetHelper.StringToFloat(((Widget)canvas.parent).GetAttrib(XmlAttrib.yPosKey.key)) - WidgetHelper.StringToFloat(canvas.GetAttrib(XmlAttrib.yPosKey.key));

                // Division by the canvas scale turns screen distance into canvas units.
                posX /= canvas.boundObject.transform.localScale.x;
                posY /= canvas.boundObject.transform.localScale.y;


                // Requires a current preset; the window joins its template.
                JugglerData.Preset.current.template.windows.Add(toDrop);

                // then parent to the canvas as we are just dropping windows on the canvas //
                toDrop.SetParent(canvas);
                // update position //
                toDrop.UpdateAttrib(XmlAttrib.xPosKey.key, posX.ToString(), true);
                toDrop.UpdateAttrib(XmlAttrib.yPosKey.key, posY.ToString(), true);
                toDrop.UpdateAttrib(XmlAttrib.layerKey.key, toDrop.boundObject.transform.GetSiblingIndex().ToString(), true);

                // this needs to break ties with shared vars becuase each window is unique within presets //
                toDrop.UpdateIgnoreSharedVar(XmlAttrib.widthKey.key, false);
                toDrop.UpdateIgnoreSharedVar(XmlAttrib.heightKey.key, false);
                toDrop.UpdateIgnoreSharedVar(XmlAttrib.enabledToggleKey.key, false);

                // update from current shared var for local uni content to avoid flicker //
                toDrop.ApplySharedVar(XmlAttrib.widthKey.key);
                toDrop.ApplySharedVar(XmlAttrib.heightKey.key);

                // Enabled is set after the shared-variable link is restored, so the write reaches
                // window_NN_enabled.
                toDrop.UpdateAttrib(XmlAttrib.enabledToggleKey.key, true.ToString(), true);

                // Reset because the window was parented to the page while it was dragged.
                toDrop.boundObject.transform.localScale = new Vector3(1, 1, 1);
                toDrop.UpdateAttrib(XmlAttrib.addedWindowKey.key, "1", true);
                toDrop.UpdateAttrib(XmlAttrib.removedWindowKey.key, "0", true);


                // Claims and highlights the dropped window through the normal ownership check.
                UpdateSelected(toDrop);

                // show all VISUAL elements //
                foreach (AlrotecXmlNode child in toDrop.children)
                {
                    child.boundObject.SetActive(true);

                    if (child.nodeName == AlrotecXmlNode.ledNodeName)
                    {
                        ((Widget)child).ApplyAttrib(XmlAttrib.anchorKey.key);
                    }
                }
            }

            // After-snapshot keyed by a new clone, with the canvas as parent in both landing
            // cases.
            parentAfter.Add(toDrop.Clone() as Widget, toDrop.parent.boundObject.name);

            // These after maps were created by OnDragWindow; the x/y/width/height/scale
            // before-values were also taken there.
            xAfterValues.Add(toDrop, toDrop.GetAttrib(XmlAttrib.xPosKey.key));
            yAfterValues.Add(toDrop, toDrop.GetAttrib(XmlAttrib.yPosKey.key));
            wAfterValues.Add(toDrop, toDrop.GetAttrib(XmlAttrib.widthKey.key));
            hAfterValues.Add(toDrop, toDrop.GetAttrib(XmlAttrib.heightKey.key));
            sAfterValues.Add(toDrop, toDrop.boundObject.transform.localScale.x.ToString());

            List<StackContainer.StackItem> sis = new List<StackContainer.StackItem>();
            // Re-parent, x, y, width and height, then the plugin drop item for NDI drops, then
            // scale, pushed as one multi-item.
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itRE_PARENT, "", parentBefore, parentAfter));
            sis[0].affectedWidgets = affectedWidget;
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, xBeforeValues, xAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, yBeforeValues, yAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.widthKey.key, wBeforeValues, wAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.heightKey.key, hBeforeValues, hAfterValues));
            
            // Only NDI drops get the plugin item, whose undo hides the window's children other
            // than the receiver.
            if (state == JugglerState.jsDROPPING_NDI_ON_CANVAS)
            {
                sis.Add(new StackContainer.StackItem(PluginAPI.PluginStackTypes.JUGGLER_DROP_WINDOW_ON_CANVAS, affectedWidget));
            }

            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.scaleKey.key, sBeforeValues, sAfterValues));
            PanelManager.alrotecStack.AddMultipleItem(sis);

            // The state becomes jsMODIFY_PRESET on both branches, replacing the jsMODIFY_TEMPLATE
            // set in the template branch.
            UpdateState(JugglerState.jsMODIFY_PRESET);

        }
    }

    public void OnResize()
    {
    }

    public void OnResizeFromHandle(Widget _w)
    {
        // Resizes the primary selection from the pointer's movement each frame and pushes width,
        // height and LED position undo items on release. Needs a non-null selection with at least
        // three children.
        if (selected[0] == null)
        {
            return;
        }

        // Before-values are taken once per drag, on its first frame.
        if (firstWindowScale == true)
        {
            firstWindowScale = false;

            xBeforeValues = new Dictionary<Widget, string>();
            yBeforeValues = new Dictionary<Widget, string>();
            wBeforeValues = new Dictionary<Widget, string>();
            hBeforeValues = new Dictionary<Widget, string>();

            // The LED is child [2]; its position is saved because its anchor moves it as the
            // window grows.
            xBeforeValues.Add((Widget)selected[0].children[2], ((Widget)selected[0].children[2]).GetAttrib(XmlAttrib.xPosKey.key));
            yBeforeValues.Add((Widget)selected[0].children[2], ((Widget)selected[0].children[2]).GetAttrib(XmlAttrib.yPosKey.key));
            

            // The window's size is saved along with the sizes of its panel [0] and receiver [1].
            wBeforeValues.Add(selected[0], selected[0].GetAttrib(XmlAttrib.widthKey.key));
            hBeforeValues.Add(selected[0], selected[0].GetAttrib(XmlAttrib.heightKey.key));

            wBeforeValues.Add((Widget)selected[0].children[0], ((Widget)selected[0].children[0]).GetAttrib(XmlAttrib.widthKey.key));
            hBeforeValues.Add((Widget)selected[0].children[0], ((Widget)selected[0].children[0]).GetAttrib(XmlAttrib.heightKey.key));
            wBeforeValues.Add((Widget)selected[0].children[1], ((Widget)selected[0].children[1]).GetAttrib(XmlAttrib.widthKey.key));
            hBeforeValues.Add((Widget)selected[0].children[1], ((Widget)selected[0].children[1]).GetAttrib(XmlAttrib.heightKey.key));
        }

        UnityEngine.RectTransform rt = WidgetPagesRoot.pages.boundObject.GetComponent<UnityEngine.RectTransform>();

        // figure out where mouse is according to the canvas scale //
        Vector3 pos = new Vector3(AlrotecUserInputReader.mousePosPage.x / canvas.boundObject.transform.localScale.x, AlrotecUserInputReader.mousePosPage.y / canvas.boundObject.transform.localScale.y, 0);

        // Delta since the previous frame, in canvas units.
        Vector3 posDelta = pos - selectedPos;

        // The current size, truncated to whole numbers, is the base the delta is added to.
        int prevW = (int)WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.widthKey.key));
        int prevH = (int)WidgetHelper.StringToFloat(selected[0].GetAttrib(XmlAttrib.heightKey.key));
        // Movements under one canvas unit truncate to 0, so very slow drags do not resize.
        int deltaX = (int)posDelta.x;
        int deltaY = (int)posDelta.y;

        // not keeping aspect ratio, it should jump to any scale we drag within range //
        if (keepAspect == false)
        {
            // Free resize: width follows x. Height follows y with the sign flipped because page y
            // grows upward. Example: the pointer drops 10 units, deltaY is −10 and height grows by
            // 10.
            selected[0].UpdateAttrib(XmlAttrib.widthKey.key, (prevW + deltaX).ToString(), true);
            selected[0].UpdateAttrib(XmlAttrib.heightKey.key, (prevH - deltaY).ToString(), true);
        }
        else
        {
            // Aspect-locked resize is driven by x movement alone.
            selected[0].UpdateAttrib(XmlAttrib.widthKey.key, (prevW + deltaX).ToString(), true);
            

            // Captured on the first locked frame and reused until release, so rounding does not
            // drift the ratio.
            if(ratio == 0)
            {
                ratio = prevH / (float)prevW;
            }

            // Height grows by deltaX × ratio. Example: 400x300 with ratio 0.75 dragged right 20
            // units becomes 420x315.
            selected[0].UpdateAttrib(XmlAttrib.heightKey.key, ((int)(prevH + (deltaX * ratio))).ToString(), true);
        }

        // update led in template preset //
        if (selected[0].children.Count > 1 && selected[0].children.Count > 2)
        {
            ((Widget)selected[0].children[2]).ApplyAttrib(XmlAttrib.anchorKey.key);
        }

        // The untruncated position becomes the next frame's origin.
        selectedPos = pos;

        // On release the flags reset, the state returns to jsMODIFY_PRESET and the after-values
        // are recorded.
        if (Input.GetMouseButtonUp(0))
        {
            firstWindowScale = true;

            UpdateState(JugglerState.jsMODIFY_PRESET);

            xAfterValues = new Dictionary<Widget, string>();
            yAfterValues = new Dictionary<Widget, string>();
            wAfterValues = new Dictionary<Widget, string>();
            hAfterValues = new Dictionary<Widget, string>();

            // Recorded from the same children and keys as the before-values, so each item pairs up
            // on undo.
            xAfterValues.Add((Widget)selected[0].children[2], ((Widget)selected[0].children[2]).GetAttrib(XmlAttrib.xPosKey.key));
            yAfterValues.Add((Widget)selected[0].children[2], ((Widget)selected[0].children[2]).GetAttrib(XmlAttrib.yPosKey.key));


            wAfterValues.Add(selected[0], selected[0].GetAttrib(XmlAttrib.widthKey.key));
            hAfterValues.Add(selected[0], selected[0].GetAttrib(XmlAttrib.heightKey.key));

            wAfterValues.Add((Widget)selected[0].children[0], ((Widget)selected[0].children[0]).GetAttrib(XmlAttrib.widthKey.key));
            hAfterValues.Add((Widget)selected[0].children[0], ((Widget)selected[0].children[0]).GetAttrib(XmlAttrib.heightKey.key));
            wAfterValues.Add((Widget)selected[0].children[1], ((Widget)selected[0].children[1]).GetAttrib(XmlAttrib.widthKey.key));
            hAfterValues.Add((Widget)selected[0].children[1], ((Widget)selected[0].children[1]).GetAttrib(XmlAttrib.heightKey.key));

            // Width, height, then LED x and y, pushed as one multi-item.
            List<StackContainer.StackItem> sis = new List<StackContainer.StackItem>();
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.widthKey.key, wBeforeValues, wAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.heightKey.key, hBeforeValues, hAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.xPosKey.key, xBeforeValues, xAfterValues));
            sis.Add(new StackContainer.StackItem(StackContainer.ItemType.itATTRIB_UPDATED, XmlAttrib.yPosKey.key, yBeforeValues, yAfterValues));
            PanelManager.alrotecStack.AddMultipleItem(sis);


            // Cleared so the next locked resize captures a fresh ratio.
            ratio = 0;
        }
    }

    public void AddNDIOnToWindow(Widget _group, string _ndiSource)
    {
        // Shows _group's NDI receiver with the given source and hides its window panel; other
        // children are untouched.
        foreach (AlrotecXmlNode child in _group.children)
        {
            // turn on window drop group, NDIRx is preset at water mark //
            if (child.nodeName == AlrotecXmlNode.windowNodeName)
            {
                child.boundObject.SetActive(false);
            }
            else if (child.nodeName == AlrotecXmlNode.NDIRxNodeName)
            {
                child.boundObject.SetActive(true);
                ((WidgetNDIRx)child).UpdateAttrib(XmlAttrib.NDISourceKey.key, _ndiSource, true);
            }
        }
    }

    /* juggler behaviours */
    #region behaviours
    public void ApplyAllBehaviours()
    {
        // Widgets are processed in their order in allWidgets, and a later widget with the same
        // behaviour replaces the earlier binding.
        foreach(Widget w in Widget.allWidgets.ToArray()) // the ribbon's windows are destroyed on the way
        {
            string behaviour = w.GetAttrib(XmlAttrib.behaviourKey.key);

            if (behaviour == "")
            {
                continue;
            }

            // Takes the part after the first dot, so any prefix matches; a non-empty value without
            // a dot throws.
            behaviour = behaviour.Split('.')[1];

            if (behaviour.ToLower() == "canvas")
            {
                // Canvas setup: it is pinned and not movable, and its width and height come from
                // the canvas_width and canvas_height shared variables.
                canvas = w;

                // set the rect mask around the parent //
                canvas.boundObject.GetComponent<rtMovableGroup>().clampToParent = false;
                // The mover stays off until CanvasDragOn enables it.
                canvas.boundObject.GetComponent<rtMovableGroup>().enabled = false;
                canvas.UpdateAttrib(XmlAttrib.moveableKey.key, false.ToString(), true);

                // The canvas width and height follow the shared variables.
                canvas.UpdateAttribSharedVar(XmlAttrib.widthKey.key, "canvas_width");
                canvas.UpdateAttribSharedVar(XmlAttrib.heightKey.key, "canvas_height");

                // Marks width and height as plugin-managed; UpdateBehaviour checks this list's
                // count to choose its branch.
                canvas.pluginAssociated.Add(XmlAttrib.widthKey.key);
                canvas.pluginAssociated.Add(XmlAttrib.heightKey.key);


                if (canvas.parent != null)
                {
                    // A RectMask2D on the parent clips windows that extend past the canvas area.
                    canvas.parent.boundObject.AddComponent<UnityEngine.UI.RectMask2D>();
                }

            }
            else if (behaviour.ToLower() == "presets")
            {
                // The callback is attached only when the widget is a list node.
                presets = w;

                if (w.nodeName == AlrotecXmlNode.listNodeName)
                {
                    w.boundObject.AddComponent<JugglerCallBacks>();
                    w.boundObject.GetComponent<JugglerCallBacks>().callBackType = JugglerCallBacks.CallBackType.cbtCHANGE_PRESET;
                }
            }
            else if (behaviour.ToLower() == "templates")
            {
                templatesList = w;

                if (w.nodeName == AlrotecXmlNode.listNodeName)
                {
                    w.boundObject.AddComponent<JugglerCallBacks>();
                    w.boundObject.GetComponent<JugglerCallBacks>().callBackType = JugglerCallBacks.CallBackType.cbtCHANGE_TEMPLATE;
                }
            }
            else if (behaviour.ToLower() == "window-ribbon")
            {
                // Slots from an earlier layout are destroyed; ChangeWindowToNDI or
                // ChangeNDIToWindow fill the ribbon later.
                availableWindowMenu = w;

                // The loop ends only as each Destroy removes the node from children.
                while (availableWindowMenu.children.Count > 0)
                {
                    availableWindowMenu.children[0].Destroy();
                }
            }
            else if (behaviour.ToLower() == "state")
            {
                // Shows the current state as soon as the display is bound.
                stateWidget = w;
                stateWidget.UpdateAttrib(XmlAttrib.textKey.key, state.ToString(), true);
            }
            else if (behaviour.ToLower() == "selected-x-pos")
            {
                selectedXPosDisplay = w;
                // Each geometry display gets a DisplayCallBacks component; finishing an edit in
                // the field calls its matching change handler.
                DisplayCallBacks dCallBack = selectedXPosDisplay.boundObject.AddComponent<DisplayCallBacks>();
                // onEndEdit fires when editing ends, not on every keystroke.
                selectedXPosDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeX());
                if (selected[0] != null)
                {
                    selectedXPosDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.xPosKey.key), true);
                }
            }
            else if (behaviour.ToLower() == "selected-y-pos")
            {
                selectedYPosDisplay = w;
                DisplayCallBacks dCallBack = selectedYPosDisplay.boundObject.AddComponent<DisplayCallBacks>();
                selectedYPosDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeY());
                if (selected[0] != null)
                {
                    selectedYPosDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.yPosKey.key), true);
                }
            }
            else if (behaviour.ToLower() == "selected-width")
            {
                selectedWidthDisplay = w;
                DisplayCallBacks dCallBack = selectedWidthDisplay.boundObject.AddComponent<DisplayCallBacks>();
                selectedWidthDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeW());
                if (selected[0] != null)
                {
                    selectedWidthDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.widthKey.key), true);
                }
            }
            else if (behaviour.ToLower() == "selected-height")
            {
                selectedHeightDisplay = w;
                DisplayCallBacks dCallBack = selectedHeightDisplay.boundObject.AddComponent<DisplayCallBacks>();
                selectedHeightDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeH());
                if (selected[0] != null)
                {
                    selectedHeightDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.heightKey.key), true);
                }
            }
        }
    }

    /// <summary>
    /// Re-binds a single widget when its behaviour value changes; _value is the part after the dot.
    /// The canvas case fits the canvas to the shared canvas_width/canvas_height: its size follows
    /// the shared values and its scale fits the width into 1150 units. The other cases bind as in
    /// ApplyAllBehaviours.
    /// </summary>
    public override void UpdateBehaviour(Widget w, string _value)
    {
        // The match ignores case.
        if (_value.ToLower() == "canvas")
        {
            canvas = w;

            // The shared-size branches run only when both variables exist; otherwise the canvas
            // falls back to 1150x500.
            if (AlrotecUnity.allSharedVars.ContainsKey("canvas_width") && AlrotecUnity.allSharedVars.ContainsKey("canvas_height"))
            {
                // With both attributes marked, they are unmarked during the writes below and
                // marked again afterwards.
                if (w.pluginAssociated.Count == 2)
                {
                    w.pluginAssociated.Remove(XmlAttrib.widthKey.key);
                    w.pluginAssociated.Remove(XmlAttrib.heightKey.key);

                    int shareW = WidgetHelper.StringToInt(AlrotecUnity.allSharedVars["canvas_width"].GetValue());
                    // The scale fits the shared width into 1150 units. Example: 1920 gives about
                    // 0.599.
                    float attribScaleW = 1150 / (float)shareW;

                    canvas.UpdateAttrib(XmlAttrib.widthKey.key, shareW.ToString(), true);
                    canvas.UpdateAttrib(XmlAttrib.xScaleKey.key, attribScaleW.ToString(), true);

                    int shareH = WidgetHelper.StringToInt(AlrotecUnity.allSharedVars["canvas_height"].GetValue());
                    // The y scale reuses the x scale, so the canvas keeps its aspect ratio; a 1080
                    // height then shows as about 647.
                    float attribScaleH = attribScaleW;
                    canvas.UpdateAttrib(XmlAttrib.heightKey.key, shareH.ToString(), true);
                    canvas.UpdateAttrib(XmlAttrib.yScaleKey.key, attribScaleH.ToString(), true);

                    w.pluginAssociated.Add(XmlAttrib.widthKey.key);
                    w.pluginAssociated.Add(XmlAttrib.heightKey.key);
                }
                else if (w.pluginAssociated.Count > 0)
                {
                    // With exactly one attribute marked, only the width and x scale are updated.
                    int shareW = WidgetHelper.StringToInt(AlrotecUnity.allSharedVars["canvas_width"].GetValue());
                    float attribScaleW = 1150 / (float)shareW;

                    canvas.UpdateAttrib(XmlAttrib.widthKey.key, shareW.ToString(), true);
                    canvas.UpdateAttrib(XmlAttrib.xScaleKey.key, attribScaleW.ToString(), true);
                }
                else
                {
                    // With none marked, height and y scale are set, the canvas is centred
                    // vertically and both attributes are marked.
                    int shareW = WidgetHelper.StringToInt(AlrotecUnity.allSharedVars["canvas_width"].GetValue());
                    int shareH = WidgetHelper.StringToInt(AlrotecUnity.allSharedVars["canvas_height"].GetValue());

                    float attribScaleW = 1150 / (float)shareW;

                    canvas.UpdateAttrib(XmlAttrib.heightKey.key, shareH.ToString(), true);
                    canvas.UpdateAttrib(XmlAttrib.yScaleKey.key, attribScaleW.ToString(), true);

                    // position canvas correctly //
                    float posY = WidgetHelper.StringToFloat(((Widget)canvas.parent).GetAttrib(XmlAttrib.heightKey.key));
                    // posY = (parent height − scaled height) / 2, the same centring as
                    // SetViewFull.
                    float height = WidgetHelper.StringToFloat(canvas.GetAttrib(XmlAttrib.heightKey.key)) * canvas.boundObject.transform.localScale.y;
                    posY -= height;
                    posY /= 2;
                    canvas.UpdateAttrib(XmlAttrib.yPosKey.key, posY.ToString(), true);

                    w.pluginAssociated.Add(XmlAttrib.widthKey.key);
                    w.pluginAssociated.Add(XmlAttrib.heightKey.key);
                }
            }
            else
            {
                // Without shared variables the attributes are unmarked, set to 1150x500 and marked
                // again.
                w.pluginAssociated.Remove(XmlAttrib.widthKey.key);
                w.pluginAssociated.Remove(XmlAttrib.heightKey.key);

                // 1150 matches the width the shared-variable branches fit to.
                canvas.UpdateAttrib(XmlAttrib.widthKey.key, "1150", true);
                canvas.UpdateAttrib(XmlAttrib.heightKey.key, "500", true);

                w.pluginAssociated.Add(XmlAttrib.widthKey.key);
                w.pluginAssociated.Add(XmlAttrib.heightKey.key);
            }            
        }

        if (_value.ToLower() == "templates")
        {
            // Each list binding adds a new callback component, so a repeated call adds another
            // one.
            templatesList = w;

            if (w.nodeName == AlrotecXmlNode.listNodeName)
            {
                w.boundObject.AddComponent<JugglerCallBacks>();
                w.boundObject.GetComponent<JugglerCallBacks>().callBackType = JugglerCallBacks.CallBackType.cbtCHANGE_TEMPLATE;
            }
        }

        if (_value.ToLower() == "presets") 
        {
            presets = w;

            if (w.nodeName == AlrotecXmlNode.listNodeName)
            {
                w.boundObject.AddComponent<JugglerCallBacks>();
                w.boundObject.GetComponent<JugglerCallBacks>().callBackType = JugglerCallBacks.CallBackType.cbtCHANGE_PRESET;
            }
        }

        if (_value.ToLower() == "window-ribbon")
        {
            // Rebinding the ribbon destroys its existing slots, as ApplyAllBehaviours does.
            availableWindowMenu = w;

            while (availableWindowMenu.children.Count > 0)
            {
                availableWindowMenu.children[0].Destroy();
            }
        }

        if (_value.ToLower() == "state")
        {
            stateWidget = w;
            stateWidget.UpdateAttrib(XmlAttrib.textKey.key, state.ToString(), true);
        }

        if (_value.ToLower() == "selected-x-pos")
        {
            selectedXPosDisplay = w;
            // Each call adds a new callback component and end-edit listener to the display field.
            DisplayCallBacks dCallBack = selectedXPosDisplay.boundObject.AddComponent<DisplayCallBacks>();
            selectedXPosDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeX());
            if (selected[0] != null)
            {
                selectedXPosDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.xPosKey.key), true);
            }
        }

        if (_value.ToLower() == "selected-y-pos")
        {
            selectedYPosDisplay = w;
            DisplayCallBacks dCallBack = selectedYPosDisplay.boundObject.AddComponent<DisplayCallBacks>();
            selectedYPosDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeY());
            if (selected[0] != null)
            {
                selectedYPosDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.yPosKey.key), true);
            }
        }

        if (_value.ToLower() == "selected-width")
        {
            selectedWidthDisplay = w;
            DisplayCallBacks dCallBack = selectedWidthDisplay.boundObject.AddComponent<DisplayCallBacks>();
            selectedWidthDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeW());
            if (selected[0] != null)
            {
                selectedWidthDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.widthKey.key), true);
            }
        }

        if (_value.ToLower() == "selected-height")
        {
            selectedHeightDisplay = w;
            DisplayCallBacks dCallBack = selectedHeightDisplay.boundObject.AddComponent<DisplayCallBacks>();
            selectedHeightDisplay.boundObject.GetComponent<TMP_InputField>().onEndEdit.AddListener((string a) => dCallBack.OnChangeH());
            if (selected[0] != null)
            {
                selectedHeightDisplay.UpdateAttrib(XmlAttrib.textKey.key, selected[0].GetAttrib(XmlAttrib.heightKey.key), true);
            }
        }
    }

    #endregion

    #endregion
}
