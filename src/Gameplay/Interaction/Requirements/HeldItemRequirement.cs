/*
 * Passes only when the interactor's body carries a CarrySlot holding an item whose type ID matches
 * the configured item definition. A missing definition or a blank type ID fails with a setup
 * message instead of comparing.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using _Project.Develop.Runtime.Gameplay.Items;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Requirements
{
    [AddComponentMenu("Interaction/Requirements/Held Item")]
    public sealed class HeldItemRequirement : MonoBehaviour, IInteractionRequirement
    {
        [SerializeField]
        [ItemDefinitionDropdown]
        private ItemDefinition _requiredItem;

        [SerializeField]
        private string _failureReason = "Нужен другой предмет в руке.";

        public bool IsSatisfied(InteractionContext context, out string failureReason)
        {
            // A blank required ID could otherwise match a held item with an empty ID.
            if (_requiredItem == null || string.IsNullOrWhiteSpace(_requiredItem.TypeId))
            {
                failureReason = "Назначьте тип предмета с заполненным Type ID.";
                return false;
            }

            Transform body = context.Interactor.BodyTransform;
            // The CarrySlot must sit on the body transform itself; each missing link in the body,
            // slot and held-item chain ends as "not holding".
            CarrySlot carrySlot = body != null ? body.GetComponent<CarrySlot>() : null;
            WorldItem held = carrySlot != null ? carrySlot.HeldItem : null;
            // The ordinal comparison is case-sensitive and exact.
            bool satisfied = held != null
                             && string.Equals(
                                 held.TypeId, _requiredItem.TypeId,
                                 System.StringComparison.Ordinal);
            // On success the out reason is empty rather than null.
            failureReason = satisfied ? string.Empty : _failureReason;
            return satisfied;
        }
    }
}
