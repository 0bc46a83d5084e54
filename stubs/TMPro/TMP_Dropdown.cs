// Stand-in for TMPro.TMP_Dropdown: options, value and caption, no popup list.
// Serialized fields: _captionText, _options [{_text}], _value, _onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;

            public OptionData(string text) => _text = text;

            public string text => _text;
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();

        public TMP_Text captionText => _captionText;
        public List<OptionData> options => _options ??= new List<OptionData>();
        public DropdownEvent onValueChanged => _onValueChanged ??= new DropdownEvent();
        public int value => _value;

        // Ignored when unchanged or without options; clamps to the options, then shows the caption.
        public void SetValueWithoutNotify(int input)
        {
            if (input == _value || options.Count == 0)
                return;

            _value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (_captionText != null)
                _captionText.text = _value >= 0 && _value < options.Count ? options[_value].text ?? "" : "";
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (string option in optionList)
                options.Add(new OptionData(option));

            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }
    }
}
