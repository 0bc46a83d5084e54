/*
 * Bundles the values for one character body: the Character prefab, its move speed, how it turns
 * (Instant or Smooth, with a speed), and whether and how high it jumps. Unity's Min attributes
 * limit these only as they are edited in the Inspector.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "CharacterConfig", menuName = "Configs/Gameplay/Characters/NewCharacterConfig")]
    public class CharacterConfig : ScriptableObject
    {
        [SerializeField] private Character _prefab;

        [Header("Movement")]
        [SerializeField, Min(0f)] private float _moveSpeed = 5f;

        [Header("Rotation")]
        [SerializeField] private CharacterRotationType _rotationType = CharacterRotationType.Instant;
        [SerializeField, Min(0f)] private float _rotationSpeed = 720f;

        [Header("Jump")]
        [SerializeField] private bool _enableJump = true;
        /// <summary>
        /// Min 0.01 keeps the height above zero even when _enableJump is off.
        /// </summary>
        [SerializeField, Min(0.01f)] private float _jumpHeight = 1.2f;

        public Character Prefab => _prefab;
        public float MoveSpeed => _moveSpeed;
        public CharacterRotationType RotationType => _rotationType;
        public float RotationSpeed => _rotationSpeed;
        public bool EnableJump => _enableJump;
        public float JumpHeight => _jumpHeight;
    }
}
