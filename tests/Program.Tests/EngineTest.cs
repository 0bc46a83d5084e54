using System;
using System.IO;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Each test starts on a fresh engine stand-in with the build's scenes and an empty save folder.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            ResetEngine();
        }

        /// <summary>Quits and starts the program again on the same save folder.</summary>
        protected void ResetEngine()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = _saveFolder;
            GameScenes.Define();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>Loads the first scene as Unity does and runs frames until the scene is up.</summary>
        protected static void StartGame(string untilScene = Scenes.MainScene)
        {
            SceneManager.LoadSceneAsync(Scenes.GameEntryPoint, LoadSceneMode.Single);
            Assert.True(EngineLoop.RunUntil(() => Object.FindAnyObjectByType<SceneBootstrap>() is { } bootstrap
                && bootstrap.gameObject.scene.name == untilScene && !LoadingScreenShown()), "the scene did not start");
        }

        protected static bool LoadingScreenShown()
        {
            var screen = Object.FindAnyObjectByType<_Project.Develop.Runtime.UI.LoadingScreen.StandardLoadingScreen>();
            return screen != null && screen.IsShow;
        }

        /// <summary>Resolves from the running scene's container, as its bootstrap does.</summary>
        protected static T Resolve<T>() => SceneContainer().Resolve<T>();

        /// <summary>The running scene's container, a child of the project container.</summary>
        protected static DIContainer SceneContainer()
        {
            SceneBootstrap bootstrap = Object.FindAnyObjectByType<SceneBootstrap>();
            return (DIContainer)bootstrap.GetType()
                .GetField("_container", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(bootstrap);
        }

        /// <summary>Runs a coroutine on the game's coroutine performer until it ends.</summary>
        protected static void Run(System.Collections.IEnumerator routine, float maxSeconds = 30f)
        {
            var done = false;
            Resolve<_Project.Develop.Runtime.Utilities.CoroutinesManagement.ICoroutinesPerformer>()
                .StartPerform(Then(routine, () => done = true));
            Assert.True(EngineLoop.RunUntil(() => done, maxSeconds), "the coroutine did not end");
        }

        private static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action after)
        {
            yield return routine;
            after();
        }

        /// <summary>The active object of that name, as the player's click finds it.</summary>
        protected static GameObject Named(string name) => System.Linq.Enumerable.FirstOrDefault(
            Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == name && t.gameObject.activeInHierarchy)?.gameObject;

        /// <summary>Clicks the named object as a pointer does, then runs a frame.</summary>
        protected static void Click(string name)
        {
            Assert.True(PointerSimulator.Click(Named(name)), $"{name} can't be clicked");
            EngineLoop.Step();
        }

        /// <summary>Presses a key for one frame and releases it in the next.</summary>
        protected static void Tap(Key key)
        {
            InputDevicesState.SetKey(key, true);
            EngineLoop.Step();
            InputDevicesState.SetKey(key, false);
            EngineLoop.Step();
        }

        /// <summary>Moves the mouse by a delta and runs two frames, so the look controllers take it.</summary>
        protected static void Look(Vector2 delta)
        {
            InputDevicesState.MoveMouse(delta);
            EngineLoop.Step();
            EngineLoop.Step();
        }

        protected static T Find<T>() where T : Object => Object.FindAnyObjectByType<T>();

        /// <summary>Updates the hero's controllers each frame, as GameplaySceneBootstrap.Update does.</summary>
        protected sealed class Ticker : MonoBehaviour
        {
            public ControllersUpdateService Service;

            private void Update() => Service?.Update(Time.deltaTime);
        }
    }
}
