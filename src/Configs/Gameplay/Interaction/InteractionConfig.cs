/*
 * Holds tuning for finding interaction targets: a search radius of at least 0.1, a view-angle
 * limit from 0 to 90, layer masks named detection and obstacle, a switch angle advantage from 0 to
 * 10, and how long a hold interaction lasts (at least 0.1).
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Interaction
{
    [CreateAssetMenu(fileName = "InteractionConfig", menuName = "Configs/Gameplay/Interaction/NewInteractionConfig")]
    public sealed class InteractionConfig : ScriptableObject
    {
        [SerializeField, Min(0.1f)] private float _radius = 2.5f;
        [SerializeField, Range(0f, 90f)] private float _maxViewAngle = 25f;
        [SerializeField] private LayerMask _detectionMask;
        [SerializeField] private LayerMask _obstacleMask;
        [SerializeField, Range(0f, 10f)] private float _switchAngleAdvantage = 2f;
        [SerializeField, Min(0.1f)] private float _holdInteractionDuration = 2f;

        public float HoldInteractionDuration => _holdInteractionDuration;
        public float Radius => _radius;
        public float MaxViewAngle => _maxViewAngle;
        public LayerMask DetectionMask => _detectionMask;
        public LayerMask ObstacleMask => _obstacleMask;
        public float SwitchAngleAdvantage => _switchAngleAdvantage;
    }
}
