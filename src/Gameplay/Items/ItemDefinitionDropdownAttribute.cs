/*
 * Marker property attribute with no data, used to tag serialized fields.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    public sealed class ItemDefinitionDropdownAttribute : PropertyAttribute
    {
    }
}
