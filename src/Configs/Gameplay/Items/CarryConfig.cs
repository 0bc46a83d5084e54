/*
 * Holds tuning for carrying objects. Position and rotation each get a strength, a damping value
 * and an acceleration cap. It also sets a break distance, a carry-distance range, how far one
 * scroll step moves the object, and the degrees of turn per pointer pixel.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Items
{
    [CreateAssetMenu(fileName = "CarryConfig", menuName = "Configs/Gameplay/Carry")]
    public sealed class CarryConfig : ScriptableObject
    {
        [Header("Position")]
        [SerializeField, Min(0f)] private float _positionStrength = 100f;
        [SerializeField, Min(0f)] private float _positionDamping = 25f;
        [SerializeField, Min(0.1f)] private float _maxAcceleration = 60f;

        [Header("Rotation")]
        [SerializeField, Min(0f)] private float _rotationStrength = 60f;
        [SerializeField, Min(0f)] private float _rotationDamping = 20f;
        [SerializeField, Min(0.1f)] private float _maxAngularAcceleration = 50f;

        [Header("Limits")]
        [SerializeField, Min(0.1f)] private float _breakDistance = 3f;
        [SerializeField, Min(0.1f)] private float _minCarryDistance = 0.65f;
        [SerializeField, Min(0.1f)] private float _maxCarryDistance = 2f;
        [SerializeField, Min(0f)] private float _distancePerScroll = 0.18f;
        [SerializeField, Min(0f)] private float _degreesPerPixel = 0.4f;

        public float PositionStrength => _positionStrength;
        public float PositionDamping => _positionDamping;
        public float MaxAcceleration => _maxAcceleration;

        public float RotationStrength => _rotationStrength;
        public float RotationDamping => _rotationDamping;
        public float MaxAngularAcceleration => _maxAngularAcceleration;

        public float BreakDistance => _breakDistance;
        public float MinCarryDistance => _minCarryDistance;
        /// <summary>
        /// Returns the larger of the two fields so the range never inverts. For example, with a min
        /// of 0.65 and a max set to 0.5, this yields 0.65 and the range collapses to a single
        /// distance.
        /// </summary>
        public float MaxCarryDistance => Mathf.Max(_minCarryDistance, _maxCarryDistance);
        public float DistancePerScroll => _distancePerScroll;
        public float DegreesPerPixel => _degreesPerPixel;
    }
}
