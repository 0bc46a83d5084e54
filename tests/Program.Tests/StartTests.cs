/*
 * Drives scene switches through SceneSwitcherService with a recording bootstrap, and checks call
 * order, lazy against non-lazy registrations and cleanup when a scene's container is left behind.
 * Static callbacks let a test inject registration and initialization code into the bootstrap
 * instance that the scene factory creates. Static counters on the two service classes record
 * creation, initialization and disposal. A second test uses a bare parent and child DIContainer.
 */
using System.Collections;
using System.Collections.Generic;
using _Project.Develop.Runtime.Infrastructure.AppStates;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Infrastructure.Scopes;
using _Project.Develop.Runtime.Utilities.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void SwitchRunsBootstrapInOrderAndDisposesPreviousSceneContainer()
        {
            StartGame();
            var log = new List<string>();
            GameObject owned = null;
            // Each factory hands a log to the bootstrap it creates: the shared log for Recorded,
            // and a throwaway one for Next.
            SceneManager.Define("Recorded", () => new GameObject("Recorder").AddComponent<RecordingBootstrap>().Log = log);
            SceneManager.Define("Next", () => new GameObject("Next").AddComponent<RecordingBootstrap>().Log = new List<string>());
            RecordingBootstrap.OnRegistrations = container =>
            {
                owned = new GameObject("Owned");
                // The object is kept across scene loads, so only its ownership by
                // SceneUnityObjects can account for its destruction on the next switch.
                Object.DontDestroyOnLoad(owned);
                container.RegisterAsSingle(_ => new SceneUnityObjects()).NonLazy();
                container.RegisterAsSingle(_ => new Lazy());
                container.RegisterAsSingle(_ => new Eager()).NonLazy();
            };
            RecordingBootstrap.OnInitialize = container =>
            {
                container.Resolve<SceneUnityObjects>().Own(owned);
                log.Add($"eager {Eager.Created}/{Eager.Initialized}, lazy {Lazy.Created}");
                Assert.NotNull(container.Resolve<AppStateService>());
            };

            // The counters are static and outlive a single test, so they start from zero here.
            Lazy.Created = Eager.Created = Eager.Initialized = Eager.Disposed = 0;
            Run(Switch("Recorded"));

            // The non-lazy Eager is built and initialized before the bootstrap's Initialize
            // callback runs, Lazy is never built, and Run follows Initialize.
            Assert.Equal(new[] { "registrations", "eager 1/1, lazy 0", "initialize", "run" }, log);
            Assert.False(LoadingScreenShown());

            // Cleared so that the Next scene's bootstrap registers nothing and does not replace
            // owned.
            RecordingBootstrap.OnRegistrations = null;
            RecordingBootstrap.OnInitialize = null;
            Run(Switch("Next"));
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(owned == null);
            Assert.Equal(1, Eager.Disposed);
        }

        [Fact]
        public void ResolvingUnregisteredTypeThrows()
        {
            var project = new DIContainer();
            project.RegisterAsSingle(_ => new Lazy());
            // A child container resolves what its parent registered, and throws
            // InvalidOperationException for a type that neither container holds.
            var scene = new DIContainer(project);

            Assert.NotNull(scene.Resolve<Lazy>());
            Assert.Throws<System.InvalidOperationException>(() => scene.Resolve<Eager>());
        }

        private static IEnumerator Switch(string scene) => Resolve<SceneSwitcherService>().ProcessSwitchTo(scene);

        private class RecordingBootstrap : SceneBootstrap
        {
            /// <summary>
            /// Static, so a test can set them before the scene factory creates the instance.
            /// </summary>
            public static System.Action<DIContainer> OnRegistrations, OnInitialize;
            public List<string> Log;
            private DIContainer _container;

            public override void ProcessRegistrations(DIContainer container, IInputSceneArgs sceneArgs = null)
            {
                // Kept for Initialize, which receives no container of its own.
                _container = container;
                Log.Add("registrations");
                OnRegistrations?.Invoke(container);
            }

            public override IEnumerator Initialize()
            {
                // The callback runs before the yield and the log entry after it, so the callback's
                // "eager" line comes before "initialize".
                OnInitialize?.Invoke(_container);
                yield return null;
                Log.Add("initialize");
            }

            public override void Run() => Log.Add("run");
        }

        private class Lazy
        {
            public static int Created;
            public Lazy() => Created++;
        }

        /// <summary>
        /// Counts each lifecycle call the container makes on it.
        /// </summary>
        private class Eager : IInitializable, System.IDisposable
        {
            public static int Created, Initialized, Disposed;
            public Eager() => Created++;
            public void Initialize() => Initialized++;
            public void Dispose() => Disposed++;
        }
    }
}
