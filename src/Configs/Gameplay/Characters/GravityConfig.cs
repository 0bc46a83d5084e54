/*
 * Holds gravity tuning for characters: a base gravity (default −20), a multiplier named for
 * falling (default 2), and a small negative grounded stick force. None of these fields has a Min
 * or Range limit, so their signs are up to the asset.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "GravityConfig", menuName = "Configs/Gameplay/Characters/NewGravityConfig")]
    public class GravityConfig : ScriptableObject
    {
        [SerializeField] private float _gravity = -20f;
        [SerializeField] private float _fallGravityMultiplier = 2f;
        [SerializeField] private float _groundedStickForce = -2f;

        public float Gravity => _gravity;
        public float FallGravityMultiplier => _fallGravityMultiplier;
        public float GroundedStickForce => _groundedStickForce;
    }
}
