/*
 * Account approval states; Waiting is zero, so a default value reads as Waiting.
 */
namespace PrinoTec.Shared.Models.Profile;

public enum AccountStatus
{
    Waiting = 0,
    Approved = 1,
    Rejected = 2,
}
