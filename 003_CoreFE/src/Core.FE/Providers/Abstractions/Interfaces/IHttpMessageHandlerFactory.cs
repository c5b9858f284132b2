using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Core.FE.Providers.Abstractions.Interfaces
{
    /// <summary>
    /// Makes the platform's innermost HTTP handler that <see cref="PlainHttpProvider"/> sends through.
    /// </summary>
    public interface IHttpMessageHandlerFactory
    {
        [return: NotNull]
        HttpMessageHandler GetHandler(TimeSpan connectTimeout, TimeSpan readTimeout);
    }
}
