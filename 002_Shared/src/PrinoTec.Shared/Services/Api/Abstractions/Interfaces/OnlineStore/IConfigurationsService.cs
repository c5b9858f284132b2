/*
 * Fetches configuration as a nullable string-to-string dictionary in one asynchronous call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    public interface IConfigurationsService
    {
        Task<Dictionary<string, string>?> GetConfigurations();
    }
}
