/*
 * Lists, adds and removes a customer's favorite items through the "FavoriteItems" endpoints.
 * Account ids are sent as invariant-culture strings. Reads use a remote GET under CustomerId,
 * while changes post CustomerAccId together with the item code.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public sealed class FavoriteItemsService : BaseService, IFavoriteItemsService
	{
		public FavoriteItemsService(IDataService dataService) : base(dataService, "FavoriteItems")
		{
		}

		public Task<ItemDef[]> GetAll(long accountId)
		{
			return DataService.Get<ItemDef[]>(BaseServiceName, "GetFavoriteItems", new
			{
				CustomerId = accountId.ToString(CultureInfo.InvariantCulture)
			}, source: DataSource.Remote);
		}

		/// <summary>
		/// A null item code is rejected before the request. Add returns the item list the server
		/// sends back.
		/// </summary>
		public Task<ItemDef[]> Add(long accountId, string itemCode)
		{
			if (itemCode == null)
			{
				throw new ArgumentNullException(nameof(itemCode));
			}

			return DataService.Post<ItemDef[]>(BaseServiceName, "AddItemToFavorites", new
			{
				CustomerAccId = accountId.ToString(CultureInfo.InvariantCulture),
				ItemCode = itemCode
			});
		}

		/// <summary>
		/// The response is discarded, so true only means the post finished without throwing.
		/// </summary>
		public async Task<bool> Delete(long accountId, string itemCode)
		{
			if (itemCode == null)
			{
				throw new ArgumentNullException(nameof(itemCode));
			}

			await DataService.Post<object>(BaseServiceName, "DeleteItemInFavorite", new
			{
				CustomerAccId = accountId.ToString(CultureInfo.InvariantCulture),
				ItemCode = itemCode
			}).ConfigureAwait(false);
			return true;
		}
	}
}
