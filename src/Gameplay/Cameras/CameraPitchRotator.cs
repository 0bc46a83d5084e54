/*
 * Holds a clamped pitch angle for a camera transform and writes it as the transform's local
 * rotation, tilting only up and down.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    public class CameraPitchRotator
    {
        private readonly Transform _cameraTransform;
        private readonly float _minPitch;
        private readonly float _maxPitch;
        private float _pitch;

        public CameraPitchRotator(Transform cameraTransform, float minPitch, float maxPitch)
        {
            _cameraTransform = cameraTransform;
            _minPitch = Mathf.Min(minPitch, maxPitch);
            _maxPitch = Mathf.Max(minPitch, maxPitch);
            // The local x Euler angle arrives in 0..360, so it is mapped to -180..180 before
            // clamping. For example, 350 becomes -10.
            _pitch = Mathf.Clamp(NormalizeAngle(_cameraTransform.localEulerAngles.x), _minPitch, _maxPitch);
        }

        public void Rotate(float angle)
        {
            // Input is subtracted, so positive input lowers pitch. In Unity a lower pitch tilts
            // the view up. Yaw and roll are reset to zero each time.
            _pitch = Mathf.Clamp(_pitch - angle, _minPitch, _maxPitch);
            _cameraTransform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
        }

        private static float NormalizeAngle(float angle)
        {
            return Mathf.DeltaAngle(0f, angle);
        }
    }
}
