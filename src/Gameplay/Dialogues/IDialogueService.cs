/*
 * Plays a dialogue node by ID and returns its outcome as a Task of DialogueResult. One overload
 * also sets the advance mode and seconds per line. The voiced overload takes an AudioSource and
 * clip and puts the optional token before the nullable subtitle colour, so a caller who passes a
 * colour must name it or pass a token.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Dialogues
{
    public interface IDialogueService
    {
        Task<DialogueResult> PlayAsync(string nodeId, CancellationToken cancellationToken = default);

        Task<DialogueResult> PlayAsync(
            string nodeId,
            DialogueAdvanceMode advanceMode,
            float secondsPerLine,
            CancellationToken cancellationToken = default);

        Task<DialogueResult> PlayVoicedAsync(
            string nodeId,
            AudioSource source,
            AudioClip clip,
            CancellationToken cancellationToken = default,
            Color? subtitleColor = null);
    }
}
