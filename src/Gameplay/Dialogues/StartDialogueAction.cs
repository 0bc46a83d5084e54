/*
 * Interaction action that plays one Yarn node through the dialogue service and maps the outcome to
 * an InteractionResult. The caller's token and the component's destruction both cancel playback.
 * In Timed mode the context's interrupts also cancel the current attempt. An attempt cancelled
 * that way restarts from the node, so the dialogue repeats until it ends with another result or
 * the outer tokens cancel.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    [AddComponentMenu("Interaction/Actions/Start Dialogue")]
    public sealed class StartDialogueAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField]
        private string _nodeId;
        
        [SerializeField]
        private DialogueAdvanceMode _advanceMode;

        [SerializeField, Min(.1f)]
        [Tooltip("Seconds each fully revealed line stays visible in Timed mode.")]
        private float _secondsPerLine = 3;
        
        /// <summary>
        /// Null until DialogueModule.BindSceneActions calls Initialize; ExecuteAsync then reports
        /// Unavailable.
        /// </summary>
        private IDialogueService _dialogues;

        public void Initialize(IDialogueService dialogues)
        {
            _dialogues = dialogues;
        }

        public async Task<InteractionResult> ExecuteAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            if (_dialogues == null)
                return InteractionResult.Unavailable("Сервис диалогов не подключён.");
            
            DialogueResult result = await PlayAsync(context, cancellationToken);
            
            // Caller cancellation throws even after the service returned, so the caller gets
            // OperationCanceledException instead of a Rejected result.
            cancellationToken.ThrowIfCancellationRequested();
            
            // Results not listed fall through to Failed, naming the node id.
            return result switch
            {
                DialogueResult.Completed => InteractionResult.Success(),
                DialogueResult.Cancelled => InteractionResult.Rejected("Разговор прерван."),
                DialogueResult.Busy => InteractionResult.Rejected("Уже идёт разговор."),
                DialogueResult.Unavailable => InteractionResult.Unavailable("Разговор сейчас недоступен."),
                _ => InteractionResult.Failed($"Не удалось запустить диалог '{_nodeId}'."),
            };
        }

        private async Task<DialogueResult> PlayAsync(
            InteractionContext context,
            CancellationToken cancellationToken)
        {
            using CancellationTokenSource lifetime =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, destroyCancellationToken);
            
            // Manual dialogues ignore interrupts.
            InteractionInterrupts interrupts = _advanceMode == DialogueAdvanceMode.Timed
                ? context.Interrupts
                : null;
            
            while (!lifetime.IsCancellationRequested)
            {
                using CancellationTokenSource playback =
                    CancellationTokenSource.CreateLinkedTokenSource(lifetime.Token);
                
                if (interrupts != null)
                    interrupts.Requested += playback.Cancel;
                
                DialogueResult result;
                
                try
                {
                    result = await _dialogues.PlayAsync(
                        _nodeId,
                        _advanceMode,
                        _secondsPerLine,
                        playback.Token);
                }
                finally
                {
                    // Unsubscribes before the source is disposed, so a later interrupt cannot call
                    // Cancel on a disposed source.
                    if (interrupts != null)
                        interrupts.Requested -= playback.Cancel;
                }
                
                // Returns every result except Cancelled with this attempt's token cancelled; a
                // Cancelled reported while the token is still live is returned as is.
                if (result != DialogueResult.Cancelled || !playback.IsCancellationRequested)
                    return result;
            }
            
            // Reached only after the caller's token or destruction cancelled the outer source.
            return DialogueResult.Cancelled;
        }
    }
}
