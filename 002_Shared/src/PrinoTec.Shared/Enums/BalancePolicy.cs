/*
 * Stock balance policies; Unknown is zero, so an unset value reads as Unknown.
 */
namespace PrinoTec.Shared.Enums
{
    public enum BalancePolicy
    {
        AvailableBalance = 1,
        AvailableOrNotAvailable = 2,
        WithoutBalance = 3,
        QuantityIsNotAvailable = 4,
        Unknown = 0,
    }
}
