/*
 * Lets a character crawl by gripping floor under the screen centre and pulling itself along with
 * vertical pointer motion. TryGrab casts from the view, picks the nearest acceptable floor and
 * fixes a flat heading. Pull then turns pixel input into a velocity along that heading, and
 * Release drops the grip. Tuning comes from the character's CrawlConfig, with built-in fallbacks
 * when it is null.
 */
using _Project.Develop.Runtime.Configs.Gameplay;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement
{
	internal sealed class SingleHandCrawl
	{
		private readonly Character _character;
		private readonly Transform _body;
		private readonly Camera _view;
		private readonly RaycastHit[] _hits = new RaycastHit[16];

		private Collider _surface;
		private Vector3 _heading;
		private float _strokePosition;
		private float _queuedPull;

		public bool HasGrip => _surface != null;

		public SingleHandCrawl(Character character, Camera view)
		{
			_character = character;
			_body = character.transform;
			_view = view;
		}

		public bool TryGrab(Rigidbody heldBody = null)
		{
			var ray = _view.ViewportPointToRay(new Vector3(0.5f, 0.5f));
			// Only a downward-looking ray can grab; a level or upward view returns false without
			// casting.
			if (ray.direction.y >= 0f || !FindFloor(ray, heldBody, out var hit))
				return false;
			_surface = hit.collider;
			// The heading is locked at grab time, so turning the camera later does not change the
			// pull direction.
			_heading = Vector3.ProjectOnPlane(_view.transform.forward, Vector3.up).normalized;
			_strokePosition = 0f; _queuedPull = 0f;
			return true;
		}

		public Vector3 Pull(float downwardPixels, float deltaTime)
		{
			// A grip on a collider that has been disabled or deactivated is released instead of
			// pulled on.
			if (!HasGrip || !_surface.enabled || !_surface.gameObject.activeInHierarchy)
			{
				Release();
				return Vector3.zero;
			}
			if (deltaTime <= 0f)
				return Vector3.zero;

			var config = _character.CrawlConfig;
			var strokeLength = config != null ? config.CrawlStrokeLength : 0.78f;
			var metresPerPixel = config != null ? config.CrawlMetresPerPixel : 0.009f;
			var pullSpeed = config != null ? config.CrawlPullSpeed : 2.55f;
			// The hand position is clamped within ±strokeLength, and input beyond the end of a
			// stroke is discarded. Movement is queued and paid out at no more than pullSpeed per
			// second. For example, 20 pixels at 0.009 queues 0.18 m; at 2.55 with a 0.02 s frame
			// the step is 0.051 m, returned as 2.55 m/s, with 0.129 m left queued.
			var desired = Mathf.Clamp(_strokePosition + downwardPixels * metresPerPixel, -strokeLength, strokeLength);
			_queuedPull += desired - _strokePosition;
			_strokePosition = desired;
			var step = Mathf.MoveTowards(0f, _queuedPull, pullSpeed * deltaTime);
			_queuedPull -= step;
			return _heading * (step / deltaTime);
		}

		public void Release()
		{
			_surface = null;
			_queuedPull = 0f;
		}

		private bool FindFloor(Ray ray, Rigidbody heldBody, out RaycastHit hit)
		{
			var config = _character.CrawlConfig;
			var reach = config != null ? config.CrawlReach : 2.5f;
			var hitCount = Physics.RaycastNonAlloc(ray, _hits, reach,
				Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
			var closest = float.PositiveInfinity;
			hit = default;
			for (var index = 0; index < hitCount; index++)
			{
				var candidate = _hits[index];
				// Skipped hits are those with no collider, the character's own colliders, the held
				// body, and any hit no closer than the best so far.
				if (candidate.collider == null
					|| candidate.collider.transform.IsChildOf(_body)
					|| candidate.rigidbody != null
					&& candidate.rigidbody == heldBody || candidate.distance >= closest)
				{
					continue;
				}
				hit = candidate;
				closest = candidate.distance;
			}
			var maximumSlope = config != null ? config.CrawlMaximumFloorSlope : 60f;
			var maximumStep = config != null ? config.CrawlMaximumFloorStep : 0.2f;
			// Only the nearest candidate is judged. Its normal must be within the slope limit (60°
			// means normal.y ≥ 0.5), its body must be absent or kinematic, and its point must be
			// no higher than maximumStep above the character's origin.
			return hit.collider != null && hit.normal.y >= Mathf.Cos(maximumSlope * Mathf.Deg2Rad)
				&& (hit.rigidbody == null || hit.rigidbody.isKinematic)
				&& hit.point.y <= _body.position.y + maximumStep;
		}
	}
}
