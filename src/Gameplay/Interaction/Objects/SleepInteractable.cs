/*
 * Interactable that can be focused only while the base conditions hold and an assigned game flow
 * controller reports that sleeping is possible.
 */
using _Project.Develop.Runtime.Gameplay.Days;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    [AddComponentMenu("Interaction/Sleep Interactable")]
    public sealed class SleepInteractable : InteractableObject
    {
        [SerializeField] private GameFlowController _flow;

        public override bool CanFocus => base.CanFocus && _flow != null && _flow.CanSleep;
    }
}
