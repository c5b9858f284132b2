/*
 * Carries the boolean result and transaction id of an order status update.
 */
namespace PrinoTec.Shared.Models.Orders.OnlineStore;

#nullable enable

public class UpdateOrderStatusResponse
{
    public bool Result { get; set; }
    
    public long TransactionId { get; set; }
}
