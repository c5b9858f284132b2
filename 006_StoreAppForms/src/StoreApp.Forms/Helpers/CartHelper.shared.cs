/*
 * Helps the cart screens in two ways: it narrows a set of cart conditions to those for one item,
 * and it runs the add-to-cart flow. The flow reads the item's current cart entry on a background
 * thread and gathers its units, balance and price, waiting for the first price from the observable
 * when none is cached. It then shows a quantity selector popup. From the result it adds the item,
 * changes only the quantity, or changes both unit and quantity, depending on whether the item was
 * in the cart and whether the user picked another unit. Performance markers wrap the two loading
 * steps.
 */
using JetBrains.Annotations;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace StoreApp.Forms.Helpers
{
    /// <summary>
    /// Provides specializedutility and extension functions for handling of shopping carts, the cart conditions, the real cart items and so on.
    /// </summary>
    public static class CartHelpers
    {
        /// <summary>
        /// Determines whether the collection of cart conditions contains item specific conditions for a dedicated item, and returns a single but risky reference to the conditions
        /// </summary>
        public static IReadOnlyCollection<CartCondition> CollapseCartConditionsForItem(this IReadOnlyCollection<CartCondition> conds, string itemCode)
        {
            // A null input gives null, not an empty collection.
            if (conds != null)
            {
                // Keeps only SpecificItemCount conditions whose ItemCode matches exactly (ordinal,
                // so case-sensitive) and builds the list at once.
                var itemConds = conds.Where(cond => cond.Condition == OrderConditionType.SpecificItemCount && string.Equals(cond.ItemCode, itemCode, StringComparison.Ordinal)).ToList().AsReadOnly();
                // An empty match also comes back as null, so callers get null both for "no
                // conditions" and for "none for this item".
                return itemConds != null && itemConds.Count > 0 ? itemConds : null;
            }
            else
            {
                return null;
            }
        }

        #region Add to cart

        /// <summary>
        /// Controls the entire process workflow of adding new items to the cart or updating existing items in the cart
        /// </summary>
        public static async Task ProcessAddToCart(ItemDef selectedItem, [NotNull] ICartManager cartManager, [NotNull] Core.FE.XAM.Prism.Services.Abstractions.Interfaces.IPopUpService popUpService, IObservable<IReadOnlyCollection<CartCondition>> cartConditionsForItemObs)
        {
            if (selectedItem == null)
                throw new ArgumentNullException(nameof(selectedItem));
            if (cartManager == null)
                throw new ArgumentNullException(nameof(cartManager));
            if (popUpService == null)
                throw new ArgumentNullException(nameof(popUpService));

            // The out reference ties the tagged Start/Stop pairs below together, so each Stop tag
            // must repeat the exact text of its Start.
            Performance.Start(out string performanceReference);
            Performance.Start(performanceReference, "Loading Data 1");
            var itemCode = selectedItem.Code;
            // The cart lookup runs on the thread pool, and ConfigureAwait(true) brings the rest
            // back to the calling context, where the popup is later shown. A unit code is passed
            // only when the item is an ItemTrans; otherwise it is null.
            var cartItem = await Task.Run(() => cartManager.GetItem(selectedItem.Code, (selectedItem as ItemTrans)?.SelectedUnitCode)).ConfigureAwait(true);
            // A null code means the item is not yet in the cart, which later picks AddItem over
            // the update calls.
            var selectedUnitCode = cartItem?.SelectedUnitCode;
            Performance.Stop(performanceReference, "Loading Data 1");

            Performance.Start(performanceReference, "Loading Data 2");
            var allUnits = selectedItem.Units;
            var basePrice = selectedItem.BalanceForMainUnit;
            // Uses the cached price when there is one, otherwise waits for the first value the
            // observable emits.
            var priceForMainUnit = selectedItem.EffectivePriceForMainUnit ??
                                   await selectedItem.EffectivePriceForMainUnitObs.Take(1);
            var selectedUnit = cartItem?.SelectedUnit;
            var selectedQuantity = cartItem?.SelectedQuantity;
            Performance.Stop(performanceReference, "Loading Data 2");
            // The popup gets the item's units and prices and the current cart selection to preset;
            // the conditions observable is passed on unchanged.
            var popUpResult = await popUpService.ShowResultPopUpAsync<Models.SelectedUnitResult>("PopUp_CartQuantitySelector", new Prism.Navigation.NavigationParameters()
            {
                { "AllUnits", allUnits },
                { "BalanceForMainUnit", basePrice },
                { "CartConditionsObs", cartConditionsForItemObs },
                { "PriceForMainUnit", priceForMainUnit },
                { "SelectedUnit", selectedUnit },
                { "SelectedQuantity", selectedQuantity },
            }).ConfigureAwait(true);
            // A cancelled popup, a missing unit or a quantity of zero or less leaves the cart as
            // it is.
            if (popUpResult?.SelectedUnit != null && popUpResult.SelectedQuantity.HasValue && popUpResult.SelectedQuantity.Value > 0d)
            {
                // Example: the cart holds the item in unit 2. Picking unit 2 again only updates
                // the quantity; picking unit 3 calls UpdateItemUnitAndQuantity with old unit 2 and
                // new unit 3. ConfigureAwait(false) is fine here because nothing runs after these
                // calls.
                if (selectedUnitCode == null)
                    await cartManager.AddItem(selectedItem, popUpResult.SelectedUnit.Code, popUpResult.SelectedQuantity.Value).ConfigureAwait(false);
                else if (selectedUnitCode == popUpResult.SelectedUnit.Code)
                    await cartManager.UpdateItemQuantity(itemCode, popUpResult.SelectedUnit.Code, popUpResult.SelectedQuantity.Value).ConfigureAwait(false);
                else
                    await cartManager.UpdateItemUnitAndQuantity(itemCode, selectedUnitCode.Value, popUpResult.SelectedUnit.Code, popUpResult.SelectedQuantity.Value).ConfigureAwait(false);
            }
        }

        #endregion Add to cart
    }
}
