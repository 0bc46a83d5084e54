using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.UI.CommonViews;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Shows a binding as its icon, or as the control's name when the icons have none for it.
    /// </summary>
    public sealed class InputBindingHintView : IconTextView
    {
        public void Show(InputBinding binding, InputHintIconsConfig icons)
        {
            string path = binding.effectivePath ?? string.Empty;
            Sprite icon = icons != null ? icons.Find(path) : null;
            SetIcon(icon);
            // "<Keyboard>/e" is shown as "E" when there is no icon for it.
            SetText(icon != null ? string.Empty : path.Substring(path.LastIndexOf('/') + 1).ToUpperInvariant());
        }
    }
}
