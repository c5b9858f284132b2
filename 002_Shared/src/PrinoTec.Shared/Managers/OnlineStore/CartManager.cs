/*
 * Keeps the shopping cart in a storage provider under a key that depends on whether the current
 * session is anonymous, and refreshes its lines against the cart items service. Most public cart
 * methods take a one-slot semaphore, read the current session, fold any anonymous cart into the
 * signed-in user's cart, and then hand off to a private Internal method. That method loads the
 * stored array, changes a copy or an element, writes the array back and raises CartChanged. Clear
 * skips the folding step, and GetAllExternalServerSynced neither locks nor touches storage.
 * Internal methods call only each other and never the public wrappers, because a nested public
 * call would wait on the slot its caller already holds.
 */
namespace PrinoTec.Shared.Managers.OnlineStore;

using ImTools;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.Providers.Abstractions.Interfaces;
using Core.Utilities;

/// <inheritdoc />
public sealed class CartManager : ICartManager, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Raised synchronously after a storage write, while the caller still holds the semaphore. It
    /// carries the full new item array, a change type and a per-line change map keyed "code:unit".
    /// A handler must not wait synchronously for another cart call, or it would never get the slot.
    /// </summary>
    public event EventHandler<CartItemsChangedEvent>? CartChanged;

    /// <summary>
    /// Storage key of the anonymous cart and the prefix of every user cart key; EnsureCombinedCart
    /// reads and deletes it for signed-in sessions.
    /// </summary>
    private const string CartItemsKey = "CartItems";

    private readonly IStorageProvider _storageProvider;

    private readonly ISessionManager _sessionManager;

    private readonly ICartItemsService _cartItemsService;

    /// <summary>
    /// Has one slot so that only one operation loads, changes and writes the stored array at a
    /// time; without it, two concurrent calls could load the same array and the later write would
    /// drop the other's change.
    /// </summary>
    private readonly SemaphoreSlim _accessSemaphore;

    /// <summary>
    /// Throws ArgumentNullException for a missing dependency, so the fields are non-null
    /// afterwards.
    /// </summary>
    public CartManager(IStorageProvider storageProvider, ISessionManager sessionManager, ICartItemsService cartItemsService)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
        _cartItemsService = cartItemsService ?? throw new ArgumentNullException(nameof(cartItemsService));

        _accessSemaphore = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// Runs only if neither Dispose nor DisposeAsync ran, since both suppress finalization; it
    /// passes false so the managed semaphore is left alone.
    /// </summary>
    ~CartManager()
    {
        Dispose(false);
    }

    /// <inheritdoc />
    public async Task<ItemTrans[]> GetAll()
    {
        // The finally releases the slot whether the body returns or throws after acquiring it, so
        // a failing session, storage or merge call does not leave later calls blocked.
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await GetAllInternal(currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Refreshes a list supplied by the caller against the server and returns only the refreshed
    /// lines, dropping the change map. It takes no lock, reads no session, writes no storage and
    /// raises no event.
    /// </summary>
    public async Task<ItemTrans[]> GetAllExternalServerSynced(IEnumerable<ItemTrans> externalCartItems)
    {
        return (await GetAllExternalServerSyncedInternal(externalCartItems).ConfigureAwait(false)).items;
    }

    public async Task<(ItemTrans[], Dictionary<string, ItemPropertyChange>)> GetAllServerSynced()
    {
        // Like GetAll, but the refreshed lines replace the stored cart, and the returned map
        // tells, per "code:unit" key, which lines lost availability or stock or changed price.
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await GetAllServerSyncedInternal(currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// A null unitCode returns the first line with that item code, in any unit.
    /// </summary>
    public async Task<ItemTrans?> GetItem(string itemCode, int? unitCode)
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await GetItemInternal(itemCode, unitCode, currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Returns every line with the item code, one per stored line, or an empty array.
    /// </summary>
    public async Task<ItemTrans[]> GetItems(string itemCode)
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await GetItemsInternal(itemCode, currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Returns false when the item has no unit with itemUnitCode; otherwise it appends a new line
    /// even if the same item and unit are already in the cart.
    /// </summary>
    public async Task<bool> AddItem(ItemDef item, int itemUnitCode, double quantity)
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await AddItemInternal(item, itemUnitCode, quantity, currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Returns false when no matching line exists or when the new quantity differs from the stored
    /// one by less than 0.001.
    /// </summary>
    public async Task<bool> UpdateItemQuantity(string itemCode, int unitCode, double newQuantity)
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await UpdateItemQuantityInternal(itemCode, unitCode, newQuantity, currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    public async Task<bool> UpdateItemUnitAndQuantity(string itemCode, int oldItemUnitCode, int newItemUnitCode, double newQuantity)
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await UpdateItemUnitAndQuantityInternal(itemCode, oldItemUnitCode, newItemUnitCode, newQuantity, currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Returns false when no line matches the item code and unit.
    /// </summary>
    public async Task<bool> DeleteItem(string itemCode, int itemUnitCode)
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // handle specific cart of current session and sync
            await EnsureCombinedCart(currentSession).ConfigureAwait(false);

            // return generated result
            return await DeleteItemInternal(itemCode, itemUnitCode, currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Deletes only the key of the current session's cart; because EnsureCombinedCart is not called
    /// here, an anonymous cart still stored for a signed-in user stays until another cart call
    /// merges it.
    /// </summary>
    public async Task<bool> Clear()
    {
        try
        {
            // synchronize async access
            await _accessSemaphore.WaitAsync().ConfigureAwait(false);

            // Get the current session and cart
            var currentSession = await GetCurrentSession().ConfigureAwait(false);

            // return generated result without handling of a specific cart of current session and sync 
            return await ClearInternal(currentSession).ConfigureAwait(false);
        }
        finally
        {
            _accessSemaphore.Release();
        }
    }

    /// <summary>
    /// Disposes the semaphore and suppresses the finalizer; later cart calls then fail when they
    /// wait on the disposed semaphore.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /* Utilities */

    private static string GetUserSpecificKey(string userId)
    {
        // Invariant formatting keeps the key independent of the current culture; a Uid of "42"
        // gives "CartItems_UserId42".
        return FormattableString.Invariant($"{CartItemsKey}_UserId{userId}");
    }

    private void ReleaseUnmanagedResources()
    {
    }

    /// <summary>
    /// disposing is true from Dispose and false from the finalizer, and only the true path touches
    /// the semaphore.
    /// </summary>
    private void Dispose(bool disposing)
    {
        ReleaseUnmanagedResources();
        if (disposing)
        {
            _accessSemaphore.Dispose();
        }
    }

    /// <summary>
    /// Does the same work as Dispose(true), synchronously, and returns an already completed
    /// ValueTask.
    /// </summary>
    private ValueTask DisposeAsyncCore()
    {
        ReleaseUnmanagedResources();
        _accessSemaphore.Dispose();
        return default;
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    private Task<UserSession> GetCurrentSession()
    {
        return _sessionManager.GetCurrentSession();
    }

    private async Task<string> GetCurrentCartKey(UserSession? currentSession = null)
    {
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        // All anonymous sessions share the plain key, while each signed-in session gets a key
        // built from its Uid, so user carts are stored apart.
        return currentSession.IsAnonymous ? CartItemsKey : GetUserSpecificKey(currentSession.Uid);
    }

    /// <summary>
    /// Called with the slot held before every locked operation except Clear.
    /// </summary>
    private async Task EnsureCombinedCart(UserSession? currentSession = null)
    {
        // Get the current session and cart
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);

        if (!currentSession.IsAnonymous)
        {
            // Check if there are cart items not assigned to any user. If so, assign to user and remove the user-agnostic global cart items
            ItemTrans[]? userAgnosticItems = await _storageProvider.GetItemAsync<ItemTrans[]>(CartItemsKey).ConfigureAwait(false);
            // A null result means no anonymous cart is stored, so nothing is merged or deleted.
            if (userAgnosticItems != null)
            {
                // An empty anonymous array skips the merge but still reaches the delete below.
                if (userAgnosticItems.Length != 0)
                {
                    var userSpecificItems = await GetAllInternal(currentSession).ConfigureAwait(false);
                    // Anonymous lines come first, then the user's stored lines; Distinct drops
                    // only lines that ItemTrans equality treats as equal.
                    await _storageProvider.SetItemAsync(GetUserSpecificKey(currentSession.Uid), userAgnosticItems.Concat(userSpecificItems).Distinct().ToArray()).ConfigureAwait(false);
                }
                // The delete follows the merge write, so if the write throws, the anonymous cart
                // stays and is merged on a later call.
                await _storageProvider.DeleteItemAsync(CartItemsKey).ConfigureAwait(false);
            }
        }
    }

    private async Task<ItemTrans[]> GetAllInternal(UserSession? currentSession = null)
    {
        // Get the current session
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);

        // A missing key yields an empty array, so callers never get null for an absent cart.
        return await _storageProvider.GetItemAsync<ItemTrans[]>(await GetCurrentCartKey(currentSession).ConfigureAwait(false))
            .ConfigureAwait(false)
            ?? Array.Empty<ItemTrans>(); // Return empty list if cart doesn't exist
    }

    /// <summary>
    /// Fetches the server items by code and joins them to the local lines by code. Each line is
    /// rebuilt from a clone of the server item, keeping the local unit and quantity. Each original
    /// line is then compared with its rebuilt twin to fill the change map.
    /// </summary>
    private async Task<(ItemTrans[] items, Dictionary<string, ItemPropertyChange> changes)> GetAllExternalServerSyncedInternal(IEnumerable<ItemTrans> externalCartItems)
    {
        // Null or empty input returns an empty cart and no changes, without calling the service.
        if (externalCartItems == null)
            return (Array.Empty<ItemTrans>(), new Dictionary<string, ItemPropertyChange>());

        // Reuses the input when it is already an array, so the enumerable is read only once.
        var allCurrentItems = externalCartItems as ItemTrans[] ?? externalCartItems.ToArray();
        if (allCurrentItems.Length == 0)
            return (Array.Empty<ItemTrans>(), new Dictionary<string, ItemPropertyChange>());

        // Get items from server
        var allNewServerItems = (await _cartItemsService.GetItemsByCodes(allCurrentItems.Select(x => x.Code).ToArray())
            .ConfigureAwait(false))?.OfType<ItemDef>().ToArray();
        // A null reply keeps the local lines unchanged and reports no changes, while an empty
        // reply, checked next, empties the cart and also reports no changes.
        if (allNewServerItems == null)
            return (allCurrentItems, new Dictionary<string, ItemPropertyChange>());
        if (allNewServerItems.Length == 0)
            return (Array.Empty<ItemTrans>(), new Dictionary<string, ItemPropertyChange>());

        // Replace prices and other attributes synchronizing the local items with the server item and unit pricings
        var joinedItemGroups = allNewServerItems.Join(
            allCurrentItems.GroupBy(item => item.Code),
            serverItem => serverItem.Code,
            localItemGroup => localItemGroup.Key,
            (serverItem, localItemsGroup) => new { serverItem, localItemsGroup }
            ).ToArray();
        // The inner join keeps only codes present on both sides, so a local line whose code the
        // server did not return is left out and flagged ItemNotAvailable below; if no code matched
        // at all, an empty cart is returned with no changes.
        if (joinedItemGroups.Length == 0)
            return (Array.Empty<ItemTrans>(), new Dictionary<string, ItemPropertyChange>());
        var changes = new Dictionary<string, ItemPropertyChange>();
        var joinedItems = new List<ItemTrans>(allCurrentItems.Length);
        foreach (var joinedItemGroup in joinedItemGroups)
        {
            foreach (var localItem in joinedItemGroup.localItemsGroup)
            {
                // Each local line gets its own clone, so the per-line settings below are applied
                // to that clone rather than to the shared server item.
                var serverItemVariant = joinedItemGroup.serverItem.Clone();
                // The server classification takes precedence, and the local one is used only when
                // the server sends null; the favourite flag always comes from the local line.
                serverItemVariant.SecondClassificationId = serverItemVariant.SecondClassificationId ?? localItem.SecondClassificationId;
                serverItemVariant.IsFavorite = localItem.IsFavorite;
                // The unit is matched on either the stored unit code or the selected unit's code;
                // if the server item no longer has that unit, the line is dropped here and flagged
                // as not available below.
                var newUnitForLocalExistingItem = serverItemVariant.Units?
                    .FirstOrDefault(unit => unit.Code == localItem.SelectedUnitCode || unit.Code == localItem.SelectedUnit.Code);
                if (newUnitForLocalExistingItem != null)
                    joinedItems.Add(new ItemTrans(serverItemVariant, newUnitForLocalExistingItem, localItem.SelectedQuantity));
            }
        }
        // Compare all old and new items and collect the changes per item code and unit
        var joinedItemsByCodeAndUnit = joinedItems.GroupBy(x => FormattableString.Invariant($"{x.Code}:{x.SelectedUnitCode}")).ToDictionary(g => g.Key, g => g.First());

        // Rebuilt lines are indexed by "code:unit", and the first one wins when two share a key.
        // Each original line gets at most one change. It is ItemNotAvailable when its key has no
        // rebuilt line or the balance is within 0.01 of zero. It is QuantityNotAvailable when the
        // balance is below the line's main-unit fractions. Otherwise it is PriceUpdated when any
        // price moved beyond tolerance. For example, a balance of 4 against 5 needed gives
        // QuantityNotAvailable, and 10.00 becoming 9.50 gives PriceUpdated.
        foreach (var item in allCurrentItems)
        {
            if (!joinedItemsByCodeAndUnit.TryGetValue(FormattableString.Invariant($"{item.Code}:{item.SelectedUnitCode}"), out var serverItemVariant)
                || MathUtilities.EqualWithTolerance(serverItemVariant.BalanceForMainUnit, 0, 0.01))
            {
                changes[FormattableString.Invariant($"{item.Code}:{item.SelectedUnitCode}")] = ItemPropertyChange.ItemNotAvailable;
            }
            else if (serverItemVariant.BalanceForMainUnit < item.SelectedQuantityInMainUnitFractions)
            {
                changes[FormattableString.Invariant($"{item.Code}:{item.SelectedUnitCode}")] = ItemPropertyChange.QuantityNotAvailable;
            }
            else
            {
                // Compare general main unit prices
                var generalPriceChanged = MathUtilities.EqualWithTolerance(serverItemVariant.PriceForMainUnit, item.PriceForMainUnit, 0.01) == false
                                          || MathUtilities.EqualWithTolerance(serverItemVariant.PriceForMainUnitBeforeDiscount, item.PriceForMainUnitBeforeDiscount, 0.01) == false;

                // Compare concrete selected unit's prices
                var concreteUnitPriceChanged = (serverItemVariant.Units ?? Enumerable.Empty<UnitDef>())
                    .Zip(item.Units ?? Enumerable.Empty<UnitDef>(), (updatedUnit, cartUnit) =>
                    {
                        // Units are paired by position, not by code, and Zip stops at the shorter
                        // list, so extra units on either side are not compared; a pair whose
                        // prices stay within 0.01 counts as unchanged.
                        var priceUnchanged = MathUtilities.EqualWithTolerance(updatedUnit.Price, cartUnit.Price, 0.01);
                        var priceBeforeDiscountUnchanged = MathUtilities.EqualWithTolerance(updatedUnit.PriceBeforeDiscount, cartUnit.PriceBeforeDiscount, 0.01);
                        return (priceUnchanged, priceBeforeDiscountUnchanged);
                    }
                    ).All(x => x.Item1 && x.Item2) == false;

                // Lines with no change get no entry, so an empty map means the refreshed cart
                // matches what the caller had.
                if (generalPriceChanged || concreteUnitPriceChanged)
                    changes[FormattableString.Invariant($"{item.Code}:{item.SelectedUnitCode}")] = ItemPropertyChange.PriceUpdated;
            }
        }

        // The array holds only lines that survived the join and the unit match, ordered by the
        // server reply and then by local order within each code, not in the caller's order.
        return (joinedItems.ToArray(), changes);
    }

    /// <summary>
    /// Refreshes the session's stored cart, writes the result back under the same key and raises a
    /// Reset event even when nothing changed.
    /// </summary>
    private async Task<(ItemTrans[] items, Dictionary<string, ItemPropertyChange> changes)> GetAllServerSyncedInternal(UserSession? currentSession = null)
    {
        // Get the current session and cart
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        var allCurrentItems = await GetAllInternal(currentSession).ConfigureAwait(false);

        var (joinedItems, changes) = await GetAllExternalServerSyncedInternal(allCurrentItems).ConfigureAwait(false);
        // From here on the refreshed lines replace the stored cart, so lines the server dropped,
        // or whose unit vanished, are removed from storage.
        allCurrentItems = joinedItems;

        // Update local storage and notify of changes
        await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), allCurrentItems).ConfigureAwait(false);
        CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.Reset, allCurrentItems, changes));
        return (allCurrentItems, changes);
    }

    private async Task<ItemTrans?> GetItemInternal(string itemCode, int? unitCode, UserSession? currentSession = null)
    {
        // Get the current session
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);

        // Ordinal comparison makes the code match case-sensitive; the first match wins when
        // several lines share the item and unit.
        return (await GetAllInternal(currentSession).ConfigureAwait(false)).FirstOrDefault(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal)
                                                                                                        && (unitCode == null || cartItem.SelectedUnitCode == unitCode.Value || cartItem.SelectedUnit.Code == unitCode.Value));
    }

    private async Task<ItemTrans[]> GetItemsInternal(string itemCode, UserSession? currentSession = null)
    {
        // Get the current session
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);

        return (await GetAllInternal(currentSession).ConfigureAwait(false)).Where(cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal)).ToArray();
    }

    private async Task<bool> AddItemInternal(ItemDef item, int itemUnitCode, double quantity, UserSession? currentSession = null)
    {
        // Get the current session and cart
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        var cartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

        // The unit must exist on the passed item definition, and the pattern also rejects a null
        // Units list.
        if (item.Units?.FirstOrDefault(unit => unit.Code == itemUnitCode) is not UnitDef addedUnitCode)
            return false;
        // Concat builds a new array, leaving the loaded one untouched until the write below.
        cartItems = cartItems.Concat(new[] { new ItemTrans(item, addedUnitCode, quantity) }).ToArray();

        // Update local storage and notify of changes
        await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), cartItems).ConfigureAwait(false);
        CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemAdded, cartItems, new Dictionary<string, ItemPropertyChange>()));

        return true;
    }

    private async Task<bool> UpdateItemQuantityInternal(string itemCode, int unitCode, double newQuantity, UserSession? currentSession = null)
    {
        // Get the current session and cart
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        ItemTrans[] allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

        // As in GetItemInternal, the unit matches either the stored unit code or the selected
        // unit's code.
        var itemTransactionCurrent = allCartItems.FirstOrDefault(cartItem =>
            string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && (cartItem.SelectedUnitCode == unitCode || cartItem.SelectedUnit.Code == unitCode)
        );

        if (itemTransactionCurrent == null)
            return false;

        var previousQuantity = itemTransactionCurrent.SelectedQuantity;

        // Nothing's changed
        if (Math.Abs(newQuantity - previousQuantity) < 0.001)
            return false;

        // The line is changed in place inside the loaded array, which is then written back whole;
        // a change from 2 to 2.0005 is caught by the 0.001 check above and writes nothing.
        itemTransactionCurrent.SelectedQuantity = newQuantity;

        // Update local storage and notify of changes
        await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), allCartItems)
            .ConfigureAwait(false);
        CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemQuantityUpdated, allCartItems, new Dictionary<string, ItemPropertyChange>()));
        return true;
    }

    /// <summary>
    /// With equal unit codes this is a plain quantity update. Otherwise the line moves from the old
    /// unit to the new one. With no new-unit line in the cart, the old line is replaced in place.
    /// With one, the old line is removed, and the existing new-unit line either keeps its quantity
    /// or takes the requested one.
    /// </summary>
    private async Task<bool> UpdateItemUnitAndQuantityInternal(string itemCode, int oldItemUnitCode, int newItemUnitCode, double quantity, UserSession? currentSession = null)
    {
        if (oldItemUnitCode == newItemUnitCode)
            return await UpdateItemQuantityInternal(itemCode, oldItemUnitCode, quantity, currentSession).ConfigureAwait(false);

        // Get the current session and cart
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        var allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

        // Unlike the quantity update, these lookups match on the stored unit code only.
        var itemTransactionCurrent = allCartItems.FirstOrDefault(
            cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && cartItem.SelectedUnitCode == oldItemUnitCode
        );
        var itemTransactionToUpdate = allCartItems.FirstOrDefault(
            cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && cartItem.SelectedUnitCode == newItemUnitCode
        );

        if (itemTransactionCurrent == null)
            return false;

        if (itemTransactionToUpdate == null)
        {
            // The new unit must be listed among the current line's units; otherwise nothing
            // changes and false is returned.
            if (itemTransactionCurrent.Units?.FirstOrDefault(unit => unit.Code == newItemUnitCode) is not { } unitAlreadyInCart)
                return false;
            var posItemTransactionToUpdate = allCartItems.IndexOf(itemTransactionCurrent);
            bool isQuantityChanged = Math.Abs(itemTransactionCurrent.SelectedQuantity - quantity) > 0.001;
            // The replacement keeps the line's position in the cart.
            allCartItems[posItemTransactionToUpdate] = new ItemTrans(itemTransactionCurrent, unitAlreadyInCart, quantity);
            // Update local storage and notify of changes
            await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), allCartItems).ConfigureAwait(false);
            // Moving a line of quantity 3 from unit 1 to unit 2 with quantity 3 raises
            // ItemUnitUpdated, while requesting quantity 1 raises ItemAdded.
            CartChanged?.Invoke(this, new CartItemsChangedEvent(isQuantityChanged ? CartItemsChangeType.ItemAdded : CartItemsChangeType.ItemUnitUpdated, allCartItems, new Dictionary<string, ItemPropertyChange>()));
            return true;
        }
        else
        {
            var posItemTransactionCurrent = allCartItems.IndexOf(itemTransactionCurrent);
            var posItemTransactionToUpdate = allCartItems.IndexOf(itemTransactionToUpdate);
            bool isQuantityChanged = Math.Abs(itemTransactionToUpdate.SelectedQuantity - quantity) > 0.001;
            // The cart already holds a line in the new unit; when that line's quantity equals the
            // requested one, the old-unit line is dropped and the existing line stays as it is.
            if (isQuantityChanged == false)
            {
                // Existing unit supposed to be updated but its quantity is the same, then drop the current one and add the existing unit instead
                List<ItemTrans>? allCartItemsList = [.. allCartItems];
                // posItemTransactionCurrent was taken from the original array, which this list
                // still matches before the removal.
                allCartItemsList.RemoveAt(posItemTransactionCurrent);
                allCartItems = [.. allCartItemsList];
                // Update local storage and notify of changes
                await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), allCartItems).ConfigureAwait(false);
                CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemRemoved, allCartItems, new Dictionary<string, ItemPropertyChange>()));
                return true;
            }
            else
            {
                if (itemTransactionToUpdate.Units?.FirstOrDefault(unit => unit.Code == newItemUnitCode) is not UnitDef unitAlreadyInCart)
                    return false;
                // The new-unit line is replaced before the old line is removed, so both positions
                // still refer to the unshifted array; removing first would shift the target index
                // whenever the old line comes earlier.
                allCartItems[posItemTransactionToUpdate] = new ItemTrans(itemTransactionToUpdate, unitAlreadyInCart, quantity);
                List<ItemTrans>? allCartItemsList = [.. allCartItems];
                allCartItemsList.RemoveAt(posItemTransactionCurrent);
                allCartItems = [.. allCartItemsList];
                // Update local storage and notify of changes
                await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), allCartItems).ConfigureAwait(false);
                CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemQuantityUpdated, allCartItems, new Dictionary<string, ItemPropertyChange>()));
                return true;
            }
        }
    }

    private async Task<bool> DeleteItemInternal(string itemCode, int itemUnitCode, UserSession? currentSession = null)
    {
        // Get the current session and cart
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        var allCartItems = await GetAllInternal(currentSession).ConfigureAwait(false);

        // Only the first matching line is removed, and any further lines with the same item and
        // unit stay.
        var itemTransactionCurrent = allCartItems.FirstOrDefault(
            cartItem => string.Equals(cartItem.Code, itemCode, StringComparison.Ordinal) && (cartItem.SelectedUnit.Code == itemUnitCode || cartItem.SelectedUnitCode == itemUnitCode)
        );

        if (itemTransactionCurrent == null)
            return false;

        // The line is removed from a copied list, which then becomes the new array, so the loaded
        // array itself is not changed.
        List<ItemTrans> allCartItemsList = new(allCartItems);
        var result = allCartItemsList.Remove(itemTransactionCurrent);
        if (result == false)
            return result;
        allCartItems = [.. allCartItemsList];

        // Update local storage and notify of changes
        await _storageProvider.SetItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false), allCartItems).ConfigureAwait(false);
        CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.ItemRemoved, allCartItems, new Dictionary<string, ItemPropertyChange>()));
        return true;
    }

    private async Task<bool> ClearInternal(UserSession? currentSession = null)
    {
        // Get the current session
        currentSession ??= await GetCurrentSession().ConfigureAwait(false);
        var result = await _storageProvider.DeleteItemAsync(await GetCurrentCartKey(currentSession).ConfigureAwait(false)).ConfigureAwait(false);
        // The provider's result is passed back to the caller, and the Clear event is raised only
        // when that result is true.
        if (result == true)
            CartChanged?.Invoke(this, new CartItemsChangedEvent(CartItemsChangeType.Clear, Array.Empty<ItemTrans>(), new Dictionary<string, ItemPropertyChange>()));
        return result;
    }
}
