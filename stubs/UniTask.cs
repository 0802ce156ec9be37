// A small replacement for UniTask (Cysharp.Threading.Tasks): only the members that the scripts
// call. Continuations run on the frame loop's thread, as the player loop runs them in Unity.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        private readonly UniTaskCompletionSource<bool> source;

        private UniTask(UniTaskCompletionSource<bool> source)
        {
            this.source = source;
        }

        /// <summary>
        /// Awaiting a plain UniTask goes through the bool awaiter, so GetResult gives true, while
        /// UniTask's own awaiter returns nothing.
        /// </summary>
        public UniTask<bool>.Awaiter GetAwaiter() => new UniTask<bool>.Awaiter(source);

        /// <summary>
        /// Checks the predicate once a frame; ends in OperationCanceledException when the token
        /// is cancelled.
        /// </summary>
        public static UniTask WaitUntil(Func<bool> predicate, CancellationToken cancellationToken = default)
        {
            var source = new UniTaskCompletionSource<bool>();
            FrameCallbacks.Add(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                    source.TrySetException(new OperationCanceledException(cancellationToken));
                else if (predicate())
                    source.TrySetResult(true);
                return source.done;
            });
            return new UniTask(source);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly UniTaskCompletionSource<T> source;

        internal UniTask(UniTaskCompletionSource<T> source)
        {
            this.source = source;
        }

        public Awaiter GetAwaiter() => new Awaiter(source);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskCompletionSource<T> source;

            internal Awaiter(UniTaskCompletionSource<T> source)
            {
                this.source = source;
            }

            public bool IsCompleted => source.done;

            public T GetResult()
            {
                source.error?.Throw();
                return source.result;
            }

            public void OnCompleted(Action continuation) => source.continuation = continuation;

            public void UnsafeOnCompleted(Action continuation) => source.continuation = continuation;
        }
    }

    internal sealed class UniTaskCompletionSource<T>
    {
        internal bool done;
        internal T result;
        internal ExceptionDispatchInfo error;
        internal Action continuation;

        public bool TrySetResult(T value)
        {
            result = value;
            return Finish(null);
        }

        public bool TrySetException(Exception exception) => Finish(ExceptionDispatchInfo.Capture(exception));

        private bool Finish(ExceptionDispatchInfo exception)
        {
            if (done)
                return false;
            done = true;
            error = exception;
            continuation?.Invoke();
            return true;
        }
    }

    /// <summary>
    /// Lets an async method return UniTask&lt;T&gt;.
    /// </summary>
    public struct AsyncUniTaskMethodBuilder<T>
    {
        private UniTaskCompletionSource<T> source;

        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { source = new UniTaskCompletionSource<T>() };

        public UniTask<T> Task => new UniTask<T>(source);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult(T result) => source.TrySetResult(result);

        public void SetException(Exception exception) => source.TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(((IAsyncStateMachine)stateMachine).MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(((IAsyncStateMachine)stateMachine).MoveNext);
        }
    }
}
