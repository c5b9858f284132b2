using System;

namespace Core.FE.Reactive {
    /// <summary>
    /// Diagnostic interface to determine a leak of observers on a specific IO construct.
    /// </summary>
    /// <typeparam name="T">The type that this spy observes.</typeparam>
    public interface IObservableSpy<in T> {
        /// <summary>
        /// Called when an observer has been created.
        /// </summary>
        void OnCreate();

        /// <summary>
        /// Called when an observer is subscribing to an existing observer.
        /// </summary>
        /// <param name="subscriptionId">The id of the subscription.</param>
        void OnSubscribeStart(int subscriptionId);

        /// <summary>
        /// Called when an observer has been subscribed to an existing observer.
        /// </summary>
        /// <param name="subscriptionId">The id of the subscription.</param>
        /// <param name="activeSubs">The total amount of active subscriptions.</param>
        void OnSubscribeCompleted(
            int subscriptionId,
            int activeSubs);

        /// <summary>
        /// Called when an observer has published a value to the subscriber.
        /// </summary>
        /// <param name="subscriptionId">the subscription to publish the value to.</param>
        /// <param name="value">the value that has been published to the OnNext.</param>
        void OnNext(
            int subscriptionId,
            T value);

        /// <summary>
        /// Called when an error has occured within the current observer.
        /// </summary>
        /// <param name="subscriptionId">the subscription id of the current observer</param>
        /// <param name="e">the error that has been thrown.</param>
        void OnError(
            int subscriptionId,
            Exception e);

        /// <summary>
        /// Called when an observer will be disposed.
        /// </summary>
        /// <param name="subscriptionId">The id of the subscription.</param>
        void OnCompleted(int subscriptionId);

        /// <summary>
        /// Not meant to be called by end-users, called within extension methods to determine if an error came from a downstream subscriber.
        /// </summary>
        /// <param name="subscriptionId">the subscription id of the current observer</param>
        /// <param name="e">the error that has been thrown from a downstream subscriber.</param>
        void OnDownstreamError(
            int subscriptionId,
            Exception e);

        /// <summary>
        /// Called when the observable is about to be disposed.
        /// </summary>
        /// <param name="subscriptionId">the subscription id of the current observer</param>
        void OnDisposeStart(int subscriptionId);

        /// <summary>
        /// Called when the observable has been disposed.
        /// </summary>
        /// <param name="subscriptionId">the subscription id of the current observer</param>
        /// <param name="activeSubs">the total amount of subscriptions that are still active.</param>
        void OnDisposeCompleted(
            int subscriptionId,
            int activeSubs);
    }
}
