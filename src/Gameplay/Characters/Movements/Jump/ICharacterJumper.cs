/*
 * Declares a single jump command that takes no parameters.
 */
namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump
{
    public interface ICharacterJumper
    {
        void Jump();
    }
}
