/*
 * Exposes character input as Move and Look vectors read on demand, jump as an event, and the
 * current input mode.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.Input.Contracts
{
    public interface ICharacterInput
    {
        Common.CommonInputMode CurrentMode { get; }
        Vector2 Move { get; }
        Vector2 Look { get; }

        event Action JumpPressed;
    }
}
