// Stand-in for TMPro.TMP_Dropdown: options, value and caption; a click or Submit opens the option list.
// Serialized fields: _captionText, _options [{_text}], _value, _onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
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

        // An item of the open list: Cancel closes the list unchanged.
        public class DropdownItem : MonoBehaviour, ICancelHandler
        {
            internal TMP_Dropdown dropdown;

            public virtual void OnCancel(BaseEventData eventData) => dropdown.Hide();
        }

        [SerializeField] private TMP_Text _captionText;
        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();
        [NonSerialized] private GameObject _list;

        public TMP_Text captionText => _captionText;
        public List<OptionData> options => _options ??= new List<OptionData>();
        public DropdownEvent onValueChanged => _onValueChanged ??= new DropdownEvent();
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

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        // Opens the list under the dropdown when active and interactable: a Toggle item per option,
        // labelled with its text, Up/Down between items, the current value's item on and selected.
        // Choosing an item sets the value and closes the list.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || _list != null)
                return;

            _list = new GameObject("Dropdown List", typeof(RectTransform));
            _list.transform.SetParent(transform, false);
            Toggle previous = null;

            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                GameObject item = new GameObject($"Item {i}: {options[i].text}", typeof(RectTransform), typeof(DropdownItem));
                item.transform.SetParent(_list.transform, false);
                item.GetComponent<DropdownItem>().dropdown = this;
                GameObject label = new GameObject("Item Label", typeof(TextMeshProUGUI));
                label.transform.SetParent(item.transform, false);
                label.GetComponent<TMP_Text>().text = options[i].text;

                Toggle toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == _value);
                toggle.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = previous };
                toggle.onValueChanged.AddListener(_ =>
                {
                    value = index;
                    Hide();
                });

                if (previous != null)
                {
                    Navigation above = previous.navigation;
                    above.selectOnDown = toggle;
                    previous.navigation = above;
                }

                if (i == _value)
                    toggle.Select();

                previous = toggle;
            }
        }

        // Closes the list and selects the dropdown again.
        public void Hide()
        {
            if (_list == null)
                return;

            Destroy(_list);
            _list = null;
            Select();
        }
    }
}
