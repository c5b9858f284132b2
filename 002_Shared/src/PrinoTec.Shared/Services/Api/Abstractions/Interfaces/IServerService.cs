using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces
{
    /// <summary>
    /// The tuple is (serverConnectionEnabled, connectedToServer) in that order, and its items have
    /// no names.
    /// </summary>
    public interface IServerService
    {
        /// <summary>
        /// Checks server connectivity and returns serverConnectionEnabled and connectedToServer;
        /// </summary>
        /// <returns></returns>
        Task<(bool, bool)> Check();
    }
}
