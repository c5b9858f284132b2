/*
 * Category kinds sent with a category code to fetch items; None is zero, the default.
 */
namespace PrinoTec.Shared.Enums
{
    public enum CategoryType
    {
        None = 0,
        Item = 1,
        Group = 2,
        Model = 3,
        Source = 4,
        Department = 5,
        Brand = 6,
        BrandGroup = 7,
        Customer = 8,
    }
}
