/*
 * Lower-level counterpart of INetworkManager.Send: performs an HTTP request and returns the
 * response together with its data typed as T.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Core.FE.Providers.Abstractions.Interfaces
{
    public interface INetworkProvider
    {
        [return: NotNull]
        Task<(HttpResponseMessage HttpResponseMessage, T Data)> Send<T>
        (
            [DisallowNull]
            [NotNull]
            HttpRequestMessage httpRequestMessage,

            CancellationToken ct = default
        );
    }
}
