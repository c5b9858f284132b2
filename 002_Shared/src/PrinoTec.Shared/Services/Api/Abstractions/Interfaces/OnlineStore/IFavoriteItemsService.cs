using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// This takes accountId explicitly, unlike IFavoriteItemsManager, and has no toggle. Add
    /// returns an ItemDef array or null rather than a bool. Delete reports only a bool.
    /// </summary>
    public interface IFavoriteItemsService
    {
        /// <summary>
        /// Gets all favorite items for an account.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        Task<ItemDef[]?> GetAll(long accountId);

        /// <summary>
        /// Adds an item to be favorite.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<ItemDef[]?> Add(long accountId, string itemCode);

        /// <summary>
        /// Deletes an item from favorite.
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="itemCode"></param>
        /// <returns></returns>
        Task<bool> Delete(long accountId, string itemCode);
    }
}
