// Stands in for UniRx's MainThreadDispatcher, Scheduler.MainThread and its destroy/enable triggers: a hidden behaviour that runs coroutines on the player loop.
using System;
using System.Collections;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher instance;
        internal static void Run(IEnumerator routine)
        {
            if (instance == null)
            {
                var go = new GameObject("MainThreadDispatcher");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<MainThreadDispatcher>();
            }
            instance.StartCoroutine(routine);
        }
    }

    // Runs actions on the main thread after a span of game time (scaled, as UniRx's MainThread scheduler).
    sealed class MainThreadScheduler : IScheduler
    {
        internal static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        public DateTimeOffset Now => DateTimeOffset.UtcNow;
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Schedule(state, TimeSpan.Zero, action);
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Schedule(state, dueTime - Now, action);
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var cancel = new BooleanDisposable();
            var inner = new SingleAssignmentDisposable();
            IEnumerator Wait()
            {
                if (dueTime > TimeSpan.Zero) yield return new WaitForSeconds((float)dueTime.TotalSeconds);
                else yield return null;
                if (!cancel.IsDisposed) inner.Disposable = action(this, state);
            }
            MainThreadDispatcher.Run(Wait());
            return StableCompositeDisposable.Create(cancel, inner);
        }
    }

    sealed class Trigger : MonoBehaviour
    {
        internal readonly Subject<Unit> disabled = new Subject<Unit>();
        internal readonly CompositeDisposable destroyed = new CompositeDisposable();
        internal static Trigger On(GameObject go) => go.GetComponent<Trigger>() ?? go.AddComponent<Trigger>();
        void OnDisable() => disabled.OnNext(Unit.Default);
        void OnDestroy() => destroyed.Dispose();
    }
}
