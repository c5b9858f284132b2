using System.Collections.Generic;
using PrinoTec.Shared.Models.OnlineStore;

namespace PrinoTec.Shared.Models.Inventory.OnlineStore
{
    public partial class ItemTrans
    {
        /// <summary>
        /// Takes the selected unit, and with it the unit prices, from the item's current units.
        /// The cart conditions limit quantities and order values; they do not change a price.
        /// </summary>
        public void UpdatePrice(IReadOnlyCollection<CartCondition>? cartConditions)
        {
            // When no unit in Units carries SelectedUnitCode, or Units is null, the current
            // SelectedUnit is kept as it is.
            if (CalculateSelectedUnit(Units, SelectedUnitCode) is { } selectedUnit)
                SelectedUnit = selectedUnit;
        }
    }
}
