/*
 * Component on the orbit camera prefab that advances its OrbitCameraRotator once per frame.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    [DisallowMultipleComponent]
    public sealed class OrbitCameraDriver : MonoBehaviour
    {
        private OrbitCameraRotator _rotator;

        public void Initialize(OrbitCameraRotator rotator)
        {
            _rotator = rotator ?? throw new ArgumentNullException(nameof(rotator));
        }

        /// <summary>
        /// Runs after all Update calls, so the camera is placed after the target has moved this
        /// frame. It does nothing until Initialize has been called.
        /// </summary>
        private void LateUpdate()
        {
            _rotator?.LateUpdate();
        }
    }
}
