/*
 * Holds scene names as string constants. Gameplay is the only one whose value differs from its
 * member name.
 */
namespace _Project.Develop.Runtime.Utilities.SceneManagement
{
    public class Scenes
    {
        public const string GameEntryPoint = nameof(GameEntryPoint);
        public const string Empty = nameof(Empty);
        public const string MainScene = nameof(MainScene);
        public const string Gameplay = "GameplayScene";
    }
}
