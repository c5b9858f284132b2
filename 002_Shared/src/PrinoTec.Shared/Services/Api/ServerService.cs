/*
 * Probes the server and reports the outcome as two flags. Without internet access, or on network,
 * web, HTTP or socket errors, both flags are true. A successful Check gives (false, false). Every
 * other failure gives (false, true).
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces;
using Core.FE.Enums;
using Core.FE.Exceptions;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace PrinoTec.Shared.Services.Api
{
	public sealed class ServerService : BaseService, IServerService
	{
		public ServerService(IDataService dataService) : base(dataService, "Server")
		{
		}

		public async Task<(bool, bool)> Check()
		{
			// The early return skips the request when Xamarin.Essentials reports no internet
			// access.
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				return (true, true);
			}

			try
			{
				await DataService.Get<object>(BaseServiceName, nameof(Check), source: DataSource.Remote).ConfigureAwait(false);
				return (false, false);
			}
			catch (NetworkException)
			{
				return (true, true);
			}
			catch (WebException)
			{
				return (true, true);
			}
			catch (HttpRequestException)
			{
				return (true, true);
			}
			catch (SocketException)
			{
				return (true, true);
			}
			catch (TaskCanceledException)
			{
				return (false, true);
			}
			catch (OperationCanceledException)
			{
				return (false, true);
			}
			catch (TimeoutException te) when (te.InnerException is OperationCanceledException)
			{
				return (false, true);
			}
			catch (TimeoutException)
			{
				return (false, true);
			}
			catch (JsonSerializationException)
			{
				return (false, true);
			}
			catch (Exception)
			{
				return (false, true);
			}
		}
	}
}
