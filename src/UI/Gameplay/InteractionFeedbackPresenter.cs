/*
 * Drives the interaction HUD from the interaction controller. The target-changed and
 * finished-interaction events and input-mode changes all lead to Refresh, which rebuilds the
 * crosshair, outline, world or screen hint and progress from the current state, while progress
 * events update only the bars. UpdateLogic counts down the failure message and polls the text and
 * pick-up state, which raise no event. The world prompt is created once in the constructor under
 * the HUD layer. Enabling subscribes and refreshes; disabling unsubscribes, drops the message and
 * hides everything.
 */
using System;
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Controllers;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.UI.Gameplay
{
    /// <summary>
    /// Shows the controller's focus: key hint on screen or in the world, outline, hold progress,
    /// and for a short time the message of a failed interaction. Everything is hidden outside
    /// Gameplay input mode and while disabled.
    /// </summary>
    public sealed class InteractionFeedbackPresenter : Controller
    {
        /// <summary>
        /// Counted down by deltaTime in UpdateLogic.
        /// </summary>
        private const float MessageDuration = 2.5f;

        private readonly InteractionController _interaction;
        private readonly ICommonInput _commonInput;
        private readonly GameplayUIRoot _ui;
        private readonly OutlineConfig _outline;
        private readonly InputHintIconsConfig _icons;
        private readonly IInteractionInput _input;
        private readonly WorldInteractionPrompt _worldPrompt;

        /// <summary>
        /// The outline currently shown, kept so it can be hidden when the focus moves.
        /// </summary>
        private InteractionOutlineTarget _outlined;
        private string _message;
        private float _messageTime;
        /// <summary>
        /// The text and pick-up state last drawn; UpdateLogic compares against them to spot
        /// changes.
        /// </summary>
        private string _shownText;
        private bool _shownPickUp;

        public InteractionFeedbackPresenter(
            InteractionController interaction,
            ICommonInput commonInput,
            GameplayUIRoot ui,
            OutlineConfig outline,
            InputHintIconsConfig icons,
            Camera camera,
            IInteractionInput input,
            ViewsFactory views)
        {
            _interaction = interaction ?? throw new ArgumentNullException(nameof(interaction));
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));
            _ui = ui;
            _outline = outline;
            _icons = icons;
            _input = input ?? throw new ArgumentNullException(nameof(input));

            _worldPrompt = views.Create<WorldInteractionPrompt>(ViewIDs.WorldInteractionPrompt, ui.HUDLayer);
            _worldPrompt.Initialize(camera);
            // Everything starts hidden, so nothing shows until the presenter is enabled.
            HideAll();
        }

        protected override void OnEnable()
        {
            _interaction.TargetChanged += OnTargetChanged;
            _interaction.ProgressChanged += ShowProgress;
            _interaction.InteractionFinished += OnInteractionFinished;
            _commonInput.ModeChanged += Refresh;
            Refresh();
        }

        protected override void OnDisable()
        {
            _interaction.TargetChanged -= OnTargetChanged;
            _interaction.ProgressChanged -= ShowProgress;
            _interaction.InteractionFinished -= OnInteractionFinished;
            _commonInput.ModeChanged -= Refresh;
            // The message is dropped so it doesn't come back on re-enabling.
            _messageTime = 0f;
            HideAll();
        }

        protected override void UpdateLogic(float deltaTime)
        {
            // When the timer runs out, Refresh removes the message, and the return skips the poll
            // because Refresh just read the same state.
            if (_messageTime > 0f)
            {
                _messageTime -= deltaTime;
                if (_messageTime <= 0f)
                {
                    Refresh();
                    return;
                }
            }

            // The text and the pick-up row can change while the focus stays, so they are polled.
            IInteractionTarget target = VisibleTarget();
            // For example, a focused door whose text turns from "Open" to "Close" triggers Refresh
            // without a target change.
            if ((target as IInteractable)?.InteractionText != _shownText ||
                (target != null && _interaction.CanPickUpTarget) != _shownPickUp)
                Refresh();
        }

        private void OnTargetChanged(IInteractionTarget target) =>
            Refresh();

        private void OnInteractionFinished(InteractionResult result)
        {
            // Successful results and failures without a message show nothing.
            if (result.IsSuccess || string.IsNullOrEmpty(result.Message))
                return;

            _message = result.Message;
            // A new failure replaces the message and restarts the full duration.
            _messageTime = MessageDuration;
            Refresh();
        }

        private void Refresh()
        {
            bool gameplay = _commonInput.CurrentMode == CommonInputMode.Gameplay;
            IInteractionTarget target = VisibleTarget();
            IInteractable interactable = target as IInteractable;
            _shownText = interactable?.InteractionText;
            _shownPickUp = target != null && _interaction.CanPickUpTarget;

            // A pick-up-only target has null text but still gets a hint.
            bool hasHint = _shownText != null || _shownPickUp;
            bool hold = interactable?.HoldToInteract == true;
            // A target that isn't IInteractable has no prompt mode and defaults to the HUD.
            InteractionPromptMode mode = interactable?.PromptMode ?? InteractionPromptMode.HUD;

            _ui.Crosshair.SetActive(gameplay);
            // Only a target that is a Component gets an outline; a non-interactable one has no
            // ShowOutline and counts as outlined.
            SetOutline(target is Component component && interactable?.ShowOutline != false ? component : null);

            if (hasHint && mode == InteractionPromptMode.World)
            {
                _worldPrompt.Show(interactable);
                _worldPrompt.Hint.Show(_shownText, hold, _shownPickUp, _input.InteractBinding, _icons);
            }
            else
            {
                _worldPrompt.Hide();
            }

            // A pending message takes the screen hint until it times out.
            if (gameplay && _messageTime > 0f)
                _ui.InteractionHint.Show(_message, false, false, _input.InteractBinding, _icons);
            else if (hasHint && mode == InteractionPromptMode.HUD)
                _ui.InteractionHint.Show(_shownText, hold, _shownPickUp, _input.InteractBinding, _icons);
            else
                _ui.InteractionHint.Hide();

            // Progress is forced to zero outside Gameplay mode.
            ShowProgress(gameplay ? _interaction.HoldProgress : 0f);
        }

        private void ShowProgress(float progress)
        {
            _ui.HoldProgress.SetProgress(progress);
            // The bar's object is active only while progress is above zero.
            _ui.HoldProgress.gameObject.SetActive(progress > 0f);
            _ui.InteractionHint.SetProgress(progress);
            _worldPrompt.Hint.SetProgress(progress);
        }

        private void SetOutline(Component target)
        {
            InteractionOutlineTarget outlined = null;
            // The outline component is added on demand; without RefreshRenderers it outlines the
            // renderers under the target's own object.
            if (target != null && target.TryGetComponent(out outlined) == false)
                outlined = target.gameObject.AddComponent<InteractionOutlineTarget>();

            // The old outline is hidden only when the target changed; the same target is shown
            // again with the current config.
            if (_outlined != null && _outlined != outlined)
                _outlined.Hide();

            _outlined = outlined;
            if (outlined != null)
                outlined.Show(_outline.Color, _outline.Width);
        }

        private void HideAll()
        {
            _ui.Crosshair.SetActive(false);
            _ui.InteractionHint.Hide();
            _worldPrompt.Hide();
            ShowProgress(0f);
            SetOutline(null);
        }

        /// <summary>
        /// The focus counts only in Gameplay mode and while the Unity object is alive.
        /// </summary>
        private IInteractionTarget VisibleTarget()
        {
            IInteractionTarget target = _interaction.CurrentTarget;
            // A destroyed Unity object still referenced as the target compares equal to null and
            // counts as no target.
            if (_commonInput.CurrentMode != CommonInputMode.Gameplay ||
                target == null ||
                target is UnityEngine.Object unityObject && unityObject == null)
                return null;

            return target;
        }
    }
}
