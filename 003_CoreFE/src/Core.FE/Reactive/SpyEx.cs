using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using JetBrains.Annotations;

namespace Core.FE.Reactive
{
    public static class SpyEx
    {
        // Use the Observable.Do() to actually implement all these events. Try to stay faithful to the documented behaviors of the System.Reactive library.
        [PublicAPI]
        public static IObservable<T> Spy<T>(this IObservable<T> source, IObservableSpy<T> spy)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (spy == null) throw new ArgumentNullException(nameof(spy));

            int activeSubscriptionCounter = 0;
            int subscriptionCounter = 0;

            spy.OnCreate();

            return Observable.Create<T>(obs =>
            {
                int subId = System.Threading.Interlocked.Increment(ref subscriptionCounter);
                spy.OnSubscribeStart(subId);
                try
                {
                    // This could be implemented without the use of the helper extension methods (like .Do()) at the cost 
                    // of much more complex code. Go watch the Introduction to Rx if you want to understand how this works.
                    var subscription = source.Do(x => spy.OnNext(subId, x),
                                                 ex => spy.OnError(subId, ex),
                                                 () => spy.OnCompleted(subId))
                                             .Subscribe(x =>
                                                        {
                                                            try
                                                            {
                                                                obs.OnNext(x);
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                spy.OnDownstreamError(subId, e);
                                                                throw;
                                                            }
                                                        },
                                                        obs.OnError,
                                                        obs.OnCompleted);
                    return Disposable.Create(() =>
                    {
                        spy.OnDisposeStart(subId);
                        subscription?.Dispose();
                        spy.OnDisposeCompleted(subId, System.Threading.Interlocked.Decrement(ref activeSubscriptionCounter));
                    });
                }
                finally
                {
                    spy.OnSubscribeCompleted(subId, System.Threading.Interlocked.Increment(ref activeSubscriptionCounter));
                }
            });
        }
    }
}
