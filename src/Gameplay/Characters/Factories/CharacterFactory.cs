/*
 * Builds a ready character from configs. It instantiates the prefab at the given position, creates
 * the motor, directional mover, ground checker, gravity, optional jumper and the chosen body
 * rotator around its CharacterController, and passes them all to Character.Initialize. Config
 * checks run before anything is spawned. Any later failure destroys the new instance and rethrows,
 * so the caller never gets a half-built character.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using _Project.Develop.Runtime.Gameplay.Characters.Movements;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Factories
{
    public class CharacterFactory
    {
        public Character Create(CharacterConfig config, GravityConfig gravityConfig, Vector3 position)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            if (gravityConfig == null) throw new ArgumentNullException(nameof(gravityConfig));
            // These checks throw before instantiation, so bad configs leave nothing in the scene.
            if (config.Prefab == null) throw new InvalidOperationException("Character config requires a prefab.");

            Character character = UnityEngine.Object.Instantiate(config.Prefab, position, Quaternion.identity);

            try
            {
                CharacterController controller = character.GetComponent<CharacterController>();

                if (controller == null) throw new InvalidOperationException("Character prefab requires CharacterController.");

                CharacterMotor characterMotor = new CharacterMotor(controller);
                DirectionalMover directionalMover = new DirectionalMover(characterMotor, config.MoveSpeed);
                // One ground checker is shared by gravity and the jumper, so both use the same
                // grounded state.
                CharacterControllerGroundChecker groundChecker = new CharacterControllerGroundChecker(controller);

                CharacterGravity characterGravity = new CharacterGravity(
                    gravityConfig.Gravity,
                    gravityConfig.FallGravityMultiplier,
                    gravityConfig.GroundedStickForce,
                    groundChecker);

                // Stays null when jumping is disabled. Character then skips jumper updates and
                // JumpAbility returns null.
                CharacterJumper characterJumper = null;

                if (config.EnableJump)
                {
                    // The jumper is given the same gravity value as CharacterGravity, so its jump
                    // height is worked out against the gravity actually applied.
                    characterJumper = new CharacterJumper(
                        groundChecker,
                        characterGravity,
                        config.JumpHeight,
                        gravityConfig.Gravity,
                        0.12f,
                        0.12f);
                }

                // An unknown rotation type throws here and is caught below like any other build
                // failure.
                IRotator bodyRotator = config.RotationType switch
                {
                    CharacterRotationType.Instant => new InstantRotator(character.transform),
                    CharacterRotationType.Smooth => new SmoothRotator(character.transform, config.RotationSpeed),
                    _ => throw new ArgumentOutOfRangeException(nameof(config.RotationType))
                };

                character.Initialize(characterMotor, directionalMover, characterGravity,
                    bodyRotator, characterJumper);

                return character;
            }
            catch
            {
                // Unity's Destroy takes effect at the end of the frame, so the object briefly
                // outlives the exception.
                UnityEngine.Object.Destroy(character.gameObject);
                throw;
            }
        }
    }
}
