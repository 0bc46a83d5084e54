/*
 * Gates a story action on the game flow controller. The object is focusable only while the base
 * focus rules pass, a controller is assigned, and the controller's permission flag for the chosen
 * action is true.
 */
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;
using Yarn.Unity;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Objects
{
    [AddComponentMenu("Interaction/Story Interactable")]
    public sealed class DayThreeInteractable : InteractableObject
    {
        /// <summary>
        /// Each value maps to exactly one permission flag on the flow controller in CanFocus.
        /// </summary>
        public enum StoryAction
        {
            StayWithBaby,
            GiveWarmth,
            PullBranch,
            EnterStove,
        }

        [SerializeField]
        private GameFlowController _flow;

        [SerializeField]
        private StoryAction _action;

        public override bool CanFocus
        {
            get
            {
                // Short-circuit order matters: the null check on _flow runs before the switch
                // reads any flag. An unmapped enum value falls to false, so the object cannot be
                // focused.
                return base.CanFocus && _flow != null && _action switch
                {
                    StoryAction.StayWithBaby => _flow.CanStayWithBaby,
                    StoryAction.GiveWarmth => _flow.CanGiveWarmth,
                    StoryAction.PullBranch => _flow.CanPullBranch,
                    StoryAction.EnterStove => _flow.CanEnterStove,
                    _ => false,
                };
            }
        }

        /// <summary>
        /// Read-only internal accessors; the serialized fields themselves stay private.
        /// </summary>
        internal GameFlowController Flow => _flow;
        internal StoryAction Action => _action;
    }
}
