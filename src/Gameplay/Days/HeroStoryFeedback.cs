/*
 * Drives the hero's presentation: ambient wind and room audio, footstep sounds, a visible body
 * model, blood decals left on the ground, and day-specific voice lines queued on the flow
 * controller. Configure must run first; it wires the flow's DayChanged and HandCut events, creates
 * the audio sources, and builds the model and decal assets. After that, LateUpdate does all
 * per-frame work from the character's ground movement since the previous frame. OnDayChanged
 * resets the per-day counters and flags. BeginIntroduction, FinishIntroduction and BeginFinale,
 * called from outside, change how the ambient volumes are computed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using _Project.Develop.Runtime.Infrastructure.AppStates;

namespace _Project.Develop.Runtime.Gameplay.Days
{
	public sealed class HeroStoryFeedback : MonoBehaviour
	{
		/// <summary>
		/// Animator parameter id, hashed once so SetBool does no string lookup each frame.
		/// </summary>
		private static readonly int Walking = Animator.StringToHash("ISWALKING");
		/// <summary>
		/// Spawned decals, oldest first, so AddBlood can remove the oldest once the cap is passed.
		/// </summary>
		private readonly Queue<GameObject> _decals = new Queue<GameObject>();
		/// <summary>
		/// One material per quadrant of the blood texture: indices 0–1 are used for drops and 2–3
		/// for smears.
		/// </summary>
		private readonly Material[] _blood = new Material[4];
		/// <summary>
		/// Fixed buffer for the non-allocating ground raycast; hits beyond 12 are dropped.
		/// </summary>
		private readonly RaycastHit[] _groundHits = new RaycastHit[12];
		private Mesh _bloodQuad;
		private Character _character;
		private CharacterController _capsule;
		private GameFlowController _flow;
		private DayWorldState _world;
		private DragDoor _door;
		private LorvoTec.Weather.BlizzardAtmosphereController _weather;
		private AppStateService _appState;
		private Transform _camera;
		private AudioSource _wind, _room, _steps, _voice;
		private AudioClip _wood, _must;
		private AudioClip[] _snowSteps;
		private Dialogues.IDialogueService _dialogues;
		private CancellationTokenSource _crawlVoice;
		private bool _visitedOutside;
		private GameObject _model;
		private Animator _animator;
		private Transform _head, _leftForearm, _leftShin, _rightShin;
		private Material _bodyMaterial;
		private Quaternion _standingRotation;
		private Vector3 _previousPosition;
		/// <summary>
		/// _nextDropDistance starts at 1 and is later re-rolled between 0.65 and 1.7 after each
		/// drop.
		/// </summary>
		private float _stepDistance, _nextStepTime, _bloodDistance, _nextDropDistance = 1f;
		private bool _wasInside = true;
		private bool _spokeOnFifthDay, _finale;
		/// <summary>
		/// A negative value means no introduction is running; otherwise it is the DSP time at which
		/// the intro ends.
		/// </summary>
		private double _introEndsAt = -1d;

		internal void Configure(Character character, Camera camera, GameFlowController flow, DragDoor door,
			AppStateService appState, AudioMixerGroup mixer, LorvoTec.Weather.BlizzardAtmosphereController weather,
			Dialogues.IDialogueService dialogues)
		{
			_character = character;
			_capsule = character.GetComponent<CharacterController>();
			// Without a camera, the inside/outside test uses the character's own position.
			_camera = camera != null ? camera.transform : character.transform;
			_flow = flow;
			_world = flow.GetComponent<DayWorldState>();
			_door = door;
			_weather = weather;
			_dialogues = dialogues;
			_appState = appState;
			_flow.DayChanged += OnDayChanged;
			_flow.HandCut += LeaveFirstDrop;
			_previousPosition = character.Position;
			_wind = CreateSource(mixer);
			_wind.clip = Resources.Load<AudioClip>("Story/Audio/Wind");
			_wind.loop = true;
			_wind.volume = 0f;
			// Looping ambience starts at volume 0 and is raised by LateUpdate, so a missing clip
			// leaves the source silent rather than failing.
			if (_wind.clip != null) _wind.Play();
			_steps = CreateSource(mixer);
			_voice = CreateSource(mixer);
			_room = CreateSource(mixer);
			_room.clip = Resources.Load<AudioClip>("Story/Audio/HomeAmbience");
			_room.loop = true;
			_room.volume = 0f;
			if (_room.clip != null) _room.Play();
			_wood = Resources.Load<AudioClip>("Story/Audio/SingleWoodStep");
			_snowSteps = new AudioClip[3];
			for (var i = 0; i < _snowSteps.Length; i++)
				_snowSteps[i] = Resources.Load<AudioClip>($"Story/Audio/SnowStep{i + 1}");
			_must = Resources.Load<AudioClip>("Story/Audio/MustKeepGoing");
			BuildBloodMaterials();
			BuildModel();
		}

		internal void BeginIntroduction(float seconds) => _introEndsAt = AudioSettings.dspTime + seconds;
		internal void FinishIntroduction()
		{
			_introEndsAt = -1d;
			if (_wind != null) _wind.volume = WindVolume();
		}

		private void LateUpdate()
		{
			if (_character == null || _capsule == null) return;
			var windTarget = WindVolume();
			if (_introEndsAt >= 0d)
			{
				// The wind fades in over the last 3 seconds of the intro. With 1.5 s left, lift is
				// 0.5 and SmoothStep gives half the target; earlier than 3 s before the end it
				// clamps to 0.
				var lift = 1f - Mathf.Clamp01((float)(_introEndsAt - AudioSettings.dspTime) / 3f);
				_wind.volume = windTarget * Mathf.SmoothStep(0f, 1f, lift);
			}
			else _wind.volume = Mathf.MoveTowards(_wind.volume, windTarget, Time.unscaledDeltaTime * 0.9f);
			// Room ambience only plays indoors, outside the intro and before the finale. At 0.55
			// per second it reaches 0.19 in about 0.35 s.
			var interiorTarget = _introEndsAt < 0d && IsInside() && !_finale ? 0.19f : 0f;
			_room.volume = Mathf.MoveTowards(_room.volume, interiorTarget, Time.unscaledDeltaTime * 0.55f);
			// Only horizontal displacement counts, so falling or stepping up adds nothing to step
			// or blood distance.
			var ground = Vector3.ProjectOnPlane(_character.Position - _previousPosition, Vector3.up);
			_previousPosition = _character.Position;
			var travelled = ground.magnitude;
			var gameplay = _appState.Current == AppState.Gameplay;
			// A horizontal move of 1.5 or more in one frame is not treated as walking, and neither
			// is movement while airborne.
			var moving = gameplay && _capsule.isGrounded && travelled > 0.001f && travelled < 1.5f;
			UpdateModel(moving);
			if (!gameplay) return;
			var inside = IsInside();
			// On day 2, leaving the interior queues one line. Coming back queues another, but only
			// after having been outside that day. OnDayChanged sets _wasInside to true, so
			// starting the day outdoors triggers the first line at once.
			if (_flow.CurrentDay == 2 && inside != _wasInside)
			{
				if (!inside)
				{
					_visitedOutside = true;
					_flow.QueueLine("StoryBlizzard");
				}
				else if (_visitedOutside) _flow.QueueLine("StoryReturn");
			}
			_wasInside = inside;
			// Fires at most once per day, while the fed-baby condition holds and the horizontal
			// motion has a positive component toward the final stove destination.
			if (_flow.CurrentDay == 5 && !_spokeOnFifthDay && moving && _world.Baby.IsFed &&
				_world.FinalStoveDestination != null &&
				Vector3.Dot(ground, _world.FinalStoveDestination.position - _character.Position) > 0f)
			{
				_spokeOnFifthDay = true;
				if (_must != null) _ = PlayCrawlVoiceAsync();
			}
			if (moving && !_character.IsCrawling)
			{
				_stepDistance += travelled;
				// The distance keeps accumulating until ground is found and at least 0.47 s has
				// passed, so a missed step plays on a later frame instead of being lost.
				if (_stepDistance >= 1.62f && Time.time >= _nextStepTime && FindGround(out var footprint))
				{
					_stepDistance = 0f;
					_nextStepTime = Time.time + 0.47f;
					PlayStep(IsSnow(footprint));
				}
			}
			// Blood starts on day 4. The same 1.5 frame-jump filter keeps large jumps from laying
			// a trail.
			if (_flow.CurrentDay < 4 || travelled <= 0.0001f || travelled >= 1.5f) return;
			_bloodDistance += travelled;
			var smear = _flow.CurrentDay == 5;
			// Day 5 leaves a smear every 0.22 units. Earlier days drop at the randomized distance,
			// e.g. 1.0 on the first drop.
			if (_bloodDistance >= (smear ? 0.22f : _nextDropDistance) && FindGround(out var surface))
			{
				AddBlood(surface, ground.normalized, smear);
				_bloodDistance = 0f;
				_nextDropDistance = Random.Range(0.65f, 1.7f);
			}
		}

		internal void StopCrawlVoice() { _crawlVoice?.Cancel(); if (_voice != null) _voice.Stop(); }

		private async Task PlayCrawlVoiceAsync()
		{
			// Linking to destroyCancellationToken cancels playback when this component is
			// destroyed. StopCrawlVoice cancels it through _crawlVoice.
			using var session = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
			try
			{
				_crawlVoice = session;
				// If the dialogue service was busy and nothing cancelled the request, the
				// once-per-day flag is cleared so a later qualifying frame tries again.
				if (await _dialogues.PlayVoicedAsync("StoryMust", _voice, _must, session.Token) == Dialogues.DialogueResult.Busy &&
					!session.IsCancellationRequested) _spokeOnFifthDay = false;
			}
			finally { _crawlVoice = null; }
		}

		internal void BeginFinale() { _finale = true; StopCrawlVoice(); }

		private void LeaveFirstDrop()
		{
			// Places one drop at the hero's feet, facing the character's forward direction, when
			// the HandCut event fires.
			if (FindGround(out var surface)) AddBlood(surface, _character.transform.forward, false);
		}

		private void OnDayChanged(int day)
		{
			// Clears all per-day state and resets _previousPosition so the new day's first frame
			// does not count the position change as walking.
			_stepDistance = 0f; _bloodDistance = 0f; _spokeOnFifthDay = false;
			_visitedOutside = false; _wasInside = true; _finale = false;
			_previousPosition = _character.Position; StopCrawlVoice();
		}

		private float WindVolume()
		{
			// During the finale the wind is nearly silent. Otherwise indoors scales from 0.033 to
			// 0.17 with the door's opening, and outdoors is 0.58. Day 5 multiplies by 0.35; for
			// example, indoors with the door half open gives 0.35 × 0.1015 ≈ 0.036.
			if (_finale) return 0.01f;
			return (_flow.CurrentDay == 5 ? 0.35f : 1f) * (IsInside()
				? Mathf.Lerp(0.033f, 0.17f, _door != null ? _door.OpenFraction : 0f) : 0.58f);
		}

		private bool IsInside() => _weather != null && _weather.IsInsideWeatherVolume(_camera.position);

		private bool FindGround(out RaycastHit nearest)
		{
			nearest = default;
			// The ray starts 0.45 above the character and is 1.45 long, so it reaches about 1.0
			// below the character position; trigger colliders are skipped.
			var count = Physics.RaycastNonAlloc(_character.Position + Vector3.up * 0.45f, Vector3.down,
				_groundHits, 1.45f, ~0, QueryTriggerInteraction.Ignore);
			var best = float.PositiveInfinity;
			for (var i = 0; i < count; i++)
			{
				var hit = _groundHits[i];
				// Skips the character's own colliders and surfaces steeper than about 61°
				// (normal.y below 0.48), keeping the closest remaining hit.
				if (hit.collider.transform.IsChildOf(_character.transform) || hit.normal.y < 0.48f || hit.distance >= best) continue;
				nearest = hit;
				best = hit.distance;
			}
			return nearest.collider != null;
		}

		private bool IsSnow(RaycastHit surface)
		{
			// Indoors is never snow. After that, collider names, then material names, decide, and
			// only if neither matches does position decide.
			if (IsInside()) return false;
			var name = surface.collider.name;
			if (name.Contains("floor", System.StringComparison.OrdinalIgnoreCase) ||
				name.Contains("foundation", System.StringComparison.OrdinalIgnoreCase) ||
				name.Contains("tile", System.StringComparison.OrdinalIgnoreCase)) return false;
			if (surface.collider.TryGetComponent(out Renderer renderer) && renderer.sharedMaterial != null)
			{
				var material = renderer.sharedMaterial.name;
				if (material.Contains("snow", System.StringComparison.OrdinalIgnoreCase)) return true;
				if (material.Contains("wood", System.StringComparison.OrdinalIgnoreCase) ||
					material.Contains("floor", System.StringComparison.OrdinalIgnoreCase)) return false;
			}
			// The fallback treats points outside a central rectangle as snow: a hit at x = 3, z =
			// 6 is snow because |z| exceeds 5.1.
			return Mathf.Abs(surface.point.x) > 6.2f || Mathf.Abs(surface.point.z) > 5.1f;
		}

		private void PlayStep(bool snow)
		{
			// The integer Random.Range excludes its upper bound, so any of the three snow clips
			// can be chosen.
			var clip = snow ? _snowSteps[Random.Range(0, _snowSteps.Length)] : _wood;
			if (clip == null) return;
			_steps.pitch = Random.Range(0.82f, 1.03f);
			_steps.PlayOneShot(clip, snow ? 0.56f : 0.43f);
		}

		private void BuildModel()
		{
			var prefab = Resources.Load<GameObject>("Story/Hero/ReMain");
			var controller = Resources.Load<RuntimeAnimatorController>("Story/Hero/HeroController");
			// If either asset is missing, no model or animator is created, and UpdateModel then
			// does nothing.
			if (prefab == null || controller == null) return;
			_model = new GameObject("Hero Body");
			_model.transform.SetParent(_character.transform, false);
			// The hierarchy is character → "Hero Body" (holds the Animator, pushed 0.11 back) →
			// "HeroView" → the prefab instance.
			_model.transform.localPosition = new Vector3(0f, 0f, -0.11f);
			_standingRotation = _model.transform.localRotation = Quaternion.identity;
			var view = new GameObject("HeroView").transform;
			view.SetParent(_model.transform, false);
			var body = Object.Instantiate(prefab, view, false);
			body.name = "ReMain";
			body.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
			var skin = Resources.Load<Texture2D>("Story/Hero/Character_32");
			var shader = Shader.Find("Universal Render Pipeline/Lit");
			if (skin != null && shader != null)
			{
				_bodyMaterial = new Material(shader) { mainTexture = skin };
				foreach (var mesh in body.GetComponentsInChildren<SkinnedMeshRenderer>()) mesh.sharedMaterial = _bodyMaterial;
			}
			_animator = _model.AddComponent<Animator>();
			_animator.runtimeAnimatorController = controller;
			// Root motion is off so animation never moves the character; the CharacterController
			// alone moves it.
			_animator.applyRootMotion = false;
			var avatars = Resources.LoadAll<Avatar>("Story/Hero/HeroAvatar");
			if (avatars.Length > 0 && avatars[0].isHuman) _animator.avatar = avatars[0];
			_animator.Rebind();
			// Bone lookups only work with a valid humanoid avatar; otherwise the bone fields stay
			// null and the per-day hiding is skipped.
			if (_animator.avatar != null && _animator.avatar.isValid && _animator.avatar.isHuman)
			{
				_head = _animator.GetBoneTransform(HumanBodyBones.Head);
				_leftForearm = _animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
				_leftShin = _animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
				_rightShin = _animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
			}
		}

		private void UpdateModel(bool moving)
		{
			if (_animator == null) return;
			// The whole body is hidden while crawling; SetActive is only called when the active
			// state disagrees with that rule.
			if (_model.activeSelf == _character.IsCrawling) _model.SetActive(!_character.IsCrawling);
			if (_character.IsCrawling) return;
			// A zero scale hides a bone together with everything parented under it. The head is
			// always hidden, the left forearm from day 4, and both shins from day 5.
			if (_head != null) _head.localScale = Vector3.zero;
			if (_leftForearm != null) _leftForearm.localScale = _flow.CurrentDay >= 4 ? Vector3.zero : Vector3.one;
			if (_leftShin != null && _rightShin != null)
				_leftShin.localScale = _rightShin.localScale = _flow.CurrentDay >= 5 ? Vector3.zero : Vector3.one;
			// Walking is deliberately presentation-only; gameplay movement remains the CharacterController.
			_animator.SetBool(Walking, moving && !_character.IsCrawling);
			_model.transform.localPosition = new Vector3(0f, 0f, _character.IsCrawling ? -0.36f : -0.11f);
			_model.transform.localRotation = _character.IsCrawling
				? Quaternion.Euler(76f, 0f, moving ? Mathf.Sin(Time.time * 8f) * 3f : 0f)
				: _standingRotation;
		}

		private void BuildBloodMaterials()
		{
			var source = Resources.Load<Material>("Story/GroundBlood");
			// Without the source material all four entries stay null, and AddBlood returns before
			// spawning anything.
			if (source == null) return;
			for (var i = 0; i < _blood.Length; i++)
			{
				var material = new Material(source);
				material.mainTextureScale = new Vector2(0.5f, 0.5f);
				// Each material shows one quarter of the texture: i = 0 top-left, 1 top-right, 2
				// bottom-left, 3 bottom-right.
				material.mainTextureOffset = new Vector2((i % 2) * 0.5f, i < 2 ? 0.5f : 0f);
				_blood[i] = material;
			}
			_bloodQuad = new Mesh { name = "Blood Decal Quad" };
			// A unit quad in the local XY plane, centred on the origin, shared by every decal.
			_bloodQuad.vertices = new[] {
				new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
				new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
			_bloodQuad.uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
			_bloodQuad.triangles = new[] { 0, 2, 1, 2, 3, 1 };
		}

		private void AddBlood(RaycastHit surface, Vector3 travel, bool smear)
		{
			var material = _blood[(smear ? 2 : 0) + Random.Range(0, 2)];
			if (material == null) return;
			var decal = new GameObject(smear ? "Blood Smear" : "Blood Drops", typeof(MeshFilter), typeof(MeshRenderer));
			decal.GetComponent<MeshFilter>().sharedMesh = _bloodQuad;
			var renderer = decal.GetComponent<MeshRenderer>();
			renderer.sharedMaterial = material;
			renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			// Decals are parented to this component's transform, so they are removed with it.
			decal.transform.SetParent(transform, true);
			var direction = Vector3.ProjectOnPlane(travel, surface.normal).normalized;
			// Drops are spun to a random angle around the surface normal, while smears stay
			// aligned with the direction of travel.
			if (!smear) direction = Quaternion.AngleAxis(Random.Range(0f, 360f), surface.normal) * direction;
			// The forward axis points into the surface so the quad lies flat on it. The 0.025 lift
			// along the normal keeps it from z-fighting with the ground.
			decal.transform.SetPositionAndRotation(surface.point + surface.normal * 0.025f,
				Quaternion.LookRotation(-surface.normal, direction));
			var size = Random.Range(0.65f, 0.92f);
			decal.transform.localScale = smear ? new Vector3(0.7f, 0.9f, 1f) : new Vector3(size, size, 1f);
			_decals.Enqueue(decal);
			// Caps the trail at 220 decals by destroying the oldest one.
			if (_decals.Count > 220) Object.Destroy(_decals.Dequeue());
		}

		private AudioSource CreateSource(AudioMixerGroup mixer)
		{
			var source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			// A spatial blend of 0 makes every source play as 2D, unaffected by listener position,
			// through the given mixer group.
			source.spatialBlend = 0f;
			source.outputAudioMixerGroup = mixer;
			return source;
		}

		private void OnDestroy()
		{
			// Unsubscribes from the flow's events, then destroys the materials and mesh created at
			// runtime.
			if (_flow != null)
			{
				_flow.DayChanged -= OnDayChanged;
				_flow.HandCut -= LeaveFirstDrop;
				_flow.EnteringFinalStove -= BeginFinale;
			}
			foreach (var material in _blood) if (material != null) Object.Destroy(material);
			if (_bloodQuad != null) Object.Destroy(_bloodQuad);
			if (_bodyMaterial != null) Object.Destroy(_bodyMaterial);
		}
	}
}
