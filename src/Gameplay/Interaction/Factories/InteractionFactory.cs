/*
 * Builds the interaction stack for one interactor from shared input, UI and config dependencies.
 * The constructor fails fast on any missing dependency and on a UI root lacking the crosshair,
 * hold progress, HUD layer or interaction hint view, so Create passes them on without checks.
 * Create wires a sphere scanner into an interaction controller, then a feedback presenter built
 * around that controller, and returns both inside one composite controller while also handing the
 * controller back through the out parameter.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using _Project.Develop.Runtime.Configs.UI;
using _Project.Develop.Runtime.Configs.UI.Interaction;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Controllers;
using _Project.Develop.Runtime.Gameplay.Interaction.Scanning;
using _Project.Develop.Runtime.Gameplay.Items;
using _Project.Develop.Runtime.UI.Core;
using _Project.Develop.Runtime.UI.Gameplay;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Factories
{
    public sealed class InteractionFactory
    {
        private readonly IInteractionInput _input;
        private readonly ICommonInput _commonInput;
        private readonly GameplayUIRoot _ui;
        private readonly OutlineConfig _outline;
        private readonly InputHintIconsConfig _icons;
        private readonly ViewsFactory _views;

        public InteractionFactory(
            IInteractionInput input,
            ICommonInput commonInput,
            GameplayUIRoot ui,
            OutlineConfig outline,
            InputHintIconsConfig icons,
            ViewsFactory views)
        {
            _input = input ?? throw new ArgumentNullException(nameof(input));
            _commonInput = commonInput ?? throw new ArgumentNullException(nameof(commonInput));

            if (ui == null)
            {
                throw new ArgumentNullException(nameof(ui));
            }

            _ui = ui;

            if (outline == null)
            {
                throw new ArgumentNullException(nameof(outline));
            }

            _outline = outline;

            if (icons == null)
            {
                throw new ArgumentNullException(nameof(icons));
            }

            _icons = icons;
            _views = views ?? throw new ArgumentNullException(nameof(views));

            // Checking the views here makes a misconfigured UI root fail when the factory is
            // built, before any controller exists.
            if (_ui.Crosshair == null ||
                _ui.HoldProgress == null ||
                _ui.HUDLayer == null ||
                _ui.InteractionHint == null)
            {
                throw new InvalidOperationException("GameplayUIRoot requires a HUD layer, crosshair and hold progress view.");
            }
        }

        /// <summary>
        /// Each call builds a new scanner, controller and presenter; only the input, UI, outline,
        /// icon and view dependencies are shared between calls. The hold duration is read from
        /// config, and the same camera is given to the scanner, controller and presenter.
        /// </summary>
        public CompositeController Create(
            IInteractor interactor,
            Transform reachOrigin,
            Camera camera,
            InteractionConfig config,
            CarrySlot carrySlot,
            out InteractionController interaction)
        {
            var scanner = new SphereInteractionScanner(interactor, reachOrigin, camera, config);

            interaction = new InteractionController(
                interactor,
                scanner,
                _input,
                _commonInput,
                config.HoldInteractionDuration,
                carrySlot,
                camera);

            // The presenter is given the controller built just above, tying each presenter to one
            // controller.
            var prompt = new InteractionFeedbackPresenter(
                interaction,
                _commonInput,
                _ui,
                _outline,
                _icons,
                camera,
                _input,
                _views);

            return new CompositeController(interaction, prompt);
        }
    }
}
