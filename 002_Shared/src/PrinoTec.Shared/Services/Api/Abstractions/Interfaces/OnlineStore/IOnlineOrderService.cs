using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    /// <summary>
    /// GetAllOrders and GetOrderCount take no account, so they cover every user. The other reads
    /// take an accountId or an orderId. GetTrackedOrderDetails needs an order id, such as one from
    /// GetTrackedOrdersForAccount. The update results differ in shape: UpdateStatus returns a
    /// response object or null, UpdateStep returns only a bool, and CancelOrder returns a
    /// non-nullable OrderCancellingStatus.
    /// </summary>
    public interface IOnlineOrderService
    {
        /// <summary>
        /// Gets all orders for all users from server.
        /// </summary>
        /// <returns></returns>
        Task<OrdersDto?> GetAllOrders();

        /// <summary>
        /// Gets count of orders grouped by order status.
        /// </summary>
        /// <returns></returns>
        Task<OrderCountDto?> GetOrderCount();

        /// <summary>
        /// Gets list of orders by account id.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        Task<OrdersDto?> GetOrdersForAccount(long accountId);

        /// <summary>
        /// Gets list of tracked orders by account id.
        /// </summary>
        /// <param name="accountId"></param>
        /// <returns></returns>
        Task<TrackedOrder[]?> GetTrackedOrdersForAccount(long accountId);

        /// <summary>
        /// Gets tracked order details by order id.
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        Task<ItemTrans[]?> GetTrackedOrderDetails(long orderId);

        /// <summary>
        /// Saves order.
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        Task<bool> SaveOrder(Order order);

        /// <summary>
        /// Updates status of an order with a note.
        /// </summary>
        /// <param name="orderMaster"></param>
        /// <returns></returns>
        Task<UpdateOrderStatusResponse?> UpdateStatus(OrderMasterDto orderMaster);

        /// <summary>
        /// Updates step of an order with a note.
        /// </summary>
        /// <param name="orderMaster"></param>
        /// <returns></returns>
        Task<bool> UpdateStep(OrderMasterDto orderMaster);

        /// <summary>
        /// Cancels order.
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        Task<OrderCancellingStatus> CancelOrder(long orderId);
    }
}
