// Stand-in for Yarn.Unity.YarnTask (Yarn Spinner): an awaitable wrapping Task, with async method builders.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Yarn.Unity
{
    // default(YarnTask) is a completed task. Continuations resume on the captured
    // SynchronizationContext, as with Task.
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder))]
    public readonly struct YarnTask
    {
        private readonly Task _task;

        public YarnTask(Task task) => _task = task;

        public static YarnTask CompletedTask => default;

        public Task AsTask() => _task ?? Task.CompletedTask;

        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public static YarnTask<T> FromResult<T>(T value) => new(Task.FromResult(value));
    }

    /// <summary>
    /// YarnTask&lt;T&gt; has no GetAwaiter in this stub, so callers await it through AsTask(); in
    /// Yarn Spinner a YarnTask&lt;T&gt; can be awaited directly.
    /// </summary>
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder<>))]
    public readonly struct YarnTask<T>
    {
        private readonly Task<T> _task;

        public YarnTask(Task<T> task) => _task = task;

        public Task<T> AsTask() => _task ?? Task.FromResult<T>(default);
    }

    public struct YarnTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static YarnTaskMethodBuilder Create() => new() { _builder = AsyncTaskMethodBuilder.Create() };

        public YarnTask Task => new(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult() => _builder.SetResult();

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct YarnTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _builder;

        public static YarnTaskMethodBuilder<T> Create() => new() { _builder = AsyncTaskMethodBuilder<T>.Create() };

        public YarnTask<T> Task => new(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);

        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);

        public void SetResult(T result) => _builder.SetResult(result);

        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine => _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion
            where TStateMachine : IAsyncStateMachine => _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
