/*
 * Names the three camera styles a player character can use.
 */
namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    public enum PlayerCharacterType
    {
        FirstPerson,
        ThirdPerson,
        TopDown
    }
}
