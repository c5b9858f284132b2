/*
 * Fetches the server's configuration as string key/value pairs from the "Configuration" endpoint.
 * No arguments are sent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public sealed class ConfigurationsService : BaseService, IConfigurationsService
	{
		public ConfigurationsService(IDataService dataService) : base(dataService, "Configuration")
		{
		}

		public Task<Dictionary<string, string>> GetConfigurations()
		{
			// The action name comes from nameof, so renaming the method changes the request.
			return DataService.Get<Dictionary<string, string>>(BaseServiceName, nameof(GetConfigurations), source: DataSource.Remote);
		}
	}
}
