/*
 * Shows which key to press for an interaction and, if allowed, for picking up. Each row is turned
 * on or off separately, then the whole hint is activated. SetProgress passes a hold fraction on to
 * an optional progress view.
 */
using _Project.Develop.Runtime.Configs.UI.Interaction;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    public sealed class InputHintView : MonoBehaviour
    {
        [SerializeField] private GameObject _interactRow;
        [SerializeField] private InputBindingHintView _interactKey;
        [SerializeField] private TMP_Text _actionLabel;
        [SerializeField] private GameObject _pickUpRow;
        [SerializeField] private InputBindingHintView _pickUpKey;
        [SerializeField] private TMP_Text _pickUpLabel;
        [SerializeField] private HoldProgressView _holdProgress;

        [SerializeField] private LocalizedString _pickUpText;
        [SerializeField] private LocalizedString _holdText;

        public void Show(
            string action, bool hold, bool canPickUp, InputBinding binding, InputHintIconsConfig icons)
        {
            // A null action hides the interact row. Only a null action does this, and an empty
            // string still shows the row.
            _interactRow.SetActive(action != null);

            if (action != null)
            {
                _interactKey.Show(binding, icons);
                // Hold actions use the localized hold text with the action passed as its argument.
                // Other actions show the action string as given.
                _actionLabel.text = hold == false
                    ? action
                    : _holdText.GetLocalizedString(action);
            }

            _pickUpRow.SetActive(canPickUp);

            if (canPickUp)
            {
                // The pick-up row shows the same binding as the interact row.
                _pickUpKey.Show(binding, icons);
                _pickUpLabel.text = _pickUpText.GetLocalizedString();
            }

            gameObject.SetActive(true);
        }

        public void Hide() =>
            gameObject.SetActive(false);

        public void SetProgress(float progress)
        {
            // The progress view may be left unassigned, and then progress is ignored.
            if (_holdProgress != null)
                _holdProgress.SetProgress(progress);
        }
    }
}
