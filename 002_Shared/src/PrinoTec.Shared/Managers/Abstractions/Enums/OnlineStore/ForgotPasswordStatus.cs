/*
 * Forgot-password request results; Failed is zero, so an unset value reads as a failure.
 */
namespace PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore
{
    public enum ForgotPasswordStatus
    {
        Failed = 0,
        FailedIdentifierDoesntExist = 1,
        Success = 2,
    }
}
