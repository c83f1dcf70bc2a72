// Stand-in for Unity's UnityEngine.UI (not Unity's code): the uGUI components that src/ uses, holding their state
// and raising their events; no rendering, and of the layouts only GridLayoutGroup places its children.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Imitates uGUI components as plain state holders: the Toggle, Slider and InputField setters
    /// raise onValueChanged only when the stored value changes, Selectable keeps one static
    /// selection, and GridLayoutGroup moves its active children on every LateUpdate.
    /// </summary>
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public float preferredWidth => sprite == null ? 0 : sprite.rect.width;
        public float preferredHeight => sprite == null ? 0 : sprite.rect.height;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    // Selection: one Selectable at a time is selected; selecting another one deselects it (as the EventSystem does).
    public class Selectable : UIBehaviour
    {
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        static Selectable s_Selected;

        public virtual void Select()
        {
            if (s_Selected == this) return;
            Selectable previous = s_Selected;
            s_Selected = this;
            if (previous != null) previous.OnDeselected();
            OnSelected();
        }

        protected virtual void OnSelected() { }
        protected virtual void OnDeselected() { }

        protected virtual void OnDisable()
        {
            if (s_Selected == this) { s_Selected = null; OnDeselected(); }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn = true;

        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }

    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField] private float m_MinValue = 0f, m_MaxValue = 1f, m_Value;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public float value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); }
        }
    }

    public class ScrollRect : UIBehaviour { }

    public class RectMask2D : UIBehaviour { }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1, preferredWidth = -1, preferredHeight = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    // Lays its active children out in cells, left to right then top to bottom, from its top-left corner.
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;

        /// <summary>
        /// This stub lays out on every LateUpdate with the flexible column count and ignores
        /// startCorner, startAxis, childAlignment and constraint, whereas Unity's GridLayoutGroup
        /// honours them during the layout rebuild.
        /// </summary>
        void LateUpdate()
        {
            var rt = (RectTransform)transform;
            int columns = Math.Max(1, (int)((rt.rect.width - padding.horizontal + spacing.x) / (cellSize.x + spacing.x)));
            int i = 0;
            foreach (Transform t in transform)
            {
                if (!t.gameObject.activeSelf) continue;
                var c = (RectTransform)t;
                c.anchorMin = c.anchorMax = new Vector2(0, 1);
                c.sizeDelta = cellSize;
                Vector2 corner = new Vector2(padding.left + i % columns * (cellSize.x + spacing.x), -padding.top - i / columns * (cellSize.y + spacing.y));
                c.anchoredPosition = corner + new Vector2(c.pivot.x * cellSize.x, -(1 - c.pivot.y) * cellSize.y);
                i++;
            }
        }
    }

    /// <summary>
    /// Only holds values in this stub; Unity's CanvasScaler applies a scale to its Canvas.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class GraphicRaycaster : UIBehaviour { }
}
