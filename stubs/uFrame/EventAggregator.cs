// Stand-in for the uFrame kernel: the event aggregator (synchronous delivery to every subscriber of the message's type).
using System;
using System.Collections.Generic;

namespace uFrame.Kernel
{
    // Subscribers are called in the order they subscribed. A subscription made through a component's OnEvent
    // stops once that component is destroyed.
    public class EventAggregator
    {
        class Subscription : IDisposable
        {
            public Type type;
            public UnityEngine.Object owner;
            public Action<object> deliver;
            public EventAggregator aggregator;
            public bool disposed;

            public void Dispose()
            {
                disposed = true;
                aggregator.subscriptions.Remove(this);
            }
        }

        class EventStream<T> : IObservable<T>
        {
            public EventAggregator aggregator;
            public UnityEngine.Object owner;

            public IDisposable Subscribe(IObserver<T> observer)
            {
                var s = new Subscription { type = typeof(T), owner = owner, deliver = x => observer.OnNext((T)x), aggregator = aggregator };
                aggregator.subscriptions.Add(s);
                return s;
            }
        }

        readonly List<Subscription> subscriptions = new List<Subscription>();

        public IObservable<T> GetEvent<T>(UnityEngine.Object owner = null)
        {
            return new EventStream<T> { aggregator = this, owner = owner };
        }

        public void Publish(object message)
        {
            foreach (var s in subscriptions.ToArray())
            {
                if (s.disposed) continue;
                if (!ReferenceEquals(s.owner, null) && s.owner == null)
                {
                    s.Dispose();
                    continue;
                }
                if (s.type.IsInstanceOfType(message)) s.deliver(message);
            }
        }
    }
}
