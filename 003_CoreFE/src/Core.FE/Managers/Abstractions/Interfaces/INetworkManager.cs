/*
 * Contract for sending an HTTP request and returning both the raw response and its data typed as
 * T, with optional cancellation.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Core.FE.Managers.Abstractions.Interfaces
{
    public interface INetworkManager
    {
        [return: NotNull]
        Task<(HttpResponseMessage HttpResponseMessage, T Data)> Send<T>
        (
            [DisallowNull]
            [NotNull]
            HttpRequestMessage requestMessage,

            CancellationToken ct = default
        );
    }
}
