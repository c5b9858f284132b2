using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// Reads take an accountId, while writes take an OrderCartItem. The Add methods return the
    /// resulting ItemTrans array, possibly null. Update and Delete report only a bool.
    /// GetItemsByCodes has the same shape as ISectionsService.GetItemsByCodes.
    /// </summary>
    public interface ICartItemsService
    {
        /// <summary>
        /// Gets list of cart items for account.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        Task<ItemTrans[]?> GetCartItemsForAccount(long accountId);

        /// <summary>
        /// Gets items by thier codes.
        /// </summary>
        /// <param name="itemCodes"></param>
        /// <returns></returns>
        Task<ItemDef[]?> GetItemsByCodes(string[] itemCodes);

        /// <summary>
        /// Adds item with it's quantity to the cart.
        /// </summary>
        /// <param name="cartItem"></param>
        /// <returns></returns>
        Task<ItemTrans[]?> AddItemToCart(OrderCartItem cartItem);

        /// <summary>
        /// Adds items with thier quantities to the cart.
        /// </summary>
        /// <param name="cartItems"></param>
        /// <returns></returns>
        Task<ItemTrans[]?> AddItemsToCart(OrderCartItem[] cartItems);

        /// <summary>
        /// Updates item in cart on server to be up-to-date.
        /// </summary>
        /// <param name="cartItem"></param>
        /// <returns></returns>
        Task<bool> UpdateItemInCart(OrderCartItem cartItem);

        /// <summary>
        /// Deletes item from cart on server.
        /// </summary>
        /// <param name="cartItem"></param>
        /// <returns></returns>
        Task<bool> DeleteItemInCart(OrderCartItem cartItem);
    }
}
