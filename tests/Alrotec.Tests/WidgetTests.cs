/*
 * Checks, one widget type at a time, that each widget built the palette's way does its job in run
 * mode. Clicks, drags and typed text must send values to a stub Manager, and changes to Manager
 * variables must update the widget's look. The nested Manager starts the stub, points the
 * designer's port and shared group at it, and waits for the link. Add makes a widget on the
 * current page, by default in a fresh project. Bind ties an attribute to a variable the way the
 * inspector does, and Run switches to run mode around a test body and back again. Manager.Set
 * waits until the designer holds the new value, so checks made right after it see the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Klak.Ndi;
using MedialonManager;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Michsky.UI.ModernUIPack;
using Xunit;
using static WidgetHelper.WidgetTypes;

// Each widget does its own job in run mode (a user's input on its UI component, or a Manager variable that changes)
// with the attributes the inspector sets.
public class WidgetTests
{
    /// <summary>
    /// Color32 keeps comparisons to exact byte channels rather than floats.
    /// </summary>
    static readonly Color32 Red = new Color32(255, 0, 0, 255), Green = new Color32(0, 255, 0, 255), Blue = new Color32(0, 0, 255, 255);

    [Fact]
    public void ButtonClickRunsActionDownThenActionUpAndShowsItsImagesAndTexts()
    {
        // using disposes the stub at the end of the test, which stops it and undoes the preference
        // changes.
        using var manager = new Manager();
        var button = Add(wtBUTTON, "Blue_Basic");
        // Two-state: the first click runs Action and the second runs ActionTwo, swapping the on
        // and off images.
        button.UpdateAttrib(XmlAttrib.twoStateButtonKey.key, "True");
        button.UpdateAttrib(XmlAttrib.onTextKey.key, "Stop");
        button.UpdateAttrib(XmlAttrib.upStateKey.key, "Plus");
        button.UpdateAttrib(XmlAttrib.highlightImage.key, "Map");
        // Bind's fourth argument sets the attribute's value before the variable: here the command,
        // with Show1 as its variable.
        Bind(button, XmlAttrib.actionKey.key, "Show1", "Manager.StartTask");
        Bind(button, XmlAttrib.actionTwoKey.key, "Show1", "Manager.StopTask");
        Transform on = button.boundObject.transform.Find("OnImage"), off = button.boundObject.transform.Find("OffImage");
        // The images are checked in the editor, before Run.
        Assert.Equal(("Plus", "Map"), (off.GetComponent<Image>().sprite.name, button.boundObject.transform.Find("Highlighted/Background").GetComponent<Image>().sprite.name));
        Run(() =>
        {
            Click(button.boundObject);
            // The stub's task state shows that the click reached it.
            Assert.True(manager.WaitFor(() => manager.server.GetTaskState("Show1") == "running"));
            Assert.True(on.gameObject.activeSelf && !off.gameObject.activeSelf);
            Assert.Equal("Stop", on.Find("Text").GetComponent<TextMeshProUGUI>().text);
            Click(button.boundObject);
            Assert.True(manager.WaitFor(() => manager.server.GetTaskState("Show1") == "stopped"));
            Assert.True(off.gameObject.activeSelf);
        });
    }

    [Theory]
    [InlineData("Switch")]
    [InlineData("Toggle")]
    public void OnOffFlipSendsStateAndAVariableFlipsIt(string prefab)
    {
        using var manager = new Manager();
        // Starts from 0, so the flip to 1 is a real change.
        manager.Set("Volume", "0");
        GameObject o = Add(wtONOFF, prefab, (XmlAttrib.stateKey, "Volume")).boundObject;
        // The Toggle prefab is read through its Toggle component, the Switch prefab through its
        // SwitchManager.
        Func<bool> isOn = () => o.GetComponent<Toggle>() ? o.GetComponent<Toggle>().isOn : o.GetComponent<SwitchManager>().isOn;
        Run(() =>
        {
            // Setting isOn raises the Toggle's change event. The switch is clicked instead.
            if (o.GetComponent<Toggle>()) o.GetComponent<Toggle>().isOn = true; else Click(o);
            Assert.True(manager.WaitFor(() => manager.server.GetValue("Volume") == "1"));
            Assert.True(isOn());
            manager.Set("Volume", "0");
            // No wait is needed here, because Set already waits until the designer holds the new
            // value.
            Assert.False(isOn());
        });
    }

    [Theory]
    [InlineData("Slider")]
    [InlineData("RadialSlider")]
    public void SliderDragSendsCurrentValueAndFollowsTheVariable(string prefab)
    {
        using var manager = new Manager();
        var slider = Add(wtSLIDER, prefab, (XmlAttrib.currentValueKey, "Volume"));
        var radial = slider.boundObject.GetComponent<RadialSlider>();
        Run(() =>
        {
            // The radial slider is moved by angle and its change event is raised by hand. An angle
            // of 180 is expected to give the value 50.
            if (radial) { radial.SliderAngle = 180; radial.onValueChanged.Invoke(radial.currentValue); }
            else slider.boundObject.GetComponent<Slider>().value = 50;
            Assert.True(manager.WaitFor(() => manager.server.GetValue("Volume") == "50"));
            manager.Set("Volume", "25");
            // The variable drives the value back to 25 on either prefab.
            Assert.Equal(25, radial ? radial.currentValue : slider.boundObject.GetComponent<Slider>().value);
        });
    }

    [Fact]
    public void SliderShowsRealValuesWithTwoDecimalsAndTimeValuesInSeconds()
    {
        using var manager = new Manager();
        var level = Add(wtSLIDER, "Slider");
        // With a maximum of 1, Level's value shows as 0.50, with two decimals.
        level.UpdateAttrib(XmlAttrib.maxValueKey.key, "1");
        level.UpdateAttrib(XmlAttrib.textColourKey.key, "0,255,0,255");
        Bind(level, XmlAttrib.currentValueKey.key, "Level");
        // false keeps the first slider; Add with a new project would drop it.
        var time = Add(wtSLIDER, "Slider", false);
        // Time limits are written as hh:mm:ss/ms and the slider works in seconds, so 00:00:30/000
        // becomes 30 and 00:05:00/000 becomes 300.
        time.UpdateAttrib(XmlAttrib.minValueKey.key, "00:00:30/000");
        time.UpdateAttrib(XmlAttrib.maxValueKey.key, "00:05:00/000");
        Bind(time, XmlAttrib.currentValueKey.key, "Duration");
        Designer.Frames();
        var value = level.boundObject.transform.Find("Value").GetComponent<TextMeshProUGUI>();
        Assert.Equal(("0.50", Green), (value.text, (Color32)value.color));
        Slider seconds = time.boundObject.GetComponent<Slider>();
        // The 90 arrives through Bind from the stub's Duration value, read in seconds.
        Assert.Equal((30f, 300f, 90f), (seconds.minValue, seconds.maxValue, seconds.value));
    }

    [Theory]
    [InlineData("Slider", "Fill Area/Fill", "Background", "Handle Slide Area/Handle")]
    [InlineData("RadialSlider", "Content/Slider Image", "Content", "Content/Slider Image/Indicator Pivot/Icon")]
    public void SliderColoursFollowTheAttributesAndTheirVariables(string prefab, string on, string off, string handle)
    {
        using var manager = new Manager();
        // The on colour follows a string variable and the off colour follows a number variable.
        var slider = Add(wtSLIDER, prefab, (XmlAttrib.onColourKey, "Title"), (XmlAttrib.offColourKey, "Volume"));
        Func<string, Color32> colour = path => slider.boundObject.transform.Find(path).GetComponent<Image>().color;
        slider.UpdateAttrib(XmlAttrib.handleColourKey.key, "0,0,255,255");
        // Set without a binding, the handle colour applies at once in the editor.
        Assert.Equal(Blue, colour(handle));
        Bind(slider, XmlAttrib.handleColourKey.key, "Title");
        Run(() =>
        {
            manager.Set("Title", "255,0,0,255");
            manager.Set("Volume", "100");
            // A colour string sets the colour directly. The number 100 on the off colour gives a
            // grey with 100 in each of red, green and blue.
            Assert.Equal(new[] { Red, new Color32(100, 100, 100, 255), Red }, new[] { colour(on), colour(off), colour(handle) });
        });
    }

    [Fact]
    public void SliderSecondColoursFromAMarqueeCommandGoToTheSecondGradientKeysAndKeepTheValue()
    {
        using var manager = new Manager();
        var slider = Add(wtSLIDER, "GradientSlider");
        slider.UpdateAttrib(XmlAttrib.maxValueKey.key, "1");
        Bind(slider, XmlAttrib.currentValueKey.key, "Level");
        string name = slider.GetAttrib(XmlAttrib.nameKey.key);
        // Reads the colour keys of a child's gradient as Color32, in order.
        Func<string, Color32[]> keys = path => slider.boundObject.transform.Find(path).GetComponent<UIGradient>().EffectGradient.colorKeys.Select(k => (Color32)k.color).ToArray();
        Color32 white = Color.white;
        Run(() =>
        {
            // A MarqueeCommand value is written as widget name, dot, attribute, equals sign,
            // value.
            manager.Set("MarqueeCommand", name + ".OffColour2=255,0,0,255");
            manager.Set("MarqueeCommand", name + ".OnColour2=0,0,255,255");
            // Each gradient's first key stays white. OffColour2 sets the second key of Background,
            // and OnColour2 the second key of Fill.
            Assert.Equal(new[] { white, Red, white, Blue }, keys("Background").Concat(keys("Fill Area/Fill")));
            // The value 0.5 from Level is kept through the colour changes.
            Assert.Equal(0.5f, slider.boundObject.GetComponent<Slider>().value);
        });
    }

    [Theory]
    [InlineData("Slider", "Value")]
    [InlineData("RadialSlider", "Content/Slider Image/Text")]
    public void SliderTextSizeFollowsTheAttributeAndItsVariable(string prefab, string text)
    {
        using var manager = new Manager();
        var slider = Add(wtSLIDER, prefab);
        var label = slider.boundObject.transform.Find(text).GetComponent<TextMeshProUGUI>();
        // Text size accepts decimals.
        slider.UpdateAttrib(XmlAttrib.textSizeKey.key, "12.5");
        Assert.Equal(12.5f, label.fontSize);
        Bind(slider, XmlAttrib.textSizeKey.key, "Volume");
        Run(() =>
        {
            manager.Set("Volume", "40");
            Assert.Equal(40f, label.fontSize);
        });
    }

    [Fact]
    public void HorizontalSelectorTakesItsItemsFromAnEnumAndSendsTheChosenOne()
    {
        using var manager = new Manager();
        var selector = Add(wtHORIZONTALSELECTOR, "HorizontalSelector", (XmlAttrib.currentSelectionKey, "Mode"));
        // The item list is filled from the enum variable Mode as soon as it is bound, before run
        // mode starts.
        Assert.Equal(new[] { "Off", "On", "Auto" }, selector.boundObject.GetComponent<HorizontalSelector>().itemList.Select(i => i.itemTitle));
        Run(() =>
        {
            Click(selector.boundObject.transform.Find("Next").gameObject);
            // Next from Off picks On, at index 1, and that index is what gets sent.
            Assert.True(manager.WaitFor(() => manager.server.GetValue("Mode") == "1"));
            Assert.Equal("On", selector.boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);
        });
    }

    [Fact]
    public void LedFlashesThroughItsSequenceFadesAndShowsTheStateOfAVariable()
    {
        using var manager = new Manager();
        var led = Add(wtLED, "LEDOutlineSquareWhite");
        // Colour 0 is red, 1 is blue and 4 is green. The sequence alternates 0 and 1 with a flash
        // time of 0.5 and no fading.
        foreach (var (key, value) in new[] { (XmlAttrib.colour0Key, "255,0,0,255"), (XmlAttrib.colour1Key, "0,0,255,255"),
            (XmlAttrib.colour4Key, "0,255,0,255"), (XmlAttrib.flashSequenceKey, "0;1"), (XmlAttrib.flashTimeKey, "0.5"), (XmlAttrib.flashAnimateKey, "False") })
            led.UpdateAttrib(key.key, value);
        Image image = led.boundObject.GetComponent<Image>();
        // Runs 60 frames and collects each distinct colour the image showed.
        Func<Color32[]> seen = () => Enumerable.Range(0, 60).Select(_ => { Designer.Frames(); return (Color32)image.color; }).Distinct().ToArray();
        // Without animation only the two sequence colours appear. Ordering by red puts blue first.
        Assert.Equal(new[] { Blue, Red }, seen().OrderBy(c => c.r));
        led.UpdateAttrib(XmlAttrib.flashAnimateKey.key, "True");
        // With animation the image passes through blended colours, more than ten distinct ones in
        // 60 frames.
        Assert.True(seen().Length > 10);
        // The flash time is set to 0 before the state binding, and the check then expects colour 4
        // exactly.
        led.UpdateAttrib(XmlAttrib.flashTimeKey.key, "0");
        Bind(led, XmlAttrib.stateKey.key, "Volume");
        Run(() =>
        {
            manager.Set("Volume", "4");
            Assert.Equal(Green, (Color32)image.color);
            // Showing colour 4 leaves the attribute itself as it was set.
            Assert.Equal("0,255,0,255", led.GetAttrib(XmlAttrib.colour4Key.key));
        });
    }

    [Fact]
    public void KeypadPinSetsTheUserLevelThatShowsAndHidesWidgets()
    {
        var keypad = Add(wtKEYPAD, "Keypad");
        // PINs for the levels in list order: 1 is level 0 (All), 22 is level 1 and 333 is level 2.
        keypad.UpdateAttrib(XmlAttrib.password1Key.key, "1;22;333");
        var levels = PanelManager.menu.mwPreferences.l_userLevelNames;
        // Operator and Admin join the fixed All row, at indexes 1 and 2.
        var items = new[] { "Operator", "Admin" }.Select(name => AddListItem(levels, name)).ToArray();
        var adminOnly = Add(wtLED, "LEDOutlineSquareWhite", false);
        adminOnly.UpdateAttrib(XmlAttrib.visibleKey.key, "Admin");
        // Presses each digit's button under Buttons, then OK.
        Action<string> enter = pin => { foreach (string key in pin.Select(c => c.ToString()).Append("OK")) Click(keypad.boundObject.transform.Find("Buttons/" + key).gameObject); };
        try
        {
            Run(() =>
            {
                Assert.False(adminOnly.boundObject.activeSelf);
                // 4 matches no PIN.
                enter("4");
                Assert.Equal("INCORRECT", keypad.boundObject.transform.Find("Panel-Pwd/Text").GetComponent<TextMeshProUGUI>().text);
                enter("333");
                // 333 is the third PIN, which gives level 2, Admin.
                Assert.Equal(2, PanelManager.userLevel);
                Assert.True(adminOnly.boundObject.activeSelf);
                // 1 drops back to level 0, which hides the Admin-only LED again.
                enter("1");
                Assert.False(adminOnly.boundObject.activeSelf);
            });
        }
        finally
        {
            // Removes the added levels and resets the user level, so later tests see the default
            // list.
            foreach (var item in items) RemoveListItem(levels, item);
            PanelManager.userLevel = 0;
        }
    }

    [Fact]
    public void ImageShowsTheProjectImageOrThePlaceholderAndGoesFullscreenAndBack()
    {
        Designer.NewProject();
        // TempDir gives <temp>/wjobs-<guid>/Show. Project images are kept in its Images folder.
        string dir = TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "Images"));
        byte[] png = File.ReadAllBytes(Path.Combine(Application.dataPath, "Resources/ExternalResources/Images/failedImage.png"));
        // Byte 19 is the low byte of the big-endian width field that follows the PNG signature and
        // the IHDR header.
        png[19] = 64; // the header's width: a 64 px wide picture
        File.WriteAllBytes(Path.Combine(dir, "Images", "stage.png"), png);
        // Takes the open project's details from dir, so the image file names below are looked up
        // there.
        PanelManager.alrotecMemory.ExtractProjectDetails(dir);
        try
        {
            var image = Add(wtIMAGE, "stage.png", false);
            Assert.Equal(64, image.boundObject.GetComponent<Image>().sprite.texture.width);
            // A file that does not exist shows the failedImage placeholder.
            Assert.Equal("failedImage", Add(wtIMAGE, "none.png", false).boundObject.GetComponent<Image>().sprite.texture.name);
            image.UpdateAttrib(XmlAttrib.xPosKey.key, "100");
            image.UpdateAttrib(XmlAttrib.fullscreenKey.key, "True");
            RectTransform rect = image.boundObject.GetComponent<RectTransform>();
            // Fullscreen moves the image to x 0 and stretches it to its parent's width.
            Assert.Equal((0f, image.parent.boundObject.GetComponent<RectTransform>().rect.width), (rect.localPosition.x, rect.rect.width));
            image.UpdateAttrib(XmlAttrib.fullscreenKey.key, "False");
            // Turning fullscreen off brings back x 100 and the picture's own 64 px width.
            Assert.Equal((100f, 64f), (rect.localPosition.x, rect.rect.width));
        }
        finally { Designer.NewProject(); Directory.Delete(Path.GetDirectoryName(dir), true); }
    }

    [Fact]
    public void InputFieldSendsTypedTextAndAppliesItsColours()
    {
        using var manager = new Manager();
        var field = Add(wtINPUT_FIELD, "InputField", (XmlAttrib.textKey, "Title"));
        field.UpdateAttrib(XmlAttrib.textColourKey.key, "0,255,0,255");
        var input = field.boundObject.GetComponent<TMP_InputField>();
        // The field shows Title's current text from the stub as soon as it is bound.
        Assert.Equal("Hello & welcome", input.text);
        Assert.Equal(Green, (Color32)field.boundObject.transform.Find("Text Area/Text").GetComponent<TextMeshProUGUI>().color);
        Run(() =>
        {
            input.text = "Doors open";
            // onEndEdit is what sends the text; setting text alone does not raise it.
            input.onEndEdit.Invoke(input.text);
            Assert.True(manager.WaitFor(() => manager.server.GetValue("Title") == "Doors open"));
        });
    }

    /// <summary>
    /// One case per kind of variable: string, integer, real, time and date. Each value must be
    /// shown exactly as written.
    /// </summary>
    [Theory]
    [InlineData("Title", "Show time")]
    [InlineData("Volume", "42")]
    [InlineData("Level", "0.75")]
    [InlineData("Duration", "00:02:00/000")]
    [InlineData("ShowDate", "20/02/2024")]
    public void InputFieldShowsAVariableOfEachType(string variable, string value)
    {
        using var manager = new Manager();
        var field = Add(wtINPUT_FIELD, "InputField", (XmlAttrib.textKey, variable));
        Run(() =>
        {
            manager.Set(variable, value);
            Assert.Equal(value, field.boundObject.GetComponent<TMP_InputField>().text);
        });
    }

    [Fact]
    public void ListTakesItsItemsFromAnEnumAndAPickedRowIsHighlightedAndSent()
    {
        using var manager = new Manager();
        var list = Add(wtLIST, "List View", (XmlAttrib.currentSelectionKey, "Mode"));
        // Rows returns only the children named Item, which are the list's entries.
        Assert.Equal(new[] { "Off", "On", "Auto" }, Rows(list).Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
        Run(() =>
        {
            // The third row sends index 2.
            Click(Rows(list)[2].gameObject);
            Assert.True(manager.WaitFor(() => manager.server.GetValue("Mode") == "2"));
            Color32 highlight = list.boundObject.GetComponent<ListCallBack>().highlightedColour;
            // Only the picked row is drawn in the highlight colour.
            Assert.Equal(new[] { false, false, true }, Rows(list).Select(r => highlight.Equals((Color32)r.GetComponent<Image>().color)));
        });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ListTakesItsItemsFromTheInspectorOrAStringVariableAndSendsThePickedIndex(bool fromVariable)
    {
        using var manager = new Manager();
        manager.Set("Volume", "0");
        var list = Add(wtLIST, "List View", (XmlAttrib.currentSelectionKey, "Volume"));
        // The items come either from a semicolon list in the inspector or from the Title variable
        // holding the same list.
        if (fromVariable) Bind(list, XmlAttrib.dropdownItemsKey.key, "Title"); else list.UpdateAttrib(XmlAttrib.dropdownItemsKey.key, "Red;Green;Blue");
        Run(() =>
        {
            if (fromVariable) manager.Set("Title", "Red;Green;Blue");
            Assert.Equal(new[] { "Red", "Green", "Blue" }, Rows(list).Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
            Click(Rows(list)[2].gameObject);
            Assert.True(manager.WaitFor(() => manager.server.GetValue("Volume") == "2"));
        });
    }

    [Fact]
    public void MenuOptionsOpenTheirSubOptionsAndRunTheirAction()
    {
        string dir = TempDir();
        // A project with a menu on Page_1: the Pages option holds the sub-option Next, which runs
        // Marquee.NextPage.
        File.WriteAllText(Path.Combine(dir, "Show.mrq"), "<Marquee><AllPages Name='AllPages'><Page Name='Page_1'><Menu Name='Menu_1' PrefabName='Menu'>" +
            "<MenuOption Name='Pages'><MenuOption Name='Next' Action='Marquee.NextPage' /></MenuOption></Menu></Page><Page Name='Page_2' /><Page Name='Page_3' /></AllPages></Marquee>"); // Next runs once: Page_2, not Page_3
        Designer.NewProject();
        try
        {
            PanelManager.alrotecMemory.LoadFromFile(Path.Combine(dir, "Show.mrq"));
            Designer.Frames(2);
            // Finds an option by its label text among all menu options.
            Func<string, GameObject> option = name => WidgetMenu.allOptions.First(o => o.boundObject.transform.Find("Text").GetComponent<Text>().text == name).boundObject;
            GameObject pages = option("Pages"), next = option("Next");
            WidgetMenu.allMenus[0].UpdateAttrib(XmlAttrib.backgroundColourKey.key, "0,0,255,255");
            // The menu's background sets the options' normal colour. The highlighted colour is
            // checked separately.
            Assert.Equal((Blue, new Color32(120, 150, 170, 125)), ((Color32)pages.GetComponent<Button>().colors.normalColor, (Color32)pages.GetComponent<Button>().colors.highlightedColor));
            Run(() =>
            {
                // A sub-option stays hidden until its parent is clicked, and a second click hides
                // it again.
                Assert.False(next.activeSelf);
                Click(pages);
                Assert.True(next.activeSelf);
                Click(next);
                Assert.Equal("Page_2", PanelManager.pageManager.GetCurrentPage().GetAttrib(XmlAttrib.nameKey.key));
                Click(pages);
                Assert.False(next.activeSelf);
            });
        }
        finally { Designer.NewProject(); Directory.Delete(Path.GetDirectoryName(dir), true); }
    }

    [Fact]
    public void NotificationPopsUpWithTheVariablesTextInItsDirection()
    {
        using var manager = new Manager();
        var note = Add(wtNOTIFICATION, "Notification", (XmlAttrib.textKey, "Title"));
        note.UpdateAttrib(XmlAttrib.titleKey.key, "Front of house");
        note.UpdateAttrib(XmlAttrib.directionKey.key, "1;left;right");
        var popup = note.boundObject.GetComponent<NotificationManager>();
        // Closed first, so the variable change is what opens it.
        popup.CloseNotification();
        Run(() =>
        {
            manager.Set("Title", "Show starts");
            Assert.True(popup.isOn);
            Assert.Equal(("Front of house", "Show starts"), (popup.titleObj.text, popup.descriptionObj.text));
            Assert.Equal(-1, note.boundObject.transform.localScale.x);
        });
    }

    [Fact]
    public void ProgressBarAndGaugeShowTheVariableBetweenMinAndMax()
    {
        using var manager = new Manager();
        var bar = Add(wtPROGRESS_BAR, "ProgressBar", (XmlAttrib.currentValueKey, "Volume"));
        bar.UpdateAttrib(XmlAttrib.maxValueKey.key, "50");
        var gauge = Add(wtPROGRESS_BAR, "Speedometer", false);
        Assert.Equal("100", gauge.GetAttrib(XmlAttrib.maxValueKey.key)); // the other bar's limit is its own
        gauge.UpdateAttrib(XmlAttrib.maxValueKey.key, "200");
        Bind(gauge, XmlAttrib.currentValueKey.key, "Volume");
        Run(() =>
        {
            manager.Set("Volume", "50");
            Assert.Equal("50%", bar.boundObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);
            Assert.InRange(gauge.boundObject.transform.Find("Content/Needle").localEulerAngles.z, 149, 151); // a quarter of the dial
            // The gauge's last text shows its maximum.
            Assert.Equal("200", gauge.boundObject.GetComponentsInChildren<TextMeshProUGUI>().Last().text);
            // Binding the maximum to Level replaces 200 with Level's value, 400.
            Bind(gauge, XmlAttrib.maxValueKey.key, "Level");
            manager.Set("Level", "400");
            Assert.InRange(gauge.boundObject.transform.Find("Content/Needle").localEulerAngles.z, 179, 181); // an eighth
            Assert.Equal("400", gauge.boundObject.GetComponentsInChildren<TextMeshProUGUI>().Last().text);
        });
    }

    [Fact]
    public void NdiReceiverPicksItsSourceByIndexOrName()
    {
        using var manager = new Manager();
        // SourceNames is a shared static list, so it is cleared in finally.
        NdiManager.SourceNames.AddRange(new[] { "CAM A", "CAM B" });
        try
        {
            var rx = Add(wtNDIRx, "NDIRx", (XmlAttrib.NDISourceKey, "Volume"));
            var receiver = rx.boundObject.GetComponent<NdiReceiver>();
            Run(() =>
            {
                // A number picks the source by index, so 1 gives CAM B. A string picks the source
                // by name.
                manager.Set("Volume", "1");
                Assert.Equal("CAM B", receiver.sourceName);
                Bind(rx, XmlAttrib.NDISourceKey.key, "Title");
                manager.Set("Title", "CAM A");
                Assert.Equal("CAM A", receiver.sourceName);
            });
        }
        finally { NdiManager.SourceNames.Clear(); }
    }

    [Fact]
    public void GroupShowsItsLookScrollsLaysOutAGridAndMoves()
    {
        var group = Add(wtGROUP, "StandardGroup");
        foreach (var (key, value) in new[] { (XmlAttrib.textKey, "Lights"), (XmlAttrib.backgroundColourKey, "0,0,255,255"),
            (XmlAttrib.shadowColourKey, "255,0,0,255"), (XmlAttrib.scrollableKey, "True"), (XmlAttrib.scrollableHeightKey, "600"), (XmlAttrib.moveableKey, "True"),
            (XmlAttrib.arrowWidthKey, "30"), (XmlAttrib.arrowHeightKey, "60") })
            group.UpdateAttrib(key.key, value);
        Transform g = group.boundObject.transform;
        Assert.Equal("Lights", g.Find("Text").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(new[] { Blue, Red }, new[] { "Background", "Shadow" }.Select(c => (Color32)g.Find(c).GetComponent<Image>().color));
        Assert.True(g.Find("Arrows").gameObject.activeSelf);
        // The scrollable height sets the height of the contents.
        Assert.Equal(600, g.Find("Mask/Contents").GetComponent<RectTransform>().rect.height);
        Assert.Equal(new Vector2(30, 60), g.Find("Arrows/Left").GetComponent<RectTransform>().rect.size);

        // false keeps the first group on the page.
        var grid = Add(wtGROUP, "GridGroup", false);
        foreach (var (key, value) in new[] { (XmlAttrib.xPosKey, "600"), (XmlAttrib.widgetSpacingXKey, "5"), (XmlAttrib.paddingLeftKey, "7"), (XmlAttrib.childSizeXKey, "60"),
            (XmlAttrib.scrollableKey, "True"), (XmlAttrib.heightKey, "400") })
            grid.UpdateAttrib(key.key, value);
        var layout = grid.boundObject.transform.Find("Mask/Contents").GetComponent<GridLayoutGroup>();
        // Spacing, padding and cell width reach the grid layout; the padding is read as an int.
        Assert.Equal((5f, 7, 60f), (layout.spacing.x, layout.padding.left, layout.cellSize.x));
        // Height on a scrollable grid group sets the height of its mask.
        Assert.Equal(400, grid.boundObject.transform.Find("Mask").GetComponent<RectTransform>().rect.height);

        Run(() =>
        {
            // Presses 10 px right and below the group's position, then moves 50 right and 20 down
            // before releasing.
            Vector3 at = g.GetComponent<RectTransform>().position;
            Input.mousePosition = at + new Vector3(10, -10, 0);
            Input.SetMouseButton(0, true);
            Designer.Frames();
            Input.mousePosition = at + new Vector3(60, -30, 0);
            Designer.Frames();
            Input.SetMouseButton(0, false);
            Designer.Frames();
            // The expected 50 and 20 for a move of 50 right and 20 down show that YPosition counts
            // downwards.
            Assert.Equal(("50", "20"), (group.GetAttrib(XmlAttrib.xPosKey.key), group.GetAttrib(XmlAttrib.yPosKey.key)));
        });
    }

    [Fact]
    public void WindowHoldsItsWidgetsThroughSaveAndReload()
    {
        var window = Add(wtWINDOW, "Panel");
        window.UpdateAttrib(XmlAttrib.widthKey.key, "640");
        // An LED created with the window as its parent.
        WidgetHelper.CreateFromType(wtLED, null, window, "LEDOutlineSquareWhite");
        string dir = TempDir();
        // The folder is named Show, so the save writes Show.mrq inside it.
        PanelManager.alrotecMemory.SaveAs(dir);
        try
        {
            Designer.NewProject();
            PanelManager.alrotecMemory.LoadFromFile(Path.Combine(dir, "Show.mrq"));
            Designer.Frames(2);
            // Picks the one window that still has an object.
            var loaded = WidgetWindow.allWindows.Single(w => w.boundObject);
            Assert.Equal(640, loaded.boundObject.GetComponent<RectTransform>().rect.width);
            Assert.Equal(AlrotecXmlNode.ledNodeName, Assert.Single(loaded.children).nodeName);
            // The child's object sits under the window's object, not under the page.
            Assert.Equal(loaded.boundObject.transform, loaded.children[0].boundObject.transform.parent);
        }
        finally { Designer.NewProject(); Directory.Delete(Path.GetDirectoryName(dir), true); }
    }

    [Fact]
    public void DeviceIsPlacedScaledRecolouredRenamedAndCopied()
    {
        var device = Add(wtDevice, "Device");
        foreach (var (key, value) in new[] { (XmlAttrib.xPosKey, "5"), (XmlAttrib.yPosKey, "3"), (XmlAttrib.xScaleKey, "2"),
            (XmlAttrib.surroundColourKey, "255,0,0,255"), (XmlAttrib.nameKey, "Projector") })
            device.UpdateAttrib(key.key, value);
        Transform d = device.boundObject.transform;
        Assert.Equal((5f, 3f, 2f), (d.localPosition.x, d.localPosition.y, d.localScale.x));
        Assert.Equal("Projector", d.Find("NameTitle").GetComponent<TextMeshPro>().text);
        // Copy makes a new widget with its own name but with the original's scale and surround
        // colour.
        var copy = device.Copy();
        Assert.NotSame(device, copy);
        Assert.NotEqual("Projector", copy.GetAttrib(XmlAttrib.nameKey.key));
        Assert.Equal(2f, copy.boundObject.transform.localScale.x);
        // The surround colour shows on the Spot Light child.
        Assert.Equal(Red, (Color32)copy.boundObject.transform.Find("Spot Light").GetComponent<Light>().color);
    }

    // A widget made as the palette makes it, into the current page of a new project (or of the open one), with
    // attributes bound to Manager variables.
    static Widget Add(WidgetHelper.WidgetTypes type, string prefab, params (XmlAttrib.XmlAttribKey key, string variable)[] bindings) => Add(type, prefab, true, bindings);
    /// <summary>
    /// With newProject true everything is cleared first, so tests that add a second widget pass
    /// false to keep the first. Bindings are applied in order, then two frames let the widget
    /// settle.
    /// </summary>
    static Widget Add(WidgetHelper.WidgetTypes type, string prefab, bool newProject, params (XmlAttrib.XmlAttribKey key, string variable)[] bindings)
    {
        if (newProject) Designer.NewProject();
        var w = WidgetHelper.CreateFromType(type, null, PanelManager.pageManager.GetCurrentPage(), prefab);
        foreach (var (key, variable) in bindings) Bind(w, key.key, variable);
        Designer.Frames(2);
        return w;
    }

    // As the inspector does: the attribute's value, then its shared variable (InspectorCallBack.cs OnUpdateSharedVar).
    static void Bind(Widget w, string key, string sharedVar, string value = null)
    {
        // Sets the value only when one is given; otherwise the attribute keeps what it had.
        if (value != null) w.UpdateAttrib(key, value, true);
        w.UpdateAttribSharedVar(key, sharedVar);
        // For a variable the designer does not know yet, only the binding is stored. Type and
        // value are taken from the variable only when it is already known.
        if (!AlrotecUnity.allSharedVars.ContainsKey(sharedVar)) return;
        // The type is set first, then the variable's current value is applied.
        w.UpdateSharedVarType(key, AlrotecUnity.allSharedVars[sharedVar].GetVarType());
        w.SmartUpdateAttrib(key, AlrotecUnity.allSharedVars[sharedVar]);
    }

    static void Run(Action body)
    {
        // Two frames after the switch let run mode take effect before the body runs.
        PanelManager.stateManagerStatic.setViewMode(StateManager.eViewMode.vmRun);
        Designer.Frames(2);
        try { body(); }
        finally { PanelManager.stateManagerStatic.setViewMode(StateManager.eViewMode.vmEditor); Designer.Frames(); }
    }

    static void Click(GameObject o)
    {
        // Invokes the click handler directly rather than through a pointer event, then runs two
        // frames.
        o.GetComponent<Button>().onClick.Invoke();
        Designer.Frames(2);
    }

    static Transform[] Rows(Widget list) => list.boundObject.transform.Find("Scroll Area/List").Cast<Transform>().Where(t => t.name == "Item").ToArray();

    /// <summary>
    /// A fresh folder named Show under a unique parent, so saves write Show.mrq. Tests delete the
    /// parent afterwards.
    /// </summary>
    static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wjobs-" + Guid.NewGuid().ToString("N"), "Show")).FullName;

    static TMP_InputField AddListItem(GameObject list, string text)
    {
        PanelManager.menu.AddInputFieldToList(list);
        // The added row is the last child of the list.
        var item = list.transform.Find("Scroll Area/List").Cast<Transform>().Last().GetComponent<TMP_InputField>();
        item.text = text;
        item.onEndEdit.Invoke(text);
        return item;
    }

    static void RemoveListItem(GameObject list, TMP_InputField item)
    {
        PanelManager.menu.settingsFieldToDelete = item.gameObject;
        PanelManager.menu.RemoveInputFieldFromList(list);
        Designer.Frames();
        // Updates the list's settings once the removal frame has run.
        list.GetComponent<SettingsCallBack>().UpdateSetings();
    }

    // The Manager stand-in in this process; the designer points at it through the preferences (Port, shared group).
    sealed class Manager : IDisposable
    {
        public readonly ManagerServer server;
        /// <summary>
        /// The port field's earlier text, which Dispose puts back.
        /// </summary>
        readonly string oldPort;
        /// <summary>
        /// The Group1 row this instance added, which Dispose removes.
        /// </summary>
        readonly TMP_InputField group;

        public Manager()
        {
            Designer.NewProject();
            server = new ManagerServer(Path.Combine(Application.dataPath, "../../stubs/MedialonManager/example.xml")) { Log = _ => { } };
            server.Start(0, -1);
            // Port returns the field's old text, which is kept for Dispose.
            oldPort = Port(server.TcpPort.ToString());
            group = AddListItem(PanelManager.menu.mwPreferences.l_sharedGroups, "Group1");
            // The link counts as up once the stub lists Group1 among its groups and the designer
            // knows Volume. Otherwise the constructor fails with "no link".
            Assert.True(WaitFor(() => server.Describe().Contains("groups Group1") && AlrotecUnity.allSharedVars.ContainsKey("Volume")), "no link");
        }

        public bool WaitFor(Func<bool> done)
        {
            // Tries up to 300 frames with a 10 ms sleep after each, then returns one last check.
            for (int i = 0; i < 300 && !done(); i++) { Designer.Frames(); Thread.Sleep(10); }
            return done();
        }

        public void Set(string variable, string value)
        {
            server.SetVariable(variable, value);
            // Waits until the designer's copy of the variable equals the stub's, then runs two
            // frames so widgets update.
            Assert.True(WaitFor(() => AlrotecUnity.GetAlrotecObject(variable) == server.GetValue(variable)));
            Designer.Frames(2);
        }

        static string Port(string port)
        {
            // Sets the port text and raises onEndEdit so the designer reconnects, returning what
            // the field held before.
            TMP_InputField field = PanelManager.menu.mwPreferences.if_Port;
            string old = field.text;
            field.text = port;
            field.onEndEdit.Invoke(port);
            return old;
        }

        public void Dispose()
        {
            // Stops the stub first, then removes the group row and restores the port.
            server.Stop();
            RemoveListItem(PanelManager.menu.mwPreferences.l_sharedGroups, group);
            Port(oldPort);
            Designer.Frames(20); // what was sent leaves the echo filter (0.5 s)
        }
    }
}
