/*
 * Links address operations to the current session: each call fetches the session first, and
 * anonymous sessions get an empty list or a false result without reaching the service. Adding
 * fills a missing owner from the session uid, forwards the address, and raises AddressesChanged
 * only when the service reports success.
 */
using System;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Extensions;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;

namespace PrinoTec.Shared.Managers.OnlineStore
{
    public sealed class AddressesManager : IAddressesManager
    {
        public AddressesManager(ISessionManager sessionManager,
            IAddressesService addressesService)
        {
            this._sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            this._addressesService = addressesService ?? throw new ArgumentNullException(nameof(addressesService));
        }

        private readonly ISessionManager _sessionManager;
        private readonly IAddressesService _addressesService;

        /// <summary>
        /// Raised after a successful add, with this manager as sender and empty arguments.
        /// </summary>
        public event EventHandler AddressesChanged;

        public async Task<Address[]> GetAllAddressesForMyAccount()
        {
            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
            if (session.IsAnonymous)
                return Array.Empty<Address>();

            return await _addressesService.GetAllAddressesForAccount(session.GetUidAsLong()).ConfigureAwait(false);
        }

        public async Task<bool> AddNewAddressToMyAccount(Address address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
            if (session.IsAnonymous)
                return false;

            // Zero counts as unset, so the session uid is written into the caller's own Address
            // object; any nonzero UserId is sent unchanged.
            if (address.UserId == 0)
                address.UserId = session.GetUidAsLong();

            var result = await _addressesService.AddNewAddress(address).ConfigureAwait(false);
            // A false result raises no event.
            if (result)
                AddressesChanged?.Invoke(this, EventArgs.Empty);

            return result;
        }
    }
}
