/*
 * Reads and changes online orders through the "OnlineOrder" endpoints. Every read is a remote GET.
 * Per-account and per-order reads send the id as an invariant-culture string, while CancelOrder
 * sends its id as a long named orderId. Saving an order and changing its status or step post the
 * objects and return the server's answer.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Enums;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;

namespace PrinoTec.Shared.Services.Api.OnlineStore
{
	public sealed class OnlineOrderService : BaseService, IOnlineOrderService
	{
		public OnlineOrderService(IDataService dataService) : base(dataService, "OnlineOrder")
		{
		}

		/// <summary>
		/// Takes no account filter, unlike GetOrdersForAccount.
		/// </summary>
		public Task<OrdersDto> GetAllOrders()
		{
			return DataService.Get<OrdersDto>(BaseServiceName,"GetOnlineOrder",source: DataSource.Remote);
		}

		public Task<OrderCountDto> GetOrderCount()
		{
			return DataService.Get<OrderCountDto>(BaseServiceName, "GetCountOfNewOrder", source: DataSource.Remote);
		}

		public Task<OrdersDto> GetOrdersForAccount(long accountId)
		{
			// The invariant culture means, for example, that 12345 is sent as "12345" whatever the
			// device locale.
			return DataService.Get<OrdersDto>(BaseServiceName, "GetOnlineOrderByAccID", new
			{
				CustomerId = accountId.ToString(CultureInfo.InvariantCulture)
			}, source: DataSource.Remote);
		}

		public Task<TrackedOrder[]> GetTrackedOrdersForAccount(long accountId)
		{
			return DataService.Get<TrackedOrder[]>(BaseServiceName, "GetOrderTrakingByCustmID", new
			{
				CustomerId = accountId.ToString(CultureInfo.InvariantCulture)
			}, source: DataSource.Remote);
		}

		public Task<ItemTrans[]> GetTrackedOrderDetails(long orderId)
		{
			return DataService.Get<ItemTrans[]>(BaseServiceName, "GetOrderDetail", new
			{
				OrderId = orderId.ToString(CultureInfo.InvariantCulture)
			}, source: DataSource.Remote);
		}

		/// <summary>
		/// A null order is rejected before any request. The other posts pass their argument on
		/// without a check.
		/// </summary>
		public Task<bool> SaveOrder(Models.Orders.OnlineStore.Order order)
		{
			if (order == null)
			{
				throw new ArgumentNullException(nameof(order));
			}

			return DataService.Post<bool>(BaseServiceName, "Save", order);
		}

		public Task<UpdateOrderStatusResponse> UpdateStatus(OrderMasterDto orderMaster)
		{
			return DataService.Post<UpdateOrderStatusResponse>(BaseServiceName, "updateStatus", orderMaster);
		}

		/// <summary>
		/// Posts the same OrderMasterDto type as UpdateStatus, but returns only a bool instead of a
		/// response object.
		/// </summary>
		public Task<bool> UpdateStep(OrderMasterDto orderMaster)
		{
			return DataService.Post<bool>(BaseServiceName, "updateStep", orderMaster);
		}

		public Task<OrderCancellingStatus> CancelOrder(long orderId)
		{
			return DataService.Get<OrderCancellingStatus>(BaseServiceName, "CancelingOrder", new
			{
				orderId
			}, source: DataSource.Remote);
		}
	}
}
