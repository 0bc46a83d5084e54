/*
 * Combines interact press and release events with state read on demand: held flags, pointer and
 * scroll deltas, and the interact action's Input System binding.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Develop.Runtime.Utilities.Input.Interaction
{
    public interface IInteractionInput
    {
        event Action InteractPressed;
        event Action InteractReleased;

        bool IsInteractHeld { get; }
        bool IsRotateHeld { get; }
        Vector2 PointerDelta { get; }
        float ScrollDelta { get; }
        InputBinding InteractBinding { get; }
    }
}
