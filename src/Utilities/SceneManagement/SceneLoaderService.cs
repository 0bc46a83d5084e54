/*
 * Wraps Unity's async scene load and unload as coroutines that end once the operation reports
 * done. Both methods are iterators, so the exception for an operation that fails to start is
 * thrown on the first step of the coroutine, not when the method is called.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace _Project.Develop.Runtime.Utilities.SceneManagement
{
    public class SceneLoaderService
    {
        public IEnumerator LoadAsync(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);

            if (asyncOperation == null)
                throw new InvalidOperationException($"Could not start loading scene '{sceneName}'.");

            // WaitWhile checks the lambda once per frame until isDone turns true.
            yield return new WaitWhile(() => !asyncOperation.isDone);
        }

        public IEnumerator UnloadAsync(string sceneName)
        {
            AsyncOperation asyncOperation = SceneManager.UnloadSceneAsync(sceneName);

            if (asyncOperation == null)
                throw new InvalidOperationException($"Could not start unloading scene '{sceneName}'.");

            yield return new WaitWhile(() => !asyncOperation.isDone);
        }
    }
}
