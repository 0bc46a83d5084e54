// The build's scenes, as Unity's scene files would hold them: each scene gets only its bootstrap
// object and what the bootstrap's serialized fields point at. Shared by the player and the tests.
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Infrastructure.EntryPoint;
using _Project.Develop.Runtime.UI.MainScene;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class GameScenes
{
    public static void Define()
    {
        // Each scene name is paired with a callback that creates its objects; the entry scene
        // holds only GameEntryPoint, whose Awake starts the game.
        SceneManager.Define(Scenes.GameEntryPoint,
            () => new GameObject(nameof(GameEntryPoint)).AddComponent<GameEntryPoint>());
        // The empty scene creates no objects.
        SceneManager.Define(Scenes.Empty, () => { });
        SceneManager.Define(Scenes.MainScene, () =>
        {
            var bootstrap = new GameObject(nameof(MainSceneBootstrap)).AddComponent<MainSceneBootstrap>();
            // The field names are strings and must match the bootstrap's serialized field names;
            // renaming either side breaks this silently or at the setter.
            SerializedFields.Set(bootstrap, "_uiInput", CreateEventSystem());
        });
        SceneManager.Define(Scenes.Gameplay, BuildGameplayScene);
    }

    /// <summary>The gameplay scene's objects: the bootstrap with its fields, and a floor.</summary>
    public static void BuildGameplayScene()
    {
        var bootstrap = new GameObject(nameof(GameplaySceneBootstrap)).AddComponent<GameplaySceneBootstrap>();
        SerializedFields.Set(bootstrap, "_uiInput", CreateEventSystem());
        var spawn = new GameObject("SpawnPoint").transform;
        // The floor's top face is at y = 0, so the spawn point sits 0.05 above it.
        spawn.position = new Vector3(0f, 0.05f, 0f);
        SerializedFields.Set(bootstrap, "_spawnPosition", spawn);
        // Paths are relative to a Resources folder; a missing asset loads as null and leaves the
        // field null.
        SerializedFields.Set(bootstrap, "_introStaticBefore", Resources.Load<AudioClip>("Audio/Radio/IntroStaticBefore"));
        SerializedFields.Set(bootstrap, "_introRadioVoice", Resources.Load<AudioClip>("Audio/Radio/IntroRadioVoice"));
        SerializedFields.Set(bootstrap, "_introStaticAfter", Resources.Load<AudioClip>("Audio/Radio/IntroStaticAfter"));
        SerializedFields.Set(bootstrap, "_endingRadioVoice", Resources.Load<AudioClip>("Audio/Radio/EndingRadioVoice"));
        SerializedFields.Set(bootstrap, "_cinematicMixer", Resources.Load<AudioMixerGroup>("Audio/Cinematic"));
        GameObject floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        floor.name = "Floor";
        // A unit cube scaled 60 x 1 x 60 and centred at y = -0.5 spans -30..30 in x and z with its
        // top at y = 0.
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.transform.localScale = new Vector3(60f, 1f, 60f);
    }

    private static CommonInputUIBinding CreateEventSystem()
    {
        // The EventSystem component is added with the object, and the UI input binding sits on the
        // same object.
        return new GameObject("EventSystem", typeof(EventSystem)).AddComponent<CommonInputUIBinding>();
    }
}
