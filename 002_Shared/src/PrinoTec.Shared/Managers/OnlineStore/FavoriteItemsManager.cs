/*
 * Adds, removes and toggles favourite items for the signed-in user through the favourite items
 * service, and announces each successful change through FavoriteItemStatusChanged. Each public
 * change method ends up in AddInternal or DeleteInternal. These fetch the current session, refuse
 * anonymous sessions and turn service exceptions into false, and the event is raised only when
 * that call reports success. The ItemDef and code-then-status toggle overloads run the work
 * through Task.Run and resume on the caller's context. The other overloads continue wherever the
 * awaited call finishes.
 */
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.OnlineStore
{
    public sealed class FavoriteItemsManager : IFavoriteItemsManager
    {
        /// <summary>
        /// Indicates if the <see cref="FavoriteItemStatusChanged"/> event should be fired even if the value ixvano't changed
        /// </summary>
        private const bool FireEventEventIfUnchanged = false;

        private readonly ISessionManager _sessionManager;
        private readonly IFavoriteItemsService _favoriteItemsService;

        public FavoriteItemsManager(ISessionManager sessionManager, IFavoriteItemsService favoriteItemsService)
        {
            this._sessionManager = sessionManager;
            this._favoriteItemsService = favoriteItemsService;
        }

        /// <summary>
        /// Toggles from the status the caller passes, not from any stored state. It resumes without
        /// the captured context, so event handlers may run on a thread-pool thread.
        /// </summary>
        public async Task<bool> ToggleFavorite(bool oldStatus, string code)
        {

            if (!(await ToggleFavoriteInternal(oldStatus, code).ConfigureAwait(false)))
            {
                return false;
            }

            FavoriteItemStatusChanged?.Invoke(this, new FavoriteItemStatusChangedEvent(code, oldStatus, !oldStatus));
            return true;
        }

        /// <summary>
        /// While FireEventEventIfUnchanged is false, this reduces to the success of the service
        /// call. With oldStatus true, a successful delete makes newStatus false, which differs, so
        /// it returns true; a failed delete keeps newStatus true and returns false. Adding works
        /// the same way in reverse.
        /// </summary>
        private async Task<bool> ToggleFavoriteInternal(bool oldStatus, string code)
        {
            bool? newStatus;
            if (oldStatus)
            {
                bool deletedSuccessfully = await DeleteInternal(code).ConfigureAwait(false);
                newStatus = !deletedSuccessfully && oldStatus;
            }
            else
            {
                bool addedSuccessfully = await AddInternal(code).ConfigureAwait(false);
                newStatus = addedSuccessfully || oldStatus;
            }

            return FireEventEventIfUnchanged || oldStatus != newStatus;
        }

        private async Task<bool> ToggleFavoriteInternal(ItemDef item)
        {
            bool oldStatus = item.IsFavorite;
            bool? newStatus = null;
            if (oldStatus)
            {
                bool deletedSuccessfully = await DeleteInternal(item.Code).ConfigureAwait(false);
                if (deletedSuccessfully)
                    newStatus = false;
            }
            else
            {
                bool addedSuccessfully = await AddInternal(item.Code).ConfigureAwait(false);
                if (addedSuccessfully)
                    newStatus = true;
            }

            return FireEventEventIfUnchanged || oldStatus != newStatus;
        }

        /// <summary>
        /// Counts as added when the service returns null, or a list containing an item whose Code
        /// equals itemCode ordinally. A list without it, an anonymous session or a service
        /// exception gives false, while an exception from fetching the session propagates.
        /// </summary>
        private async Task<bool> AddInternal(string itemCode)
        {
            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
            if (session.IsAnonymous)
            {
                return false;
            }
            try
            {
                var result = await _favoriteItemsService.Add(session.GetUidAsLong(), itemCode)
                    .ConfigureAwait(false);
                return result == null || result.FirstOrDefault(item => string.Equals(item.Code, itemCode, StringComparison.Ordinal)) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Passes the service's own boolean through. Anonymous sessions and service exceptions give
        /// false, but an exception while fetching the session propagates.
        /// </summary>
        private async Task<bool> DeleteInternal(string itemCode)
        {
            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
            if (session.IsAnonymous)
            {
                return false;
            }
            try
            {
                var result = await _favoriteItemsService.Delete(session.GetUidAsLong(), itemCode)
                    .ConfigureAwait(false);
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Flips item.IsFavorite before the request, so anything reading the item sees the new
        /// status while the request runs, and restores the old value if the request fails.
        /// ConfigureAwait(true) brings the continuation back to the caller's context, so the item
        /// update and the event happen there rather than on the pool thread used by Task.Run.
        /// </summary>
        public async Task<bool> ToggleFavorite(ItemDef item)
        {
            bool oldStatus = item.IsFavorite;
            item.IsFavorite = !oldStatus;

            if (!await Task.Run(() => ToggleFavoriteInternal(oldStatus, item.Code)).ConfigureAwait(true))
            {
                item.IsFavorite = oldStatus;
                return false;
            }

            item.IsFavorite = !oldStatus;
            FavoriteItemStatusChanged?.Invoke(this, new FavoriteItemStatusChangedEvent(item.Code, oldStatus, !oldStatus));
            return true;
        }

        /// <summary>
        /// Works like the ItemDef overload without touching any item: the service work runs via
        /// Task.Run and the event is raised on the caller's context.
        /// </summary>
        public async Task<bool> ToggleFavorite(string itemCode, bool currentIsFavouriteStatus)
        {
            if (!await Task.Run(() => ToggleFavoriteInternal(currentIsFavouriteStatus, itemCode)).ConfigureAwait(true))
            {
                return false;
            }

            FavoriteItemStatusChanged?.Invoke(this, new FavoriteItemStatusChangedEvent(itemCode, currentIsFavouriteStatus, !currentIsFavouriteStatus));
            return true;
        }

        /// <summary>
        /// Null for anonymous sessions; otherwise the service's result as it is, with exceptions
        /// left to the caller.
        /// </summary>
        public async Task<ItemDef[]?> GetAll()
        {
            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);
            return session.IsAnonymous
                ? null
                : await _favoriteItemsService.GetAll(session.GetUidAsLong()).ConfigureAwait(false);
        }

        /// <summary>
        /// The event arguments are fixed to false-to-true without knowing the previous status, so
        /// adding an existing favourite again also raises the event when the service reports the
        /// item present.
        /// </summary>
        public async Task<bool> Add(string itemCode)
        {
            if (!await this.AddInternal(itemCode).ConfigureAwait(false))
            {
                return false;
            }

            FavoriteItemStatusChanged?.Invoke(this, new FavoriteItemStatusChangedEvent(itemCode, false, true));
            return true;
        }

        /// <summary>
        /// Raises the event with true-to-false whenever the service reports a successful delete.
        /// </summary>
        public async Task<bool> Delete(string itemCode)
        {
            if (!await this.DeleteInternal(itemCode).ConfigureAwait(false))
            {
                return false;
            }

            FavoriteItemStatusChanged?.Invoke(this, new FavoriteItemStatusChangedEvent(itemCode, true, false));
            return true;
        }

        /// <summary>
        /// Raised after each successful change with the item code and the old and new status; the
        /// ItemDef overload raises it after updating the item.
        /// </summary>
        public event EventHandler<FavoriteItemStatusChangedEvent>? FavoriteItemStatusChanged;
    }
}
