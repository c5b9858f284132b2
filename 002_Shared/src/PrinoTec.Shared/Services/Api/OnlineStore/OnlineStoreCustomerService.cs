/*
 * Wraps the remote online-store customer endpoints: registration, sign-in, phone verification,
 * password recovery and changes, device registration, and profile and customer lookups. Each
 * method checks its required arguments, builds a request payload and hands it to the shared
 * DataService together with BaseServiceName and an action name, returning that call's task. The
 * class holds no state of its own beyond what the base class keeps, so the methods can be called
 * in any order.
 */
using System;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.Enums;


namespace PrinoTec.Shared.Services.Api.OnlineStore
{
    public sealed class OnlineStoreCustomerService : BaseService, IOnlineStoreCustomerService
    {

        /// <summary>
        /// The "OnlineStoreCustomer" name goes to the base constructor alongside the data service.
        /// </summary>
        public OnlineStoreCustomerService(IDataService dataService) : base(dataService, "OnlineStoreCustomer")
        {
        }

        public Task<bool> UpdateDeviceInfo(long? userId, string token, string deviceId)
        {
            // The call is skipped and false is returned only when all three inputs are empty; for
            // example, a null user with token "" and deviceId " " gives false, while a null user
            // with a token still goes through.
            if ((userId == null || userId == 0) && string.IsNullOrWhiteSpace(token) && string.IsNullOrWhiteSpace(deviceId))
                return Task.FromResult(false);
            // A null id becomes 0 here so that userId.Value below cannot throw; a token-only call
            // is therefore sent with CustomerId 0.
            _ = userId ?? (userId = 0);
            return DataService.Put<bool>(BaseServiceName, "SaveDeviceInfo", new DeviceInfoDto { CustomerId = userId.Value, Token = token, DeviceId = deviceId });
        }

        public Task<bool> ChangePhoneNumber(long userId, string newPhoneNumber)
        {
            if (newPhoneNumber == null) throw new ArgumentNullException(nameof(newPhoneNumber));
            // Numeric ids are formatted with the invariant culture, so the digits sent never
            // depend on the current thread culture; the other id-based calls do the same.
            return DataService.Get<bool>(BaseServiceName, "ChangePhoneNumber", new { userId = userId.ToString(System.Globalization.CultureInfo.InvariantCulture), newPhoneNumber });
        }

        /// <summary>
        /// Only the password is required; email, phone number and country code may each be null and
        /// are still placed in the payload.
        /// </summary>
        public Task<LoginInfo> SignIn(string? email, string? phoneNumber, string password, string? countryCode = null)
        {
            if (password == null) throw new ArgumentNullException(nameof(password));
            return DataService.Post<LoginInfo>(BaseServiceName, "SignIn", new { email, phoneNumber, countryCode, password });
        }

        public Task<SignUpResultDto> SignUp(UserInfo userInfo)
        {
            if (userInfo == null) throw new ArgumentNullException(nameof(userInfo));
            return DataService.Post<SignUpResultDto>(BaseServiceName, "SignUp", userInfo);
        }

        public Task<SignUpResultDto> CommercialSignUp(CommercialUserInfo userInfo)
        {
            if (userInfo == null) throw new ArgumentNullException(nameof(userInfo));
            return DataService.Post<SignUpResultDto>(BaseServiceName, "CommercialSignUp", userInfo);
        }

        public Task<bool> ResendSms(long userId)
                    => DataService.Get<bool>(BaseServiceName, "ResendSMS", new { userId = userId.ToString(System.Globalization.CultureInfo.InvariantCulture) });

        public async Task<ValidatePhoneCodeResultDto> ValidatePhoneNumber(long userId, string code)
        {
            if (code == null) throw new ArgumentNullException(nameof(code));
            // The endpoint answers with a nullable code rather than a DTO.
            int? result = await DataService.Get<int?>(BaseServiceName, "PhoneNumberValidation", new { userId = userId.ToString(System.Globalization.CultureInfo.InvariantCulture), code }).ConfigureAwait(false);
            // A null answer yields a null result rather than an exception; an answer of 3 becomes
            // a DTO whose Result is 3.
            return (result != null) ? new ValidatePhoneCodeResultDto { Result = (int)result } : null;
        }

        public Task<SignUpResultDto> ForgotPasswordRequest(string accountData, int type)
        {
            if (accountData == null) throw new ArgumentNullException(nameof(accountData));
            // The type value is sent unchanged next to accountData, and no check is made on its
            // range.
            return DataService.Get<SignUpResultDto>(BaseServiceName, "ForgotPasswordRequset", new { accountData, type });
        }

        public Task<bool> ChangeForgottenPassword(long accountId, string newPassword)
        {
            if (newPassword == null) throw new ArgumentNullException(nameof(newPassword));
            return DataService.Post<bool>(BaseServiceName, "ChangePasswordForgotten", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), newPassword });
        }

        /// <summary>
        /// Only newPassword is checked, so a null oldPassword is sent as it is.
        /// </summary>
        public Task<SignUpResultDto> ChangePassword(long accountId, string? oldPassword, string newPassword)
        {
            if (newPassword == null) throw new ArgumentNullException(nameof(newPassword));
            return DataService.Post<SignUpResultDto>(BaseServiceName, "ChangeAccountPassword", new { accountId = accountId.ToString(System.Globalization.CultureInfo.InvariantCulture), oldPassword, newPassword });
        }

        public Task<ResultDto> RequestSwitchToCommercialCustomer(long userId)
                    => DataService.Get<ResultDto>(BaseServiceName, "RequestCommercialCustomer", new { userId = userId.ToString(System.Globalization.CultureInfo.InvariantCulture) });

        public Task<UserInfo> GetUserInfo(long userId)
                    => DataService.Get<UserInfo>(BaseServiceName, "GetAccountInfo", new { userId = userId.ToString(System.Globalization.CultureInfo.InvariantCulture) });

        /// <summary>
        /// The lookups below take no arguments and pass no payload.
        /// </summary>
        public Task<ActivityType[]> GetAllActivityTypes()
                    => DataService.Get<ActivityType[]>(BaseServiceName, "GetActivityType");

        public Task<UserInfo[]> GetCommercialCustomers()
                    => DataService.Get<UserInfo[]>(BaseServiceName, "GetCommercialCustomers");
    }
}
