/*
 * Asset describing one item type with a type ID, a display name and an icon. InitializeRuntime
 * overwrites the ID and name for definitions filled in from code.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Items;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [CreateAssetMenu(fileName = "ItemDefinition", menuName = "Configs/Gameplay/Item")]
    public sealed class ItemDefinition : ScriptableObject
    {
        [SerializeField, Tooltip("Stable type ID shared by all instances of this item.")]
        string _typeId;
        [SerializeField]
        string _displayName;
        [SerializeField]
        Sprite _icon;

        public string TypeId => _typeId;
        public string DisplayName => _displayName;
        public Sprite Icon => _icon;

        internal void InitializeRuntime(string typeId, string displayName)
        {
            _typeId = typeId;
            _displayName = displayName;
        }
    }
}
