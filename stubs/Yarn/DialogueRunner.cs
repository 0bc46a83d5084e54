// Stand-in for Yarn Spinner's DialogueRunner and presenter API (Yarn Spinner): runs a node's lines and options through presenters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Yarn.Markup;

namespace Yarn.Unity
{
    public sealed class LocalizedLine
    {
        public string TextID { get; set; }

        public string CharacterName { get; set; }

        public MarkupParseResult TextWithoutCharacterName { get; set; }

        // The line's tags without '#'.
        public string[] Metadata { get; set; } = Array.Empty<string>();
    }

    public sealed class DialogueOption
    {
        public int DialogueOptionID { get; set; }

        public LocalizedLine Line { get; set; }

        /// <summary>
        /// IsAvailable is fixed at true in this stub, and its parser reads no option conditions; in
        /// Yarn Spinner, an option whose condition fails is delivered with IsAvailable false.
        /// </summary>
        public bool IsAvailable { get; } = true;
    }

    // Next content is requested when an option is chosen or the runner stops; it implies hurry-up.
    public readonly struct LineCancellationToken
    {
        public LineCancellationToken(CancellationToken nextContentToken, CancellationToken hurryUpToken)
        {
            NextContentToken = nextContentToken;
            HurryUpToken = hurryUpToken;
        }

        public CancellationToken NextContentToken { get; }

        public CancellationToken HurryUpToken { get; }

        public bool IsNextContentRequested => NextContentToken.IsCancellationRequested;

        public bool IsHurryUpRequested => HurryUpToken.IsCancellationRequested || IsNextContentRequested;
    }

    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public abstract YarnTask OnDialogueStartedAsync();

        public abstract YarnTask OnDialogueCompleteAsync();

        public virtual YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token) => YarnTask.CompletedTask;

        public virtual YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] dialogueOptions, LineCancellationToken cancellationToken) =>
            YarnTask.FromResult<DialogueOption>(null);
    }

    // Prefab fields: "yarnProject" ({"asset": "Dialogues/Story"}), "dialoguePresenters" (refs).
    public sealed class DialogueRunner : MonoBehaviour
    {
        [SerializeField] internal YarnProject yarnProject;
        [SerializeField] internal DialoguePresenterBase[] dialoguePresenters = Array.Empty<DialoguePresenterBase>();
        private CancellationTokenSource _stop;
        private Task _dialogue;

        public YarnProject YarnProject
        {
            get => yarnProject;
            set => yarnProject = value;
        }

        public DialoguePresenterBase[] DialoguePresenters
        {
            get => dialoguePresenters;
            set => dialoguePresenters = value ?? Array.Empty<DialoguePresenterBase>();
        }

        public bool IsDialogueRunning { get; private set; }

        // Completes when the current (or last) dialogue ends; faults if a presenter failed.
        public YarnTask DialogueTask => new(_dialogue);

        // Completes once every presenter has started; the node then runs on its own.
        public YarnTask StartDialogue(string nodeName)
        {
            if (IsDialogueRunning)
            {
                throw new InvalidOperationException($"Can't start dialogue '{nodeName}': a dialogue is already running.");
            }
            if (yarnProject == null || nodeName == null || !yarnProject.Program.Nodes.TryGetValue(nodeName, out List<Program.Step> steps))
            {
                throw new ArgumentException($"No node named '{nodeName}' in the Yarn project.", nameof(nodeName));
            }
            var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            IsDialogueRunning = true;
            _stop = new CancellationTokenSource();
            _dialogue = RunAsync(steps, _stop.Token, started);
            return new YarnTask(started.Task);
        }

        // Cancels the current line or options and completes once the presenters have been told the dialogue is over.
        public async YarnTask Stop()
        {
            if (!IsDialogueRunning)
            {
                return;
            }
            _stop.Cancel();
            try
            {
                await _dialogue;
            }
            catch (Exception)
            {
                // The failure is reported through DialogueTask.
            }
        }

        private void OnDestroy() => _stop?.Cancel();

        private IEnumerable<DialoguePresenterBase> Presenters => dialoguePresenters.Where(p => p != null);

        private async Task RunAsync(List<Program.Step> steps, CancellationToken stop, TaskCompletionSource started)
        {
            try
            {
                await Task.WhenAll(Presenters.Select(p => p.OnDialogueStartedAsync().AsTask()));
                started.TrySetResult();
                await RunStepsAsync(steps, stop);
            }
            catch (Exception) when (stop.IsCancellationRequested)
            {
                // Stopped: presenters may throw on cancellation.
            }
            finally
            {
                started.TrySetResult();
                try
                {
                    await Task.WhenAll(Presenters.Select(p => p.OnDialogueCompleteAsync().AsTask()));
                }
                finally
                {
                    IsDialogueRunning = false;
                }
            }
        }

        // Returns false when the dialogue was stopped or no option was chosen.
        private async Task<bool> RunStepsAsync(List<Program.Step> steps, CancellationToken stop)
        {
            foreach (Program.Step step in steps)
            {
                if (stop.IsCancellationRequested)
                {
                    return false;
                }
                if (step.Options == null)
                {
                    LocalizedLine line = ToLine(step);
                    await RunContentAsync(stop, token => Presenters.Select(p => p.RunLineAsync(line, token).AsTask()));
                    continue;
                }
                DialogueOption[] options = step.Options
                    .Select((o, i) => new DialogueOption { DialogueOptionID = i, Line = ToLine(o) }).ToArray();
                DialogueOption chosen = null;
                await RunContentAsync(stop, token => Presenters.Select(p => (Task)p.RunOptionsAsync(options, token).AsTask()),
                    option => chosen = option);
                if (chosen == null || !await RunStepsAsync(step.Options[chosen.DialogueOptionID].Body, stop))
                {
                    return false;
                }
            }
            return true;
        }

        // Runs one line or option set on every presenter and waits for all of them. The first option
        // returned (or a failure) requests next content from the others.
        private static async Task RunContentAsync(CancellationToken stop, Func<LineCancellationToken, IEnumerable<Task>> start,
            Action<DialogueOption> choose = null)
        {
            using var next = CancellationTokenSource.CreateLinkedTokenSource(stop);
            using var hurry = CancellationTokenSource.CreateLinkedTokenSource(next.Token);
            List<Task> all = start(new LineCancellationToken(next.Token, hurry.Token)).ToList();
            var pending = new List<Task>(all);
            while (pending.Count > 0)
            {
                Task finished = await Task.WhenAny(pending);
                pending.Remove(finished);
                if (next.IsCancellationRequested)
                {
                    continue;
                }
                if (finished is Task<DialogueOption> { IsCompletedSuccessfully: true, Result: { } option })
                {
                    choose(option);
                    next.Cancel();
                }
                else if (!finished.IsCompletedSuccessfully)
                {
                    next.Cancel();
                }
            }
            await Task.WhenAll(all);
        }

        private static LocalizedLine ToLine(Program.Step step)
        {
            string withoutName = step.Speaker == null ? step.Text : step.Text[(step.Text.IndexOf(':') + 1)..].TrimStart();
            return new LocalizedLine
            {
                TextID = step.Id,
                CharacterName = step.Speaker,
                TextWithoutCharacterName = new MarkupParseResult(withoutName),
                Metadata = step.Tags
            };
        }
    }
}
