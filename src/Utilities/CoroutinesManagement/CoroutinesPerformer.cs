using System.Collections;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.CoroutinesManagement
{
    /// <summary>
    /// Runs coroutines that must outlive scene loads, such as the scene switch itself.
    /// </summary>
    public class CoroutinesPerformer : MonoBehaviour, ICoroutinesPerformer
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public Coroutine StartPerform(IEnumerator coroutineFunction) => StartCoroutine(coroutineFunction);

        public void StopPerform(Coroutine coroutine) => StopCoroutine(coroutine);
    }
}
