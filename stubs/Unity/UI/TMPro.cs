// Stand-in for the TextMesh Pro package's TMPro namespace (not its code): the text, input field and dropdown
// components that src/ uses, holding their state and raising their events; no rendering.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, MidlineLeft, Midline, MidlineRight, BottomLeft, Bottom, BottomRight }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Only stores the string here. In TextMesh Pro, text is a property whose setter also marks
        /// the text for layout and mesh rebuild; nothing of that kind happens in this stub.
        /// </summary>
        public string text = "";
        public float fontSize = 36;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode = TextOverflowModes.Overflow;
        public bool enableWordWrapping = true;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    // Focus follows Select()/ActivateInputField(); it ends when another Selectable is selected, on
    // DeactivateInputField() or when disabled, and then onEndEdit and onDeselect are raised, as in TMP.
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        [SerializeField] private string m_Text = "";
        [NonSerialized] private bool m_IsFocused;
        [NonSerialized] private int m_CaretPosition, m_AnchorPosition;

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_CaretPosition = Math.Min(m_CaretPosition, value.Length);
                m_AnchorPosition = Math.Min(m_AnchorPosition, value.Length);
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused => m_IsFocused;
        public int caretPosition { get => m_CaretPosition; set => m_CaretPosition = m_AnchorPosition = Mathf.Clamp(value, 0, m_Text.Length); }

        public void ActivateInputField() => Select();

        public void DeactivateInputField()
        {
            if (!m_IsFocused) return;
            m_IsFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        protected override void OnSelected()
        {
            m_IsFocused = true;
            onSelect.Invoke(m_Text);
        }

        protected override void OnDeselected()
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
        }

        /// <summary>
        /// ctrl is ignored, and the caret always goes to 0 or to the full text length. In TMP,
        /// without ctrl these move only to the start or end of the current line, and ctrl moves to
        /// the start or end of the whole text.
        /// </summary>
        public void MoveToStartOfLine(bool shift, bool ctrl) => MoveCaret(0, shift);
        public void MoveToEndOfLine(bool shift, bool ctrl) => MoveCaret(m_Text.Length, shift);

        void MoveCaret(int position, bool shift)
        {
            m_CaretPosition = position;
            if (!shift) m_AnchorPosition = position;
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [NonSerialized] private bool m_Expanded;

        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public int value { get => m_Value; set => Set(value, true); }
        public bool IsExpanded => m_Expanded;

        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int input, bool notify)
        {
            int v = Mathf.Clamp(input, 0, m_Options.Count - 1 < 0 ? 0 : m_Options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<OptionData> list)
        {
            m_Options.AddRange(list);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Show and Hide only flip the flag. TMP's Show builds the dropdown list objects and its
        /// blocker, and Hide destroys them.
        /// </summary>
        public void Show() => m_Expanded = true;
        public void Hide() => m_Expanded = false;
    }
}
