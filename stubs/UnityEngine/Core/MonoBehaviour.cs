// Stand-in for UnityEngine.MonoBehaviour (engine): script base class with coroutines and a destroy token.
using System;
using System.Collections;
using System.Threading;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        private CancellationTokenSource _destroyTokenSource;

        public CancellationToken destroyCancellationToken
        {
            get
            {
                if (_destroyTokenSource == null)
                {
                    _destroyTokenSource = new CancellationTokenSource();
                    if (_destroyed)
                    {
                        _destroyTokenSource.Cancel();
                    }
                }
                return _destroyTokenSource.Token;
            }
        }

        internal void CancelDestroyToken()
        {
            try
            {
                _destroyTokenSource?.Cancel();
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }

        // Runs the routine to its first yield now; it then advances once a frame after Update.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                EngineLoop.StopCoroutines(this, routine);
            }
        }

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, null);
    }
}
