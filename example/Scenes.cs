// The build's scenes, as Unity's scene files would hold them: each scene gets only its bootstrap
// object and what the bootstrap's serialized fields point at. Shared by the player and the tests.
using _Project.Develop.Runtime.Infrastructure.EntryPoint;
using _Project.Develop.Runtime.UI.MainScene;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class GameScenes
{
    public static void Define()
    {
        SceneManager.Define(Scenes.GameEntryPoint,
            () => new GameObject(nameof(GameEntryPoint)).AddComponent<GameEntryPoint>());
        SceneManager.Define(Scenes.Empty, () => { });
        SceneManager.Define(Scenes.MainScene, () =>
        {
            var bootstrap = new GameObject(nameof(MainSceneBootstrap)).AddComponent<MainSceneBootstrap>();
            SerializedFields.Set(bootstrap, "_uiInput", CreateEventSystem());
        });
    }

    private static CommonInputUIBinding CreateEventSystem()
    {
        return new GameObject("EventSystem", typeof(EventSystem)).AddComponent<CommonInputUIBinding>();
    }
}
