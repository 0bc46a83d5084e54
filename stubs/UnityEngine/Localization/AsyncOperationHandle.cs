// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Addressables): a handle of an operation that is already complete.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }

        // The operation is done already, so a handler runs as soon as it subscribes.
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }
}
