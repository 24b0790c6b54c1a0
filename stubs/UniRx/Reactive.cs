// Stands in for UniRx's Subject<T>, ReactiveProperty<T>/IReactiveProperty<T> and ScheduledNotifier<T>, handing on to System.Reactive's subjects.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    public sealed class Subject<T> : IObserver<T>, IObservable<T>
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }

    public interface IReactiveProperty<T> : IObservable<T> { T Value { get; set; } }

    // A subscriber gets the current value at once; setting an equal value notifies nobody.
    public class ReactiveProperty<T> : IReactiveProperty<T>
    {
        readonly BehaviorSubject<T> inner;
        public ReactiveProperty(T initialValue) { inner = new BehaviorSubject<T>(initialValue); }
        public T Value { get => inner.Value; set { if (!EqualityComparer<T>.Default.Equals(inner.Value, value)) inner.OnNext(value); } }
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }

    // Reported progress goes at once to the subscribers.
    public class ScheduledNotifier<T> : IObservable<T>, IProgress<T>
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
        public void Report(T value) => inner.OnNext(value);
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }
}
