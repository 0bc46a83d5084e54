/*
 * Splits look input for first-person view. Horizontal delta turns the body through an IRotatable,
 * and vertical delta pitches the camera through a clamped pitch rotator; one sensitivity scales
 * both.
 */
using _Project.Develop.Runtime.Gameplay.Cameras;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public class FirstPersonRotator : ILookRotator
    {
        private readonly IRotatable _body;
        private readonly CameraPitchRotator _cameraPitchRotator;
        private readonly float _baseSensitivity;

        private float _sensitivity;

        public FirstPersonRotator(
            IRotatable body,
            Transform cameraTransform,
            float baseSensitivity,
            float userSensitivity,
            float minPitch,
            float maxPitch)
        {
            _body = body;
            _baseSensitivity = baseSensitivity;
            _cameraPitchRotator = new CameraPitchRotator(
                cameraTransform,
                minPitch,
                maxPitch);

            SetLookSensitivity(userSensitivity);
        }

        public void Rotate(Vector2 lookDelta)
        {
            var scaledDelta = lookDelta * _sensitivity;
            // The yaw is built by turning the body's current facing by scaledDelta.x degrees about
            // world up, then handing the result back as a direction.
            var forward = _body.CurrentRotation * Vector3.forward;

            var direction = Quaternion.AngleAxis(scaledDelta.x, Vector3.up) * forward;
            _body.SetRotateDirection(direction);
            _cameraPitchRotator.Rotate(scaledDelta.y);
        }

        /// <summary>
        /// Effective sensitivity is the base times the user value, with negative values floored at
        /// zero. A base of 0.1 and a user value of 2 give 0.2, while a user value of -1 freezes
        /// look.
        /// </summary>
        public void SetLookSensitivity(float sensitivity) =>
            _sensitivity = _baseSensitivity * Mathf.Max(0f, sensitivity);
    }
}
