/*
 * Keeps the baby in a movable bundle that rests in the cradle. Each frame it drives the baby's
 * crying sound and face, and it lets the player pick the baby up, rock it and put it back through
 * an interaction collider around the cradle. Configure must run first because it builds the
 * bundle, the cry audio source and the cradle interaction, and Update does nothing until it has
 * run. BindPlayback supplies the camera, app state and mixer: without a camera the baby can't be
 * picked up or put back, and outside the Gameplay state the cry stays silent. UseAsync and
 * PutBackAsync share the _rocking and _held flags, which gate crying, each other and the prompt.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Stove;
using _Project.Develop.Runtime.UI.Gameplay;
using UnityEngine;
using UnityEngine.Audio;
using _Project.Develop.Runtime.Infrastructure.AppStates;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    public sealed class BabyCare : MonoBehaviour
    {
        private BabyFeedingIntake _feeding;
        private StoveController _stove;
        private GameFlowController _flow;
        private IDialogueService _dialogues;
        private StoryUse _interaction;
        private AppStateService _appState;
        private Camera _camera;
        private Transform _bundle;
        private BabyFace _face;
        private AudioSource _cry;
        /// <summary>
        /// Time.time until which crying is held off. Putting the baby back sets it 25 seconds
        /// ahead, and each day change clears it to zero.
        /// </summary>
        private float _soothedUntil;
        /// <summary>
        /// Blink timing: _nextBlink is when the next blink may start, and _blinkUntil is when the
        /// current one ends.
        /// </summary>
        private float _nextBlink;
        private float _blinkUntil;
        /// <summary>
        /// True while the pick-up or put-back animation runs. It silences crying and makes
        /// CanPickUp and CanPutBack false, so a second interaction can't overlap.
        /// </summary>
        private bool _rocking;
        private bool _held;
        private Transform _cradleAnchor;
        private BoxCollider _cradleCollider;
        private Transform _cradleParent;
        /// <summary>
        /// Local pose of the bundle under _cradleParent, captured in Configure. ReturnToCradle
        /// restores it each time the baby goes back.
        /// </summary>
        private Vector3 _cradlePosition;
        private Quaternion _cradleRotation;
        private Collider _headCollider;

        /// <summary>
        /// A null stove never makes the baby cry. Example: heat 35, baby not held or rocked and
        /// Time.time past _soothedUntil, so it cries; at heat 40 it stops.
        /// </summary>
        private bool IsCrying => _stove != null && _stove.Heat < 40f
            && !_rocking && !_held && Time.time >= _soothedUntil;
        /// <summary>
        /// On day 3 the baby can be picked up even while calm. On other days it can be picked up
        /// only while it is crying.
        /// </summary>
        private bool CanPickUp => !_held && !_rocking
            && (_flow.CurrentDay == 3 || IsCrying);
        /// <summary>
        /// Needs the bound camera within 1.6 units of the cradle anchor; it compares squared
        /// distances against 2.56.
        /// </summary>
        private bool CanPutBack => _held && !_rocking && IsNearCradle();

        internal void Configure(BabyFeedingIntake feeding, StoveController stove,
            GameFlowController flow, Transform blanket, Transform cradle,
            IDialogueService dialogues, Bounds head)
        {
            _feeding = feeding;
            _stove = stove;
            _flow = flow;
            _dialogues = dialogues;
            // Subscribed once here and removed in OnDestroy, so Configure is meant to run only
            // once.
            _flow.DayChanged += ResetDay;
            _nextBlink = Time.time + 2f;

            // The bundle is created beside this object, under the same parent, at the head's
            // center. Its parent and local pose then become the cradle home, and this object and
            // the blanket move into it so they travel together.
            _bundle = new GameObject("Baby Bundle").transform;
            _bundle.SetParent(transform.parent, false);
            _bundle.position = head.center;
            _cradleParent = _bundle.parent;
            _cradlePosition = _bundle.localPosition;
            _cradleRotation = _bundle.localRotation;
            _headCollider = GetComponent<Collider>();
            transform.SetParent(_bundle, true);
            // The blanket is moved only when it isn't already under the baby, since moving it
            // would pull it out of that hierarchy.
            if (blanket != null && !blanket.IsChildOf(transform))
            {
                blanket.SetParent(_bundle, true);
            }

            _face = GetComponentInChildren<BabyFace>();
            // Looping 3D source that starts silent. Update fades its volume in and out instead of
            // switching it abruptly.
            _cry = gameObject.AddComponent<AudioSource>();
            _cry.clip = Resources.Load<AudioClip>("Story/Audio/BabyCry");
            _cry.loop = true;
            _cry.playOnAwake = false;
            _cry.spatialBlend = 1f;
            _cry.minDistance = 1.1f;
            _cry.maxDistance = 12f;
            _cry.volume = 0f;

            _cradleAnchor = new GameObject(
                "Baby Cradle Interaction",
                typeof(BoxCollider)).transform;
            _cradleAnchor.SetParent(_cradleParent, false);
            // Uses the cradle renderer's bounds when one exists and otherwise the head bounds,
            // then always grows them to include the head.
            Bounds crib = cradle != null
                && cradle.TryGetComponent(out Renderer cribRenderer)
                    ? cribRenderer.bounds
                    : head;
            crib.Encapsulate(head);
            _cradleAnchor.position = crib.center + Vector3.up * 0.12f;
            _cradleCollider = _cradleAnchor.GetComponent<BoxCollider>();
            // Padded size with a floor. Example: a crib of 0.2×0.1×0.3 pads to 0.36×0.35×0.46, and
            // the minimum raises that to 0.45×0.37×0.5.
            _cradleCollider.size = Vector3.Max(
                crib.size + new Vector3(0.16f, 0.25f, 0.16f),
                new Vector3(0.45f, 0.37f, 0.5f));
            // Starts disabled; Update enables it only while a pick-up or put-back is possible.
            _cradleCollider.enabled = false;
            _interaction = _cradleAnchor.gameObject.AddComponent<StoryUse>();
            _interaction.Configure($"Взять ребёнка", () =>
                CanPickUp || CanPutBack, UseAsync);
            _cradleAnchor.gameObject.AddComponent<InteractionOutlineTarget>()
                .RefreshRenderers(cradle != null ? cradle : _bundle);
        }

        private void Update()
        {
            // Nothing runs before Configure has set the fields below.
            if (_feeding == null)
            {
                return;
            }

            bool crying = IsCrying;
            // A null app state, meaning BindPlayback hasn't run, compares unequal to Gameplay and
            // keeps the cry silent.
            bool playback = crying && _appState?.Current
                == AppState.Gameplay;
            _cradleCollider.enabled = CanPickUp || CanPutBack;
            _interaction.SetInteractionText(_held
                ? "Положить в люльку"
                : crying
                    ? $"Взять и укачать"
                    : "Взять ребёнка");
            // Fades at 1.6 per second, so rising from 0 to 0.68 takes about 0.43 s.
            _cry.volume = Mathf.MoveTowards(
                _cry.volume, playback ? 0.68f : 0f, Time.deltaTime * 1.6f);
            if (_cry.clip != null && playback && !_cry.isPlaying)
            {
                _cry.Play();
            }

            // Stops only once the fade has reached zero, so the cry fades out instead of cutting
            // off.
            if (_cry.isPlaying && !playback && _cry.volume <= 0f)
            {
                _cry.Stop();
            }
            // Blinks are scheduled only while the baby is awake and calm. Each blink lasts 0.15 s,
            // and the next one comes 2.7 to 5 s later.
            if (!_feeding.IsFed && !crying && Time.time >= _nextBlink)
            {
                _blinkUntil = Time.time + 0.15f;
                _nextBlink = Time.time + UnityEngine.Random.Range(2.7f, 5f);
            }

            // The sleeping face shows while the baby is fed, rocked or held; Show gives crying
            // priority over it.
            _face?.Show(crying, _feeding.IsFed || _rocking || _held,
                Time.time < _blinkUntil);
        }

        /// <summary>
        /// Entry point for the cradle interaction. It puts the baby back when that is allowed and
        /// otherwise tries to pick it up.
        /// </summary>
        private async Task<InteractionResult> UseAsync(
            CancellationToken token)
        {
            if (CanPutBack)
            {
                return await PutBackAsync(token);
            }

            Camera viewpoint = _camera;
            if (!CanPickUp || viewpoint == null)
            {
                return InteractionResult.Unavailable(
                    "Сейчас ребёнка нельзя взять.");
            }

            // Read before _rocking is set, because setting _rocking makes IsCrying false.
            bool consoling = IsCrying;
            _rocking = true;
            try
            {
                _held = true;
                if (_headCollider != null)
                {
                    _headCollider.enabled = false;
                }

                // Reparents while keeping the world pose, then animates from that local pose to a
                // fixed held offset in front of the camera.
                _bundle.SetParent(viewpoint.transform, true);
                Vector3 start = _bundle.localPosition;
                Vector3 center = new Vector3(.17f, -.32f, .66f);
                Quaternion startRotation = _bundle.localRotation;
                Quaternion heldRotation = Quaternion.Euler(20f, 0f, -8f);
                // The soothing lines play alongside the rocking loop, and only when the baby was
                // crying.
                Task monologue = consoling
                    ? _dialogues.PlayAsync("SootheBaby",
                        DialogueAdvanceMode.Timed, 2.8f, token)
                    : Task.CompletedTask;
                // A calm pick-up lasts 0.58 s and soothing lasts 3.45 s. Blend reaches 1 at 0.58
                // s, so the remaining time is pure sway.
                float duration = consoling ? 3.45f : 0.58f;
                for (float time = 0; time < duration; time += Time.deltaTime)
                {
                    token.ThrowIfCancellationRequested();
                    float blend = Mathf.SmoothStep(0, 1,
                        Mathf.Clamp01(time / 0.58f));
                    // The sway is a 5.5 rad/s sine giving 0.055 units sideways and 8 degrees of
                    // roll, scaled by blend so it grows in with the lift.
                    _bundle.localPosition = Vector3.Lerp(start,
                            center, blend)
                        + Vector3.right * (Mathf.Sin(time * 5.5f)
                            * .055f * blend);
                    _bundle.localRotation = Quaternion.Slerp(startRotation,
                            heldRotation, blend)
                        * Quaternion.Euler(0, 0,
                            Mathf.Sin(time * 5.5f) * 8f * blend);
                    await Awaitable.NextFrameAsync(token);
                }

                // Also waits for the dialogue, so the interaction ends only when both the loop and
                // the lines are done.
                await monologue;

                // Snaps to the exact held pose to remove any leftover sway offset.
                _bundle.SetLocalPositionAndRotation(center, heldRotation);
                return InteractionResult.Success();
            }
            catch
            {
                // On cancellation or error the baby returns to the cradle, _held is cleared and
                // the exception propagates.
                ReturnToCradle();
                throw;
            }
            finally
            {
                // After a successful pick-up _held stays true, so the next use takes the put-back
                // branch.
                _rocking = false;
            }
        }

        private bool IsNearCradle() => _camera != null
            && _cradleAnchor != null
            && (_camera.transform.position - _cradleAnchor.position).sqrMagnitude
                <= 1.6f * 1.6f;

        /// <summary>
        /// If the token is cancelled, NextFrameAsync throws. The finally block still snaps the
        /// bundle into the cradle.
        /// </summary>
        private async Task<InteractionResult> PutBackAsync(
            CancellationToken token)
        {
            _rocking = true;
            try
            {
                Vector3 start = _bundle.position;
                Quaternion startRotation = _bundle.rotation;
                // The world-space target comes from the stored local pose, because the bundle is
                // still parented to the camera during this animation.
                Vector3 destination = _cradleParent.TransformPoint(
                    _cradlePosition);
                Quaternion destinationRotation = _cradleParent.rotation
                    * _cradleRotation;
                for (float time = 0; time < 0.45f; time += Time.deltaTime)
                {
                    float weight = Mathf.SmoothStep(0, 1, time / 0.45f);
                    _bundle.SetPositionAndRotation(
                        Vector3.Lerp(start, destination, weight),
                        Quaternion.Slerp(startRotation,
                            destinationRotation, weight));
                    await Awaitable.NextFrameAsync(token);
                }

                _soothedUntil = Time.time + 25f;
                // When the flow allows staying with the baby, its result replaces plain success.
                return _flow.CanStayWithBaby
                    ? _flow.StayWithBaby()
                    : InteractionResult.Success();
            }
            finally
            {
                ReturnToCradle();
                _rocking = false;
            }
        }

        private void ReturnToCradle()
        {
            _held = false;
            if (_bundle != null && _cradleParent != null)
            {
                // With worldPositionStays false, the stored local pose applies directly under the
                // cradle parent.
                _bundle.SetParent(_cradleParent, false);
                _bundle.SetLocalPositionAndRotation(_cradlePosition,
                    _cradleRotation);
            }

            if (_headCollider != null)
            {
                _headCollider.enabled = true;
            }
        }

        /// <summary>
        /// Each new day clears the soothing window so a cold stove can make the baby cry at once,
        /// and a held baby is put back.
        /// </summary>
        private void ResetDay(int _)
        {
            _soothedUntil = 0;
            if (_held)
            {
                ReturnToCradle();
            }
        }

        /// <summary>
        /// Must run after Configure, which creates _cry.
        /// </summary>
        internal void BindPlayback(AppStateService appState,
            Camera camera, AudioMixerGroup mixer)
        {
            _appState = appState;
            _camera = camera;
            _cry.outputAudioMixerGroup = mixer;
        }

        private void OnDestroy()
        {
            if (_flow != null)
            {
                _flow.DayChanged -= ResetDay;
            }
        }
    }
}
