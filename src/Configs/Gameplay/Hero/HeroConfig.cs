/*
 * Groups the hero's three config assets (controlled character, interaction and carry) so that one
 * reference reaches them all. The character config type is written as
 * Characters.ControlledCharacterConfig, which resolves through the enclosing Configs.Gameplay
 * namespace.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using _Project.Develop.Runtime.Configs.Gameplay.Items;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Hero
{
    [CreateAssetMenu(fileName = "HeroConfig", menuName = "Configs/Gameplay/Hero/NewHeroConfig")]
    public class HeroConfig : ScriptableObject
    {
        [SerializeField] private Characters.ControlledCharacterConfig _characterConfig;
        [SerializeField] private InteractionConfig _interactionConfig;
        [SerializeField] private CarryConfig _carryConfig;

        public Characters.ControlledCharacterConfig CharacterConfig => _characterConfig;
        public InteractionConfig InteractionConfig => _interactionConfig;
        public CarryConfig CarryConfig => _carryConfig;
    }
}
