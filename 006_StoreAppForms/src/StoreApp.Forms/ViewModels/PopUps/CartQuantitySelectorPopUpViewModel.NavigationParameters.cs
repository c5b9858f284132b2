/*
 * Fills the quantity popup from its navigation parameters. It pushes the balance, price and cart
 * conditions into their observables, loads the units into the source cache, and restores the unit
 * and quantity already in the cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using Prism.Navigation;

namespace StoreApp.Forms.ViewModels.PopUps;

public sealed partial class CartQuantitySelectorPopUpViewModel
{
    /// <summary>
    /// Reads what <see cref="Helpers.CartHelpers.ProcessAddToCart"/> hands over: the item's units, its balance, price and
    /// cart conditions, and the unit and quantity already in the cart.
    /// </summary>
    public override void Initialize(INavigationParameters parameters)
    {
        if (parameters is null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        base.Initialize(parameters);

        // The dismiss token is taken first so the popup can hand its result back to the opener.
        _popUpService.SetDismissToken(this, parameters);

        // A missing key pushes null, so observers of balance and price always receive a value.
        _balanceForMainUnitObs.OnNext(parameters.TryGetValue("BalanceForMainUnit", out double? balance) ? balance : null);
        _priceForMainUnitObs.OnNext(parameters.TryGetValue("PriceForMainUnit", out double? price) ? price : null);

        if (parameters.TryGetValue("CartConditionsObs", out IObservable<IReadOnlyCollection<CartCondition>>? conditionsObs) && conditionsObs is not null)
        {
            Disposal.Add(conditionsObs.Subscribe(_balanceConditionsObs.OnNext, ExceptionHandler.Handle));
        }
        else
        {
            // With no conditions observable, null is still pushed so anything that waits on
            // conditions gets a value.
            _balanceConditionsObs.OnNext(null!);
        }

        // Runs after balance, price and conditions have been pushed. Errors go to
        // ExceptionHandler.
        UpdateConfigurationsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);

        // Null units and units with EmptyItemUnit's code are dropped. A missing list gives an
        // empty array.
        var allUnits = parameters.TryGetValue("AllUnits", out IEnumerable<UnitDef>? units) && units is not null
            ? units.Where(unit => unit is not null && unit.Code != UnitDef.EmptyItemUnit.Code).ToArray()
            : Array.Empty<UnitDef>();

        _unitsSourceCache.AddOrUpdate(allUnits);

        // Restored only when both a unit and a quantity above zero are given. A quantity of 0
        // leaves the defaults.
        if (parameters.TryGetValue("SelectedUnit", out UnitDef? selectedUnit) && selectedUnit is not null
            && parameters.TryGetValue("SelectedQuantity", out double? selectedQuantity) && selectedQuantity is > 0)
        {
            // Prefers the list entry with the same code, so the selection matches one of the units
            // in the cache, and falls back to the unit that was passed in.
            SelectedUnit = allUnits.FirstOrDefault(unit => unit.Code == selectedUnit.Code) ?? selectedUnit;
            SelectedQuantity = selectedQuantity;
        }
    }
}
