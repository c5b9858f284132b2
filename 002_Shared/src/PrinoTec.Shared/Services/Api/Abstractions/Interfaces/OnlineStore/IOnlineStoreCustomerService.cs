/*
 * Declares customer account calls, most of them keyed by a numeric user or account id. They cover
 * device registration, sign-in, normal and commercial sign-up, SMS resend and phone code
 * validation, and password reset and change. They also cover switching to a commercial account and
 * lookups of user info, activity types and commercial customers. Most calls return a nullable
 * result object or a bool.
 */
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Models.Profile;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using System.Threading.Tasks;

namespace PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore
{
    public interface IOnlineStoreCustomerService
    {
        Task<bool> UpdateDeviceInfo(long? userId, string token, string deviceId);
        Task<bool> ChangePhoneNumber(long userId, string newPhoneNumber);
        /// <summary>
        /// Sign-in takes an email and a phone number together, and its optional country code
        /// defaults to null. Unlike most calls here, it takes no id.
        /// </summary>
        Task<LoginInfo?> SignIn(string email, string phoneNumber, string password, string? countryCode = null);
        Task<SignUpResultDto?> SignUp(UserInfo userInfo);
        Task<SignUpResultDto?> CommercialSignUp(CommercialUserInfo userInfo);
        Task<bool> ResendSms(long userId);
        Task<ValidatePhoneCodeResultDto?> ValidatePhoneNumber(long userId, string code);
        Task<SignUpResultDto?> ForgotPasswordRequest(string accountData, int type);
        Task<bool> ChangeForgottenPassword(long accountId, string newPassword);
        Task<SignUpResultDto?> ChangePassword(long accountId, string oldPassword, string newPassword);
        Task<ResultDto?> RequestSwitchToCommercialCustomer(long userId);
        Task<UserInfo?> GetUserInfo(long userId);
        Task<ActivityType[]?> GetAllActivityTypes();
        Task<UserInfo[]?> GetCommercialCustomers();
    }
}
