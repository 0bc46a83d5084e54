/*
 * Makes an object react to axe hits in one of two ways. If it has a valid fragments child, the
 * first allowed hit breaks it: the intact object is swapped for its fragments. Without fragments,
 * each hit flashes the renderer in a hit color for a short time. The optional break predicate is
 * checked on every hit, and it can block the hit entirely. Other stove code can read the
 * fragments' FuelItem components through GetFragmentFuel.
 */
using UnityEngine;
using UnityEngine.Events;
using _Project.Develop.Runtime.Gameplay.Stove;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [DisallowMultipleComponent]
    public sealed class AxeHitTarget : MonoBehaviour
    {
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        [SerializeField] private Renderer _hitRenderer;
        [SerializeField] private Color _hitColor = new(1, 0.62f, 0.24f);
        [Header("Destruction"), SerializeField,
            Tooltip("Optional inactive child containing the physical fragments.")]
        private Transform _fragments;
        [SerializeField] private UnityEvent<float> _onHit = new();
        [SerializeField] private UnityEvent _onBroken = new();

        private MaterialPropertyBlock _originalProperties;
        private MaterialPropertyBlock _hitProperties;
        private float _flashUntil;
        private bool _isBroken;
        private System.Func<bool> _canBreak;

        /// <summary>
        /// Only stores the references. Unlike Awake, it does not check that the fragments are a
        /// child of this object and does not deactivate them.
        /// </summary>
        internal void ConfigureFragments(Transform fragments, Renderer surface,
            System.Func<bool> canBreak)
        {
            _fragments = fragments;
            _hitRenderer = surface;
            _canBreak = canBreak;
        }

        internal bool IsBroken => _isBroken;

        internal bool HasFragments => _fragments != null;

        internal FuelItem[] GetFragmentFuel()
        {
            // Passing true includes inactive children, so the fragments can be read while they are
            // still hidden before the break.
            return _fragments != null
                ? _fragments.GetComponentsInChildren<FuelItem>(true)
                : System.Array.Empty<FuelItem>();
        }

        private void Awake()
        {
            if (_fragments == null)
                return;

            // A fragments transform that is this object itself, or that sits outside its
            // hierarchy, is dropped. The object then falls back to flash-only hits.
            if (_fragments == transform || !_fragments.IsChildOf(transform))
            {
                Debug.LogWarning(
                    "Axe hit fragments must be a child of the intact object.",
                    this);
                _fragments = null;
                return;
            }

            _fragments.gameObject.SetActive(false);
        }

        internal void Hit(float speed)
        {
            // A predicate that returns false blocks the hit, and so does a broken object. A
            // missing predicate allows it.
            if (_isBroken || _canBreak?.Invoke() == false)
                return;

            if (_fragments != null)
            {
                _isBroken = true;
                // The fragments are detached while keeping their world pose, so they stay visible
                // once this object is deactivated below.
                _fragments.SetParent(transform.parent, true);
                AudioClip audio = Resources.Load<AudioClip>("Story/Audio/WoodBreak");
                if (audio != null)
                    AudioSource.PlayClipAtPoint(audio, transform.position, 0.38f);
                // Deactivating runs OnDisable, which clears any flash still showing. Both events
                // are still raised afterwards for this break.
                gameObject.SetActive(false);
                _fragments.gameObject.SetActive(true);
                _onHit.Invoke(speed);
                _onBroken.Invoke();
                return;
            }

            if (_hitRenderer != null)
            {
                _hitProperties ??= new MaterialPropertyBlock();
                // Zero means no flash is showing, so the original block is captured only at the
                // start of a flash. A second hit during a flash would otherwise save the hit color
                // as the original. For example, a hit at 3.0 s flashes until 3.15 s, and a hit at
                // 3.1 s extends the flash to 3.25 s.
                if (_flashUntil == 0)
                {
                    _originalProperties ??= new MaterialPropertyBlock();
                    _hitRenderer.GetPropertyBlock(_originalProperties);
                }

                _hitRenderer.GetPropertyBlock(_hitProperties);
                _hitProperties.SetColor(BaseColor, _hitColor);
                _hitRenderer.SetPropertyBlock(_hitProperties);
                _flashUntil = Time.time + 0.15f;
            }

            _onHit.Invoke(speed);
        }

        private void Update()
        {
            if (_flashUntil > 0 && Time.time >= _flashUntil)
                ClearFlash();
        }

        private void OnDisable()
        {
            ClearFlash();
        }

        private void ClearFlash()
        {
            // Restores the block saved when the flash started. Resetting the timer to zero lets
            // the next hit capture a fresh original.
            if (_flashUntil > 0 && _hitRenderer != null)
                _hitRenderer.SetPropertyBlock(_originalProperties);
            _flashUntil = 0;
        }
    }
}
