/*
 * Presents Yarn Spinner lines and options through a DialogueView and reads shortcuts from a
 * private copy of an input action asset. Initialize must run first. ConfigurePlayback then picks
 * Manual or Timed advancement for a run, ConfigureVoiceTiming can switch lines to cue timing, and
 * ClearPlayback undoes both. A line is either held between voice cue times on the DSP clock, held
 * for a fixed time in Timed mode, or waits on an advance button that Update can press through the
 * view. _confirmationBlockedFrame keeps one key press from both finishing one step and triggering
 * the next in the same frame.
 */
using System;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using Yarn.Unity;
using Object = UnityEngine.Object;
using Task = System.Threading.Tasks.Task;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public sealed class DialoguePresenter : DialoguePresenterBase
    {
        private DialogueView _view;
        private InputHintIconsConfig _icons;
        private InputAction _confirm;
        private InputAction _previousChoice;
        private InputAction _nextChoice;
        private InputActionAsset _actions;
        /// <summary>
        /// Frame on which clicks and shortcuts are ignored; -1 matches no frame.
        /// </summary>
        private int _confirmationBlockedFrame = -1;
        private DialogueAdvanceMode _advanceMode;
        private float _secondsPerLine;
        private Action<bool> _setDialogueInput;
        private bool _presentingContent;
        /// <summary>
        /// Audio DSP time at which the voice started; null means lines are not cue-timed.
        /// </summary>
        private double? _voiceStart;

        /// <summary>
        /// Set back to false in finally blocks, so cancellation and exceptions also clear it.
        /// </summary>
        internal bool IsPresentingContent => _presentingContent;

        internal void Initialize(
            DialogueView view,
            InputActionAsset actions,
            InputHintIconsConfig icons)
        {
            _view = view;
            _icons = icons;
            // The clone gives this presenter its own action instances, so enabling or disabling
            // them leaves the original asset alone; OnDestroy destroys the clone.
            _actions = Object.Instantiate(actions);
            // The throw flag makes a missing action fail here instead of leaving a null field.
            _confirm = _actions.FindAction("Dialogue/Confirm", true);
            _previousChoice = _actions.FindAction("Dialogue/PreviousChoice", true);
            _nextChoice = _actions.FindAction("Dialogue/NextChoice", true);
        }

        internal void ConfigurePlayback(
            DialogueAdvanceMode advanceMode,
            float secondsPerLine,
            Action<bool> setDialogueInput)
        {
            _advanceMode = advanceMode;
            _secondsPerLine = secondsPerLine;
            _setDialogueInput = setDialogueInput;
            // Timed mode uses the subtitle layout with the saved line color; ConfigureVoiceTiming
            // can recolor it later.
            _view.SetSubtitleLayout(advanceMode == DialogueAdvanceMode.Timed);
        }

        internal void ClearPlayback()
        {
            // Also drops voice timing and the input callback, so the next run starts only from
            // what ConfigurePlayback sets.
            SetShortcuts(false);
            _view.Close();
            _view.SetSubtitleLayout(false);
            _voiceStart = null;
            _setDialogueInput = null;
        }

        /// <summary>
        /// Forces the subtitle layout, in the given color or the original line color when null.
        /// </summary>
        internal void ConfigureVoiceTiming(double start, Color? subtitleColor)
        {
            _voiceStart = start;
            _view.SetSubtitleLayout(true, subtitleColor);
        }

        public override YarnTask OnDialogueStartedAsync()
        {
            _view.Open();
            // Manual mode keeps shortcuts on for the whole run; Timed mode enables them only while
            // options are shown.
            SetShortcuts(_advanceMode == DialogueAdvanceMode.Manual);
            return YarnTask.CompletedTask;
        }

        public override YarnTask OnDialogueCompleteAsync()
        {
            SetShortcuts(false);
            _view.Close();
            return YarnTask.CompletedTask;
        }

        public override async YarnTask RunLineAsync(
            LocalizedLine line,
            LineCancellationToken token)
        {
            _presentingContent = true;
            
            try
            {
                await PresentLineAsync(line, token);
            }
            finally
            {
                _presentingContent = false;
            }
        }

        private async YarnTask PresentLineAsync(LocalizedLine line, LineCancellationToken token)
        {
            // Cue timing applies only when voice timing is set and the line carries a valid cue
            // tag; otherwise the line is shown normally below.
            if (_voiceStart is double voiceStart)
            {
                if (TryGetCue(line.Metadata, out int start, out int end))
                {
                    // Example: voiceStart 10.0 and tag cue_1500_4000 show the line at DSP time
                    // 11.5 and blank it at 14.0. If next content is requested, or 14.0 has already
                    // passed, the line is skipped without showing.
                    while (!token.IsNextContentRequested
                        && AudioSettings.dspTime < voiceStart + start / 1000d)
                        await Awaitable.NextFrameAsync();
                    
                    if (token.IsNextContentRequested
                        || AudioSettings.dspTime >= voiceStart + end / 1000d)
                        return;
                    
                    _view.ShowLine(line.CharacterName, line.TextWithoutCharacterName.Text);
                    
                    while (!token.IsNextContentRequested
                        && AudioSettings.dspTime < voiceStart + end / 1000d)
                        await Awaitable.NextFrameAsync();
                    
                    // Blanking both strings, rather than closing, makes the view turn off the
                    // backdrop between cues while the window stays open.
                    _view.ShowLine(string.Empty, string.Empty);
                    return;
                }
            }
            
            _view.ShowLine(line.CharacterName, line.TextWithoutCharacterName.Text);

            // RevealLineAsync restores full visibility in its finally, so the waits below always
            // see the whole line.
            if (_view.Settings.UseTypewriter)
                await RevealLineAsync(token);
            
            if (token.IsNextContentRequested)
                return;
            
            if (_advanceMode == DialogueAdvanceMode.Timed)
            {
                // Unscaled time keeps the countdown running when Time.timeScale is zero.
                float hideAt = Time.unscaledTime + _secondsPerLine;
                
                while (!token.IsNextContentRequested && Time.unscaledTime < hideAt)
                    await Awaitable.NextFrameAsync();
                
                return;
            }
            
            // A line tagged lastline returns right after display, with no advance button and no
            // wait.
            if (Array.IndexOf(line.Metadata, "lastline") >= 0)
                return;
            
            // RunContinuationsAsynchronously keeps the awaiting code from resuming inside the
            // click handler or the cancellation callback.
            var next = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            UnityAction advance = () =>
            {
                // Ignores a click in the frame typing finished, so the press that completed the
                // reveal does not also advance.
                if (Time.frameCount != _confirmationBlockedFrame)
                    next.TrySetResult(true);
            };
            
            ShowAdvance(false, advance);
            
            try
            {
                // Cancellation resolves the wait with false, and the registration is disposed
                // before the listener is removed.
                using (token.NextContentToken.Register(() => next.TrySetResult(false)))
                    await next.Task;
            }
            finally
            {
                // Removes exactly this listener, so later ShowAdvance calls don't accumulate stale
                // callbacks.
                _view.HideAdvance(advance);
            }
        }

        /// <summary>
        /// Accepts only tags shaped cue_START_END with integer milliseconds, START at least 0 and
        /// END greater than START; the first valid tag wins. Example: cue_0_800 gives 0 and 800,
        /// while cue_900_100 and cue_5 are skipped.
        /// </summary>
        private static bool TryGetCue(string[] metadata, out int start, out int end)
        {
            foreach (var tag in metadata)
            {
                if (!tag.StartsWith("cue_", StringComparison.Ordinal))
                    continue;
                
                var values = tag.Split('_');
                
                if (values.Length == 3
                    && int.TryParse(values[1], out start)
                    && int.TryParse(values[2], out end)
                    && start >= 0
                    && end > start)
                    return true;
            }
            
            start = end = 0;
            return false;
        }

        private async YarnTask RevealLineAsync(LineCancellationToken token)
        {
            int characterCount = _view.GetCharacterCount();
            
            // An empty line or an earlier hurry-up request leaves the text fully visible, as
            // ShowLine left it.
            if (characterCount == 0 || token.IsHurryUpRequested)
                return;
            
            bool skip = false;
            UnityAction finishTyping = () => skip = true;
            
            _view.VisibleCharacters = 0;

            // Only Manual mode offers a skip button; in Timed mode typing runs to the end unless
            // hurried.
            bool canSkip = _advanceMode == DialogueAdvanceMode.Manual;
            
            if (canSkip)
                ShowAdvance(true, finishTyping);
            
            try
            {
                float visibleCharacters = 0;
                float speed = _view.Settings.CharactersPerSecond;
                
                while (!skip && !token.IsHurryUpRequested && visibleCharacters < characterCount)
                {
                    await Awaitable.NextFrameAsync();
                    // Fractions accumulate across frames. Example: at 40 characters per second and
                    // 0.02 seconds per frame, each frame adds 0.8, so the visible count goes 0, 1,
                    // 2, 3 over four frames.
                    visibleCharacters += Time.unscaledDeltaTime * speed;
                    _view.VisibleCharacters = Mathf.Min(characterCount, (int)visibleCharacters);
                }
            }
            finally
            {
                // Runs on skip, completion and cancellation alike, blocking this frame so the skip
                // press cannot also hit the advance button shown next.
                _confirmationBlockedFrame = Time.frameCount;
                _view.VisibleCharacters = int.MaxValue;
                
                if (canSkip)
                    _view.HideAdvance(finishTyping);
            }
        }

        public override async YarnTask<DialogueOption> RunOptionsAsync(
            DialogueOption[] options,
            LineCancellationToken token)
        {
            _presentingContent = true;
            
            var selection = new TaskCompletionSource<DialogueOption>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            try
            {
                // Unavailable options get no button, and each callback captures its own option.
                foreach (var option in options)
                    if (option.IsAvailable)
                        _view.AddChoice(
                            option.Line.TextWithoutCharacterName.Text,
                            () =>
                            {
                                if (Time.frameCount != _confirmationBlockedFrame)
                                    selection.TrySetResult(option);
                            });
            
                // No available option, including an empty array, returns null; the finally still
                // clears the view.
                if (!_view.HasChoices)
                    return null;

                if (_advanceMode == DialogueAdvanceMode.Timed)
                {
                    // In Timed mode the input callback and shortcuts are on only while choices are
                    // visible and are turned off again in finally.
                    _setDialogueInput?.Invoke(true);
                    SetShortcuts(true);
                }
                
                // Blocks this frame so the press that led here cannot pick a choice at once.
                _confirmationBlockedFrame = Time.frameCount;
                _view.ShowChoices();
            
                // Cancellation resolves the selection with null.
                using (token.NextContentToken.Register(() => selection.TrySetResult(null)))
                    return await selection.Task;
            }
            finally
            {
                _view.ClearChoices();
                
                if (_advanceMode == DialogueAdvanceMode.Timed)
                {
                    SetShortcuts(false);
                    _setDialogueInput?.Invoke(false);
                }
                
                _presentingContent = false;
            }
        }

        private void SetShortcuts(bool enabled)
        {
            if (enabled)
            {
                // Blocks the current frame so Update does not act on a press from the frame the
                // shortcuts were enabled.
                _confirmationBlockedFrame = Time.frameCount;
                _confirm.Enable();
                _previousChoice.Enable();
                _nextChoice.Enable();
                return;
            }
            
            _confirm.Disable();
            _previousChoice.Disable();
            _nextChoice.Disable();
        }

        private void Update()
        {
            // The null check covers frames before Initialize. Previous and next take priority over
            // confirm, so at most one shortcut acts per frame.
            var confirm = _confirm;
            
            if (confirm == null
                || !confirm.enabled
                || Time.frameCount == _confirmationBlockedFrame)
                return;
            
            if (_previousChoice.WasPressedThisFrame())
                _view.MoveChoice(-1);
            else if (_nextChoice.WasPressedThisFrame())
                _view.MoveChoice(1);
            else if (confirm.WasPressedThisFrame())
                _view.Confirm();
        }

        private void OnDestroy()
        {
            // Unity's bool check skips cleanup when Initialize never ran or the clone is already
            // gone.
            if (!_actions)
                return;
            
            _actions.Disable();
            Destroy(_actions);
        }

        private void ShowAdvance(bool isTyping, UnityAction click)
        {
            // The hint shows the first binding of Confirm, or a default binding if it has none.
            var binding = _confirm.bindings.Count > 0
                ? _confirm.bindings[0]
                : default;
            
            _view.ShowAdvance(isTyping, binding, _icons, click);
        }
    }
}
