// Stand-in for TMPro.TMP_Dropdown: options, value and caption, no popup list.
// Serialized fields: _captionText, _options [{_text, _image}], _value, _onValueChanged.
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
            [SerializeField] private Sprite _image;

            public OptionData()
            {
            }

            public OptionData(string text) => _text = text;

            public string text { get => _text; set => _text = value; }
            public Sprite image { get => _image; set => _image = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();

        public TMP_Text captionText { get => _captionText; set { _captionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => _options ??= new List<OptionData>(); set { _options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => _onValueChanged ??= new DropdownEvent(); set => _onValueChanged = value; }
        public int value { get => _value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        // Ignored when unchanged or without options; clamps to the options, then shows the caption.
        private void Set(int input, bool sendCallback)
        {
            if (input == _value || options.Count == 0)
                return;

            _value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();

            if (sendCallback)
                onValueChanged.Invoke(_value);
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
