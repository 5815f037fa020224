// Stand-in for the Unity engine's Awaitable (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Unity pools its Awaitable instances and allows only one await on each. Here every instance
    /// is new and keeps a list of continuations, so it can be awaited more than once. Cancel and
    /// static helpers such as NextFrameAsync are absent.
    /// </summary>
    [AsyncMethodBuilder(typeof(AwaitableMethodBuilder))]
    public class Awaitable
    {
        readonly object gate = new object();
        List<Action> continuations = new List<Action>();
        ExceptionDispatchInfo error;
        volatile bool completed, observed;

        /// <summary>
        /// Unity makes IsCompleted public, but here it is internal.
        /// </summary>
        internal bool IsCompleted => completed;

        internal void Complete(ExceptionDispatchInfo failure)
        {
            List<Action> run;
            lock (gate)
            {
                if (completed)
                    return;
                error = failure;
                completed = true;
                run = continuations;
                continuations = null;
            }
            foreach (var continuation in run)
                continuation();
            if (failure != null && !observed)
                Engine.context.Post(_ =>
                {
                    if (!observed)
                        Debug.LogException(failure.SourceException);
                }, null);
        }

        internal void OnCompleted(Action continuation)
        {
            observed = true;
            lock (gate)
                if (!completed)
                {
                    continuations.Add(continuation);
                    return;
                }
            continuation();
        }

        internal void ThrowIfFailed()
        {
            observed = true;
            error?.Throw();
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Awaitable awaitable;
            internal Awaiter(Awaitable awaitable) { this.awaitable = awaitable; }
            public bool IsCompleted => awaitable.IsCompleted;
            public void OnCompleted(Action continuation) => awaitable.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => awaitable.OnCompleted(continuation);
            public void GetResult() => awaitable.ThrowIfFailed();
        }
    }

    [AsyncMethodBuilder(typeof(AwaitableMethodBuilder<>))]
    public class Awaitable<T> : Awaitable
    {
        internal T result;

        public new Awaiter GetAwaiter() => new Awaiter(this);

        public new readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Awaitable<T> awaitable;
            internal Awaiter(Awaitable<T> awaitable) { this.awaitable = awaitable; }
            public bool IsCompleted => awaitable.IsCompleted;
            public void OnCompleted(Action continuation) => awaitable.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => awaitable.OnCompleted(continuation);
            public T GetResult()
            {
                awaitable.ThrowIfFailed();
                return awaitable.result;
            }
        }
    }

    public struct AwaitableMethodBuilder
    {
        Awaitable task;
        IAsyncStateMachine machine;

        public static AwaitableMethodBuilder Create() => default;
        public Awaitable Task => task ??= new Awaitable();
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => machine = stateMachine;
        public void SetResult() => Task.Complete(null);
        public void SetException(Exception exception) => Task.Complete(ExceptionDispatchInfo.Capture(exception));

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _ = Task;
            awaiter.OnCompleted(Resume(ref machine, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _ = Task;
            awaiter.UnsafeOnCompleted(Resume(ref machine, ref stateMachine));
        }

        internal static Action Resume<TStateMachine>(ref IAsyncStateMachine machine, ref TStateMachine stateMachine)
            where TStateMachine : IAsyncStateMachine
        {
            if (machine == null)
            {
                IAsyncStateMachine boxed = stateMachine;
                boxed.SetStateMachine(boxed);
                machine = boxed;
            }
            return machine.MoveNext;
        }
    }

    public struct AwaitableMethodBuilder<T>
    {
        Awaitable<T> task;
        IAsyncStateMachine machine;

        public static AwaitableMethodBuilder<T> Create() => default;
        public Awaitable<T> Task => task ??= new Awaitable<T>();
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => machine = stateMachine;
        public void SetException(Exception exception) => Task.Complete(ExceptionDispatchInfo.Capture(exception));

        public void SetResult(T result)
        {
            Task.result = result;
            Task.Complete(null);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _ = Task;
            awaiter.OnCompleted(AwaitableMethodBuilder.Resume(ref machine, ref stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _ = Task;
            awaiter.UnsafeOnCompleted(AwaitableMethodBuilder.Resume(ref machine, ref stateMachine));
        }
    }
}
