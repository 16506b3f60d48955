// Stand-in for UniRx: the Where and Subscribe operators on System.IObservable<T>.
using System;

namespace UniRx
{
    public static class ObservableExtensions
    {
        class ActionObserver<T> : IObserver<T>
        {
            public Action<T> onNext;

            public void OnNext(T value) { onNext(value); }
            public void OnError(Exception error) { throw error; }
            public void OnCompleted() { }
        }

        class WhereObservable<T> : IObservable<T>
        {
            public IObservable<T> source;
            public Func<T, bool> predicate;

            public IDisposable Subscribe(IObserver<T> observer)
            {
                // Unlike UniRx's Where, completion never reaches the observer and errors are
                // thrown, not passed to its OnError.
                return source.Subscribe(new ActionObserver<T> { onNext = x => { if (predicate(x)) observer.OnNext(x); } });
            }
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T> { onNext = onNext });
        }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return new WhereObservable<T> { source = source, predicate = predicate };
        }
    }
}
