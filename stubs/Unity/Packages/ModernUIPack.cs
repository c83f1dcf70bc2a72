// Stand-in for the Modern UI Pack store asset (Michsky.UI.ModernUIPack), not its code: the components that src/ calls,
// written from those callers (including members only the project's modified copy had: WindowManager.MyStart,
// SwitchManager.AnimateSwitch(bool), SliderManager.numDecimalPLaces, DropdownMultiSelect items with isOn). They hold
// their state and write it into the UI pieces they are given (TMP texts, Image fill); no animation.
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Michsky.UI.ModernUIPack
{
    public class NotificationManager : MonoBehaviour
    {
        public enum NotificationStyle { FADING, POPUP, SLIDING }

        public string title = "Notification Title";
        public string description = "Notification description";
        public float timer = 4f;
        public bool enableTimer = true;
        public NotificationStyle notificationStyle = NotificationStyle.FADING;
        public TextMeshProUGUI titleObj, descriptionObj;
        public bool isOn;
        Coroutine timerRoutine;

        public void UpdateUI()
        {
            if (titleObj) titleObj.text = title;
            if (descriptionObj) descriptionObj.text = description;
        }

        public void OpenNotification()
        {
            isOn = true;
            if (timerRoutine != null) StopCoroutine(timerRoutine);
            timerRoutine = enableTimer && gameObject.activeInHierarchy ? StartCoroutine(CloseAfterTimer()) : null;
        }

        public void CloseNotification() { isOn = false; }

        IEnumerator CloseAfterTimer()
        {
            yield return new WaitForSeconds(timer);
            if (enableTimer) CloseNotification();
        }
    }

    public class ModalWindowManager : MonoBehaviour
    {
        public string titleText = "Title", descriptionText = "Description";
        public TextMeshProUGUI windowTitle, windowDescription;
        public bool isOn;

        public void OpenWindow() { isOn = true; }

        public void UpdateUI()
        {
            if (windowTitle) windowTitle.text = titleText;
            if (windowDescription) windowDescription.text = descriptionText;
        }
    }

    // Shows the window at currentWindowIndex and hides the others (the project called this itself instead of Start).
    public class WindowManager : MonoBehaviour
    {
        [Serializable]
        public class WindowItem
        {
            public GameObject windowObject;
        }

        public List<WindowItem> windows = new List<WindowItem>();
        public int currentWindowIndex;

        public void MyStart()
        {
            for (int i = 0; i < windows.Count; i++)
                if (windows[i].windowObject) windows[i].windowObject.SetActive(i == currentWindowIndex);
        }
    }

    public class HorizontalSelector : MonoBehaviour
    {
        [Serializable]
        public class Item
        {
            public string itemTitle = "Item Title";
        }

        public List<Item> itemList = new List<Item>();
        public int index;
        public TextMeshProUGUI label;
        public UnityEngine.Events.UnityEvent<int> selectorEvent = new UnityEngine.Events.UnityEvent<int>();

        // The arrows' clicks: one item back or on (not past the ends), then the event with the new index.
        public void PreviousClick() { index = Mathf.Max(index - 1, 0); UpdateUI(); selectorEvent.Invoke(index); }
        public void ForwardClick() { index = Mathf.Min(index + 1, Mathf.Max(itemList.Count - 1, 0)); UpdateUI(); selectorEvent.Invoke(index); }

        public void SetupSelector()
        {
            index = Mathf.Clamp(index, 0, Mathf.Max(itemList.Count - 1, 0));
            UpdateUI();
        }

        public void UpdateUI()
        {
            if (label && index >= 0 && index < itemList.Count) label.text = itemList[index].itemTitle;
        }
    }

    public class SwitchManager : MonoBehaviour
    {
        public bool isOn = true;

        public void AnimateSwitch() { isOn = !isOn; }
        public void AnimateSwitch(bool state) { isOn = state; }
    }

    // Shows mainSlider's value in valueText each frame.
    public class SliderManager : MonoBehaviour
    {
        public Slider mainSlider;
        public TextMeshProUGUI valueText;
        public bool usePercent;
        public int numDecimalPLaces;

        void Update()
        {
            if (mainSlider && valueText)
                valueText.text = mainSlider.value.ToString("F" + numDecimalPLaces) + (usePercent ? "%" : "");
        }
    }

    // SliderAngle (0..360) is the handle's position; the value is that share of maxValue, rounded down.
    public class RadialSlider : MonoBehaviour
    {
        public float minValue, maxValue = 100, currentValue;
        public Image sliderImage;
        public TextMeshProUGUI valueText;
        public UnityEngine.Events.UnityEvent<float> onValueChanged = new UnityEngine.Events.UnityEvent<float>(); // raised by a user's drag
        [SerializeField] float sliderAngle;

        public float SliderAngle
        {
            get => sliderAngle;
            set { sliderAngle = Mathf.Clamp(value, 0, 360); currentValue = Mathf.Floor(sliderAngle / 360 * maxValue); }
        }

        public void UpdateUI()
        {
            if (sliderImage) sliderImage.fillAmount = sliderAngle / 360;
            if (valueText) valueText.text = currentValue.ToString();
        }
    }

    public class ProgressBar : MonoBehaviour
    {
        public float currentPercent;
        public bool usePercent = true;
        public Image loadingBar;
        public TextMeshProUGUI textPercent;

        public void UpdateUI()
        {
            if (loadingBar) loadingBar.fillAmount = currentPercent / 100;
            if (textPercent) textPercent.text = ((int)currentPercent).ToString() + (usePercent ? "%" : "");
        }
    }

    // SetupDropdown makes one copy of itemObject (with a "Text" child) per item under itemParent.
    public class CustomDropdown : MonoBehaviour
    {
        [Serializable]
        public class Item
        {
            public string itemName = "Dropdown Item";
        }

        public List<Item> dropdownItems = new List<Item>();
        public int selectedItemIndex;
        public GameObject itemObject;
        public Transform itemParent;
        public TextMeshProUGUI selectedText;

        public void SetupDropdown()
        {
            DropdownItems.Rebuild(itemObject, itemParent, dropdownItems.ConvertAll(i => i.itemName));
            UpdateValues();
        }

        public void UpdateValues()
        {
            if (selectedText && selectedItemIndex >= 0 && selectedItemIndex < dropdownItems.Count)
                selectedText.text = dropdownItems[selectedItemIndex].itemName;
        }
    }

    // Each item row has a Toggle that shows the item's isOn.
    public class DropdownMultiSelect : MonoBehaviour
    {
        [Serializable]
        public class Item
        {
            public string itemName = "Dropdown Item";
            public bool isOn;
        }

        public List<Item> dropdownItems = new List<Item>();
        public GameObject itemObject;
        public Transform itemParent;

        public void SetupDropdown()
        {
            DropdownItems.Rebuild(itemObject, itemParent, dropdownItems.ConvertAll(i => i.itemName));
            UpdateValues();
        }

        public void UpdateValues()
        {
            for (int i = 0; itemParent && i < itemParent.childCount && i < dropdownItems.Count; i++)
                if (itemParent.GetChild(i).GetComponent<Toggle>()) itemParent.GetChild(i).GetComponent<Toggle>().isOn = dropdownItems[i].isOn;
        }
    }

    // The old rows leave itemParent at once (and are destroyed at the end of the frame), so its children are the items.
    static class DropdownItems
    {
        public static void Rebuild(GameObject itemObject, Transform itemParent, List<string> names)
        {
            if (!itemObject || !itemParent) return;
            while (itemParent.childCount > 0)
            {
                GameObject old = itemParent.GetChild(0).gameObject;
                old.transform.SetParent(null);
                UnityEngine.Object.Destroy(old);
            }
            foreach (string name in names)
            {
                GameObject row = UnityEngine.Object.Instantiate(itemObject, itemParent);
                row.name = name;
                Transform text = row.transform.Find("Text");
                if (text && text.GetComponent<TextMeshProUGUI>()) text.GetComponent<TextMeshProUGUI>().text = name;
            }
        }
    }

    public class TooltipContent : MonoBehaviour
    {
        public string description;
        public GameObject tooltipObject;

        public void CloseTooltip() { if (tooltipObject) tooltipObject.SetActive(false); }
    }

    public class ButtonManager : MonoBehaviour
    {
        public string buttonText = "BUTTON";
        public TextMeshProUGUI normalText;

        public void UpdateUI() { if (normalText) normalText.text = buttonText; }
    }

    public class ButtonManagerBasic : MonoBehaviour
    {
        public string buttonText = "BUTTON";
        public TextMeshProUGUI normalText;

        public void UpdateUI() { if (normalText) normalText.text = buttonText; }
    }

    // Applies the pack's theme colours to a Toggle in Unity; src/ only checks that it is there.
    public class UIManagerToggle : MonoBehaviour { }
}

namespace UnityEngine.UI.Michsky.UI.ModernUIPack
{
    public class UIGradient : MonoBehaviour
    {
        public Gradient EffectGradient = new Gradient();
    }
}
