/*
 * Plays an assigned clip once through the sibling AudioSource and reports success right after
 * starting it, without waiting for the clip to finish.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>
    /// Воспроизводит AudioSource один раз и завершается сразу по его команде запуска.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public sealed class PlaySoundInteractionAction : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField, Range(0.0f, 1.0f)] private float _volume = 1.0f;

        private AudioSource _source;

        /// <summary>
        /// Called by the editor when the component is added or reset: disables play-on-awake and
        /// makes the source fully 3D.
        /// </summary>
        private void Reset()
        {
            AudioSource source = GetComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 1.0f;
        }

        private void Awake()
        {
            _source = GetComponent<AudioSource>();
            _source.playOnAwake = false;
        }

        public Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_clip == null)
                return Task.FromResult(InteractionResult.Failed("Не назначен звуковой клип."));
            // Fetches the source lazily in case ExecuteAsync runs before Awake has cached it.
            if (_source == null)
                _source = GetComponent<AudioSource>();
            // A missing or disabled source yields Unavailable rather than Failed.
            if (_source == null || !_source.isActiveAndEnabled)
                return Task.FromResult(InteractionResult.Unavailable("Источник звука недоступен."));

            // PlayOneShot scales the clip by the volume field, which the Inspector limits to 0 to
            // 1.
            _source.PlayOneShot(_clip, _volume);
            return Task.FromResult(InteractionResult.Success());
        }
    }
}
