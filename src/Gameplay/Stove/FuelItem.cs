/*
 * Marks a carryable object as stove fuel, with a heat value that is never negative.
 * RequiresRelease makes the stove intake wait until the item is no longer held.
 */
using _Project.Develop.Runtime.Gameplay.Items;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Stove
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Carryable))]
    public sealed class FuelItem : MonoBehaviour
    {
        [SerializeField, Min(0)] private float _heatValue = 25;

        public float HeatValue => _heatValue;
        internal bool RequiresRelease { get; set; }

        internal void SetHeatValue(float value)
        {
            _heatValue = Mathf.Max(0, value);
        }
    }
}
