/*
 * Lists the two ways a character's rotation can be applied: Instant or Smooth.
 */
namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    public enum CharacterRotationType
    {
        Instant,
        Smooth
    }
}
