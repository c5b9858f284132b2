/*
 * Asks the server whether an app version needs updating, and registers new versions. Both
 * CheckUpdate overloads map the platform to a code, fetch an int array from the "Check" action,
 * and hand it to GetFrom. The platform codes are 2 for Android, 3 for iOS and -1 otherwise.
 * GetFrom turns the first element into an AppUpdateStatus or null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using EnumsNET;
using Prism.AppModel;
using Prism.Services;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public sealed class AppVersionChecker : BaseService, IAppVersionChecker
	{
		private readonly IDeviceService _deviceService;
		private readonly IApplicationManager _applicationManager;

		public AppVersionChecker(IDataService dataService, IDeviceService deviceService ,IApplicationManager applicationManager) : base(dataService, nameof (AppVersionChecker)) {
			_deviceService = deviceService;
			_applicationManager = applicationManager;
		}

		/// <summary>
		/// Returns null for a null or empty array, or when EnumsNET cannot parse the first value as
		/// an underlying value. Later elements are ignored, so [1, 5] is read only as 1.
		/// </summary>
		private static AppUpdateStatus? GetFrom(IReadOnlyList<int> allAppUpdateStatusesAsInts)
		{
			if (allAppUpdateStatusesAsInts == null || allAppUpdateStatusesAsInts.Count == 0)
			{
				return null;
			}

			var allAppUpdateStatuses = allAppUpdateStatusesAsInts[0];

			// Formatting with the invariant culture keeps the number's text free of
			// locale-specific signs before parsing.
			if (!EnumsNET.Enums.TryParse(allAppUpdateStatuses.ToString(CultureInfo.InvariantCulture), false, out AppUpdateStatus appUpdateStatus, EnumFormat.UnderlyingValue))
			{
				return null;
			}

			return appUpdateStatus;
		}

		public async Task<AppUpdateStatus?> CheckUpdate()
		{
			return GetFrom(await DataService.Get<int[]>(BaseServiceName, "Check", new
			{
				Platform = _deviceService.RuntimePlatform switch
				{
					RuntimePlatform.Android => 2,
					RuntimePlatform.iOS => 3,
					_ => -1
				},
				AppVersion = _applicationManager.Version
			}, source: DataSource.Remote).ConfigureAwait(false));
		}

		/// <summary>
		/// The string match is exact and case-sensitive, so only "android" and "ios" are
		/// recognised. For example, "Android" maps to -1.
		/// </summary>
		public async Task<AppUpdateStatus?> CheckUpdate(string platform, string version)
		{
			return GetFrom(await DataService.Get<int[]>(BaseServiceName, "Check", new
			{
				Platform = platform switch
				{
					"android" => 2,
					"ios" => 3,
					_ => -1
				},
				AppVersion = version
			}, source: DataSource.Remote).ConfigureAwait(false));
		}

		/// <summary>
		/// Posts rather than gets, using the same platform mapping as the string overload.
		/// </summary>
		public Task<AddAppVersionCheckerResponse> AddAppVersion(string platform, string version, bool isRequired)
		{
			return DataService.Post<AddAppVersionCheckerResponse>(BaseServiceName, nameof(AddAppVersion), new
			{
				Platform = platform switch
				{
					"android" => 2,
					"ios" => 3,
					_ => -1
				},
				AppVersion = version,
				IsRequired = isRequired
			});
		}
	}
}
