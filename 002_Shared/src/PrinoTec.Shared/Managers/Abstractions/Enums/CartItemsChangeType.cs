/*
 * Cart change kinds, either per item or for the whole cart (Reset, Clear); None, zero, is the
 * default.
 */
namespace PrinoTec.Shared.Managers.Abstractions.Enums
{
    public enum CartItemsChangeType
    {
        None = 0,
        ItemAdded = 1,
        ItemRemoved = 2,
        ItemQuantityUpdated = 3,
        ItemUnitUpdated = 4,
        ItemUnitAndQuantityUpdated = 5,
        ItemDiscountUpdated = 6,
        Reset = 7,
        Clear = 8,
    }
}
