/*
 * Order condition kinds, from the total order value to item or category counts.
 */
namespace PrinoTec.Shared.Enums
{
    public enum OrderConditionType
    {
        OrderValue = 1,
        OrderCategoryCount = 2,
        OrderItemCount = 3,
        SpecificItemCount = 4,
        SpecificCategoryCount = 5,
    }
}
