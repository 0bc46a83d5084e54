/*
 * Manages a row of settings tabs. Clicking a tab's button shows its panel and hides the others,
 * then rebuilds explicit navigation so keyboard or gamepad focus moves between the tab buttons,
 * the active tab's controls and a shared footer. OnEnable adds the listeners and opens the first
 * tab. OnDisable removes them and resets the index, so the next enable opens tab 0 again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace _Project.Develop.Runtime.UI.Settings
{
    public class SettingsTabsView : MonoBehaviour
    {
        [SerializeField] private Tab[] _tabs;
        [SerializeField] private Selectable[] _footerControls;

        private UnityEngine.Events.UnityAction[] _handlers;
        /// <summary>
        /// -1 means no tab is shown; RefreshNavigation does nothing until ShowTab sets a real
        /// index.
        /// </summary>
        private int _currentIndex = -1;

        /// <summary>
        /// Срабатывает при переключении вкладки.
        /// </summary>
        public event Action<int> TabChanged;

        public int CurrentIndex => _currentIndex;

        private void OnEnable()
        {
            // The delegates are stored so OnDisable can remove exactly the ones added here.
            _handlers = new UnityEngine.Events.UnityAction[_tabs.Length];

            for (int i = 0; i < _tabs.Length; i++)
            {
                // index is copied so each lambda captures its own value rather than the final
                // value of i.
                int index = i;
                _handlers[i] = () => ShowTab(index);
                _tabs[i].Button.onClick.AddListener(_handlers[i]);
            }

            if (_tabs.Length > 0)
                ShowTab(0);
        }

        private void OnDisable()
        {
            for (int i = 0; i < _tabs.Length; i++)
                _tabs[i].Button.onClick.RemoveListener(_handlers[i]);

            _currentIndex = -1;
        }

        public void ShowTab(int index)
        {
            if (index < 0 || index >= _tabs.Length)
                throw new ArgumentOutOfRangeException(nameof(index));

            // Choosing the current tab again returns early, so no panels change and TabChanged
            // does not fire.
            if (_currentIndex == index)
                return;

            for (int i = 0; i < _tabs.Length; i++)
                _tabs[i].Panel.SetActive(i == index);

            _currentIndex = index;
            // Navigation is rebuilt after the panels are toggled because GetAvailable keeps only
            // controls that are active and enabled.
            RefreshNavigation();
            TabChanged?.Invoke(index);
        }

        /// <summary>
        /// Повторно собирает навигацию после текущего отображения элементов.
        /// </summary>
        public void RefreshNavigation()
        {
            if (_currentIndex < 0)
                return;

            Tab current = _tabs[_currentIndex];
            List<Selectable> controls = GetAvailable(current.Controls);
            List<Selectable> footers = GetAvailable(_footerControls);
            // Fallbacks: with no footers, Down from the last control goes back to the tab button.
            // With no controls, Down from the tab row goes to the first footer, or to the tab
            // button if there is none.
            Selectable firstFooter = footers.Count > 0 ? footers[0] : current.Button;
            Selectable firstControl = controls.Count > 0 ? controls[0] : firstFooter;
            Selectable lastControl = controls.Count > 0 ? controls[^1] : current.Button;

            for (int i = 0; i < _tabs.Length; i++)
            {
                Navigation navigation = _tabs[i].Button.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                // Left and right wrap around. With three tabs, tab 0's left is tab 2, since (0 + 3
                // - 1) % 3 = 2, and tab 2's right is tab 0.
                navigation.selectOnLeft = _tabs[(i + _tabs.Length - 1) % _tabs.Length].Button;
                navigation.selectOnRight = _tabs[(i + 1) % _tabs.Length].Button;
                navigation.selectOnUp = null;
                // Every tab button, not only the current one, moves down to the active tab's first
                // control.
                navigation.selectOnDown = firstControl;
                _tabs[i].Button.navigation = navigation;
            }

            for (int i = 0; i < controls.Count; i++)
            {
                Navigation navigation = controls[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                // The controls form a vertical chain from the active tab's button down to the
                // first footer.
                navigation.selectOnUp = i > 0 ? controls[i - 1] : current.Button;
                navigation.selectOnDown = i < controls.Count - 1 ? controls[i + 1] : firstFooter;
                controls[i].navigation = navigation;
            }

            for (int i = 0; i < footers.Count; i++)
            {
                Navigation navigation = footers[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                // Up from any footer goes to the last control. Footers link left and right without
                // wrapping.
                navigation.selectOnUp = lastControl;
                navigation.selectOnDown = null;
                navigation.selectOnLeft = i > 0 ? footers[i - 1] : null;
                navigation.selectOnRight = i < footers.Count - 1 ? footers[i + 1] : null;
                footers[i].navigation = navigation;
            }
        }

        private static List<Selectable> GetAvailable(Selectable[] items)
        {
            List<Selectable> result = new List<Selectable>();

            if (items == null)
                return result;

            foreach (Selectable item in items)
                if (item != null && item.isActiveAndEnabled && item.IsInteractable())
                    result.Add(item);

            return result;
        }

        [Serializable]
        private class Tab
        {
            public Button Button;
            public GameObject Panel;
            public Selectable[] Controls;
        }
    }
}
