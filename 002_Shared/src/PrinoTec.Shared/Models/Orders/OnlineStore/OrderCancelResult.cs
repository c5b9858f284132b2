/*
 * Reports whether an order cancellation succeeded, plus an explanatory message.
 */
namespace PrinoTec.Shared.Models.Orders.OnlineStore
{
  public class OrderCancellingStatus
  {
    public bool IsCanceled { get; set; }
    public string Message { get; set; }
  }
}
