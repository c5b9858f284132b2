/*
 * Fetches the contact details for the app from the "MobileConfiguration" endpoint with a remote
 * GET.
 */
using System.Threading.Tasks;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public class MobileConfigurationService : BaseService, IMobileConfigurationService
	{
		public MobileConfigurationService(IDataService dataService) : base(dataService, "MobileConfiguration")
		{
		}

		public Task<ContactUsInfo> GetContactUsInfo()
		{
			// The action name is taken from the method name through nameof.
			return DataService.Get<ContactUsInfo>(BaseServiceName, nameof(GetContactUsInfo), source: DataSource.Remote);
		}
	}
}
