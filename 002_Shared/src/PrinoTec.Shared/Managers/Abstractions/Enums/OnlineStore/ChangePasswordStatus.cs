/*
 * Password change results; Failed is zero, so an unset value reads as a failure.
 */
namespace PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore
{
    public enum ChangePasswordStatus
    {
        Failed = 0,
        FailedInvalidOldPassword = 1,
        FailedUserDoesntExist = 2,
        Success = 3,
    }
}
