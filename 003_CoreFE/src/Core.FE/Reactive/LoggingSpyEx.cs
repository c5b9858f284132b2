/*
 * Logs each lifecycle event of an observable by passing a LoggingSpy to SpyEx.Spy, which invokes
 * its callbacks: creation, subscription, values, error, completion, downstream exceptions and
 * disposal. Every line is prefixed with UTC time, managed thread id and an operation name, and
 * goes to a supplied action or to the console. The value count and dispose reason live in the one
 * LoggingSpy instance, so all subscriptions to the returned observable share them.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Core.FE.Reactive
{
    public static class LoggingSpyEx
    {
        // Used "Spy" as a name, could have also used "Log", "SubscriptionLogger", etc...
        [PublicAPI]
        public static IObservable<T> Spy<T>(this IObservable<T> source, string? infoText = null, Action<string>? logger = null, Func<T, string>? formatter = null) =>
            SpyEx.Spy(source, new LoggingSpy<T>(infoText, formatter, logger));

        enum DisposeReason
        {
            Unsubscribe,
            Error,
            Completed
        }

        sealed class LoggingSpy<T> : IObservableSpy<T>
        {
            /// <summary>
            /// Starts as Unsubscribe, the enum's default value, and stays so until an error or
            /// completion arrives.
            /// </summary>
            DisposeReason _disposeReason;
            /// <summary>
            /// Counts OnNext values across all subscriptions; incremented atomically in OnNext,
            /// read without locking elsewhere.
            /// </summary>
            int _valueCount;

            /// <param name="info">Named used in logger calls. Supports formatting as text is joined to the values.</param>
            /// <param name="formatter">(Optional) Transform the received stream values for logging</param>
            /// <param name="logger">(Optional) Where to log the log message to. If null uses System.Console.WriteLine()</param>
            public LoggingSpy(string info, Func<T, string>? formatter = null, Action<string>? logger = null)
            {
                // The default formatter uses the value's ToString, or {null} for a null value.
                Formatter = formatter ?? (t => t?.ToString() ?? "{null}");
                // A null name becomes IObservable<TypeName>, e.g. IObservable<Int32> for int.
                Logger = CreateLogger(logger ?? System.Console.WriteLine, info ?? "IObservable<" + typeof(T).Name + ">");
            }

            Func<T, string> Formatter { get; }
            Action<string> Logger { get; }

            /// <summary>
            /// Example line: 14:03:07.1234567 [0A] |IObservable&lt;Int32&gt;| Creating Observable;
            /// thread id 10 prints as 0A, with at least two hex digits.
            /// </summary>
            static Action<string> CreateLogger(Action<string> baseLogger, string opName) => msg =>
                baseLogger(DateTimeOffset.UtcNow.ToString("HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + " [" + Environment.CurrentManagedThreadId.ToString("X2", CultureInfo.InvariantCulture) + "] |" + opName + "| " + msg);

            public void OnCreate() =>
                Logger("Creating Observable");

            public void OnSubscribeStart(int subscriptionId) =>
                Logger("Creating Subscription #" + subscriptionId.ToString(CultureInfo.InvariantCulture));

            public void OnSubscribeCompleted(int subscriptionId, int activeSubs) =>
                Logger("Subscription #" + subscriptionId.ToString(CultureInfo.InvariantCulture) + " Created (" + activeSubs.ToString(CultureInfo.InvariantCulture) + " Active Subscriptions)");

            /// <summary>
            /// The number is the value's position across every subscription, e.g. the third value
            /// overall logs (#3) even if it is the first for its subscription.
            /// </summary>
            public void OnNext(int subscriptionId, T value) =>
                Logger("OnNext() [SubId:" + subscriptionId.ToString(CultureInfo.InvariantCulture) + "] (#" + System.Threading.Interlocked.Increment(ref _valueCount).ToString(CultureInfo.InvariantCulture) + "): " + Formatter(value));

            public void OnError(int subscriptionId, Exception e)
            {
                // The reason is shared, so later dispose lines of any subscription show the latest
                // error or completion.
                _disposeReason = DisposeReason.Error;
                Logger($"OnError() [SubId:{subscriptionId.ToString(CultureInfo.InvariantCulture)}] ({_valueCount} Values) [Exception: {e}]");
            }

            public void OnCompleted(int subscriptionId)
            {
                _disposeReason = DisposeReason.Completed;
                Logger("OnCompleted() [SubId:" + subscriptionId.ToString(CultureInfo.InvariantCulture) + "] (" + _valueCount.ToString(CultureInfo.InvariantCulture) + " Values)");
            }

            public void OnDownstreamError(int subscriptionId, Exception e) =>
                Logger($"Downstream Exception [SubId:{subscriptionId.ToString(CultureInfo.InvariantCulture)}] ({e})");

            /// <summary>
            /// Shows the reason recorded so far, or Unsubscribe if no error or completion was seen.
            /// </summary>
            public void OnDisposeStart(int subscriptionId) =>
                Logger($"Disposing SubId #{subscriptionId.ToString(CultureInfo.InvariantCulture)} [{_disposeReason}]");

            /// <summary>
            /// activeSubs is the counter value after SpyEx has decremented it.
            /// </summary>
            public void OnDisposeCompleted(int subscriptionId, int activeSubs) =>
                Logger("Dispose of SubId #" + subscriptionId.ToString(CultureInfo.InvariantCulture) + " Completed (" + activeSubs.ToString(CultureInfo.InvariantCulture) + " Active Subs)");
        }
    }
}
