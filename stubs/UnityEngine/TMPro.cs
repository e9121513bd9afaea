// Stand-in for TextMesh Pro (namespace TMPro), written for this project (not Unity's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1,
        SmallCaps = 32,
    }

    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public Material fontSharedMaterial { get; set; }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = Format(sourceText, arg0, 0f, 0f);
        public void SetText(string sourceText, float arg0, float arg1) => text = Format(sourceText, arg0, arg1, 0f);

        // "{n}" writes argument n rounded to a whole number, "{n:d}" writes it with d decimals.
        static string Format(string format, float arg0, float arg1, float arg2)
        {
            if (format == null) return string.Empty;
            var sb = new StringBuilder(format.Length + 16);
            for (int i = 0; i < format.Length; i++)
            {
                int end = ParsePlaceholder(format, i, out int index, out int decimals);
                if (end < 0) { sb.Append(format[i]); continue; }
                float value = index == 0 ? arg0 : index == 1 ? arg1 : arg2;
                double rounded = Math.Round((double)value, decimals, MidpointRounding.AwayFromZero);
                sb.Append(rounded.ToString("F" + decimals, CultureInfo.InvariantCulture));
                i = end;
            }
            return sb.ToString();
        }

        // Returns the position of the closing brace of a placeholder starting at i, or -1.
        static int ParsePlaceholder(string s, int i, out int index, out int decimals)
        {
            index = decimals = 0;
            if (s[i] != '{' || i + 2 >= s.Length || s[i + 1] < '0' || s[i + 1] > '2') return -1;
            index = s[i + 1] - '0';
            int j = i + 2;
            if (s[j] == ':')
            {
                j++;
                int start = j;
                while (j < s.Length && j - start < 2 && char.IsDigit(s[j])) decimals = decimals * 10 + (s[j++] - '0');
                if (j == start) return -1;
                decimals = Math.Min(decimals, 15);
            }
            return j < s.Length && s[j] == '}' ? j : -1;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> _options = new List<OptionData>();
        int _value;
        [NonSerialized] DropdownEvent _onValueChanged = new DropdownEvent();

        public TMP_Text captionText { get; set; }
        public DropdownEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }
        public bool IsExpanded { get; private set; }

        public List<OptionData> options
        {
            get => _options;
            set { _options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public int value { get => _value; set => SetValue(value, true); }

        // As in Unity: ignored while there are no options, otherwise clamped to them.
        void SetValue(int input, bool notify)
        {
            if (input == _value || _options.Count == 0) return;
            _value = Math.Clamp(input, 0, _options.Count - 1);
            RefreshShownValue();
            if (notify) _onValueChanged.Invoke(_value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = _value >= 0 && _value < _options.Count ? _options[_value].text ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Only sets IsExpanded; TextMesh Pro's Show also builds and shows the list of options.
        /// </summary>
        public void Show() { if (isActiveAndEnabled && IsInteractable()) IsExpanded = true; }

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        private void OnDisable() { IsExpanded = false; }
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        string _text = string.Empty;
        /// <summary>
        /// No public onValueChanged property exposes this event here, so only the text setter
        /// touches it; TextMesh Pro makes it public for listeners.
        /// </summary>
        [NonSerialized] OnChangeEvent _onValueChanged = new OnChangeEvent();
        [NonSerialized] SubmitEvent _onEndEdit = new SubmitEvent();

        /// <summary>
        /// Nothing in this stub invokes onEndEdit, whereas TextMesh Pro raises it when editing of
        /// the field ends.
        /// </summary>
        public SubmitEvent onEndEdit { get => _onEndEdit; set => _onEndEdit = value; }

        public string text
        {
            get => _text;
            set
            {
                value ??= string.Empty;
                if (value == _text) return;
                _text = value;
                _onValueChanged.Invoke(value);
            }
        }
    }
}
