// Stand-in for Prism.Core (Prism.Events): the event aggregator and its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Holds one instance per event type; events handed to the UI thread go to the context it was made on.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var @event))
                    _events[typeof(TEventType)] = @event = new TEventType { SynchronizationContext = _synchronizationContext };
                return (TEventType)@event;
            }
        }
    }

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }

    /// <summary>Disposing the token ends its subscription.</summary>
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribe) => _unsubscribe = unsubscribe;

        public void Dispose()
        {
            Interlocked.Exchange(ref _unsubscribe, null)?.Invoke(this);
        }
    }

    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        // Subscribers are always held strongly: the app subscribes closures with keepSubscriberReferenceAlive
        // false (EventAggregatorHelpers.ToObservable), which a weak reference would let the collector drop.
        protected SubscriptionToken InternalSubscribe(Action<object> action, Predicate<object> filter, ThreadOption threadOption)
        {
            var token = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
                _subscriptions.Add(new Subscription { Token = token, Action = action, Filter = filter, ThreadOption = threadOption });
            return token;
        }

        protected void InternalPublish(object payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToArray();
            foreach (var subscription in subscriptions.Where(s => s.Filter == null || s.Filter(payload)))
            {
                var action = subscription.Action;
                switch (subscription.ThreadOption)
                {
                    // When no context was captured, a UI-thread subscriber runs on the publishing
                    // thread here; Prism throws InvalidOperationException at subscription instead,
                    // because its EventAggregator was not made on the UI thread.
                    case ThreadOption.UIThread when SynchronizationContext != null:
                        SynchronizationContext.Post(_ => action(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Token == token);
        }

        private sealed class Subscription
        {
            public SubscriptionToken Token;
            public Action<object> Action;
            public Predicate<object> Filter;
            public ThreadOption ThreadOption;
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread, false);

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) =>
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(_ => action(), null, threadOption);

        public virtual void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) =>
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter = null) =>
            InternalSubscribe(payload => action((TPayload)payload), filter == null ? (Predicate<object>)null : payload => filter((TPayload)payload), threadOption);

        public virtual void Publish(TPayload payload) => InternalPublish(payload);
    }
}
