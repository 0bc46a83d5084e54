/*
 * Links a scene object to its ItemDefinition; TypeId is null without one, which Carryable treats
 * as not pickable.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [DisallowMultipleComponent]
    public sealed class WorldItem : MonoBehaviour
    {
        [SerializeField] ItemDefinition _definition;

        public ItemDefinition Definition => _definition;
        public string TypeId => _definition != null ? _definition.TypeId : null;

        internal void SetDefinition(ItemDefinition definition)
        {
            _definition = definition;
        }
    }
}
