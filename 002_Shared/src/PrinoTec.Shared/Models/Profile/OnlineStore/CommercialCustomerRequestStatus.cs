/*
 * Lists commercial customer request states; NotRequested, being zero, is the enum's default value.
 */
namespace PrinoTec.Shared.Models.Profile.OnlineStore
{
    public enum CommercialCustomerRequestStatus
    {
        Waiting = 1,
        Approved = 2,
        Rejected = 3,
        NotRequested = 0,
        Failed = 4,
    }
}
