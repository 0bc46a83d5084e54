/*
 * Ties together what a player-controlled character needs: its body config, which camera style to
 * use, one config per camera style, and gravity settings. Third-person and top-down both use the
 * OrbitCameraConfig type, but they are separate references and can hold different values.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "ControlledCharacterConfig", menuName = "Configs/Gameplay/Characters/NewControlledCharacterConfig")]
    public class ControlledCharacterConfig : ScriptableObject
    {
        [SerializeField] private CharacterConfig _bodyConfig;
        [SerializeField] private PlayerCharacterType _characterType = PlayerCharacterType.FirstPerson;

        /// <summary>
        /// Any of these left unassigned in the Inspector reads as null through its property.
        /// </summary>
        [SerializeField] private FirstPersonCameraConfig _firstPersonConfig;
        [SerializeField] private OrbitCameraConfig _thirdPersonConfig;
        [SerializeField] private OrbitCameraConfig _topDownConfig;

        [SerializeField] private GravityConfig _gravityConfig;

        public CharacterConfig BodyConfig => _bodyConfig;
        public PlayerCharacterType CharacterType => _characterType;
        public FirstPersonCameraConfig FirstPersonConfig => _firstPersonConfig;
        public OrbitCameraConfig ThirdPersonConfig => _thirdPersonConfig;
        public OrbitCameraConfig TopDownConfig => _topDownConfig;
        public GravityConfig GravityConfig => _gravityConfig;
    }
}
