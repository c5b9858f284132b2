// Stand-in for the HttpTracer package: a handler chain that forwards each request to the
// next handler and writes one line per request and response to the logger.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using HttpTracer.Logger;

namespace HttpTracer.Logger
{
    public interface ILogger
    {
        void Log(string message);
    }
}

namespace HttpTracer
{
    [System.Flags]
    public enum HttpMessageParts
    {
        None = 0,
        RequestHeaders = 1,
        RequestBody = 2,
        ResponseHeaders = 4,
        ResponseBody = 8,
        All = RequestHeaders | RequestBody | ResponseHeaders | ResponseBody
    }

    public class HttpTracerHandler : DelegatingHandler
    {
        private readonly ILogger _logger;

        public HttpTracerHandler(ILogger logger) => _logger = logger;

        public HttpMessageParts Verbosity { get; set; } = HttpMessageParts.All;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (Verbosity != HttpMessageParts.None)
                _logger?.Log($"==> {request.Method} {request.RequestUri}");

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (Verbosity != HttpMessageParts.None)
                _logger?.Log($"<== {(int)response.StatusCode} {request.Method} {request.RequestUri}");

            return response;
        }
    }

    /// <summary>
    /// Builds the chain: the added handlers in order, then <see cref="HttpTracerHandler"/>,
    /// then the tracer's inner handler (a new <see cref="HttpClientHandler"/> when none is set).
    /// </summary>
    public class HttpHandlerBuilder
    {
        private readonly List<DelegatingHandler> _handlers = new();

        public HttpHandlerBuilder(ILogger logger) => HttpTracerHandler = new HttpTracerHandler(logger);

        public HttpTracerHandler HttpTracerHandler { get; }

        public HttpHandlerBuilder AddHandler(DelegatingHandler handler)
        {
            _handlers.Add(handler);
            return this;
        }

        public HttpHandlerBuilder SetHttpTracerVerbosity(HttpMessageParts verbosity)
        {
            HttpTracerHandler.Verbosity = verbosity;
            return this;
        }

        public DelegatingHandler Build()
        {
            HttpTracerHandler.InnerHandler ??= new HttpClientHandler();

            DelegatingHandler next = HttpTracerHandler;
            for (var i = _handlers.Count - 1; i >= 0; i--)
            {
                _handlers[i].InnerHandler = next;
                next = _handlers[i];
            }

            return next;
        }
    }
}
