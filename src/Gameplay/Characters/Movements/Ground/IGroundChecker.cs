/*
 * Exposes only whether the character is grounded, hiding how that is detected.
 */
namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground
{
    public interface IGroundChecker
    {
        bool IsGrounded { get; }
    }
}
