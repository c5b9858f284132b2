/*
 * Exposes Prism event-aggregator events as IObservable sequences. Each ToObservable overload
 * checks the aggregator and wraps it in a file-local observable. Every Subscribe call looks up the
 * event and registers the observer with a strong reference. Disposing the returned subscription
 * token ends delivery. Payload-less events are reported as Unit.Default.
 */
using System.Reactive;

using Prism.Events;

namespace Core.FE.XAM.Prism.Extensions.Reactive;
public static class EventAggregatorExtensions
{
    public static IObservable<Unit> ToObservable<TEvent>(this IEventAggregator eventAggregator)
        where TEvent : PubSubEvent, new()
    {
        if (eventAggregator is null)
        {
            throw new ArgumentNullException(nameof(eventAggregator));
        }

        return new EventAggregatorObservable.WithoutPayload<TEvent>(eventAggregator);
    }

    public static IObservable<TPayload> ToObservable<TEvent, TPayload>(this IEventAggregator eventAggregator)
        where TEvent : PubSubEvent<TPayload>, new()
    {
        if (eventAggregator is null)
        {
            throw new ArgumentNullException(nameof(eventAggregator));
        }

        return new EventAggregatorObservable.WithPayload<TEvent, TPayload>(eventAggregator);
    }
}

/// <summary>
/// Marked file-scoped, so these adapters are reachable only through the extension methods above.
/// </summary>
static file class EventAggregatorObservable
{
    public sealed class WithoutPayload<TEvent> : IObservable<Unit>
        where TEvent : PubSubEvent, new()
    {
        public WithoutPayload(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        private IEventAggregator EventAggregator { get; }

        public IDisposable Subscribe(IObserver<Unit> observer)
        {
            // The true argument keeps a strong reference to the local onNext closure. Nothing else
            // holds that closure, so delivery lasts until the returned token is disposed.
            return EventAggregator.GetEvent<TEvent>().Subscribe(onNext, true);

            void onNext()
            {
                observer.OnNext(Unit.Default);
            }
        }
    }

    public sealed class WithPayload<TEvent, TPayload> : IObservable<TPayload>
        where TEvent : PubSubEvent<TPayload>, new()
    {
        public WithPayload(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        private IEventAggregator EventAggregator { get; }

        public IDisposable Subscribe(IObserver<TPayload> observer)
        {
            // Each payload goes straight to OnNext; the observer never receives OnCompleted or
            // OnError.
            return EventAggregator.GetEvent<TEvent>().Subscribe(observer.OnNext, true);
        }
    }
}
