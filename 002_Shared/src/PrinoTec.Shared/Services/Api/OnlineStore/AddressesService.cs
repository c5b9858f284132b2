/*
 * Reads and saves a customer's addresses through IDataService under the "Addresses" service name.
 */
using System;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public sealed class AddressesService : BaseService, IAddressesService
	{
		public AddressesService(IDataService dataService) : base(dataService, "Addresses")
		{
		}

		public Task<Address[]> GetAllAddressesForAccount(long accountId)
		{
			// The account id is sent under the name CustomerId, and the read asks for the remote
			// source.
			return DataService.Get<Address[]>(BaseServiceName, "Get", new
			{
				CustomerId = accountId
			}, source: DataSource.Remote);
		}

		public Task<bool> AddNewAddress(Address address)
		{
			// A null address is rejected here, before any request is built.
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			return DataService.Post<bool>(BaseServiceName, "Save", address);
		}
	}
}
