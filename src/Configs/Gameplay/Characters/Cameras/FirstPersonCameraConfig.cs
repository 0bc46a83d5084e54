/*
 * Holds first-person camera look settings as an Inspector-editable asset: a base look sensitivity
 * kept at zero or above by its Min attribute, and a lower and upper pitch bound (defaults −80 and
 * 80).
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras
{
    [CreateAssetMenu(fileName = "FirstPersonCameraConfig", menuName = "Configs/Gameplay/Characters/Camera/NewFirstPersonCameraConfig")]
    public class FirstPersonCameraConfig : ScriptableObject
    {
        [SerializeField, Min(0f)] private float _baseLookSensitivity = 0.1f;
        [SerializeField] private float _minPitch = -80f;
        [SerializeField] private float _maxPitch = 80f;

        public float BaseLookSensitivity => _baseLookSensitivity;
        public float MinPitch => _minPitch;
        public float MaxPitch => _maxPitch;
    }
}
