using PrinoTec.Shared.Events;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// There are two ToggleFavorite forms. One takes the item. The other takes the item code plus
    /// its current favourite state, which decides the direction of the toggle. Add and Delete act
    /// on the code directly, without toggling. GetAll may return null, which is separate from an
    /// empty array.
    /// </summary>
    public interface IFavoriteItemsManager
    {
        /// <summary>
        /// Status changed event related to adding/deleting item from favorites.
        /// </summary>
        event EventHandler<FavoriteItemStatusChangedEvent> FavoriteItemStatusChanged;

        /// <summary>
        /// Toggle favorite items.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        Task<bool> ToggleFavorite(ItemDef item);

        /// <summary>
        /// Toggle favorite items using item code and current status.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <param name="currentIsFavouriteStatus"></param>
        /// <returns></returns>
        Task<bool> ToggleFavorite(string itemCode, bool currentIsFavouriteStatus);

        /// <summary>
        /// Get all favorite items.
        /// </summary>
        /// <returns></returns>
        Task<ItemDef[]?> GetAll();

        /// <summary>
        /// Manually add item to favorites.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<bool> Add(string itemCode);

        /// <summary>
        /// Manually delete item from favorites.
        /// </summary>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<bool> Delete(string itemCode);
    }
}
