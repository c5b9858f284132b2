/*
 * Order lifecycle states numbered 1 to 6; OnProcess is numbered last.
 */
namespace PrinoTec.Shared.Models.Orders
{
    public enum OrderStatus
    {
        New = 1,

        Accepted = 2,

        Rejected = 3,

        Finished = 4,

        Cancelled = 5,

        OnProcess = 6,
    }
}
