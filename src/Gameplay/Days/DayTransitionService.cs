/*
 * Builds a screen-space overlay with a full-screen black image and two black bars, then plays
 * timed screen sequences over it: the intro, the sacrifice cutscene, the day change and the
 * ending. Each public sequence sets the app state to DayTransition, shows the overlay and awaits a
 * chain of frame-stepped steps (AnimateAsync, HoldAsync, FadeAsync) driven by unscaled delta time.
 * In its finally block, each sequence undoes what it changed. The blur fields are shared state:
 * EnableBlur fills them and ClearBlur restores the camera and destroys them, so the two calls must
 * pair. The sacrifice, day-change and cancelled-ending paths return the state to Gameplay only if
 * it is still DayTransition.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using TMPro;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Gameplay.Days
{
    /// <summary>
    /// One instance owns a single overlay. Every sequence writes the same bars, black image colour
    /// and blur fields, so two sequences running at once would overwrite each other's frames.
    /// </summary>
    internal sealed class DayTransitionService
    {
        /// <summary>
        /// Seconds for each phase of the sacrifice and collapse sequences. Min(0) keeps inspector
        /// values non-negative. A zero makes AnimateAsync jump straight to its last frame and makes
        /// HoldAsync return at once.
        /// </summary>
        [Serializable]
        internal sealed class SacrificeTiming
        {
            [Min(0f)] public float BarsIn = .75f;
            [Min(0f)] public float LookDown = 1.1f;
            [Min(0f)] public float BeforeImpact = .85f;
            [Min(0f)] public float AfterImpact = 1.3f;
            [Min(0f)] public float Recover = .85f;
            [Min(0f)] public float BeforeCollapse = 1.6f;
            [Min(0f)] public float Collapse = 1.6f;
            /// <summary>
            /// Used by both the wake-on-floor branch of PlaySacrificeAsync and the collapse in
            /// RunAsync, as the time spent fully black.
            /// </summary>
            [Min(0f)] public float Blackout = .8f;
        }

        private readonly AppStateService _appState;
        private readonly GameObject _overlay;
        private readonly Image _black;
        /// <summary>
        /// Length in seconds of every FadeAsync call.
        /// </summary>
        private readonly float _duration;
        private readonly RectTransform _topBar;
        private readonly RectTransform _bottomBar;
        /// <summary>
        /// Set by EnableBlur and nulled by ClearBlur. It is non-null only while a blur volume
        /// exists.
        /// </summary>
        private Volume _blur;
        private VolumeProfile _blurProfile;
        private UniversalAdditionalCameraData _blurCamera;
        /// <summary>
        /// The camera's renderPostProcessing value from before EnableBlur forced it on, put back by
        /// ClearBlur.
        /// </summary>
        private bool _previousPostProcessing;

        /// <summary>
        /// Creates the overlay canvas as a child of owner and builds it hidden. The default sorting
        /// order of short.MaxValue draws it above overlay canvases with lower orders. The black
        /// image and bars are non-raycast, so the overlay never swallows pointer input.
        /// </summary>
        public DayTransitionService(AppStateService appState, Transform owner, float duration, short sortingOrder = short.MaxValue)
        {
            _appState = appState;
            _duration = duration;
            _overlay = new GameObject("Day Transition", typeof(Canvas));
            _overlay.transform.SetParent(owner, false);
            var canvas = _overlay.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;

            var screen = new GameObject("Black", typeof(Image));
            screen.transform.SetParent(_overlay.transform, false);
            _black = screen.GetComponent<Image>();
            var rectTransform = _black.rectTransform;
            // Zero offsets with anchors 0..1 stretch the black image over the whole canvas at any
            // resolution.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            _black.raycastTarget = false;
            // An edge of 1 pins the bar to the top and 0 pins it to the bottom. Both start at zero
            // height until SetEyelids or SetBarProgress sizes them.
            _topBar = CreateBar("Top bar", 1f);
            _bottomBar = CreateBar("Bottom bar", 0f);
            _overlay.SetActive(false);
        }

        /// <summary>
        /// Plays the content warning, then the radio with static, then the Day 1 card, then opens
        /// the eyelids while the blur fades out. Holding the skip key cancels only the linked
        /// source. That skip is swallowed here, while cancellation of the caller's token still
        /// propagates.
        /// </summary>
        public async Task PlayIntroductionAsync(Camera camera, Func<CancellationToken, Task> playRadio, float eyeOpening, float blurSeconds,
            float noiseOpacity, Sprite skipIcon, float skipHoldSeconds, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            _appState.SetState(AppState.DayTransition);
            _black.color = Color.black;
            _overlay.SetActive(true);
            // The linked source lets the skip watcher stop the intro without cancelling the
            // caller's token.
            using var intro = CancellationTokenSource.CreateLinkedTokenSource(token);
            var introToken = intro.Token;
            RawImage noise = null;
            Image skipFill = null;
            Task watchSkip = Task.CompletedTask;
            try
            {
                skipFill = CreateIntroSkipHint(skipIcon);
                // Started without awaiting, so it polls alongside the intro. The finally block
                // awaits it after cancelling.
                watchSkip = WatchIntroSkipAsync(skipFill, skipHoldSeconds, intro);
                await ShowTextCardAsync(InEnglish
                    ? "CONTENT WARNING\n\nThis game contains scenes of violence and distress."
                    : "ПРЕДУПРЕЖДЕНИЕ\n\nВ игре есть сцены насилия и тяжёлые темы.", 3.2f, introToken);
                noise = CreateRadioNoise(noiseOpacity);
                await playRadio(introToken);
                // Checked again because playRadio may return normally after the token is
                // cancelled.
                introToken.ThrowIfCancellationRequested();
                if (noise != null) noise.gameObject.SetActive(false);
                await ShowDayCardAsync(1, introToken);
                if (camera != null) EnableBlur(camera);
                // The eyelids are fully closed before the black image turns clear, so no frame
                // shows the scene uncovered.
                SetEyelids(1f);
                _black.color = Color.clear;
                await AnimateAsync(eyeOpening, progress => SetEyelids(1f - progress), introToken);
                await AnimateAsync(blurSeconds, progress =>
                {
                    if (_blur != null) _blur.weight = 1f - progress;
                }, introToken);
            }
            catch (OperationCanceledException) when (intro.IsCancellationRequested && !token.IsCancellationRequested)
            {
            }
            finally
            {
                // Cancelling on normal completion too makes the watcher loop end, so awaiting it
                // cannot hang.
                intro.Cancel();
                await watchSkip;
                ClearBlur();
                // Opened on every exit, so a skip while the eyes open leaves no eyelids on the overlay.
                SetEyelids(0f);
                // The fill image sits under the hint root, so destroying the parent removes the
                // caption and both icons.
                if (skipFill != null) UnityEngine.Object.Destroy(skipFill.transform.parent.gameObject);
                if (noise != null)
                {
                    // The material was created with new Material for this image, so it is
                    // destroyed separately from the GameObject.
                    UnityEngine.Object.Destroy(noise.material);
                    UnityEngine.Object.Destroy(noise.gameObject);
                }
                if (_overlay != null) _overlay.SetActive(false);
            }
        }

        /// <summary>
        /// Builds the hold-to-skip hint in the bottom-right corner and returns the fill image that
        /// shows hold progress. Sizes scale with screen height against 1080 and never drop below
        /// 0.65. For example, at 720 px the scale is 0.667, and at 540 px it clamps to 0.65.
        /// </summary>
        private Image CreateIntroSkipHint(Sprite icon)
        {
            float scale = Mathf.Max(.65f, Screen.height / 1080f);
            var root = new GameObject("Skip Intro Hint", typeof(RectTransform));
            var rootRect = (RectTransform)root.transform;
            rootRect.SetParent(_overlay.transform, false);
            rootRect.anchorMin = rootRect.anchorMax = new Vector2(.962f, .033f);
            // A pivot at (1, 0) makes the root grow left and up from its anchor, keeping it inside
            // the screen corner.
            rootRect.pivot = new Vector2(1f, 0f);
            rootRect.anchoredPosition = Vector2.zero;

            var label = new GameObject("Skip Caption", typeof(TextMeshProUGUI));
            label.transform.SetParent(root.transform, false);
            var text = label.GetComponent<TextMeshProUGUI>();
            text.font = TMP_Settings.defaultFontAsset;
            text.fontSize = 24f * scale;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.color = new Color(.94f, .94f, .94f, .90f);
            text.raycastTarget = false;
            text.text = new UnityEngine.Localization.LocalizedString("UI", "Intro.Skip").GetLocalizedString();

            float iconHeight = 45f * scale;
            // Keeps the sprite's aspect ratio at the fixed height. A 128x64 sprite at scale 1
            // gives 90 x 45, and a null sprite gives a 45 x 45 square.
            float iconWidth = icon != null ? iconHeight * icon.rect.width / icon.rect.height : iconHeight;
            float textLeft = iconWidth + 12f * scale;
            // Width is the icon, a 12-unit gap, the caption's preferred width rounded up, and 4
            // units of slack. Height equals the icon height.
            rootRect.sizeDelta = new Vector2(textLeft + Mathf.Ceil(text.GetPreferredValues().x) + 4f, iconHeight);
            text.rectTransform.anchorMin = Vector2.zero;
            text.rectTransform.anchorMax = Vector2.one;
            text.rectTransform.offsetMin = new Vector2(textLeft, 0f);
            text.rectTransform.offsetMax = Vector2.zero;

            var iconSize = new Vector2(iconWidth, iconHeight);
            // The dim copy is created first, so the bright filled copy draws over it and appears
            // to fill the key from the bottom.
            CreateSkipIcon(rootRect, icon, iconSize, "Dim Key", new Color(1f, 1f, 1f, .32f));
            var fill = CreateSkipIcon(rootRect, icon, iconSize, "Key Progress", Color.white);
            fill.type = Image.Type.Filled;
            fill.fillMethod = Image.FillMethod.Vertical;
            fill.fillOrigin = (int)Image.OriginVertical.Bottom;
            fill.fillAmount = 0f;
            return fill;
        }

        /// <summary>
        /// Pins the icon by its bottom-left corner to the root's bottom-left, placing it left of
        /// the caption's offset.
        /// </summary>
        private static Image CreateSkipIcon(RectTransform parent, Sprite icon, Vector2 size, string name, Color tint)
        {
            var image = new GameObject(name, typeof(Image)).GetComponent<Image>();
            var rect = image.rectTransform;
            rect.SetParent(parent, false);
            rect.pivot = rect.anchorMin = rect.anchorMax = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            rect.sizeDelta = size;
            image.sprite = icon;
            image.color = tint;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Adds unscaled frame time while E is held and resets to zero on release, showing the
        /// fraction on the fill. For example, with holdSeconds 1.5 and 0.75 s held, the fill is
        /// 0.5. Reaching the hold time cancels the intro source. The minimum of 0.1 s prevents an
        /// instant skip.
        /// </summary>
        private static async Task WatchIntroSkipAsync(Image fill, float holdSeconds, CancellationTokenSource intro)
        {
            var held = 0f;
            holdSeconds = Mathf.Max(.1f, holdSeconds);
            while (!intro.IsCancellationRequested && fill != null)
            {
                // When no keyboard is present, the null-conditional yields null and counts as not
                // pressed.
                held = Keyboard.current?.eKey.isPressed == true ? held + Time.unscaledDeltaTime : 0f;
                fill.fillAmount = Mathf.Clamp01(held / holdSeconds);
                if (held >= holdSeconds)
                {
                    intro.Cancel();
                    break;
                }
                // No token is passed, so cancellation is noticed by the loop condition on the next
                // frame rather than by an exception.
                await Awaitable.NextFrameAsync();
            }
        }

        /// <summary>
        /// Returns null when opacity is not positive or the shader is missing or unsupported. The
        /// caller then plays the radio without static. The image is parented under the black image,
        /// so it draws over it.
        /// </summary>
        private RawImage CreateRadioNoise(float opacity)
        {
            if (opacity <= 0f) return null;
            var shader = Resources.Load<Shader>("UI/RadioStatic");
            if (shader == null || !shader.isSupported) return null;

            var noise = new GameObject("Radio Static", typeof(RawImage));
            noise.transform.SetParent(_black.transform, false);
            var image = noise.GetComponent<RawImage>();
            image.material = new Material(shader);
            image.color = new Color(1f, 1f, 1f, opacity);
            image.raycastTarget = false;
            var rect = image.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return image;
        }

        /// <summary>
        /// A value of 1 makes each bar half the screen height, so the two meet in the middle. For
        /// example, at 1080 px and 0.5 closed, each bar is 270 px.
        /// </summary>
        private void SetEyelids(float closed)
        {
            float height = Screen.height * .5f * closed;
            // Horizontal anchors span the width, so an x of 0 in sizeDelta means full screen
            // width.
            _topBar.sizeDelta = _bottomBar.sizeDelta = new Vector2(0, height);
        }


        /// <summary>
        /// Anchors and pivot share the same edge, so growing the height extends the bar inward from
        /// the top or bottom.
        /// </summary>
        private RectTransform CreateBar(string name, float edge)
        {
            var bar = new GameObject(name, typeof(Image));
            bar.transform.SetParent(_overlay.transform, false);
            var image = bar.GetComponent<Image>();
            image.color = Color.black;
            image.raycastTarget = false;
            var rect = image.rectTransform;
            rect.anchorMin = new Vector2(0, edge);
            rect.anchorMax = new Vector2(1, edge);
            rect.pivot = new Vector2(.5f, edge);
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            return rect;
        }

        /// <summary>
        /// Plays a first-person cut. Bars slide in, the camera looks down, a copied axe swings in,
        /// and the impact shakes the view while pain audio plays. The scene then blurs, and the
        /// camera either recovers in place or blacks out and wakes on the floor when wakeUp is
        /// given. The camera must not be null, since its transform is read at once.
        /// </summary>
        public async Task PlaySacrificeAsync(Camera camera, Transform axe, AudioSource impact, SacrificeTiming timing, CancellationToken token, Action wakeUp = null, AudioSource pain = null, bool sawCut = false)
        {
            token.ThrowIfCancellationRequested();
            Transform view = camera.transform;
            Quaternion rest = view.localRotation;
            Vector3 restPosition = view.localPosition;
            Transform cutProp = null;
            _appState.SetState(AppState.DayTransition);
            try
            {
                _black.color = Color.clear;
                _overlay.SetActive(true);
                await AnimateAsync(timing.BarsIn, SetBarProgress, token);

                bool wakeOnFloor = wakeUp != null;
                // Waking on the floor also drops the camera 0.72 units and pitches it 20 degrees
                // instead of 32.
                Vector3 loweredPosition = restPosition + Vector3.down * (wakeOnFloor ? .72f : 0f);
                Quaternion lowered = rest * Quaternion.Euler(wakeOnFloor ? 20f : 32f, 0f, 7f);
                await AnimateAsync(timing.LookDown, t => view.SetLocalPositionAndRotation(Vector3.Lerp(restPosition, loweredPosition, t), Quaternion.Slerp(rest, lowered, t)), token);
                cutProp = CreateCutProp(axe, view);
                await HoldAsync(timing.BeforeImpact, token);
                // The 0.35 s swing moves the prop from y 0.18 to -0.30 while the view dips a
                // further 5 degrees.
                await AnimateAsync(.35f, t =>
                {
                    if (cutProp != null) cutProp.localPosition = Vector3.Lerp(new Vector3(.27f, .18f, .54f), new Vector3(.27f, -.30f, .54f), t);
                    view.localRotation = lowered * Quaternion.Euler(t * 5f, 0f, 0f);
                }, token);
                if (impact != null) impact.Play();
                else
                {
                    var impactSound = Resources.Load<AudioClip>("Audio/SacrificeImpact");
                    if (impactSound != null) AudioSource.PlayClipAtPoint(impactSound, view.position, .65f);
                }

                float painLength = PlayPain(pain, sawCut ? "PainLegs" : "PainHand");
                // Runs for the pain clip's length but at least 1.1 s. A 2.3 s clip gives 2.3 s,
                // and a missing clip gives 1.1 s.
                await AnimateAsync(Mathf.Max(1.1f, painLength), t =>
                {
                    // The value |sin(3πt)|² pulses three times, at t = 1/6, 1/2 and 5/6, and is 0
                    // at t = 1. The shake and red tint therefore settle back onto the lowered
                    // pose.
                    float shake = Mathf.Pow(Mathf.Abs(Mathf.Sin(t * Mathf.PI * 3f)), 2f);
                    view.localPosition = loweredPosition + Vector3.down * (.065f * shake);
                    view.localRotation = lowered * Quaternion.Euler(7f * shake, 0f, -6f * shake);
                    if (cutProp != null)
                    {
                        // A saw cut slides the prop sideways through six full cycles. Otherwise
                        // the axe rises and falls with each shake pulse.
                        cutProp.localPosition = sawCut
                            ? new Vector3(.15f + .15f * Mathf.Sin(t * Mathf.PI * 12f), -.24f, .54f)
                            : new Vector3(.27f, Mathf.Lerp(.18f, -.30f, shake), .54f);
                        cutProp.localRotation = sawCut ? Quaternion.Euler(28f, -12f, -22f) : Quaternion.Euler(Mathf.Lerp(-50f, 65f, shake), -12f, -28f);
                    }
                    _black.color = new Color(.20f, .035f, .025f, .20f * shake);
                }, token);

                if (cutProp != null) cutProp.gameObject.SetActive(false);
                _black.color = Color.clear;
                EnableBlur(camera);
                await HoldAsync(timing.AfterImpact, token);
                // Fades to black, resets the camera before wakeUp so the respawn starts from the
                // rest pose, then fades out the black, bars and blur together.
                if (wakeOnFloor)
                {
                    await FadeAsync(0f, 1f, token);
                    await HoldAsync(timing.Blackout, token);
                    token.ThrowIfCancellationRequested();
                    view.SetLocalPositionAndRotation(restPosition, rest);
                    wakeUp();
                    await AnimateAsync(timing.Recover, t =>
                    {
                        _black.color = new Color(0f, 0f, 0f, 1f - t);
                        SetBarProgress(1f - t);
                        if (_blur != null) _blur.weight = 1f - t;
                    }, token);
                    ClearBlur();
                    return;
                }
                // Eases from the shaken rotation back to rest, starting 0.08 units below the rest
                // position.
                var recoil = view.localRotation;
                await AnimateAsync(timing.Recover, t =>
                {
                    view.localPosition = Vector3.Lerp(restPosition + Vector3.down * .08f, restPosition, t);
                    view.localRotation = Quaternion.Slerp(recoil, rest, t);
                    SetBarProgress(1f - t);
                }, token);
            }
            catch
            {
                ClearBlur();
                throw;
            }
            finally
            {
                if (cutProp != null) UnityEngine.Object.Destroy(cutProp.gameObject);
                if (view != null) view.SetLocalPositionAndRotation(restPosition, rest);
                if (_overlay != null)
                {
                    SetBarProgress(0f);
                    _overlay.SetActive(false);
                }
                // Skipped if something else changed the state during the sequence.
                if (_appState.Current == AppState.DayTransition) _appState.SetState(AppState.Gameplay);
            }
        }

        /// <summary>
        /// Returns the clip length so the caller can time its animation. Returns 0 and plays
        /// nothing when the source or the clip is missing.
        /// </summary>
        private static float PlayPain(AudioSource source, string clipName)
        {
            var clip = Resources.Load<AudioClip>("Story/Audio/" + clipName);
            if (source == null || clip == null) return 0f;
            source.PlayOneShot(clip);
            return clip.length;
        }

        /// <summary>
        /// Makes a visual-only copy of the axe under the camera from MeshFilter and MeshRenderer
        /// pairs only. Disabled renderers and meshless filters are skipped. Each piece keeps its
        /// position and rotation relative to the axe root, and takes its world scale as its local
        /// scale. Returns null for a null axe.
        /// </summary>
        private static Transform CreateCutProp(Transform axe, Transform camera)
        {
            if (axe == null) return null;
            var prop = new GameObject("Cutscene Axe").transform;
            prop.SetParent(camera, false);
            prop.localPosition = new Vector3(.27f, .18f, .54f);
            prop.localRotation = Quaternion.Euler(-50f, -12f, -28f);
            foreach (var renderer in axe.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!renderer.enabled || !renderer.TryGetComponent(out MeshFilter filter) || filter.sharedMesh == null) continue;
                var copy = new GameObject(renderer.name, typeof(MeshFilter), typeof(MeshRenderer));
                copy.transform.SetParent(prop, false);
                copy.transform.localPosition = axe.InverseTransformPoint(renderer.transform.position);
                copy.transform.localRotation = Quaternion.Inverse(axe.rotation) * renderer.transform.rotation;
                copy.transform.localScale = renderer.transform.lossyScale;
                copy.GetComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                copy.GetComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
            }
            return prop;
        }

        /// <summary>
        /// At full progress each letterbox bar is 11.5% of screen height, for example 124.2 px at
        /// 1080.
        /// </summary>
        private void SetBarProgress(float progress)
        {
            float height = Screen.height * .115f * progress;
            _topBar.sizeDelta = _bottomBar.sizeDelta = new Vector2(0, height);
        }

        /// <summary>
        /// Calls frame with eased progress once per frame, the first call coming one frame later.
        /// SmoothStep clamps, so the last call is exactly 1. At 0.25 of a 1 s duration the value is
        /// 0.15625. A zero or negative duration makes a single synchronous call with 1. Unscaled
        /// time keeps it running when timeScale is 0.
        /// </summary>
        private static async Task AnimateAsync(float duration, System.Action<float> frame, CancellationToken token)
        {
            if (duration <= 0f)
            {
                token.ThrowIfCancellationRequested();
                frame(1f);
                return;
            }
            float elapsed = 0f;
            while (elapsed < duration)
            {
                await Awaitable.NextFrameAsync(token);
                elapsed += Time.unscaledDeltaTime;
                frame(Mathf.SmoothStep(0f, 1f, elapsed / duration));
            }
        }

        /// <summary>
        /// A zero or negative duration returns without waiting or checking the token.
        /// </summary>
        private static async Task HoldAsync(float duration, CancellationToken token)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                await Awaitable.NextFrameAsync(token);
                elapsed += Time.unscaledDeltaTime;
            }
        }

        /// <summary>
        /// Returns without blur if the camera lacks URP additional camera data. It turns
        /// post-processing on and adds a global volume at priority 1000 with a runtime Gaussian
        /// depth-of-field profile.
        /// </summary>
        private void EnableBlur(Camera camera)
        {
            if (!camera.TryGetComponent(out _blurCamera)) return;
            _previousPostProcessing = _blurCamera.renderPostProcessing;
            _blurCamera.renderPostProcessing = true;
            var blurObject = new GameObject("Sacrifice blur");
            // Parented to the overlay's parent rather than the overlay, so hiding the overlay does
            // not disable the blur.
            blurObject.transform.SetParent(_overlay.transform.parent, false);
            _blur = blurObject.AddComponent<Volume>();
            _blur.isGlobal = true;
            _blur.priority = 1000f;
            _blurProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            var depth = _blurProfile.Add<DepthOfField>(true);
            depth.mode.value = DepthOfFieldMode.Gaussian;
            depth.gaussianStart.value = .15f;
            depth.gaussianEnd.value = .8f;
            depth.gaussianMaxRadius.value = 1.5f;
            depth.highQualitySampling.value = true;
            _blur.sharedProfile = _blurProfile;
        }

        /// <summary>
        /// Can be called again safely because every field is checked and then nulled. The volume is
        /// disabled first because Destroy only takes effect at the end of the frame.
        /// </summary>
        public void ClearBlur()
        {
            if (_blurCamera != null) _blurCamera.renderPostProcessing = _previousPostProcessing;
            if (_blur != null)
            {
                _blur.enabled = false;
                UnityEngine.Object.Destroy(_blur.gameObject);
            }
            if (_blurProfile != null)
            {
                // Components added by Add are separate runtime ScriptableObjects, so each one is
                // destroyed along with the profile.
                foreach (var component in _blurProfile.components) UnityEngine.Object.Destroy(component);
                UnityEngine.Object.Destroy(_blurProfile);
            }
            _blurCamera = null;
            _blur = null;
            _blurProfile = null;
        }

        /// <summary>
        /// Fades to black, calls wakeUp while the screen is covered, optionally shows the next
        /// day's card, then fades back in. With sacrifice timing, the body staggers backward and
        /// the view collapses into black instead of doing a plain fade.
        /// </summary>
        public async Task RunAsync(Action wakeUp, CancellationToken token, Transform collapsingView = null, SacrificeTiming sacrifice = null, CharacterController body = null, int nextDay = 0)
        {
            token.ThrowIfCancellationRequested();
            Vector3 restPosition = collapsingView != null ? collapsingView.localPosition : Vector3.zero;
            Quaternion restRotation = collapsingView != null ? collapsingView.localRotation : Quaternion.identity;
            _appState.SetState(AppState.DayTransition);
            try
            {
                _black.color = Color.clear;
                _overlay.SetActive(true);
                if (sacrifice != null)
                {
                    // The view's forward direction is flattened onto the ground plane and
                    // reversed, so the stagger stays level.
                    Vector3 backwards = collapsingView != null ? -Vector3.ProjectOnPlane(collapsingView.forward, Vector3.up).normalized : Vector3.zero;
                    float previous = 0f;
                    await AnimateAsync(sacrifice.BeforeCollapse, t =>
                    {
                        // CharacterController.Move takes a per-frame offset, so only the change in
                        // progress is applied. This totals 0.85 units over the phase.
                        if (body != null && body.enabled) body.Move(backwards * ((t - previous) * .85f));
                        if (collapsingView != null)
                            collapsingView.localPosition = restPosition + Vector3.up * (Mathf.Sin(t * Mathf.PI * 5f) * 0.035f);
                        previous = t;
                    }, token);
                    await AnimateAsync(sacrifice.Collapse, t =>
                    {
                        if (collapsingView != null)
                            collapsingView.SetLocalPositionAndRotation(restPosition + Vector3.down * (.35f * t), restRotation * Quaternion.Euler(18f * t, 0f, -28f * t));
                        // Squaring the progress darkens slowly at first and quickly at the end.
                        _black.color = new Color(0f, 0f, 0f, t * t);
                    }, token);
                    await HoldAsync(sacrifice.Blackout, token);
                }
                else
                {
                    await FadeAsync(0f, 1f, token);
                }
                // FadeAsync and HoldAsync can finish without checking the token, so this check
                // keeps wakeUp from running after cancellation.
                token.ThrowIfCancellationRequested();
                if (collapsingView != null) collapsingView.SetLocalPositionAndRotation(restPosition, restRotation);
                wakeUp();
                if (nextDay > 0) await ShowDayCardAsync(nextDay, token);
                await FadeAsync(1f, 0f, token);
            }
            finally
            {
                if (collapsingView != null) collapsingView.SetLocalPositionAndRotation(restPosition, restRotation);
                if (_overlay != null) _overlay.SetActive(false);
                if (_appState.Current == AppState.DayTransition) _appState.SetState(AppState.Gameplay);
            }
        }

        /// <summary>
        /// Moves the camera in world space to destination over 2.4 s while stove pain plays, closes
        /// the eyelids into black, waits out the rest of the clip, then plays the radio and the
        /// title card. On success the overlay stays black and shown. It is undone only when the
        /// sequence ends early.
        /// </summary>
        public async Task PlayEndingAsync(Transform camera, Transform destination, Func<CancellationToken, Task> playRadio, CancellationToken token, AudioSource pain = null)
        {
            token.ThrowIfCancellationRequested();
            Vector3 cameraPosition = camera != null ? camera.localPosition : Vector3.zero;
            Quaternion cameraRotation = camera != null ? camera.localRotation : Quaternion.identity;
            var canvas = _overlay.GetComponent<Canvas>();
            // Saved so an interrupted ending can restore the order lowered below.
            int originalSortingOrder = canvas.sortingOrder;
            bool completed = false;
            _appState.SetState(AppState.DayTransition);
            try
            {
                SetEyelids(0f);
                _black.color = Color.clear;
                _overlay.SetActive(true);
                float painLength = PlayPain(pain, "PainStove");
                if (camera != null && destination != null)
                {
                    Vector3 start = camera.position;
                    Quaternion rotation = camera.rotation;
                    await AnimateAsync(2.4f, t => camera.SetPositionAndRotation(Vector3.Lerp(start, destination.position, t), Quaternion.Slerp(rotation, destination.rotation, t)), token);
                }
                else
                {
                    await HoldAsync(2.4f, token);
                }
                await AnimateAsync(.9f, t =>
                {
                    SetEyelids(t);
                    _black.color = new Color(0f, 0f, 0f, t * t);
                }, token);
                _black.color = Color.black;
                // A sorting order of -1 puts the black overlay under canvases of order 0 or
                // higher.
                canvas.sortingOrder = -1;
                // Waits out whatever pain audio is left after the 3.3 s already spent. A 5 s clip
                // waits 1.7 s, and a clip shorter than 3.3 s waits nothing.
                await HoldAsync(Mathf.Max(0f, painLength - 2.4f - .9f), token);
                await playRadio(token);
                string credits = InEnglish ? "Made for the game jam\nSpecial thanks to Robin Ashvale" : "Подготовлено для геймджема\nОтдельная благодарность — Robin Ashvale";
                await ShowTextCardAsync("Дотла\n<size=52%>to ashes</size>\n\n<size=52%>" + credits + "</size>", 6.5f, token);
                completed = true;
            }
            finally
            {
                if (!completed && _overlay != null)
                {
                    if (camera != null) camera.SetLocalPositionAndRotation(cameraPosition, cameraRotation);
                    SetEyelids(0f);
                    canvas.sortingOrder = originalSortingOrder;
                    _overlay.SetActive(false);
                    if (_appState.Current == AppState.DayTransition) _appState.SetState(AppState.Gameplay);
                }
            }
        }

        /// <summary>
        /// A missing locale gives an empty code, so the Russian text is chosen.
        /// </summary>
        private static bool InEnglish => (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale?.Identifier.Code ?? "").StartsWith("en", StringComparison.OrdinalIgnoreCase);

        private async Task ShowDayCardAsync(int day, CancellationToken token)
        {
            // The label sits 30 units above centre with a font size of 6.4% of screen height,
            // clamped to 36..95. At 1080 px that is 69.12.
            var label = StoryOverlay.CreateText(_overlay.transform, "Day Title", (InEnglish ? "DAY " : "ДЕНЬ ") + day, Vector2.one * .5f, new Vector2(0, 30), new Vector2(Screen.width * .85f, 100), Mathf.Clamp(Screen.height * .064f, 36f, 95f));
            var flame = StoryOverlay.CreateFlame(_overlay.transform, Vector2.one * .5f, new Vector2(0, -70), 50f, out var icon);
            try
            {
                await AnimateAsync(1.4f, t =>
                {
                    // |sin(2πt)| gives two bounces over 1.4 s, lifting the icon up to 15 units and
                    // varying the flame fill between 0.45 and 1.
                    icon.anchoredPosition = new Vector2(0, -70 + Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2f)) * 15f);
                    flame.fillAmount = Mathf.Lerp(.45f, 1f, Mathf.Abs(Mathf.Sin(t * Mathf.PI * 2f)));
                }, token);
            }
            finally
            {
                if (label != null) UnityEngine.Object.Destroy(label.gameObject);
                if (icon != null) UnityEngine.Object.Destroy(icon.gameObject);
            }
        }

        private async Task ShowTextCardAsync(string text, float seconds, CancellationToken token)
        {
            // A centred box of 80% by 65% of the screen, with a font size of 4.5% of screen height
            // clamped to 24..65. At 1080 px that is 48.6.
            var label = StoryOverlay.CreateText(_overlay.transform, "Story Card", text, Vector2.one * .5f, Vector2.zero, new Vector2(Screen.width * .8f, Screen.height * .65f), Mathf.Clamp(Screen.height * .045f, 24f, 65f));
            try { await HoldAsync(seconds, token); }
            finally { if (label != null) UnityEngine.Object.Destroy(label.gameObject); }
        }

        /// <summary>
        /// A linear alpha fade over _duration. The final assignment sets the exact target even when
        /// _duration is zero or less and the loop never runs.
        /// </summary>
        private async Task FadeAsync(float from, float to, CancellationToken token)
        {
            float elapsed = 0f;
            while (elapsed < _duration)
            {
                await Awaitable.NextFrameAsync(token);
                elapsed += Time.unscaledDeltaTime;
                _black.color = new Color(0, 0, 0, Mathf.Lerp(from, to, elapsed / _duration));
            }
            _black.color = new Color(0, 0, 0, to);
        }
    }
}
