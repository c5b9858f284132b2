using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using System;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Managers.Abstractions.Interfaces
{
    /// <summary>
    /// Login and logout calls report success through LoginStatusChanged as well as through their
    /// return value.
    /// </summary>
    public interface ILoginManager
    {
        /// <summary>
        /// Status changed event related to login and logout.
        /// If login process succeeded sender will return new status of logged in user.
        /// In case of logging out success sender will return NotLoggedIn status.
        /// </summary>
        event EventHandler<LoginStatusChangedEvent> LoginStatusChanged;

        Task<bool> ChangePhoneNumber(string newPhoneNumber);

        /// <summary>
        /// Logins using provided credentials object.
        /// If login process succeed LoginStatusChanged event called.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        Task<LoginStatus> Login(string email, string phoneNumber, string password, string? countryCode = null);

        /// <summary>
        /// Logins using provided token.
        /// If login process succeed LoginStatusChanged event called.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<LoginStatus> Login(string token);

        /// <summary>
        /// Logins using provided id. This used when attaching push notification.
        /// If login process succeed LoginStatusChanged event called.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<LoginStatus> LoginUsingId(long id);

        /// <summary>
        /// Logs out using provided id. Typically used from push notification.
        /// If logout process succeed LoginStatusChanged event called.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> LogoutUsingId(string id);

        /// <summary>
        /// Logs out using provided token.
        /// If logout process succeed LoginStatusChanged event called.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> LogoutUsingToken(string token);

        /// <summary>
        /// Signs user up
        /// </summary>
        /// <param name="signUpInfo"></param>
        /// <returns>SignUp status and user id if exists</returns>
        Task<(SignUpStatus, int?)> SignUp(PrinoTec.Shared.Models.Profile.OnlineStore.UserInfo signUpInfo);

        /// <summary>
        /// Signs commercial user up
        /// </summary>
        /// <param name="signUpInfo"></param>
        /// <returns>SignUp status and user id if exists</returns>
        Task<(SignUpStatus, int?)> CommercialSignUp(PrinoTec.Shared.Models.Profile.OnlineStore.CommercialUserInfo signUpInfo);

        Task<bool> ResendSms();

        Task<PhoneNumberValidationStatus> ValidatePhoneNumber(string code);

        /// <summary>
        /// With ForgotPasswordIdentifiers.Email as identifierType, the result still comes as
        /// PhoneNumberValidationStatus.
        /// </summary>
        Task<PhoneNumberValidationStatus> ValidateIdentifier(string code, int identifierType);

        /// <summary>
        /// identifierType takes a ForgotPasswordIdentifiers value, PhoneNumber (1) or Email (2),
        /// matching what the identifier string holds.
        /// </summary>
        Task<(ForgotPasswordStatus, int?)> SendForgotPasswordRequest(string identifier, int identifierType);

        /// <summary>
        /// Unlike ChangePassword, this takes no old password.
        /// </summary>
        Task<bool> ChangeForgottenPassword(string newPassword);

        Task<ChangePasswordStatus> ChangePassword(string oldPassword, string newPassword);
    }

    /// <summary>
    /// Success is 0, so a default value reads as success; the failure values keep expired codes
    /// apart from invalid ones.
    /// </summary>
    public enum PhoneNumberValidationStatus
    {
        Success = 0,
        Failed = 1,
        FailedExpired = 2,
        FailedInvalid = 3,
    }
}
