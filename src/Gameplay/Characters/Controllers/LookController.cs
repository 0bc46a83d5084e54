/*
 * Passes each frame's look input to an ILookRotator and keeps the rotator's sensitivity matched to
 * the settings service. Look is skipped in UI mode, when the optional block callback returns true,
 * and when the input is effectively zero.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers
{
    public class LookController : Controller
    {
        private readonly ILookSensitivity _settingsService;
        private readonly ILookRotator _rotator;
        private readonly ICharacterInput _characterInput;
        /// <summary>
        /// Optional callback that can block look from outside.
        /// </summary>
        private readonly Func<bool> _blocksLook;

        public LookController(ILookSensitivity settingsService,
            ILookRotator rotator, ICharacterInput characterInput,
            Func<bool> blocksLook = null)
        {
            _settingsService = settingsService;
            _rotator = rotator;
            _characterInput = characterInput;
            _blocksLook = blocksLook;
        }

        protected override void OnEnable()
        {
            // Subscribes first, then pushes the current value, so the rotator is correct even if
            // no change event ever fires. Removing the same method group in OnDisable detaches
            // this handler.
            _settingsService.MouseSensitivityChanged += _rotator.SetLookSensitivity;
            _rotator.SetLookSensitivity(_settingsService.MouseSensitivity);
        }

        protected override void OnDisable()
        {
            _settingsService.MouseSensitivityChanged -= _rotator.SetLookSensitivity;
        }

        protected override void UpdateLogic(float deltaTime)
        {
            // No looking in UI mode (dialogue uses it too), or while the optional callback returns
            // true. A null callback never blocks.
            if (_characterInput.CurrentMode is CommonInputMode.UI || _blocksLook?.Invoke() == true) return;
            Vector2 lookDelta = _characterInput.Look;
            // Mathf.Epsilon is tiny, so in practice only an exactly zero delta is skipped.
            if (lookDelta.sqrMagnitude <= Mathf.Epsilon) return;
            _rotator.Rotate(lookDelta);
        }
    }
}
