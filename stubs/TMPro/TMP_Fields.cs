// Stand-in for TMPro.TMP_InputField and TMP_Dropdown: text, options and value with their events; a field being edited takes the typed characters; no caret or list is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        bool m_Focused;

        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Selecting the field starts an edit; leaving it ends the edit.
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            m_Focused = true;
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            if (m_Focused)
            {
                m_Focused = false;
                onEndEdit.Invoke(m_Text);
            }
            base.OnDeselect(eventData);
        }

        // The characters typed this frame go to the end of the field being edited.
        void LateUpdate()
        {
            if (m_Focused) foreach (char c in Input.inputString) if (!char.IsControl(c)) text += c;
        }

        // There is no caret to move.
        public void MoveTextEnd(bool shift) { }
        public void MoveToEndOfLine(bool shift, bool ctrl) { }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();

        public RectTransform template { get; set; }
        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value { get => m_Value; set => SetValue(value, true); }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<OptionData> options) => m_Options.AddRange(options);

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        // The option list is a drawn pop-up: showing and hiding it changes no state here.
        public void Show() { }
        public void Hide() { }
    }
}
