using System;
using System.Collections.Generic;
using System.Linq;
using PrinoTec.Shared.Calculators;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.OnlineStore;

namespace PrinoTec.Shared.Models.Inventory.OnlineStore
{
    public partial class ItemTrans
    {
        /// <summary>
        /// Counts no more of this item than its own maximum purchase condition allows (in main-unit fractions), so that its total price is the price of what can be ordered.
        /// </summary>
        /// <returns>Whether the selected quantity changed.</returns>
        public bool UpdatePrice(IReadOnlyCollection<CartCondition>? cartConditions)
        {
            var maximum = cartConditions?
                .Where(cond => cond.Type == ConditionType.MaxLimit && cond.Condition == OrderConditionType.SpecificItemCount && string.Equals(cond.ItemCode, Code, StringComparison.Ordinal))
                .Select(cond => (double?)cond.Value)
                .Min();

            if (maximum is not { } maximumForMainUnit
                || (BalanceCalculator.GetQuantityForMainUnit(SelectedQuantity, SelectedUnit.UpConverter, SelectedUnit.DownConverter) ?? 0) <= maximumForMainUnit
                || BalanceCalculator.GetQuantityForUnit(maximumForMainUnit, SelectedUnit.UpConverter, SelectedUnit.DownConverter) is not { } maximumForUnit)
                return false;

            SelectedQuantity = maximumForUnit;
            return true;
        }
    }
}
