/*
 * Keeps yaw and pitch for a third-person camera that orbits a target at a set distance and height.
 * Rotate only changes the stored angles. LateUpdate turns them into the camera's position and
 * rotation. GetMoveDirection turns 2D move input into a world direction based on the camera's yaw,
 * so movement stays relative to the view. All of these read the same angle fields, so look input
 * only shows on screen after the next LateUpdate.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    public class OrbitCameraRotator : IMovementDirectionProvider, ILookRotator
    {
        private readonly Transform _target;
        private readonly Transform _cameraTransform;
        private readonly float _baseSensitivity;
        private readonly float _minPitch;
        private readonly float _maxPitch;
        private float _sensitivity;
        private float _yaw;
        private float _pitch;
        private float _distance;
        private float _height;

        public OrbitCameraRotator(Transform target, Transform cameraTransform, float baseSensitivity,
            float userSensitivity, float minPitch, float maxPitch, float distance, float height)
        {
            _target = target;
            _cameraTransform = cameraTransform;
            _baseSensitivity = baseSensitivity;
            // Bounds are swapped if passed in reverse, so the clamp always gets min <= max.
            _minPitch = Mathf.Min(minPitch, maxPitch);
            _maxPitch = Mathf.Max(minPitch, maxPitch);
            // Distance never drops below 0.1, here and in SetDistance, so the camera never sits
            // inside the target point.
            _distance = Mathf.Max(0.1f, distance);
            _height = height;
            _yaw = _cameraTransform.eulerAngles.y;
            // Euler x above 180 is mapped to a negative angle before clamping. For example, 340
            // becomes -20.
            _pitch = Mathf.Clamp(NormalizeAngle(_cameraTransform.eulerAngles.x), _minPitch, _maxPitch);
            SetLookSensitivity(userSensitivity);
            // Places the camera right away, so it is correct before the driver's first LateUpdate.
            LateUpdate();
        }

        public Transform CameraTransform => _cameraTransform;

        public void Rotate(Vector2 lookDelta)
        {
            _yaw += lookDelta.x * _sensitivity;
            _pitch = Mathf.Clamp(_pitch - lookDelta.y * _sensitivity, _minPitch, _maxPitch);
        }

        public void LateUpdate()
        {
            if (_target == null || _cameraTransform == null) return;
            Quaternion orbit = Quaternion.Euler(_pitch, _yaw, 0f);
            // Example: target at the origin, height 1.5, distance 4, pitch 0, yaw 0. The orbit
            // forward is (0,0,1), so the camera sits at (0,1.5,-4) looking at +z. A positive pitch
            // lifts the camera behind the target and angles it down.
            Vector3 position = _target.position + Vector3.up * _height - orbit * Vector3.forward * _distance;
            _cameraTransform.position = position;
            _cameraTransform.rotation = orbit;
        }

        public Vector3 GetMoveDirection(Vector2 input)
        {
            Quaternion yawRotation = Quaternion.Euler(0f, _yaw, 0f);
            // Pitch is left out, so the direction stays horizontal. The clamp cuts diagonal input
            // (1,1) from length 1.41 to 1, so diagonals are not faster.
            return yawRotation * Vector3.ClampMagnitude(new Vector3(input.x, 0f, input.y), 1f);
        }

        public void SetLookSensitivity(float sensitivity)
        {
            // A negative user value counts as zero, which stops all look rotation.
            _sensitivity = _baseSensitivity * Mathf.Max(0f, sensitivity);
        }

        public void SetDistance(float distance)
        {
            _distance = Mathf.Max(0.1f, distance);
        }

        public void SetHeight(float height)
        {
            _height = height;
        }

        private static float NormalizeAngle(float angle)
        {
            if (angle > 180f) angle -= 360f;
            return angle;
        }
    }
}
