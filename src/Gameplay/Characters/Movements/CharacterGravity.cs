/*
 * Integrates one vertical speed under gravity each frame. While the character is grounded and
 * descending, the speed is pinned to a fixed stick value. Gravity is scaled on the way down so the
 * character falls faster than it rises. Other code reads VerticalVelocity and may overwrite it, as
 * CharacterJumper does.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements
{
    public class CharacterGravity
    {
        private readonly IGroundChecker _groundChecker;
        private readonly float _gravity;
        private readonly float _fallGravityMultiplier;
        private readonly float _groundedStickForce;
        
        private float _verticalVelocity;

        public CharacterGravity(
            float gravity,
            float fallGravityMultiplier,
            float groundedStickForce,
            IGroundChecker groundChecker)
        {
            _gravity = gravity;
            _fallGravityMultiplier = fallGravityMultiplier;
            _groundedStickForce = groundedStickForce;
            _groundChecker = groundChecker;
        }

        public float VerticalVelocity => _verticalVelocity;

        public void SetVerticalVelocity(float velocity) =>
            _verticalVelocity = velocity;

        public void Update(float deltaTime)
        {
            // When grounded with negative speed, the stick value replaces the speed instead of
            // adding to it, so resting never builds up fall speed. A positive speed, such as just
            // after a jump, skips this and keeps integrating.
            if (_groundChecker.IsGrounded && _verticalVelocity < 0f)
            {
                _verticalVelocity = _groundedStickForce;
                return;
            }

            // With gravity -20, multiplier 2 and a 0.02 s step, falling adds -0.8 per step while
            // rising adds -0.4.
            var gravityMultiplier = _verticalVelocity < 0f
                ? _fallGravityMultiplier
                : 1f;

            _verticalVelocity += _gravity * gravityMultiplier * deltaTime;
        }
    }
}
