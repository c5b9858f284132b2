/*
 * Keeps a shopping cart of ItemTrans lines in local storage, with one shared key for anonymous
 * sessions and one key per logged-in user id, and mirrors each list in memory so storage is read
 * only when nothing is cached or the user changed. Each public method except
 * GetAllExternalServerSynced waits on a one-slot semaphore, reads the current session and passes
 * it to a private Internal variant, so one lock and one session cover the whole operation. Except
 * GetItems and Clear, these locked methods first call EnsureCombinedCart, which moves any
 * anonymous lines into the logged-in user's cart. Writes go through SetAllInternal, which picks
 * the anonymous or user key, and every change that returns true then raises CartChanged with the
 * full new list. Server syncing asks the cart items service for current definitions of the cart's
 * codes, rebuilds each line from them and reports per-line changes keyed by code and unit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Extensions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Providers.Abstractions.Interfaces;
using Core.Utilities;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using ImTools;

namespace PrinoTec.Shared.Managers.OnlineStore
{
    /// <summary>
    /// One instance owns the caches below, so its results depend on calls being serialized through
    /// _accessSemaphore.
    /// </summary>
    public sealed class LazyCartManager : ICartManager
    {
        /// <summary>
        /// Storage key of the anonymous cart and the prefix of the per-user keys built by
        /// GetUserSpecificKey.
        /// </summary>
        private const string CartItemsKey = "CartItems";

        private readonly IStorageProvider _storageProvider;
        private readonly ISessionManager _sessionManager;
        private readonly ICartItemsService _cartItemsService;
        /// <summary>
        /// Created with a count of one, so at most one locked operation runs between its WaitAsync
        /// and the Release in its finally block.
        /// </summary>
        private readonly SemaphoreSlim _accessSemaphore;

        /// <summary>
        /// In-memory copy of the anonymous cart; only meaningful while
        /// _isUserAgnosticCartItemsCached is true, which tells a loaded empty cart apart from one
        /// not yet read from storage.
        /// </summary>
        private ItemTrans[]?     _cachedUserAgnosticCartItems;
        private bool             _isUserAgnosticCartItemsCached;
        /// <summary>
        /// In-memory copy of the logged-in user's cart, valid only together with
        /// _isUserCartItemsCached and only for the Uid held in _cachedCartItemsUserId.
        /// </summary>
        private ItemTrans[]?     _cachedCartItems;
        private bool             _isUserCartItemsCached;
        /// <summary>
        /// Uid whose cart sits in _cachedCartItems; a session with a different Uid forces a reload
        /// from that user's key.
        /// </summary>
        private string?          _cachedCartItemsUserId;

        /// <summary>
        /// Only stores the dependencies; storage is first read on the first call that needs a cart.
        /// </summary>
        public LazyCartManager(IStorageProvider storageProvider, ISessionManager sessionManager, ICartItemsService cartItemsService)
        {
            this._storageProvider = storageProvider;
            this._sessionManager  = sessionManager;
            this._cartItemsService = cartItemsService;
            this._accessSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Builds the per-user storage key with invariant formatting, for example user id "42"
        /// gives "CartItems_UserId42".
        /// </summary>
        private static string GetUserSpecificKey(string userId) => FormattableString.Invariant($"{CartItemsKey}_UserId{userId}");

        private Task<Core.FE.Models.UserSession> GetCurrentSession()
        {
            return this._sessionManager.GetCurrentSession();
        }

        /// <summary>
        /// Returns the cached anonymous cart, loading it from storage on first use; the array
        /// returned is the cache itself, not a copy.
        /// </summary>
        [MemberNotNull(nameof(_cachedUserAgnosticCartItems))]
        private async Task<ItemTrans[]> GetAllUserAgnosticCartItems(Core.FE.Models.UserSession? currentSession = null)
        {
            // Every helper accepts an optional session and fetches the current one when none is
            // passed, so the public methods can hand one session through several steps.
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            // Entering with an anonymous session drops the user cart cache, so a later login
            // re-reads that user's key.
            if (currentSession.IsAnonymous)
            {
                // Cached cart items only for the logged user
                this._cachedCartItems = null;
                this._isUserCartItemsCached = false;
            }

            // For anonymous or unknown users, we use a single cart key
            if (!this._isUserAgnosticCartItemsCached)
            {
                ItemTrans[]? cartItems = await this._storageProvider.GetItemAsync<ItemTrans[]>(CartItemsKey).ConfigureAwait(false);
                // Null from storage means no saved cart; the flag is set even then, so storage is
                // not read again for an empty cart.
                this._cachedUserAgnosticCartItems = cartItems ?? [];
                this._isUserAgnosticCartItemsCached = true;
            }
            else if (this._cachedUserAgnosticCartItems == null)
            {
                this._cachedUserAgnosticCartItems = [];
            }

            return this._cachedUserAgnosticCartItems;
        }

        /// <summary>
        /// Replaces the anonymous cart in memory and storage. The storage call is not awaited, so
        /// the cache changes at once while the write completes later.
        /// </summary>
        private void SetAllUserAgnosticCartItems(ItemTrans[] allItems)
        {
            // An empty list deletes the key instead of storing an empty array.
            if (allItems.Length == 0)
            {
                // Clear cache entirely if the list is empty
                this._storageProvider.DeleteItemAsync(CartItemsKey).Forget();
            }
            else
            {
                this._storageProvider.SetItemAsync(CartItemsKey, allItems).Forget();
            }
            // The given array becomes the cache itself, so the caller must not mutate it
            // afterwards.
            this._cachedUserAgnosticCartItems = allItems;
            this._isUserAgnosticCartItemsCached = true;
        }

        /// <summary>
        /// Returns the cached cart of the session's user, reading that user's key when nothing is
        /// cached or the cached cart belongs to another Uid; anonymous sessions get a fresh empty
        /// array and lose the user cache.
        /// </summary>
        private async Task<ItemTrans[]> GetAllUserCartItems(Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            if (currentSession.IsAnonymous)
            {
                // Cached cart items only for the logged user
                this._cachedCartItems = null;
                this._isUserCartItemsCached = false;
                return [];
            }

            // Uids compare ordinally: after a switch from user "A" to user "B" the cache of "A" is
            // replaced by the contents of the key of "B".
            if (!this._isUserCartItemsCached || !string.Equals(this._cachedCartItemsUserId, currentSession.Uid, StringComparison.Ordinal))
            {
                ItemTrans[]? cartItems = await this._storageProvider.GetItemAsync<ItemTrans[]>(GetUserSpecificKey(currentSession.Uid)).ConfigureAwait(false);
                this._cachedCartItems = cartItems ?? [];
                this._isUserCartItemsCached = true;
                this._cachedCartItemsUserId = currentSession.Uid;
            }
            else if (this._cachedCartItems == null)
            {
                this._cachedCartItems = [];
            }

            return this._cachedCartItems;
        }

        /// <summary>
        /// Saves the user's cart under the Uid key and caches it with that Uid; for an anonymous
        /// session nothing is written and the user cache is only cleared.
        /// </summary>
        private async Task SetAllUserCartItems(ItemTrans[] allItems, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            if (currentSession.IsAnonymous)
            {
                // Cached cart items only for the logged user
                this._cachedCartItems = null;
                this._isUserCartItemsCached = false;
                return;
            }

            // As with the anonymous cart, an empty list removes the user's key rather than saving
            // an empty array.
            if (allItems.Length == 0)
            {
                // Clear cache entirely if the list is empty
                this._storageProvider.DeleteItemAsync(GetUserSpecificKey(currentSession.Uid)).Forget();
            }
            else
            {
                this._storageProvider.SetItemAsync(GetUserSpecificKey(currentSession.Uid), allItems).Forget();
            }
            this._cachedCartItems = allItems;
            this._isUserCartItemsCached = true;
            this._cachedCartItemsUserId = currentSession.Uid;
        }

        /// <summary>
        /// Merges the anonymous cart into the logged-in user's cart: it does nothing for anonymous
        /// sessions or an empty anonymous cart, and otherwise deletes the anonymous key and saves
        /// the union under the user key.
        /// </summary>
        private async Task EnsureCombinedCart(Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            if (currentSession.IsAnonymous)
                return;

            // Check if we have data in the anonymous cart
            var userAgnosticCartItems = await GetAllUserAgnosticCartItems().ConfigureAwait(false);

            // The anonymous lines are already held in a local variable here, so clearing the
            // anonymous store below does not lose them.
            if (userAgnosticCartItems.Length == 0)
                return;

            // Get items from the user-specific cart
            var userCartItems = await GetAllUserCartItems(currentSession).ConfigureAwait(false);

            // Clear anonymous cart cache
            this.SetAllUserAgnosticCartItems([]);

            // Anonymous lines come first; anonymous [A] and user [B] become [A, B] in the user
            // cart, and Distinct drops lines that compare equal under ItemTrans equality.
            if (userCartItems.Length > 0)
            {
                // Combine both sets and remove duplicates
                var combinedItems = userAgnosticCartItems.Concat(userCartItems).Distinct().ToArray();
                // Persist the combined cart for the user
                await SetAllUserCartItems(combinedItems, currentSession).ConfigureAwait(false);
            }
            else
            {
                // Only anonymous items exist; just set them
                await SetAllUserCartItems(userAgnosticCartItems, currentSession).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Returns a copy of the session's cart: a new array with every line cloned, so callers can
        /// change quantities or replace entries without touching the cached lines until they pass
        /// the array back through SetAllInternal.
        /// </summary>
        private async Task<ItemTrans[]> GetAllInternal(Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            ItemTrans[] allItems;
            if (currentSession.IsAnonymous)
            {
                // Use anonymous cart items
                allItems = await GetAllUserAgnosticCartItems().ConfigureAwait(false);
            }
            else
            {
                // Use user-specific cart items
                allItems = await GetAllUserCartItems().ConfigureAwait(false);
            }

            // Return items from cache, avoiding per-item serialization loops
            return allItems.Select(x => x.Clone()).ToArray();
        }


        /// <summary>
        /// Routes a full replacement of the cart to the anonymous or the user store by the session;
        /// it raises no event, the callers do that.
        /// </summary>
        private async Task SetAllInternal(ItemTrans[] allItems, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            if (currentSession.IsAnonymous)
            {
                // Use anonymous cart items
                this.SetAllUserAgnosticCartItems(allItems);
            }
            else
            {
                // Use user-specific cart items
                await SetAllUserCartItems(allItems, currentSession).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Syncs a caller-supplied list with the server without reading or writing the stored cart
        /// and without taking the lock, and discards the change map.
        /// </summary>
        public async Task<ItemTrans[]> GetAllExternalServerSynced(IEnumerable<ItemTrans> externalCartItems)
        {
            return (await this.GetAllExternalServerSyncedInternal(externalCartItems).ConfigureAwait(false)).Item1;
        }

        /// <summary>
        /// Rebuilds the given lines from current server definitions and returns them with a change
        /// map keyed "Code:SelectedUnitCode"; null or empty input yields two empty results.
        /// </summary>
        private async Task<(ItemTrans[], Dictionary<string, ItemPropertyChange>)> GetAllExternalServerSyncedInternal(IEnumerable<ItemTrans> externalCartItems)
        {
            if (externalCartItems == null)
                return ([], []);
            // Avoids a second enumeration when the caller already passed an array.
            var allCurrentItems = externalCartItems as ItemTrans[] ?? externalCartItems.ToArray();
            if (allCurrentItems.Length == 0)
                return ([], []);

            // Load the server items
            var serverItems = (await this._cartItemsService.GetItemsByCodes(allCurrentItems.Select(x => x.Code).Distinct().ToArray()).ConfigureAwait(false))?.OfType<ItemDef>().ToArray();
            // A null reply keeps the local lines unchanged with no change entries, while an empty
            // reply empties the cart.
            if (serverItems == null)
                return (allCurrentItems, []);
            if (serverItems.Length == 0)
                return ([], []);

            // Prepare line-wise diffs for every item
            var localServerJoinedItems = serverItems.Join(allCurrentItems.GroupBy(item =>item.Code),
                                                          serverItem => serverItem.Code,
                                                          localItemGroup => localItemGroup.Key,
                                                          (serverItem, localItemsGroup) => new { serverItem, localItemsGroup })
                                                    .ToArray();
            // No server code matches a local code, so every line is gone and the map stays empty,
            // unlike the per-line check below.
            if (localServerJoinedItems.Length == 0)
                return ([], []);
            
            var changes = new Dictionary<string, ItemPropertyChange>();
            // Sized for the usual case where every local line survives.
            List<ItemTrans> allNewItems = new List<ItemTrans>(allCurrentItems.Length);
            foreach (var localServerJoinedItem in localServerJoinedItems)
            {
                foreach (var localItem in localServerJoinedItem.localItemsGroup)
                {
                    // Reload server units available for the local item
                    var alreadyMergedServerItem = localServerJoinedItem.serverItem.Clone();
                    // The server definition wins; the local SecondClassificationId is kept only
                    // when the server copy has none.
                    alreadyMergedServerItem.SecondClassificationId = alreadyMergedServerItem.SecondClassificationId ?? localItem.SecondClassificationId;
                    alreadyMergedServerItem.IsFavorite = false; // Is not synced with server in this moment
                    // The local unit is matched by SelectedUnitCode or by the code of
                    // SelectedUnit; a line whose unit is no longer among the server units is left
                    // out of the result.
                    var serverItemUnit = alreadyMergedServerItem.Units?.FirstOrDefault(unit => unit.Code == localItem.SelectedUnitCode || unit.Code == localItem.SelectedUnit.Code);
                    if (serverItemUnit != null)
                    {
                        allNewItems.Add(new ItemTrans(alreadyMergedServerItem, serverItemUnit, localItem.SelectedQuantity));
                    }
                }
            }

            // Check if all items are available, if the price is the same, and if the quantity is still available
            var serverChangedItems = allNewItems.GroupBy(x => string.Format(CultureInfo.InvariantCulture, "{0}:{1}", x.Code, x.SelectedUnitCode)).ToDictionary(g => g.Key, g => g.First());
            // Each old line is looked up by the key "Code:SelectedUnitCode", for example "A100:3",
            // among the rebuilt lines indexed just above, where the first of any duplicates wins;
            // the checks run in order and each key ends with at most one change.
            foreach (var oldItem in allCurrentItems)
            {
                // Identify the server item
                var cartItemPersistanceKey = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", oldItem.Code, oldItem.SelectedUnitCode);
                // No rebuilt line for this code and unit, so the line is reported as gone.
                if (!serverChangedItems.TryGetValue(cartItemPersistanceKey, out var newItem))
                {
                    changes[cartItemPersistanceKey] = ItemPropertyChange.ItemNotAvailable;
                    continue;
                }

                // Compare the values for the new and old item
                if (MathUtilities.EqualWithTolerance(newItem.BalanceForMainUnit, 0d, 0.01))
                {
                    // A server balance within 0.01 of zero counts as out of stock even though the
                    // rebuilt line was kept.
                    changes[cartItemPersistanceKey] = ItemPropertyChange.ItemNotAvailable;
                }
                else if (newItem.BalanceForMainUnit < oldItem.SelectedQuantityInMainUnitFractions)
                {
                    // Stock lower than the requested amount in main-unit fractions, such as a
                    // balance of 5 against 6 requested, is reported, but the line stays in the
                    // returned list with the requested quantity.
                    changes[cartItemPersistanceKey] = ItemPropertyChange.QuantityNotAvailable;
                }
                else
                {
                    // Only lines with enough stock get a price check; prices are computed for the
                    // selected unit on both sides and count as changed unless equal within 0.01.
                    double newItemPrice = ItemTrans.CalculatePriceForSelectedUnit(newItem);
                    double oldItemPrice = ItemTrans.CalculatePriceForSelectedUnit(oldItem);
                    bool priceEqual = MathUtilities.EqualWithTolerance(newItemPrice, oldItemPrice, 0.01);
                    if (!priceEqual)
                    {
                        changes[cartItemPersistanceKey] = ItemPropertyChange.PriceUpdated;
                    }
                }
            }

            // Return the merged list
            return (allNewItems.ToArray(), changes);
        }

        /// <summary>
        /// Merges any anonymous cart, syncs the stored cart with the server, saves the result and
        /// returns it with the change map, all under the lock.
        /// </summary>
        public async Task<(ItemTrans[], Dictionary<string, ItemPropertyChange>)> GetAllServerSynced()
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                // Get the current session
                var currentSession = await GetCurrentSession().ConfigureAwait(false);

                // Ensure the combined cart is loaded
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);

                // Continue with the normal logic
                return await GetAllServerSyncedInternal(currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        /// <summary>
        /// Loads the session's cart, replaces it with the server-synced lines, persists them and
        /// raises a Reset event carrying the change map; the save and the event happen even when no
        /// line changed.
        /// </summary>
        private async Task<(ItemTrans[], Dictionary<string, ItemPropertyChange>)> GetAllServerSyncedInternal(Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            // Load current items
            var allCurrentItems = await GetAllInternal(currentSession).ConfigureAwait(false);

            (allCurrentItems, var changes) = await this.GetAllExternalServerSyncedInternal(allCurrentItems).ConfigureAwait(false);
            {
                // Update the cart items
                await SetAllInternal(allCurrentItems, currentSession).ConfigureAwait(false);

                // Fire the cart changed event
                this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.Reset, allCurrentItems, changes));
            }
            return (allCurrentItems, changes);
        }

        /// <summary>
        /// Finds a cart line after merging the anonymous cart; GetItemInternal describes how the
        /// unit filter applies.
        /// </summary>
        public async Task<ItemTrans?> GetItem(string itemCode, int? unitCode)
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                // Get current user session
                var currentSession = await GetCurrentSession().ConfigureAwait(false);

                // Ensure combined cart logic
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);

                return await GetItemInternal(itemCode, unitCode, currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns all lines with the given code; unlike GetItem it reads the cart without first
        /// calling EnsureCombinedCart.
        /// </summary>
        public async Task<ItemTrans[]?> GetItems(string itemCode)
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);

                return await GetItemsInternal(itemCode, currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        private async Task<ItemTrans?> GetItemInternal(string itemCode, int? unitCode, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            var allItems = await GetAllInternal(currentSession).ConfigureAwait(false);
            // A null unitCode matches any unit, so code "A100" with null gives the first "A100"
            // line whatever its unit; otherwise the unit must equal SelectedUnitCode or the code
            // of SelectedUnit. The result is a clone, so changing it leaves the cart as it is.
            return allItems.FirstOrDefault(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && (!unitCode.HasValue || cartItem.SelectedUnitCode == unitCode.Value || cartItem.SelectedUnit.Code == unitCode.Value));
        }

        private async Task<ItemTrans[]> GetItemsInternal(string itemCode, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            var allItems = await GetAllInternal(currentSession).ConfigureAwait(false);
            // Codes compare ordinally, so codes differing only in case do not match; no match
            // gives an empty array, not null.
            return allItems.Where(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal)).ToArray();
        }

        /// <summary>
        /// Raised while the semaphore is still held and after the cache holds the new list;
        /// handlers receive the whole array, not only the changed line.
        /// </summary>
        public event EventHandler<CartItemsChangedEvent>? CartChanged;

        /// <summary>
        /// Appends a line for the chosen unit, and returns false without any change when the item
        /// has no unit with that code.
        /// </summary>
        private async Task<bool> AddItemInternal(ItemDef item, int itemUnitCode, double desiredQuantity, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            // Load all current items
            var allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

            // Find the selected unit
            var selectedUnit = item.Units?.FirstOrDefault(unit => unit.Code == itemUnitCode);
            if (selectedUnit == null)
                return false;

            // A new line is appended even when a line with the same code and unit exists;
            // quantities are not summed.
            allCartItems = [.. allCartItems, new ItemTrans(item, selectedUnit, desiredQuantity)];
            await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
            {
                // Fire the cart changed event
                this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemAdded, allCartItems, []));
            }
            return true;
        }

        /// <summary>
        /// Sets the quantity of the first line with the code and unit, returning false when there
        /// is no such line or the quantity is within 0.001 of the old one.
        /// </summary>
        private async Task<bool> UpdateItemQuantityInternal(string itemCode, int unitCode, double newQuantity, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            // Load all current items
            var allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

            var existingItem = allCartItems.FirstOrDefault(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && (cartItem.SelectedUnitCode == unitCode || cartItem.SelectedUnit.Code == unitCode));
            if (existingItem == null)
                return false;

            var oldQuantity = existingItem.SelectedQuantity;
            // A difference below 0.001, for example 2.0 against 2.0005, counts as no change: the
            // cart is still saved, but no event is raised.
            if (Math.Abs(newQuantity - oldQuantity) < 0.001)
            {
                // No change needed
                await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
                return false;
            }

            var updatedItem = existingItem.Clone();
            updatedItem.SelectedQuantity = newQuantity;

            // Replace the old one with the updated one
            int index = Array.IndexOf(allCartItems, existingItem);
            // existingItem was taken from this array, so IndexOf finds a valid position for the
            // edited copy.
            allCartItems[index] = updatedItem;
            await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
            {
                // Fire the cart changed event
                this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemQuantityUpdated, allCartItems, []));
            }
            return true;
        }

        /// <summary>
        /// Moves an item's line from one unit to another with the given quantity; equal unit codes
        /// only update the quantity, and otherwise the result depends on whether a line in the new
        /// unit already exists.
        /// </summary>
        private async Task<bool> UpdateItemUnitAndQuantityInternal(string itemCode, int oldItemUnitCode, int newItemUnitCode, double quantity, Core.FE.Models.UserSession? currentSession = null)
        {
            if (oldItemUnitCode == newItemUnitCode)
            {
                return await UpdateItemQuantityInternal(itemCode, oldItemUnitCode, quantity, currentSession).ConfigureAwait(false);
            }

            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            var allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

            // Find the line item of the item with the old unit
            var oldUnitLineItem = allCartItems.FirstOrDefault(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && cartItem.SelectedUnitCode == oldItemUnitCode);

            // Find any already completed line item of the item that matches the desired new unit
            var newUnitLineItem = allCartItems.FirstOrDefault(cartItem => (string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && cartItem.SelectedUnitCode == newItemUnitCode));

            // With no line in the old unit nothing changes and the method returns false. Old and
            // new lines are matched by SelectedUnitCode only, whereas the quantity and delete
            // paths also accept SelectedUnit.Code.
            if (oldUnitLineItem != null)
            {
                // No line in the new unit yet: the old line is rebuilt in place with the new unit,
                // so its position in the cart is kept.
                if (newUnitLineItem == null)
                {
                    // The new unit type isn't present in the cart yet as completed line, 
                    // so we create a new line unit type only
                    var newUnitItemUnit = oldUnitLineItem.Units?.FirstOrDefault(unit => unit.Code == newItemUnitCode);
                    // The new unit must be one of the line's units, otherwise nothing changes.
                    if (newUnitItemUnit == null)
                        return false;

                    var toBeUpdatedIndex = Array.IndexOf(allCartItems, oldUnitLineItem);
                    // The event becomes ItemQuantityUpdated when the quantity moves by more than
                    // 0.001, for example 2 to 3, and ItemUnitUpdated for 2 to 2.
                    bool isQuantityChanged = Math.Abs(oldUnitLineItem.SelectedQuantity - quantity) > 0.001;
                    allCartItems[toBeUpdatedIndex] = new ItemTrans(oldUnitLineItem, newUnitItemUnit, quantity);

                    // Maintain the cart
                    await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
                    {
                        // Fire the cart changed event
                        this.CartChanged?.Invoke(this, new CartItemsChangedEvent(isQuantityChanged ? CartItemsChangeType.ItemQuantityUpdated : CartItemsChangeType.ItemUnitUpdated, allCartItems, []));
                    }
                    return true;
                }
                else
                {
                    // A line in the new unit already exists: the old-unit line is removed and the
                    // new-unit line kept, so the item ends up with a single line.
                    var oldUnitLineItemIndex = Array.IndexOf(allCartItems, oldUnitLineItem);
                    var newUnitLineItemIndex = Array.IndexOf(allCartItems, newUnitLineItem);
                    // The requested quantity is compared with the existing new-unit line, not with
                    // the old-unit line.
                    bool isQuantityChanged = Math.Abs(newUnitLineItem.SelectedQuantity - quantity) > 0.001;
                    // Equal quantity: the new-unit line stays as it is, the old-unit line and its
                    // quantity are dropped, and the event reports ItemRemoved.
                    if (!isQuantityChanged)
                    {
                        // Same quantity => merge both line items into one
                        var newAllItemsArray = new List<ItemTrans>(allCartItems.Length);
                        newAllItemsArray.AddRange(allCartItems);
                        newAllItemsArray.RemoveAt(oldUnitLineItemIndex);
                        allCartItems = newAllItemsArray.ToArray();
                        await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
                        {
                            // Fire the cart changed event
                            this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemRemoved, allCartItems, []));
                        }
                        return true;
                    }
                    else
                    {
                        // Otherwise the new-unit line is rebuilt with the requested quantity, so
                        // an existing quantity of 1 and a request of 4 give one line of 4, not 5.
                        var newItemUnit = newUnitLineItem.Units?.FirstOrDefault(unit => unit.Code == newItemUnitCode);
                        if (newItemUnit == null)
                            return false;

                        // Different quantity => update the quantity of the new unit line item, delete the old unit line item
                        allCartItems[newUnitLineItemIndex] = new ItemTrans(newUnitLineItem, newItemUnit, quantity);
                        // Replacing the new-unit line does not shift positions, so the index found
                        // earlier still points at the old-unit line when it is removed.
                        var newAllItemsArray = new List<ItemTrans>(allCartItems.Length);
                        newAllItemsArray.AddRange(allCartItems);
                        newAllItemsArray.RemoveAt(oldUnitLineItemIndex);
                        allCartItems = newAllItemsArray.ToArray();
                        await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
                        {
                            // Fire the cart changed event
                            this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemQuantityUpdated, allCartItems, []));
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the first line with the code whose SelectedUnitCode or SelectedUnit.Code
        /// matches, and returns false when none does.
        /// </summary>
        private async Task<bool> DeleteItemInternal(string itemCode, int itemUnitCode, Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            var allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);
            var existingItem = allCartItems.FirstOrDefault(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && (cartItem.SelectedUnitCode == itemUnitCode || cartItem.SelectedUnit.Code == itemUnitCode));
            if (existingItem == null)
                return false;
            var newAllCartItems = new List<ItemTrans>(allCartItems.Length);
            newAllCartItems.AddRange(allCartItems);
            // List.Remove takes out the first element equal to existingItem under ItemTrans
            // equality.
            bool isRemoved = newAllCartItems.Remove(existingItem);
            if (!isRemoved)
                return isRemoved;
            allCartItems = newAllCartItems.ToArray();
            await SetAllInternal(allCartItems, currentSession).ConfigureAwait(false);
            {
                // Fire the cart changed event
                this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemRemoved, allCartItems, []));
            }
            return isRemoved;
        }

        /// <summary>
        /// Empties the current session's cart, which makes SetAllInternal delete that cart's
        /// storage key; it always returns true and always raises a Clear event.
        /// </summary>
        private async Task<bool> ClearInternal(Core.FE.Models.UserSession? currentSession = null)
        {
            if (currentSession == null)
                currentSession = await GetCurrentSession().ConfigureAwait(false);

            var currentCartItems = Array.Empty<ItemTrans>();

            await SetAllInternal(currentCartItems, currentSession).ConfigureAwait(false);
            {
                // Fire the cart changed event
                this.CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.Clear, currentCartItems, []));
            }

            return true;
        }

        /// <summary>
        /// Returns a cloned copy of the cart after merging any anonymous lines into the user's
        /// cart.
        /// </summary>
        public async Task<ItemTrans[]> GetAll()
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);

                return await GetAllInternal(currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        /// <summary>
        /// The merge runs before the add, so the new line lands in a user cart that already holds
        /// any anonymous lines.
        /// </summary>
        public async Task<bool> AddItem(ItemDef item, int itemUnitCode, double quantity)
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);

                return await AddItemInternal(item, itemUnitCode, quantity, currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        /// <summary>
        /// The merge runs first, so a line that was added while anonymous can be found and updated
        /// after login.
        /// </summary>
        public async Task<bool> UpdateItemQuantity(string itemCode, int unitCode, double newQuantity)
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);

                return await UpdateItemQuantityInternal(itemCode, unitCode, newQuantity, currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        /// <summary>
        /// Lock, session and merge come first; the unit change itself follows the rules in
        /// UpdateItemUnitAndQuantityInternal.
        /// </summary>
        public async Task<bool> UpdateItemUnitAndQuantity(string itemCode, int oldItemUnitCode, int newItemUnitCode, double newQuantity)
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);
                
                return await UpdateItemUnitAndQuantityInternal(itemCode, oldItemUnitCode, newItemUnitCode, newQuantity, currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        /// <summary>
        /// The merge runs first, so deleting after login also reaches lines that were added while
        /// anonymous.
        /// </summary>
        public async Task<bool> DeleteItem(string itemCode, int itemUnitCode)
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);
                await EnsureCombinedCart(currentSession).ConfigureAwait(false);

                return await DeleteItemInternal(itemCode, itemUnitCode, currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }

        public async Task<bool> Clear()
        {
            try
            {
                await this._accessSemaphore.WaitAsync().ConfigureAwait(false);

                var currentSession = await GetCurrentSession().ConfigureAwait(false);

                // Clear does not call EnsureCombinedCart, so for a logged-in user only the user
                // key is emptied; anonymous lines still stored are merged in by the next call that
                // runs the merge.
                return await ClearInternal(currentSession).ConfigureAwait(false);
            }
            finally
            {
                this._accessSemaphore.Release();
            }
        }
    }
}
