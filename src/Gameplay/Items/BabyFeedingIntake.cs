/*
 * Feeds the baby when a held item of the configured food type enters or stays in this trigger. One
 * feeding is allowed per meal. BeginMeal clears IsFed, which arms the intake again. A successful
 * feed drops the item, removes it and raises both the Fed event and the UnityEvent.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace _Project.Develop.Runtime.Gameplay.Items
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BoxCollider))]
    public sealed class BabyFeedingIntake : MonoBehaviour
    {
        [SerializeField, ItemDefinitionDropdown] private ItemDefinition _food;
        [SerializeField] private UnityEvent _onFed = new();

        public bool IsFed { get; private set; }

        internal event Action Fed;

        public void BeginMeal()
        {
            IsFed = false;
        }

        private void Reset()
        {
            GetComponent<BoxCollider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            TryFeed(other.attachedRigidbody);
        }

        /// <summary>
        /// Stay retries the check, so food that enters while some condition fails can still be fed
        /// once that condition holds.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            TryFeed(other.attachedRigidbody);
        }

        private void TryFeed(Rigidbody body)
        {
            // The food must be actively held and its TypeId must match exactly, with ordinal
            // case-sensitive comparison. A loose item lying in the trigger is ignored.
            if (!isActiveAndEnabled || IsFed || _food == null ||
                string.IsNullOrWhiteSpace(_food.TypeId) || body == null ||
                !body.detectCollisions || !body.TryGetComponent(out Carryable carryable) ||
                carryable.Holder == null ||
                !string.Equals(carryable.Item.TypeId, _food.TypeId,
                    StringComparison.Ordinal))
            {
                return;
            }

            IsFed = true;
            // The holder is released first so it does not keep a reference to an object that is
            // about to be destroyed.
            carryable.Holder.Drop();
            body.gameObject.SetActive(false);
            Destroy(body.gameObject);
            Fed?.Invoke();
            _onFed.Invoke();
        }
    }
}
