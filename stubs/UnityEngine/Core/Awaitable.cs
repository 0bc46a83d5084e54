// Stand-in for UnityEngine.Awaitable (engine): awaits that resume on a later frame of EngineLoop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Awaitable
    {
        private Action _continuation;
        private bool _completed;
        private bool _canceled;
        private int _frame;
        private CancellationToken _token;

        // Completes in the next frame's continuation pass; throws OperationCanceledException when the token is cancelled.
        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default)
        {
            var awaitable = new Awaitable { _frame = Time.frameCount, _token = cancellationToken };
            if (cancellationToken.IsCancellationRequested)
            {
                awaitable._completed = awaitable._canceled = true;
            }
            else
            {
                EngineLoop.AddAwaitable(awaitable);
            }
            return awaitable;
        }

        internal bool IsDue => _token.IsCancellationRequested || Time.frameCount > _frame;

        internal void Complete()
        {
            _canceled = _token.IsCancellationRequested;
            _completed = true;
            Action continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : INotifyCompletion
        {
            private readonly Awaitable _awaitable;

            internal Awaiter(Awaitable awaitable) => _awaitable = awaitable;

            public bool IsCompleted => _awaitable._completed;

            public void OnCompleted(Action continuation)
            {
                if (_awaitable._completed)
                {
                    continuation();
                }
                else
                {
                    // Continuations can pile up here, so one Awaitable may be awaited more than
                    // once. Unity pools its Awaitable instances, and each may be awaited only
                    // once.
                    _awaitable._continuation += continuation;
                }
            }

            public void GetResult()
            {
                if (_awaitable._canceled)
                {
                    throw new OperationCanceledException(_awaitable._token);
                }
            }
        }
    }
}
