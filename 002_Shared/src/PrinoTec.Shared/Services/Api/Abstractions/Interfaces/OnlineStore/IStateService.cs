/*
 * Loads address lookup lists: states, then areas by state id; and governorates, then cities by
 * governorate id and regions by city id.
 */
using PrinoTec.Shared.Models.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    public interface IStateService
    {
        Task<StateDto[]> GetStates();

        Task<AreaDto[]> GetAreas(string stateId);

        Task<GovernorateDto[]> GetGovernorates();

        Task<CityDto[]> GetCities(string governorateId);

        Task<RegionDto[]> GetRegions(string cityId);
    }
}
