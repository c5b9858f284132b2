/*
 * Sign-up results, paired with an optional user id in the sign-up calls. SignUpFailed is zero, the
 * default, and values 5 and 6 are the success cases.
 */
namespace PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore
{
    public enum SignUpStatus
    {
        SignUpFailed = 0,
        SignUpFailedEmailAndPhoneNumberAlreadyExists = 1,
        SignUpFailedEmailAlreadyExists = 2,
        SignUpFailedPhoneNumberAlreadyExists = 3,
        SignUpFailedPhoneNumberEmpty = 4,
        SignUpSuccess = 5,
        SignUpSuccessPhoneVerificationRequired = 6,
        InvalidUsernameOrPassword = 7,
        NoUserFound = 8,
        FailedPhoneNumberAndEmailAreSame = 9,
    }
}
