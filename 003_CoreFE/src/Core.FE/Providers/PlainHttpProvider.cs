/*
 * Sends HTTP requests through one shared HttpClient, which is built lazily and rebuilt whenever
 * the server URL changes, and returns each response as a tuple of the raw message and a
 * deserialized body. The client is built on first use. The server manager's info is loaded, then
 * the base address and the default Accept, Accept-Charset, Accept-Encoding, User-Agent and extra
 * headers are set. Requests flow through an HttpTracer logging handler that wraps the platform
 * handler from the factory. Send awaits that client and reads only headers first, then strips
 * quotes from the charset and deserializes the body. Cancellations that come from its timers
 * become TimeoutException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.FE.Events;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Providers.Abstractions.Interfaces;
using Core.Utilities;
using Core.Utilities.Abstractions.Interfaces;
using HttpTracer;
using HttpTracer.Logger;

namespace Core.FE.Providers
{
    /// <summary>
    /// Callers use Send; GetHttpClient is virtual, so a subclass can change how the shared client
    /// is configured.
    /// </summary>
    public class PlainHttpProvider : INetworkProvider
    {
        // Used here for convenience, but in a real world application, we would need to use Factory for creating Http Client,
        // It is nice to have the main logic inside one place, and don't have to inherit for changing one line (Decorator)
        // Also HttpClientHandler can't be changed after execution (Send Request).
        private const int ConnectionTimeoutInSeconds = 15;
        /// <summary>
        /// Both timeouts go to the handler factory; the 15-second one also becomes
        /// HttpClient.Timeout, while this 30 000 ms value drives the per-request cancellation timer
        /// in Send and the text of its TimeoutException messages.
        /// </summary>
        private const int ReadTimeoutInMilliseconds = 30 * 1000;

        [NotNull]
        private readonly IDeserializer _deserializer;

        /// <summary>
        /// Read again after a URL change, so the rebuilt client picks up the manager's current
        /// ApiUrl and extra headers.
        /// </summary>
        private readonly IServerManager _serverManager;
        [NotNull]
        private readonly ILogger _httpLogger;
        [NotNull]
        private readonly IHttpMessageHandlerFactory _httpMessageHandlerFactory;

        /// <summary>
        /// Not readonly because ServerManagerOnServerUrlChanged swaps in a new lazy instance; Send
        /// reads the field once per call, so a request already past that read keeps the client it
        /// got.
        /// </summary>
        [NotNull]
        [SuppressMessage("ReSharper", "CognitiveComplexity")]
        private AsyncLazy<HttpClient> _lazyClient;

        [SuppressMessage("ReSharper", "CognitiveComplexity")]
        public PlainHttpProvider(
            [DisallowNull] IDeserializer deserializer,
            [DisallowNull] IServerManager serverManager,
            [DisallowNull] ILogger httpLogger,
            [DisallowNull] IHttpMessageHandlerFactory httpMessageHandlerFactory)
        {
            _deserializer = deserializer ?? throw new ArgumentNullException(nameof(deserializer));
            _serverManager = serverManager ?? throw new ArgumentNullException(nameof(serverManager));
            _httpLogger = httpLogger ?? throw new ArgumentNullException(nameof(httpLogger));
            _httpMessageHandlerFactory = httpMessageHandlerFactory ?? throw new ArgumentNullException(nameof(httpMessageHandlerFactory));
            // The factory runs on the first await of Value, not here, so construction does no
            // network work and loads no server info.
            _lazyClient = new AsyncLazy<HttpClient>(() => GetHttpClient(deserializer, serverManager));
            // After this subscription the server manager's event holds a reference to this
            // provider.
            serverManager.ServerUrlChanged += ServerManagerOnServerUrlChanged;
        }

        /// <summary>
        /// Removes every double quote from the response charset, e.g. charset="utf-8" leaves
        /// CharSet as utf-8; a response without content, content type or charset fails the
        /// null-conditional chain and is left unchanged.
        /// </summary>
        private static void FixInvalidCharset([DisallowNull] HttpResponseMessage response)
        {
            var charSet = response.Content?.Headers?.ContentType?.CharSet;
            if (charSet?.Contains('"', StringComparison.Ordinal) == true)
            {
                response.Content!.Headers.ContentType!.CharSet = charSet.Replace("\"", string.Empty, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Only the lazy wrapper is replaced; the next Send builds a new client by running
        /// GetHttpClient against the updated server manager.
        /// </summary>
        private void ServerManagerOnServerUrlChanged(object? sender, ServerUrlChangedEventArgs e)
        {
            _lazyClient = new AsyncLazy<HttpClient>(() => GetHttpClient(_deserializer, _serverManager));
        }

        [return: NotNull]
        private DelegatingHandler GetDefaultFilter()
        {
            // The built handler is the outermost one the HttpClient sends through, and each client
            // gets its own new chain.
            return GetHttpTracerHttpMessageHandlerBuilder()
                   .Build();
        }

        [return: NotNull]
        private HttpMessageHandler GetNativeHttpHandler() => _httpMessageHandlerFactory.GetHandler(TimeSpan.FromSeconds(ConnectionTimeoutInSeconds), TimeSpan.FromMilliseconds(ReadTimeoutInMilliseconds));

        [return: NotNull]
        private HttpHandlerBuilder GetHttpTracerHttpMessageHandlerBuilder()
        {
            var httpHandlerBuilder = new HttpHandlerBuilder(_httpLogger);

            // Logs every part of each request and response through _httpLogger.
            httpHandlerBuilder.SetHttpTracerVerbosity(HttpMessageParts.All);

            var sslErrorHandler = GetSslErrorsHandler();
            var nativeHttpHandler = GetNativeHttpHandler();
            // The tracer forwards to the factory's platform handler, which receives the connection
            // and read timeouts.
            httpHandlerBuilder.HttpTracerHandler!.InnerHandler = nativeHttpHandler;
            // The plain HttpClientHandler is wrapped in PublicDelegatingHandler so it can be
            // supplied to the builder as a DelegatingHandler.
            httpHandlerBuilder.AddHandler(new PublicDelegatingHandler(sslErrorHandler));
            return httpHandlerBuilder;
        }

        [return: NotNull]
        private static HttpClientHandler GetSslErrorsHandler() => new HttpClientHandler();

        [return: NotNull]
        private async Task<(HttpResponseMessage Response, T Body)> ResolveHttpResponse<T>(
            [DisallowNull] HttpResponseMessage httpResponse)
        {
            // The body stays default (null for reference types) whenever deserialization is
            // skipped or fails.
            T? parsedResponse = default;
            // T = object means no body is wanted, so the content is never read.
            if (typeof(T) == typeof(object))
            {
                return (httpResponse, parsedResponse!);
            }

            // Because Send uses ResponseHeadersRead, this is where the body actually starts to be
            // read.
            var responseContentStream = await httpResponse.Content!.ReadAsStreamAsync().ConfigureAwait(false);

            if (httpResponse.IsSuccessStatusCode)
            {
                try
                {
                    // Task.Run moves the synchronous deserializer off the calling thread.
                    parsedResponse = await Task.Run(() => _deserializer.DeserializeObject<T>(responseContentStream)).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e);

                    try
                    {
                        // Rewinds and retries as an array, then takes the first element: for T =
                        // Item and a body [{a},{b}] the result is {a}, and an empty array gives
                        // default; if the stream cannot seek or this also fails, the body stays
                        // default.
                        responseContentStream.Seek(0, SeekOrigin.Begin);
                        var many = await Task.Run(() => _deserializer.DeserializeObject<T[]>(responseContentStream)).ConfigureAwait(false);
                        if (many != null)
                        {
                            parsedResponse = many.FirstOrDefault();
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            else
            {
                try
                {
                    // For error statuses one attempt is made to parse the body as T, with no array
                    // fallback; a failure leaves the body default and the caller still has the
                    // status code.
                    parsedResponse = await Task.Run(() => _deserializer.DeserializeObject<T>(responseContentStream)).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // The body can still be default here despite the non-null annotation.
            return (httpResponse, parsedResponse)!;
        }

        /// <summary>
        ///     Creates Http Client (Base Client).
        ///     This client can be used for more than one request.
        /// </summary>
        /// <param name="deserializer"></param>
        /// <param name="serverManager"></param>
        /// <returns>HttpClient</returns>
        [return: NotNull]
        [SuppressMessage("ReSharper", "CognitiveComplexity")]
        public virtual async Task<HttpClient> GetHttpClient([DisallowNull] IDeserializer deserializer, [DisallowNull] IServerManager serverManager)
        {
            if (deserializer == null)
            {
                throw new ArgumentNullException(nameof(deserializer));
            }

            if (serverManager == null)
            {
                throw new ArgumentNullException(nameof(serverManager));
            }

            // HttpClient.Timeout of 15 s bounds each SendAsync call; with ResponseHeadersRead that
            // call ends once headers arrive.
            var client = new HttpClient(GetDefaultFilter())
            {
                Timeout = TimeSpan.FromSeconds(ConnectionTimeoutInSeconds),
            };

            // Must complete before ApiUrl is read, since the base address comes from it.
            await serverManager.EnsureServerInfoLoaded().ConfigureAwait(false);
            string apiString = serverManager.ApiUrl!.OriginalString.TrimEnd('/');
            client.BaseAddress = new Uri(apiString + "/");
            //  Add the accepted output deserializer media type.
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(deserializer.DeserializationMimeType, 1));
            // Prefers utf-8 (q=1) and accepts any other charset with weight 0.1.
            client.DefaultRequestHeaders.AcceptCharset.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("utf-8", 1));
            client.DefaultRequestHeaders.AcceptCharset.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("*", 0.1));
            // These headers only advertise encodings; whether compressed bodies are decoded
            // depends on the handler supplied by the factory.
            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("deflate"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("compress"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("identity"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("br"));
            client.DefaultRequestHeaders.UserAgent.Add(
                new System.Net.Http.Headers.ProductInfoHeaderValue(
                    new System.Net.Http.Headers.ProductHeaderValue("Xamarin_HttpClient", "1.0")));
            // Each entry goes through DefaultRequestHeaders.Add, which validates name and value
            // and throws on ones it rejects, so a bad entry makes GetHttpClient fail.
            IDictionary<string, string>? extraKeys = serverManager.ExtraHeaderKeys;
            if (extraKeys != null && extraKeys.Count > 0)
            {
                foreach (KeyValuePair<string, string> headerKeyValuePair in serverManager.ExtraHeaderKeys)
                {
                    client.DefaultRequestHeaders.Add(headerKeyValuePair.Key, headerKeyValuePair.Value);
                }
            }
            return client;
        }

        [return: NotNull]
        public async Task<(HttpResponseMessage HttpResponseMessage, T Data)> Send<T>(
            [DisallowNull] HttpRequestMessage httpRequestMessage, CancellationToken ct = default)
        {
            // Creates CancellationToken for time out
            var timeOutCts = new CancellationTokenSource(ReadTimeoutInMilliseconds);
            // The timer starts here, so the 30 s also counts time spent waiting for the client to
            // be built, even though only SendAsync receives the token.
            var timeOutCt = timeOutCts.Token;
            // Creates CancellationToken for don't let invoking of Cts after we're done.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeOutCt, ct);

            try
            {
                // The inner await yields the shared client, building it on first use; the outer
                // send uses the linked token, so either the caller's token or the timer cancels
                // it.
                var httpResponse = await (await _lazyClient.Value.ConfigureAwait(false))
                                         .SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead, linkedCts.Token).ConfigureAwait(false);

                FixInvalidCharset(httpResponse);

                // Deserialization is not given the linked token, so neither cancellation source
                // interrupts it.
                return await ResolveHttpResponse<T>(httpResponse).ConfigureAwait(false);
            }
            // WebException will be thrown if it was timeout from the OS and not from this class.
            catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
            {
                throw new TimeoutException($"The request has timed out after {ReadTimeoutInMilliseconds} milliseconds.", ex);
            }
            catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
            {
                // An expired HttpClient.Timeout is reported as a TaskCanceledException wrapping a
                // TimeoutException.
                throw new TimeoutException($"The request has timed out after {ReadTimeoutInMilliseconds} milliseconds.", ex);
            }
            catch (TaskCanceledException ex) when (ex.CancellationToken == timeOutCt)
            {
                throw new TimeoutException($"The request has timed out after {ReadTimeoutInMilliseconds} milliseconds.", ex);
            }
            catch (TaskCanceledException ex) when (timeOutCts.IsCancellationRequested || timeOutCt.IsCancellationRequested)
            {
                // A cancellation coming only from the caller's token matches none of these filters
                // and propagates unchanged.
                throw new TimeoutException($"The request has timed out after {ReadTimeoutInMilliseconds} milliseconds.", ex);
            }
            catch (OperationCanceledException ex) when (timeOutCts.IsCancellationRequested || timeOutCt.IsCancellationRequested)
            {
                // OperationCanceledException is the base of TaskCanceledException, so this clause
                // only sees other cancellation types that got past the clauses above.
                throw new TimeoutException($"The request has timed out after {ReadTimeoutInMilliseconds} milliseconds.", ex);
            }
            finally
            {
                // Disposes the timer; linkedCts is disposed by its using declaration when the
                // method exits.
                timeOutCts.Dispose();
            }
        }
    }

    /// <summary>
    /// Makes any HttpMessageHandler the inner handler of a DelegatingHandler that forwards requests
    /// unchanged.
    /// </summary>
    sealed class PublicDelegatingHandler : DelegatingHandler
    {
        public PublicDelegatingHandler([DisallowNull][NotNull] HttpMessageHandler httpMessageHandler)
        {
            InnerHandler = httpMessageHandler;
        }
    }
}
