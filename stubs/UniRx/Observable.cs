// Stands in for UniRx's Observable factories and operators, ObservableExtensions, DisposableExtensions, CompositeDisposable, Disposable, Unit and FrameCountType.
// Plain operators hand on to System.Reactive; timers run on the main-thread scheduler; frame-driven ones on the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct Unit { public static readonly Unit Default; }

    /// <summary>
    /// This enum lacks UniRx's FixedUpdate member.
    /// </summary>
    public enum FrameCountType { Update, EndOfFrame }

    public static class Observable
    {
        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, MainThreadScheduler.Instance);
        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, MainThreadScheduler.Instance);
        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(sources);

        public static IObservable<long> EveryUpdate() => Run<long>(Every);
        // The engine stand-in has no fixed physics step: the fixed tick is the frame (Time.deltaTime is the step).
        public static IObservable<long> EveryFixedUpdate() => EveryUpdate();
        static IEnumerator Every(IObserver<long> o, CancellationToken ct)
        {
            for (long i = 0; ; i++)
            {
                yield return null;
                if (ct.IsCancellationRequested) yield break;
                o.OnNext(i);
            }
        }

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) => Run<Unit>((o, ct) => NextFrameCore(o, ct, frameCountType));
        static IEnumerator NextFrameCore(IObserver<Unit> o, CancellationToken ct, FrameCountType type)
        {
            yield return null;
            if (type == FrameCountType.EndOfFrame) yield return new WaitForEndOfFrame();
            if (ct.IsCancellationRequested) yield break;
            o.OnNext(Unit.Default);
            o.OnCompleted();
        }

        // A notification is passed on frameCount frames later, at the frame point that frameCountType names (0 + EndOfFrame: the end of this frame).
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update) => Rx.Create<T>(o =>
        {
            var cts = new CancellationTokenSource();
            IEnumerator Later(Action act)
            {
                for (var i = 0; i < frameCount; i++) yield return null;
                if (frameCountType == FrameCountType.EndOfFrame) yield return new WaitForEndOfFrame();
                if (!cts.IsCancellationRequested) act();
            }
            var sub = source.Subscribe(v => MainThreadDispatcher.Run(Later(() => o.OnNext(v))), o.OnError, () => MainThreadDispatcher.Run(Later(o.OnCompleted)));
            return () => { cts.Cancel(); sub.Dispose(); };
        });

        // The coroutine runs on the player loop from the subscription on; disposing the subscription stops it at its next step.
        public static IObservable<Unit> FromCoroutine(Func<CancellationToken, IEnumerator> coroutine)
            => Run<Unit>((o, ct) => Drive(coroutine(ct), o, ct, null, () => { o.OnNext(Unit.Default); o.OnCompleted(); }));
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
            => Run<T>((o, ct) => Drive(coroutine(o), o, ct, null, null));
        // Every value the coroutine yields is passed on (a null only waits a frame when nullAsNextUpdate).
        public static IObservable<T> FromCoroutineValue<T>(Func<CancellationToken, IEnumerator> coroutine, bool nullAsNextUpdate = true)
            => Run<T>((o, ct) => Drive(coroutine(ct), o, ct, v => { if (v == null && nullAsNextUpdate) return true; o.OnNext((T)v); return false; }, o.OnCompleted));

        static IObservable<T> Run<T>(Func<IObserver<T>, CancellationToken, IEnumerator> routine) => Rx.Create<T>(o =>
        {
            var cts = new CancellationTokenSource();
            MainThreadDispatcher.Run(routine(o, cts.Token));
            return () => cts.Cancel();
        });

        static IEnumerator Drive<T>(IEnumerator e, IObserver<T> o, CancellationToken ct, Func<object, bool> take, Action end)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    bool more;
                    try { more = e.MoveNext(); }
                    catch (Exception ex) { o.OnError(ex); yield break; }
                    if (!more) { end?.Invoke(); yield break; }
                    if (take == null) yield return e.Current;
                    else if (take(e.Current)) yield return null;
                }
            }
            finally { (e as IDisposable)?.Dispose(); }
        }

        // Waits (as a yield instruction) until the source ends; a cancelled token disposes the subscription.
        public static IEnumerator ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError, CancellationToken cancel) => new YieldInstruction<T>(source, throwOnError, cancel);
        /// <summary>
        /// A plain enumerator whose Current is always null, whereas UniRx's
        /// ObservableYieldInstruction also exposes the result, the error and whether it is done or
        /// canceled.
        /// </summary>
        sealed class YieldInstruction<T> : IEnumerator
        {
            readonly IDisposable sub; readonly bool throwOnError; readonly CancellationToken cancel;
            bool done; Exception error;
            public YieldInstruction(IObservable<T> source, bool throwOnError, CancellationToken cancel)
            {
                this.throwOnError = throwOnError; this.cancel = cancel;
                sub = source.Subscribe(_ => { }, e => { error = e; done = true; }, () => done = true);
            }
            public object Current => null;
            public bool MoveNext()
            {
                if (!done && cancel.IsCancellationRequested) { done = true; sub.Dispose(); }
                if (done && throwOnError && error != null) { var e = error; error = null; throw e; }
                return !done;
            }
            public void Reset() { }
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<TA> Scan<T, TA>(this IObservable<T> source, TA seed, Func<TA, T, TA> accumulator) => Rx.Scan(source, seed, accumulator);
        public static IObservable<IList<T>> Buffer<T, TB>(this IObservable<T> source, IObservable<TB> windowBoundaries) => Rx.Buffer(source, windowBoundaries);
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Timeout(source, dueTime, MainThreadScheduler.Instance);
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);
        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);
        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => Rx.Finally(source, finallyAction);

        // The action runs when the subscription is disposed before the source ended.
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel) => Rx.Create<T>(o =>
        {
            var ended = false;
            var sub = source.Subscribe(o.OnNext, e => { ended = true; o.OnError(e); }, () => { ended = true; o.OnCompleted(); });
            return () => { sub.Dispose(); if (!ended) { ended = true; onCancel(); } };
        });

        // On a TException, onError runs and the source is subscribed again, for at most retryCount subscriptions in all.
        public static IObservable<T> OnErrorRetry<T, TException>(this IObservable<T> source, Action<TException> onError, int retryCount) where TException : Exception => Rx.Defer(() =>
        {
            var attempt = 0;
            IObservable<T> self = null;
            self = Rx.Catch(source, (TException ex) => { onError(ex); return ++attempt < retryCount ? self : Rx.Throw<T>(ex); });
            return self;
        });

        // Completes when the component's GameObject is disabled (or destroyed).
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component target) => Rx.TakeUntil(source, Trigger.On(target.gameObject).disabled);
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) => System.ObservableExtensions.Subscribe(source);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) => System.ObservableExtensions.Subscribe(source, onNext, onCompleted);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) => System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
    }

    /// <summary>
    /// Only Add and Dispose are offered here; UniRx's CompositeDisposable also has Remove, Clear
    /// and Count.
    /// </summary>
    public sealed class CompositeDisposable : IDisposable
    {
        readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();
        public void Add(IDisposable item) => inner.Add(item);
        public void Dispose() => inner.Dispose();
    }

    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }

    public static class DisposableExtensions
    {
        // Disposed when the GameObject is destroyed.
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) disposable.Dispose();
            else Trigger.On(gameObject).destroyed.Add(disposable);
            return disposable;
        }
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable => disposable.AddTo(component ? component.gameObject : null);
    }
}
