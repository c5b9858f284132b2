using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// GetContactUsInfo is not nullable, unlike most service results here.
    /// </summary>
    public interface IMobileConfigurationService
    {
        /// <summary>
        /// Gets Contact us info to show / contact with users.
        /// </summary>
        /// <returns></returns>
        Task<ContactUsInfo> GetContactUsInfo();
    }
}
