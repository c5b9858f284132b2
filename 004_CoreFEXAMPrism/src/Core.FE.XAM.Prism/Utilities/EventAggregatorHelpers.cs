namespace Core.FE.XAM.Prism.Utilities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reactive;
    using System.Reactive.Subjects;
    using global::Prism.Events;

    /// <summary>Helper for common <see cref="IEventAggregator" /> tasks.</summary>
    public static class EventAggregatorHelpers
    {
        /// <summary>Converts a <see cref="PubSubEvent" /> to an observable</summary>
        /// <param name="event">The <see cref="PubSubEvent" /> to convert to an observable.</param>
        /// <returns>The obserable.</returns>
        public static IObservable<Unit> ToObservable([DisallowNull] this PubSubEvent @event)
        {
            if (@event is null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            var subject = new Subject<Unit>();
            // Passing true makes the event keep a strong reference. The lambda is referenced only
            // from here, so a weak reference would let it be collected and stop the notifications.
            @event.Subscribe(() => subject.OnNext(Unit.Default), true);
            return subject;
        }

        /// <summary>Converts a <see cref="PubSubEvent{T}" /> to an observable</summary>
        /// <typeparam name="T">The type passed by the event.</typeparam>
        /// <param name="event">The <see cref="PubSubEvent{T}" /> to convert to an observable.</param>
        /// <returns>The obserable.</returns>
        public static IObservable<T> ToObservable<T>([DisallowNull] this PubSubEvent<T> @event)
        {
            if (@event is null)
            {
                throw new ArgumentNullException(nameof(@event));
            }

            var subject = new Subject<T>();
            // Passing false keeps only a weak reference to subject.OnNext. Notifications continue
            // only while something still references the returned subject.
            @event.Subscribe(subject.OnNext, false);
            return subject;
        }

        /// <summary>Unsubscribes a subscription.</summary>
        /// <typeparam name="T">The type of the event.</typeparam>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="subscriptionToken">The subscription token.</param>
        /// <exception cref="ArgumentNullException">eventAggregator</exception>
        public static void Unsubscribe<T>([DisallowNull] IEventAggregator eventAggregator,
                                          [AllowNull, MaybeNull] ref SubscriptionToken? subscriptionToken)
            where T : EventBase, new()
        {
            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            // A null token means there is nothing to unsubscribe, so calling this twice does no
            // harm.
            if (subscriptionToken is null)
            {
                return;
            }

            eventAggregator.GetEvent<T>().Unsubscribe(subscriptionToken);
            subscriptionToken.Dispose();
            // The token is cleared through the ref parameter, so the caller's field no longer
            // holds the disposed token.
            subscriptionToken = null;
        }
    }
}
