/*
 * Captures a fuel body that enters the stove's trigger while the door is open far enough. It then
 * pulls the body smoothly to the destination over a short duration, destroys it and burns its heat
 * in the stove. Only one body is in flight at a time.
 */
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Stove
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BoxCollider))]
    public sealed class StoveFuelIntake : MonoBehaviour
    {
        [SerializeField] private StoveController _stove;
        [SerializeField] private DragDoor _door;
        [SerializeField] private Transform _fuelDestination;
        [SerializeField, Range(0, 1)] private float _minimumOpenFraction = 0.65f;
        [SerializeField, Min(0.01f)] private float _pullDuration = 0.22f;

        private Rigidbody _capturedFuel;
        private Vector3 _startPosition;
        private float _elapsed;
        private FuelItem _fuel;

        private void Reset()
        {
            GetComponent<BoxCollider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            TryCapture(other.attachedRigidbody);
        }

        private void OnTriggerStay(Collider other)
        {
            TryCapture(other.attachedRigidbody);
        }

        private void TryCapture(Rigidbody body)
        {
            // A captured body has detectCollisions turned off, so this check also skips bodies
            // already captured here or elsewhere. Fuel with a zero, negative or non-finite heat
            // value is rejected.
            if (!isActiveAndEnabled || _capturedFuel != null || _stove == null ||
                !_stove.isActiveAndEnabled || _door == null ||
                _door.OpenFraction < _minimumOpenFraction || body == null || !body.detectCollisions ||
                !body.TryGetComponent(out FuelItem fuel) || !fuel.isActiveAndEnabled ||
                !float.IsFinite(fuel.HeatValue) || fuel.HeatValue <= 0)
            {
                return;
            }

            body.TryGetComponent(out Carryable carryable);
            // Fuel that must be released is left alone while it is held. The stay callback
            // captures it once it is let go.
            if (fuel.RequiresRelease && carryable != null && carryable.IsHeld)
                return;

            _capturedFuel = body;
            _startPosition = body.position;
            _elapsed = 0;
            _fuel = fuel;
            if (carryable != null && carryable.Holder != null)
                carryable.Holder.Drop();
            // Turning the body kinematic with collisions off stops physics from fighting the
            // scripted pull.
            body.detectCollisions = false;
            body.isKinematic = true;
        }

        private void Update()
        {
            if (_capturedFuel == null)
                return;

            _elapsed += Time.deltaTime;
            // For example, with the default 0.22 s duration, 0.11 s elapsed gives progress 0.5.
            // SmoothStep keeps that at 0.5, which places the body at the midpoint.
            float progress = Mathf.Clamp01(_elapsed / Mathf.Max(0.01f, _pullDuration));
            Vector3 target = _fuelDestination != null
                ? _fuelDestination.position
                : transform.position;
            _capturedFuel.position = Vector3.Lerp(_startPosition, target,
                Mathf.SmoothStep(0, 1, progress));

            if (progress >= 1)
                BurnCapturedFuel();
        }

        private void OnDisable()
        {
            // Disabling the intake burns any fuel in flight at once rather than leaving it
            // kinematic and frozen.
            BurnCapturedFuel();
        }

        private void BurnCapturedFuel()
        {
            if (_capturedFuel == null)
                return;

            // Unity destroys the object only at the end of the frame, so FuelItemBurned handlers
            // can still read the fuel. The fields are cleared before the stove call in case that
            // call re-enters the intake.
            Destroy(_capturedFuel.gameObject);
            _capturedFuel = null;
            FuelItem fuel = _fuel;
            _fuel = null;
            if (_stove != null && fuel != null)
                _stove.BurnFuel(fuel);
        }
    }
}
