/*
 * Manages a customer's cart through the "CartItems" endpoints. Reads fetch the cart by account id
 * or look up item definitions by code. Additions return the ItemTrans array sent back by the
 * server. Update and delete discard the response and report true once the post completes.
 */
using System;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public sealed class CartItemsService : BaseService, ICartItemsService
	{
		public CartItemsService(IDataService dataService) : base(dataService, "CartItems")
		{
		}

		public Task<ItemTrans[]> GetCartItemsForAccount(long accountId)
		{
			// The account id goes out as a number under CustomerId, read from the remote source.
			return DataService.Get<ItemTrans[]>(BaseServiceName, "GetCartItems", new
			{
				CustomerId = accountId
			}, source: DataSource.Remote);
		}

		/// <summary>
		/// Item codes travel in a POST body rather than the query. A null array is rejected before
		/// the request.
		/// </summary>
		public Task<ItemDef[]> GetItemsByCodes(string[] itemCodes)
		{
			if (itemCodes == null)
			{
				throw new ArgumentNullException(nameof(itemCodes));
			}

			return DataService.Post<ItemDef[]>(BaseServiceName, "GetListOfCartItems", itemCodes);
		}

		public Task<ItemTrans[]> AddItemToCart(OrderCartItem cartItem)
		{
			return DataService.Post<ItemTrans[]>(BaseServiceName, nameof(AddItemToCart), cartItem);
		}

		/// <summary>
		/// All items go in one request to the "AddMultiItemsToCart" action.
		/// </summary>
		public Task<ItemTrans[]> AddItemsToCart(OrderCartItem[] cartItems)
		{
			return DataService.Post<ItemTrans[]>(BaseServiceName, "AddMultiItemsToCart", cartItems);
		}

		/// <summary>
		/// Returns true whenever the post does not throw. A failure surfaces as the post's
		/// exception, never as false.
		/// </summary>
		public async Task<bool> UpdateItemInCart(OrderCartItem cartItem)
		{
			await DataService.Post<object>(BaseServiceName, nameof(UpdateItemInCart), cartItem).ConfigureAwait(false);
			return true;
		}

		public async Task<bool> DeleteItemInCart(OrderCartItem cartItem)
		{
			await DataService.Post<object>(BaseServiceName, nameof(DeleteItemInCart), cartItem).ConfigureAwait(false);
			return true;
		}
	}
}
