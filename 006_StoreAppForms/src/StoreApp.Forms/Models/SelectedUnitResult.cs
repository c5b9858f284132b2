/*
 * Carries an optional unit and quantity together; both start as null.
 */
using PrinoTec.Shared.Models.Inventory.OnlineStore;

namespace StoreApp.Forms.Models;

public sealed class SelectedUnitResult
{
    public UnitDef? SelectedUnit { get; set; }

    public double? SelectedQuantity { get; set; }
}
