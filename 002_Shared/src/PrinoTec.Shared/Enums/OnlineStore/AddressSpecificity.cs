/*
 * How much address detail is asked for; Street is zero, the default value.
 */
namespace PrinoTec.Shared.Enums.OnlineStore
{
    public enum AddressSpecificity
    {
        Street = 0,
        FullAddress = 1,
        CityOrRegion = 2,
        RegionalExceptForCities = 3,
    }
}
