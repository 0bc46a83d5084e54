/*
 * Plays Yarn dialogue nodes through a DialogueRunner and presenter, one at a time, and reports the
 * outcome as a DialogueResult instead of throwing. Each play validates state, input mode and node,
 * then links the caller's token with the runner's destroy token. It switches input to UI when the
 * player advances lines, optionally schedules a voice clip, starts the node and polls until the
 * dialogue ends or the session is cancelled. A cancel press, an input mode change, Dispose and
 * caller cancellation each end the session. Cleanup stops the runner, waits for the presenter and
 * restores input and cursor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Utilities.Input.Common;
using UnityEngine;
using Yarn;
using Yarn.Unity;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public sealed class YarnDialogueService : IDialogueService, IDisposable
    {
        private readonly DialogueRunner _runner;
        private readonly DialoguePresenter _panel;
        private readonly ICommonInput _input;
        private CancellationTokenSource _active;
        private bool _disposed;

        public YarnDialogueService(DialogueRunner runner, DialoguePresenter panel, ICommonInput input)
        {
            _runner = runner;
            _panel = panel;
            _input = input;
        }

        public Task<DialogueResult> PlayAsync(string nodeId, CancellationToken cancellationToken = default)
        {
            // Manual advance. The 3 seconds per line only matters in timed mode, so it isn't
            // validated here.
            return PlayAsync(nodeId, DialogueAdvanceMode.Manual, 3f, cancellationToken);
        }

        public Task<DialogueResult> PlayAsync(
            string nodeId,
            DialogueAdvanceMode advanceMode,
            float secondsPerLine,
            CancellationToken cancellationToken = default)
        {
            return PlayCoreAsync(nodeId, advanceMode, secondsPerLine,
                null, null, cancellationToken, null);
        }

        public Task<DialogueResult> PlayVoicedAsync(
            string nodeId,
            AudioSource source,
            AudioClip clip,
            CancellationToken cancellationToken = default,
            Color? subtitleColor = null)
        {
            // A missing source or clip returns Unavailable before the runner is touched.
            if (source == null || clip == null)
            {
                return Task.FromResult(DialogueResult.Unavailable);
            }

            return PlayCoreAsync(nodeId, DialogueAdvanceMode.Timed, 3f,
                source, clip, cancellationToken, subtitleColor);
        }

        private async Task<DialogueResult> PlayCoreAsync(
            string nodeId,
            DialogueAdvanceMode advanceMode,
            float secondsPerLine,
            AudioSource voice,
            AudioClip clip,
            CancellationToken cancellationToken,
            Color? subtitleColor)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return DialogueResult.Cancelled;
            }

            if (_disposed || _runner == null || !_runner.isActiveAndEnabled || _panel == null)
            {
                return DialogueResult.Unavailable;
            }

            // _active is set while this service runs a session; IsDialogueRunning also catches
            // dialogue started elsewhere.
            if (_active != null || _runner.IsDialogueRunning)
            {
                return DialogueResult.Busy;
            }

            bool voiced = voice != null;
            CommonInputMode originalMode = _input.CurrentMode;
            // Unvoiced dialogue starts only from gameplay mode, while voiced dialogue may play in
            // any mode.
            if (!voiced && originalMode != CommonInputMode.Gameplay)
            {
                return DialogueResult.Unavailable;
            }

            // Timed mode needs at least 0.1 s per line; 0.05 or NaN returns Failed.
            if ((advanceMode != DialogueAdvanceMode.Manual
                    && advanceMode != DialogueAdvanceMode.Timed)
                || (advanceMode == DialogueAdvanceMode.Timed
                    && (!float.IsFinite(secondsPerLine) || secondsPerLine < 0.1f)))
            {
                return DialogueResult.Failed;
            }

            YarnProject project = _runner.YarnProject;
            // The node must exist in a compiled, non-empty program; otherwise an error is logged
            // and Failed is returned.
            if (string.IsNullOrWhiteSpace(nodeId) || project == null
                || project.compiledYarnProgram == null
                || project.compiledYarnProgram.Length == 0
                || Array.IndexOf(project.NodeNames, nodeId) < 0)
            {
                Debug.LogError($"Yarn dialogue node is unavailable: '{nodeId}'.",
                    _runner);
                return DialogueResult.Failed;
            }

            // Saved so the cursor can be restored when dialogue input is released.
            CursorLockMode previousLock = Cursor.lockState;
            bool previousVisibility = Cursor.visible;

            // The link makes destroying the runner cancel the session as well; the source is
            // disposed when the method exits.
            using var session = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken, _runner.destroyCancellationToken);
            try
            {
                _active = session;
                bool usesDialogueInput = false;

                // Idempotent toggle, also handed to the presenter. It records the new state before
                // calling SetMode, so CancelOnFocusLoss already expects that mode. Releasing input
                // restores gameplay and the cursor only if the mode is still UI and the service
                // isn't disposed.
                void SetDialogueInput(bool enabled)
                {
                    if (enabled == usesDialogueInput)
                    {
                        return;
                    }

                    usesDialogueInput = enabled;
                    if (enabled)
                    {
                        _input.CancelPressed += Cancel;
                        _input.SetMode(CommonInputMode.UI);
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;
                    }
                    else
                    {
                        _input.CancelPressed -= Cancel;
                        if (!_disposed && _input.CurrentMode == CommonInputMode.UI)
                        {
                            _input.SetMode(CommonInputMode.Gameplay);
                            Cursor.lockState = previousLock;
                            Cursor.visible = previousVisibility;
                        }
                    }
                }

                // Cancels when the mode leaves the expected one. Voiced sessions expect the
                // original mode; others expect the mode this session has set.
                void CancelOnFocusLoss()
                {
                    CommonInputMode expected = voiced
                        ? originalMode
                        : usesDialogueInput
                            ? CommonInputMode.UI
                            : CommonInputMode.Gameplay;
                    if (_input.CurrentMode != expected)
                    {
                        session.Cancel();
                    }
                }

                try
                {
                    _panel.ConfigurePlayback(
                        advanceMode,
                        secondsPerLine,
                        SetDialogueInput);
                    double voiceEnd = 0;
                    if (voiced)
                    {
                        voice.clip = clip;
                        // The clip is scheduled 0.1 s ahead on the DSP clock, and the presenter
                        // gets the same start for subtitle timing. A 4.2 s clip started at 100.1
                        // gives voiceEnd 104.3.
                        double start = AudioSettings.dspTime + 0.1;
                        voiceEnd = start + clip.length;
                        _panel.ConfigureVoiceTiming(start, subtitleColor);
                        voice.PlayScheduled(start);
                    }
                    else
                    {
                        // Manual unvoiced dialogue takes UI input; timed unvoiced dialogue leaves
                        // gameplay input as it is.
                        SetDialogueInput(advanceMode == DialogueAdvanceMode.Manual);
                    }
                    // Subscribed after the initial mode switch, so that switch can't cancel the
                    // session.
                    _input.ModeChanged += CancelOnFocusLoss;

                    await _runner.StartDialogue(nodeId);

                    Task completion = WaitForDialogueAsync();
                    // Polls with Task.Yield instead of a plain await, so cancellation can return
                    // even while the runner's task is still pending.
                    while (!completion.IsCompleted && !session.IsCancellationRequested)
                    {
                        await Task.Yield();
                    }
                    if (session.IsCancellationRequested)
                    {
                        return DialogueResult.Cancelled;
                    }

                    // Awaited again so that an exception from the dialogue reaches the catch
                    // below.
                    await completion;

                    // Voiced sessions wait for the clip to end even after the text has finished.
                    while (voiced && AudioSettings.dspTime < voiceEnd
                        && !session.IsCancellationRequested)
                    {
                        await Awaitable.NextFrameAsync(default);
                    }

                    return session.IsCancellationRequested
                        ? DialogueResult.Cancelled
                        : DialogueResult.Completed;
                }
                catch (Exception exception)
                {
                    // Any exception raised after cancellation is reported as Cancelled rather than
                    // logged.
                    if (session.IsCancellationRequested)
                    {
                        return DialogueResult.Cancelled;
                    }

                    Debug.LogException(exception);
                    return DialogueResult.Failed;
                }
                finally
                {
                    try
                    {
                        // Runs on every exit path. Default tokens keep the wait for the presenter
                        // from being cut short.
                        if (_runner != null && _runner.IsDialogueRunning)
                        {
                            await _runner.Stop();
                        }

                        while (_panel != null && _panel.IsPresentingContent)
                        {
                            await Awaitable.NextFrameAsync(default);
                        }
                    }
                    finally
                    {
                        // The inner finally detaches handlers and restores input even if stopping
                        // the runner throws.
                        _input.ModeChanged -= CancelOnFocusLoss;
                        if (_panel != null)
                        {
                            _panel.ClearPlayback();
                        }

                        if (voiced && voice != null)
                        {
                            voice.Stop();
                            voice.clip = null;
                        }

                        SetDialogueInput(false);
                    }
                }
            }
            finally
            {
                // Cleared last so that a new session can start only after cleanup has finished.
                _active = null;
            }
        }

        private async Task WaitForDialogueAsync()
        {
            await _runner.DialogueTask;
        }

        private void Cancel()
        {
            // Cancels only the current session, if one is running.
            _active?.Cancel();
        }

        public void Dispose()
        {
            // Set before cancelling, so the session's cleanup leaves input and cursor untouched.
            _disposed = true;
            Cancel();
        }
    }
}
