/*
 * Carries the gameplay scene's entry argument, whether to play the intro, which defaults to false.
 */
using _Project.Develop.Runtime.Utilities.SceneManagement;

namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public class GameplayInputArgs : IInputSceneArgs
    {
        public bool PlayIntro { get; }

        public GameplayInputArgs(bool playIntro = false)
        {
            PlayIntro = playIntro;
        }
    }
}
