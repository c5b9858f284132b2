using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// Works only on the authenticated account, so no account id is passed here. IAddressesService
    /// takes the account id explicitly.
    /// </summary>
    public interface IAddressesManager
    {
        /// <summary>
        /// Event called when saved addresses are changed, means new addresses has been added.
        /// </summary>
        event EventHandler AddressesChanged;

        /// <summary>
        /// Get all addresses associated with authenticated account.
        /// </summary>
        /// <returns></returns>
        Task<Address[]> GetAllAddressesForMyAccount();

        /// <summary>
        /// Add new address to the authenticated account.
        /// If sussessful AddressesChanged event will be raised.
        /// </summary>
        /// <returns></returns>
        Task<bool> AddNewAddressToMyAccount(Address address);
    }
}
