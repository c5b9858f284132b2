/*
 * Serves the address lookup lists through the injected IDataService under the "State" service
 * name. There are two chains: states lead to areas, and governorates lead to cities and then
 * regions. Each child list is fetched by passing its parent's id, as the caller received it, so a
 * caller walks each chain from the top down.
 */
using System;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.Enums;


namespace PrinoTec.Shared.Services.Api.OnlineStore
{
    public sealed class StateService : BaseService, IStateService
    {
        public StateService(IDataService dataService) : base(dataService, "State")
        {
        }

        public Task<StateDto[]> GetStates()
                    => DataService.Get<StateDto[]>(BaseServiceName, "GetStates");

        /// <summary>
        /// Null ids throw here and in the methods below. Empty ids are not rejected and are sent as
        /// they are.
        /// </summary>
        public Task<AreaDto[]> GetAreas(string stateId)
        {
            if (stateId == null) throw new ArgumentNullException(nameof(stateId));
            return DataService.Get<AreaDto[]>(BaseServiceName, "GetAreas", new { stateId });
        }

        public Task<GovernorateDto[]> GetGovernorates()
                    => DataService.Get<GovernorateDto[]>(BaseServiceName, "GetGovernorates");

        public Task<CityDto[]> GetCities(string governorateId)
        {
            if (governorateId == null) throw new ArgumentNullException(nameof(governorateId));
            return DataService.Get<CityDto[]>(BaseServiceName, "GetCities", new { governorateId });
        }

        public Task<RegionDto[]> GetRegions(string cityId)
        {
            if (cityId == null) throw new ArgumentNullException(nameof(cityId));
            return DataService.Get<RegionDto[]>(BaseServiceName, "GetRegions", new { cityId });
        }
    }
}
