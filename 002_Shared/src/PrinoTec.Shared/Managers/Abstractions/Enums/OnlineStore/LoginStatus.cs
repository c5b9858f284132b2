/*
 * Login results returned by the login calls, where LoggedIn is zero, the default. Values 1 to 7
 * mean logged in with a pending step: phone validation, a commercial account state, or both.
 * Values 8 and 9 mean no session.
 */
namespace PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore
{
    public enum LoginStatus
    {
        LoggedIn = 0,
        LoggedInButNeedsPhoneNumberValidation = 1,
        LoggedInButCommercialAccountWaiting = 2,
        LoggedInButCommercialAccountApproved = 3,
        LoggedInButCommercialAccountRejected = 4,
        LoggedInButCommercialAccountWaitingAndNeedsPhoneNumberValidation = 5,
        LoggedInButCommercialAccountApprovedAndNeedsPhoneNumberValidation = 6,
        LoggedInButCommercialAccountRejectedAndNeedsPhoneNumberValidation = 7,
        NotLoggedIn = 8,
        NotLoggedInInvalid = 9,
        /// <summary>
        /// Values 10 to 15 are bypass cases, which skip verification or are gated by account
        /// approval.
        /// </summary>
        BypassVerificationAndAllowedToUseWithoutApproval = 10,
        BypassEmailOrPhoneNumberVerification = 11,
        BypassEmailVerification = 12,
        BypassFacebookVerification = 13,
        BypassVerificationButNotAllowedToUseWithoutApproval = 14,
        BypassVerificationButNotAllowedToUseWithoutApprovalButItsNotApprovedYet = 15,
    }
}
