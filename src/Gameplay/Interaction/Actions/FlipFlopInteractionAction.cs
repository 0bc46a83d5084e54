/*
 * Alternates between two lists of actions: each successful run flips which list runs next. A
 * failed run leaves the choice unchanged. When interrupts are enabled, an interrupt request while
 * a branch runs cancels only that branch and starts the other one in the same call. _isRunning
 * blocks overlapping calls, and _branchOperation is the token source RequestSwitch cancels.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Interaction/Actions/Flip Flop")]
    public sealed class FlipFlopInteractionAction : MonoBehaviour, IInteractionActionGroup,
        IInteractionAction
    {
        [SerializeField] private MonoBehaviour[] _branchA = Array.Empty<MonoBehaviour>();
        [SerializeField] private MonoBehaviour[] _branchB = Array.Empty<MonoBehaviour>();
        [SerializeField, Tooltip("Switch branches when the player interacts again while a branch is running.")] private bool _allowInterrupt;
        private bool _nextIsB;
        private bool _isRunning;
        private bool _switchRequested;
        private CancellationTokenSource _branchOperation;

        /// <summary>
        /// Yields every action from branch A and then from branch B, so code reading this group
        /// sees both branches.
        /// </summary>
        IEnumerable<MonoBehaviour> IInteractionActionGroup.ReferencedActions
        {
            get
            {
                foreach (MonoBehaviour action in _branchA)
                    yield return action;
                foreach (MonoBehaviour action in _branchB)
                    yield return action;
            }
        }

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A second interaction while a branch runs is refused, not queued.
            if (_isRunning)
                return InteractionResult.Unavailable("Ветка Flip Flop уже выполняется.");
            if (_branchA.Length == 0 || _branchB.Length == 0)
                return InteractionResult.Failed("Для Flip Flop нужно настроить обе ветки.");

            _isRunning = true;
            // With _allowInterrupt off, interrupts stays null, so there is no subscription, no
            // linked source, and RequestSwitch never fires.
            InteractionInterrupts interrupts = _allowInterrupt ? context.Interrupts : null;
            if (interrupts != null)
                interrupts.Requested += RequestSwitch;
            try
            {
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    using CancellationTokenSource operation = interrupts != null
                        ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)
                        : null;
                    CancellationToken branchToken = operation?.Token ?? cancellationToken;
                    _branchOperation = operation;
                    _switchRequested = false;
                    try
                    {
                        InteractionResult result = await InteractionActionsRunner.ExecuteAsync(
                            _nextIsB ? _branchB : _branchA, context, branchToken);
                        // If a switch was requested just as the branch finished, this throw sends
                        // control to the switch handler and discards the result.
                        branchToken.ThrowIfCancellationRequested();
                        // Example: _nextIsB false runs A; success sets it true, so the next call
                        // runs B.
                        if (result.IsSuccess)
                            _nextIsB = !_nextIsB;
                        return result;
                    }
                    catch (OperationCanceledException)
                        when (_switchRequested && !cancellationToken.IsCancellationRequested)
                    {
                        _nextIsB = !_nextIsB;
                    }
                    finally
                    {
                        _branchOperation = null;
                    }
                }
            }
            finally
            {
                // Unsubscribing and clearing _isRunning happen on every exit path, including
                // exceptions and cancellation.
                if (interrupts != null)
                    interrupts.Requested -= RequestSwitch;
                _isRunning = false;
            }
        }

        private void RequestSwitch()
        {
            // Ignoring requests when nothing runs or the branch is already cancelled makes
            // repeated presses within one branch count as a single switch.
            if (_branchOperation == null || _branchOperation.IsCancellationRequested)
                return;
            _switchRequested = true;
            _branchOperation.Cancel();
        }
    }
}
