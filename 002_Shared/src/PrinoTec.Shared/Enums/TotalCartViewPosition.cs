/*
 * Where the cart total is shown; None is zero, the default.
 */
namespace PrinoTec.Shared.Enums
{
    public enum TotalCartViewPosition
    {
        None = 0,
        Up = 1,
        Down = 2,
    }
}
