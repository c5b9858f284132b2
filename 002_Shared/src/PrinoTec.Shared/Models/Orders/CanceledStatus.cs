/*
 * Cancellation request states, New (1) and Confirm (2); zero matches neither.
 */
namespace PrinoTec.Shared.Models.Orders;

public enum CanceledStatus
{
    New = 1,
    Confirm = 2
}
