// Stand-in for UniRx (UniRx, UniRx.Triggers, UniRx.Toolkit): hands Subject, Where, SelectMany, Take, Delay and Return on to
// System.Reactive, with Delay on the frame loop's scaled time; the frame-driven parts run on the engine stand-in.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using UnityEngine;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public sealed class Subject<T> : ISubject<T>
    {
        readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) => subject.OnNext(value);
        public void OnError(Exception error) => subject.OnError(error);
        public void OnCompleted() => subject.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);
    }

    public static class MainThreadDispatcher
    {
        static readonly Subject<Unit> update = new Subject<Unit>();

        /// <summary>Scaled time, advanced once a frame; Delay runs on it.</summary>
        internal static readonly HistoricalScheduler scheduler = new HistoricalScheduler();

        public static IObservable<Unit> UpdateAsObservable() => update;

        internal static void Frame()
        {
            scheduler.AdvanceBy(TimeSpan.FromSeconds(Time.deltaTime));
            update.OnNext(Unit.Default);
        }
    }

    public static class Observable
    {
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector) => Rx.SelectMany(source, selector);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) =>
            Rx.Delay(source, dueTime, MainThreadDispatcher.scheduler);

        /// <summary>Sends the value on subscription, then in each frame where it changed.</summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class => Rx.Create<TProperty>(observer =>
            {
                // The stream never completes here; UniRx completes it once a Unity object source
                // is destroyed, while this subscription lasts until it is disposed.
                var last = propertySelector(source);
                observer.OnNext(last);
                return MainThreadDispatcher.UpdateAsObservable().Subscribe(_ =>
                {
                    var value = propertySelector(source);
                    if (EqualityComparer<TProperty>.Default.Equals(value, last)) return;
                    last = value;
                    observer.OnNext(value);
                });
            });

        /// <summary>Disposes the subscription when the object is destroyed.</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            gameObject.disposables.Add(disposable);
            return disposable;
        }

        public static IObservable<Unit> OnClickAsObservable(this Button button) => Rx.Create<Unit>(observer =>
        {
            UnityEngine.Events.UnityAction call = () => observer.OnNext(Unit.Default);
            button.onClick.AddListener(call);
            return Disposable.Create(() => button.onClick.RemoveListener(call));
        });
    }
}

namespace UniRx.Triggers
{
    public class ObservableUpdateTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> update = new Subject<Unit>();
        /// <summary>
        /// The subject is never completed, whereas UniRx's trigger sends OnCompleted when its
        /// object is destroyed.
        /// </summary>
        void Update() => update.OnNext(Unit.Default);
    }

    public static class ObservableTriggerExtensions
    {
        /// <summary>Each Update of the component's object.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component) =>
            (component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>()).update;
    }
}

namespace UniRx.Toolkit
{
    public abstract class ObjectPool<T> where T : Component
    {
        readonly Queue<T> pool = new Queue<T>();

        protected abstract T CreateInstance();

        public T Rent()
        {
            var instance = pool.Count > 0 ? pool.Dequeue() : CreateInstance();
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Return(T instance)
        {
            instance.gameObject.SetActive(false);
            pool.Enqueue(instance);
        }

        /// <summary>Creates preloadCount instances, threshold a frame, then sends one Unit and completes.</summary>
        public IObservable<Unit> PreloadAsync(int preloadCount, int threshold) => Rx.Create<Unit>(observer =>
            MainThreadDispatcher.UpdateAsObservable().Subscribe(_ =>
            {
                for (var i = 0; i < threshold && pool.Count < preloadCount; i++) Return(CreateInstance());
                if (pool.Count < preloadCount) return;
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            }));
    }
}
