using PrinoTec.Shared.Models.Profile.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// Unlike IAddressesManager, this takes an explicit accountId. A null result from
    /// GetAllAddressesForAccount differs from an empty array.
    /// </summary>
    public interface IAddressesService
    {
        /// <summary>
        /// Get all addresses associated with an account.
        /// </summary>
        /// <returns></returns>
        Task<Address[]?> GetAllAddressesForAccount(long accountId);

        /// <summary>
        /// Adds new address.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        Task<bool> AddNewAddress(Address address);
    }
}
