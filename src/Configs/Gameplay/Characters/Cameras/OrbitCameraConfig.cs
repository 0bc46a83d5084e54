/*
 * Holds orbit camera settings as an asset; ControlledCharacterConfig keeps two of these, one for
 * third-person and one for top-down. On top of the look sensitivity and pitch bounds, it adds the
 * camera's distance (at least 0.1) and its height.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras
{
    [CreateAssetMenu(fileName = "OrbitCameraConfig", menuName = "Configs/Gameplay/Characters/Camera/NewOrbitCameraConfig")]
    public class OrbitCameraConfig : ScriptableObject
    {
        [SerializeField, Min(0f)] private float _baseLookSensitivity = 0.1f;
        [SerializeField] private float _minPitch = -30f;
        [SerializeField] private float _maxPitch = 70f;
        [SerializeField, Min(0.1f)] private float _cameraDistance = 4f;
        [SerializeField] private float _cameraHeight = 1.5f;

        public float BaseLookSensitivity => _baseLookSensitivity;
        public float MinPitch => _minPitch;
        public float MaxPitch => _maxPitch;
        public float CameraDistance => _cameraDistance;
        public float CameraHeight => _cameraHeight;
    }
}
