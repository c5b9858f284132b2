using System.Net.Http;

using Core.FE.Providers.Abstractions.Interfaces;

namespace StoreApp.IXVANO.Droid.Services;

/// <summary>
/// The innermost handler of the app's HTTP stack: the platform's HttpClientHandler (it takes the system proxy,
/// HttpClient.DefaultProxy / http_proxy) bounded by the connect and read timeouts asked for.
/// </summary>
sealed class HttpMessageHandlerFactory : IHttpMessageHandlerFactory
{
    /// <summary>
    /// Every call returns a new handler with its own timeouts.
    /// </summary>
    public HttpMessageHandler GetHandler(TimeSpan connectTimeout, TimeSpan readTimeout) => new TimeoutHttpClientHandler(connectTimeout, readTimeout);

    private sealed class TimeoutHttpClientHandler : HttpClientHandler
    {
        private readonly TimeSpan _connectTimeout;
        private readonly TimeSpan _readTimeout;

        public TimeoutHttpClientHandler(TimeSpan connectTimeout, TimeSpan readTimeout)
        {
            _connectTimeout = connectTimeout;
            _readTimeout = readTimeout;
        }

        /// <summary>The answer's headers must arrive within the connect and the read timeout.</summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // A single deadline covers both phases, counted from the start of the send: a 10 s
            // connect timeout and a 30 s read timeout give 40 s.
            timeout.CancelAfter(_connectTimeout + _readTimeout);
            // Only the timer's cancellation becomes a TimeoutException. Cancellation by the
            // caller's own token propagates unchanged.
            try
            {
                return await base.SendAsync(request, timeout.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException e) when (!cancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException($"No answer from {request.RequestUri} within {(_connectTimeout + _readTimeout).TotalSeconds} s", e);
            }
        }
    }
}
