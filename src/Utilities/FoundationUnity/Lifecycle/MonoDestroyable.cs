using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.FoundationUnity.Lifecycle
{
    /// <summary>
    /// Tells whether Unity has destroyed this component.
    /// </summary>
    public abstract class MonoDestroyable : MonoBehaviour
    {
        public bool IsDestroyed { get; private set; }

        protected virtual void OnDestroy()
        {
            IsDestroyed = true;
        }
    }
}
