/*
 * Signs online-store customers in and out, registers them, and handles phone validation and
 * password changes by calling the remote customer service and copying its answers into the locally
 * stored user settings. Most methods follow one path: read the settings object from the settings
 * manager, call the service, copy the returned fields onto that object, and write it back with
 * UpdateSettings. A successful sign-in or sign-up also opens a session through StartSession, keyed
 * by the numeric user id, before the settings are saved. The sign-in and sign-out paths raise
 * LoginStatusChanged last, after push registration or unregistration. Account-id login and sign-up
 * do not raise it.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Core.FE.XAM.Prism.Shared.Extensions;
using Xamarin.Essentials;

namespace PrinoTec.Shared.Managers
{
    /// <summary>
    /// Holds no mutable state of its own besides the event. All user state lives in the settings
    /// and session managers passed to the constructor.
    /// </summary>
    public sealed class LoginManager : Abstractions.Interfaces.ILoginManager
    {
        /// <summary>
        /// Codes compared with the Status field of the sign-in reply. Both Login overloads accept
        /// only 1 and 2 as signed in and treat every other value as invalid.
        /// </summary>
        private const int LoginStatusLoggedInAndFullyVerified = 1;
        private const int LoginStatusLoggedInButNeedsExtraSteps = 2;
        private const int LoginStatusNotLoggedInInvalid = 3;

        private readonly Core.FE.Services.Abstractions.Interfaces.ICrashesService _crashesService;
        private readonly Core.Utilities.Abstractions.Interfaces.IExceptionHandler _exceptionHandler;
        private readonly Core.FE.Managers.Abstractions.Interfaces.ISessionManager _sessionManager;
        private readonly Abstractions.Interfaces.IUserSettingsManager _userSettingsManager;

        private readonly Core.FE.Managers.Abstractions.Interfaces.IPushNotificationManager
            _pushNotificationManager;

        private readonly Abstractions.Interfaces.OnlineStore.ICustomizationOptionsManager _customizationOptionsManager;
        private readonly Abstractions.Interfaces.OnlineStore.IConfigurationsManager _configurationsManager;
        private readonly Services.Api.Abstractions.Interfaces.OnlineStore.IOnlineStoreCustomerService _onlineStoreCustomerService;

        public LoginManager(Core.FE.Services.Abstractions.Interfaces.ICrashesService crashesService,
                            Core.Utilities.Abstractions.Interfaces.IExceptionHandler exceptionHandler,
                            Core.FE.Managers.Abstractions.Interfaces.ISessionManager sessionManager,
                            Abstractions.Interfaces.IUserSettingsManager userSettingsManager,
                            Core.FE.Managers.Abstractions.Interfaces.IPushNotificationManager
                                pushNotificationManager,
                            Abstractions.Interfaces.OnlineStore.ICustomizationOptionsManager customizationOptionsManager,
                            Abstractions.Interfaces.OnlineStore.IConfigurationsManager configurationsManager,
                            Services.Api.Abstractions.Interfaces.OnlineStore.IOnlineStoreCustomerService onlineStoreCustomerService)
        {
            _crashesService = crashesService;
            _exceptionHandler = exceptionHandler;
            _sessionManager = sessionManager;
            _userSettingsManager = userSettingsManager;
            _pushNotificationManager = pushNotificationManager;
            _customizationOptionsManager = customizationOptionsManager;
            _configurationsManager = configurationsManager;
            _onlineStoreCustomerService = onlineStoreCustomerService;
        }

        /// <summary>
        /// Changes the number on the server first and touches local settings only when the server
        /// reports success. A rejected change therefore leaves the stored number and user name as
        /// they were.
        /// </summary>
        public async Task<bool> ChangePhoneNumber(string newPhoneNumber)
        {
            var userSession = await _sessionManager.GetCurrentSession().ConfigureAwait(false);

            // Anonymous sessions are turned away with false before any service call.
            if (userSession.IsAnonymous)
                return false;

            bool
                isPhoneNumberChanged = await _onlineStoreCustomerService.ChangePhoneNumber(
                    userSession.GetUidAsLong(),
                    newPhoneNumber).ConfigureAwait(false);

            if (!isPhoneNumberChanged) return isPhoneNumberChanged;

            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            await _configurationsManager.EnsureConfigurationsLoaded().ConfigureAwait(false);
            // The user name follows the new phone number when no verified field is configured, or
            // when it is Phone or EmailAndPhoneNumber. Under any other value the user name is
            // kept.
            if (_configurationsManager.VerifiedField is null or Enums.OnlineStore.VerifiedField.Phone or Enums.OnlineStore.VerifiedField.EmailAndPhoneNumber) userSettings.UserName = newPhoneNumber;

            userSettings.PhoneNumber = newPhoneNumber;

            await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

            // The crash reporter is re-tagged with the user name only when it is non-blank.
            if (!string.IsNullOrWhiteSpace(userSettings.UserName)) _crashesService.SetUserId(userSettings.UserName);

            return isPhoneNumberChanged;
        }

        /// <summary>
        /// Signs in with an e-mail or phone number plus a password. The caller's arguments take
        /// precedence and the server's user record fills the gaps, so email "a@x" with phoneNumber
        /// null stores "a@x" and takes the phone number from the record.
        /// </summary>
        public async Task<Abstractions.Enums.OnlineStore.LoginStatus> Login(string email,
                                                                            string phoneNumber,
                                                                            string password,
                                                                            string? countryCode = null)
        {
            var loginInfo = await _onlineStoreCustomerService.SignIn(email,
                                                                    phoneNumber,
                                                                    password, countryCode).ConfigureAwait(false);

            // A missing reply, a reply without account info, or any status other than 1 or 2
            // returns NotLoggedInInvalid, and no settings are touched on that path.
            if (loginInfo is null or { AccountInfo: null } or { Status: not (LoginStatusLoggedInAndFullyVerified or LoginStatusLoggedInButNeedsExtraSteps) })
            {
                return Abstractions.Enums.OnlineStore.LoginStatus.NotLoggedInInvalid;
            }

            // Falls back to the account info embedded in the sign-in reply when the full user
            // record cannot be fetched.
            var userInfo = await _onlineStoreCustomerService
                                 .GetUserInfo(loginInfo.AccountInfo.Id)
                                 .ConfigureAwait(false) ?? loginInfo.AccountInfo;

            var userSettings = await _userSettingsManager
                                     .GetSettings()
                                     .ConfigureAwait(false);

            userSettings.UserId = loginInfo.AccountInfo.Id;
            userSettings.Email = email ?? userInfo.Email;
            userSettings.PhoneNumber = phoneNumber ?? userInfo.PhoneNumber;
            userSettings.Password = password;
            userSettings.CountryCode = countryCode ?? userInfo.CountryCode;
            // An existing user name is kept; an empty one is filled from the e-mail, then the
            // phone number. First and last names take the record's values or, failing those, the
            // same identifier chain, so neither stays null while any identifier is known.
            userSettings.UserName = userSettings.UserName ?? userSettings.Email ?? userSettings.PhoneNumber;
            userSettings.FirstName = userInfo.FirstName ?? userSettings.UserName ?? userSettings.Email ?? userSettings.PhoneNumber;
            userSettings.LastName = userInfo.LastName ?? userSettings.UserName ?? userSettings.Email ?? userSettings.PhoneNumber;
            // Both flags are true only for status 1. Status 2 marks both as unverified, even if
            // one was stored as verified before.
            userSettings.IsEmailVerified = loginInfo.Status == LoginStatusLoggedInAndFullyVerified;
            userSettings.IsPhoneNumberVerified = loginInfo.Status == LoginStatusLoggedInAndFullyVerified;

            // The session is opened from these in-memory values before they are persisted, so it
            // already carries the new user id.
            await StartSession(userSettings).ConfigureAwait(false);

            await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

            // The permission check runs on the main thread, and push registration happens only
            // when it returns true. A false result does not fail the login.
            if (await MainThread.InvokeOnMainThreadAsync<bool>(_pushNotificationManager.CheckNotificationPermission).ConfigureAwait(false))
                await _pushNotificationManager.RegisterForPush().ConfigureAwait(false);

            // Status 2 always yields the phone-validation result, whatever the account status.
            // Otherwise the record's AccountStatus is cast to the profile enum: Waiting and
            // Rejected map to their bypass results, and every other value maps to LoggedIn.
            var response = loginInfo.Status == LoginStatusLoggedInButNeedsExtraSteps ? Abstractions.Enums.OnlineStore.LoginStatus.LoggedInButNeedsPhoneNumberValidation
                : (Models.Profile.AccountStatus)userInfo.AccountStatus switch
                {
                    Models.Profile.AccountStatus.Waiting => Abstractions.Enums.OnlineStore.LoginStatus.BypassVerificationButNotAllowedToUseWithoutApprovalButItsNotApprovedYet,
                    Models.Profile.AccountStatus.Rejected => Abstractions.Enums.OnlineStore.LoginStatus.BypassVerificationButNotAllowedToUseWithoutApproval,
                    _ => Abstractions.Enums.OnlineStore.LoginStatus.LoggedIn,
                };

            // Subscribers are notified only after the settings are saved and push is handled, so
            // handlers that read the settings see the new user.
            LoginStatusChanged?.Invoke(this, new Shared.Events.LoginStatusChangedEvent(Abstractions.Enums.LoginAction.LoggedIn));

            return response;
        }

        /// <summary>
        /// Re-authenticates from stored credentials. It returns NotLoggedInInvalid for a null token
        /// or a rejected sign-in, and NotLoggedIn when the returned account does not match the
        /// stored one.
        /// </summary>
        public async Task<Abstractions.Enums.OnlineStore.LoginStatus> Login(string? token)
        {
            if (token is null)
                return Abstractions.Enums.OnlineStore.LoginStatus.NotLoggedInInvalid;

            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            // the token is the e-mail or phone number the session was started with: sign in again with the stored password
            var isEmail = string.Equals(token, userSettings.Email, StringComparison.OrdinalIgnoreCase);
            // A token equal to the stored e-mail, ignoring case, is sent as the e-mail with a null
            // phone. Any other token is sent as the phone number. Both cases use the stored
            // password and country code.
            var loginInfo = await _onlineStoreCustomerService.SignIn(isEmail ? token : null!, isEmail ? null! : token, userSettings.Password!, userSettings.CountryCode).ConfigureAwait(false);

            if (loginInfo is not
                    { AccountInfo: not null, Status: LoginStatusLoggedInAndFullyVerified or LoginStatusLoggedInButNeedsExtraSteps })
            {
                return Abstractions.Enums.OnlineStore.LoginStatus.NotLoggedInInvalid;
            }

            var userInfo = await _onlineStoreCustomerService.GetUserInfo(loginInfo.AccountInfo.Id).ConfigureAwait(false) ?? loginInfo.AccountInfo;

            // The stored user id must equal the returned one, and the stored phone number must
            // match the record's with an ordinal comparison, where two nulls count as a match.
            // Otherwise the method returns without changing settings or the session.
            if (userSettings.UserId != loginInfo.AccountInfo.Id || !string.Equals(userSettings.PhoneNumber, userInfo.PhoneNumber))
                return Abstractions.Enums.OnlineStore.LoginStatus.NotLoggedIn;

            userSettings.UserId = loginInfo.AccountInfo.Id;
            // Unlike the credential login, the server's values take precedence here and stored
            // values are only fallbacks. This includes the password when the record carries one.
            userSettings.Email = userInfo.Email ?? userSettings.Email;
            userSettings.PhoneNumber = userInfo.PhoneNumber ?? userSettings.PhoneNumber;
            userSettings.Password = userInfo.Password ?? userSettings.Password;
            userSettings.CountryCode = userInfo.CountryCode ?? userSettings.CountryCode;
            userSettings.UserName = userSettings.UserName ?? userSettings.Email ?? userSettings.PhoneNumber;
            // An existing first or last name is kept when the record has none, before falling back
            // to the identifier chain.
            userSettings.FirstName = userInfo.FirstName ?? userSettings.FirstName ??
                userSettings.UserName ?? userSettings.Email ?? userSettings.PhoneNumber;
            userSettings.LastName = userInfo.LastName ?? userSettings.LastName ?? userSettings.UserName ??
                userSettings.Email ?? userSettings.PhoneNumber;
            userSettings.IsEmailVerified = loginInfo.Status == LoginStatusLoggedInAndFullyVerified;
            userSettings.IsPhoneNumberVerified = loginInfo.Status == LoginStatusLoggedInAndFullyVerified;

            await StartSession(userSettings).ConfigureAwait(false);

            await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

            if (await MainThread.InvokeOnMainThreadAsync<bool>(_pushNotificationManager.CheckNotificationPermission).ConfigureAwait(false))
                await _pushNotificationManager.RegisterForPush().ConfigureAwait(false);

            LoginStatusChanged?.Invoke(this, new Shared.Events.LoginStatusChangedEvent(Abstractions.Enums.LoginAction.LoggedIn));

            // Always reports LoggedIn on success. The Waiting and Rejected account states checked
            // by the credential login are not consulted here.
            return Abstractions.Enums.OnlineStore.LoginStatus.LoggedIn;
        }

        /// <summary>
        /// Signs in from an account id alone, with no password sent, and marks both phone and
        /// e-mail as verified.
        /// </summary>
        public async Task<Abstractions.Enums.OnlineStore.LoginStatus> LoginUsingId(long id)
        {
            // Id 0 and an account whose record cannot be read both return NotLoggedIn without
            // touching settings.
            if (id == 0)
                return Abstractions.Enums.OnlineStore.LoginStatus.NotLoggedIn;

            var info = await _onlineStoreCustomerService
                             .GetUserInfo(id)
                             .ConfigureAwait(false);

            if (info is null)
                return Abstractions.Enums.OnlineStore.LoginStatus.NotLoggedIn;

            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            userSettings.UserId = info.Id;
            userSettings.IsEmailVerified = true;
            userSettings.IsPhoneNumberVerified = true;
            // Record values overwrite stored ones only when present. User name and first and last
            // names are left as stored.
            userSettings.Email = info.Email ?? userSettings.Email;
            userSettings.PhoneNumber = info.PhoneNumber ?? userSettings.PhoneNumber;
            userSettings.Password = info.Password ?? userSettings.Password;
            userSettings.CountryCode = info.CountryCode ?? userSettings.CountryCode;

            // Opens the session and saves settings, but does not register for push or raise
            // LoginStatusChanged.
            await StartSession(userSettings).ConfigureAwait(false);

            await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

            return Abstractions.Enums.OnlineStore.LoginStatus.LoggedIn;
        }

        /// <summary>
        /// A null id returns false with nothing changed. Any other id runs the same sign-out steps
        /// as LogoutUsingToken.
        /// </summary>
        public async Task<bool> LogoutUsingId(string? id)
        {
            if (id is null) return false;

            await MainThread.InvokeOnMainThreadAsync<bool>(_pushNotificationManager.CheckNotificationPermission).ConfigureAwait(false);

            // Push is unregistered before the session ends and the settings are reset.
            await _pushNotificationManager.UnregisterForPush().ConfigureAwait(false);

            _sessionManager.EndSession();

            // Stored settings are replaced with a new default object, so the identifiers, password
            // and verification flags held in them are replaced too.
            await _userSettingsManager.UpdateSettings(new Abstractions.Models.UserSettings()).ConfigureAwait(false);

            LoginStatusChanged?.Invoke(this, new Shared.Events.LoginStatusChangedEvent(Abstractions.Enums.LoginAction.LoggedOut));

            return true;
        }

        /// <summary>
        /// Same sequence as LogoutUsingId: only a null token is refused, and the token's value is
        /// not otherwise used.
        /// </summary>
        public async Task<bool> LogoutUsingToken(string? token)
        {
            if (token == null) return false;

            await MainThread.InvokeOnMainThreadAsync<bool>(_pushNotificationManager.CheckNotificationPermission).ConfigureAwait(false);

            await _pushNotificationManager.UnregisterForPush().ConfigureAwait(false);

            _sessionManager.EndSession();

            await _userSettingsManager.UpdateSettings(new Abstractions.Models.UserSettings()).ConfigureAwait(false);

            LoginStatusChanged?.Invoke(this, new Shared.Events.LoginStatusChangedEvent(Abstractions.Enums.LoginAction.LoggedOut));

            return true;
        }

        /// <summary>
        /// Registers a customer and, on acceptance, signs them straight in. The second tuple item
        /// is the server's validation time, which is filled only on success.
        /// </summary>
        public async Task<(Abstractions.Enums.OnlineStore.SignUpStatus, int?)> SignUp(Models.Profile
                                                                                           .OnlineStore.UserInfo
                                                                                           signUpInfo)
        {
            var signUpResult = await _onlineStoreCustomerService.SignUp(signUpInfo).ConfigureAwait(false);
            // Only an accepted reply reaches the sign-in branch. A null reply falls through to the
            // switch, where its null ErrorNumber selects the default SignUpFailed.
            if (signUpResult is { IsAccept: true })
            {
                var info = await _onlineStoreCustomerService
                                 .GetUserInfo(signUpResult.Id)
                                 .ConfigureAwait(false);

                // An accepted sign-up whose record cannot be read still reports SignUpFailed and
                // leaves settings unchanged.
                if (info is null)
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailed, null);

                var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

                // Unlike the login paths, these fields are copied as they are, so a null in the
                // record replaces the stored value with null.
                userSettings.UserId = info.Id;
                userSettings.Email = info.Email;
                userSettings.PhoneNumber = info.PhoneNumber;
                userSettings.Password = info.Password;
                userSettings.CountryCode = info.CountryCode;

                await StartSession(userSettings).ConfigureAwait(false);

                await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

                // Whether verification is required comes from the configuration, not from the
                // sign-up reply.
                return (await SignUpSuccessStatus().ConfigureAwait(false), signUpResult.ValidationTime);
            }

            switch (signUpResult?.ErrorNumber)
            {
                // Error 17003 is resolved from the submitted data. Ordinally equal e-mail and
                // phone strings give FailedPhoneNumberAndEmailAreSame. Otherwise, a phone number
                // together with a country code gives the e-mail-exists result, and anything else
                // gives the phone-exists result.
                case 17003:
                {
                    if (string.Equals(signUpInfo.Email, signUpInfo.PhoneNumber, StringComparison.Ordinal))
                        return (Abstractions.Enums.OnlineStore.SignUpStatus.FailedPhoneNumberAndEmailAreSame, null);

                    if (signUpInfo.PhoneNumber != null && signUpInfo.CountryCode != null)
                        return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedEmailAlreadyExists, null);

                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedPhoneNumberAlreadyExists, null);
                }
                // 17004 and 17005 map directly to the phone and e-mail results. Any other code, or
                // none, gives SignUpFailed.
                case 17004:
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedPhoneNumberAlreadyExists, null);
                case 17005:
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedEmailAlreadyExists, null);
                default:
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailed, null);
            }
        }

        /// <summary>
        /// Same flow and error mapping as SignUp, but sends the commercial sign-up payload. The two
        /// switches are separate copies, so a change to one does not reach the other.
        /// </summary>
        public async Task<(Abstractions.Enums.OnlineStore.SignUpStatus, int?)> CommercialSignUp(Models.Profile
                                                                                  .OnlineStore.CommercialUserInfo
                                                                                  signUpInfo)
        {
            var signUpResult = await _onlineStoreCustomerService
                                     .CommercialSignUp(signUpInfo)
                                     .ConfigureAwait(false);


            // After acceptance the sign-in steps match those for personal accounts and use the id
            // from the reply.
            if (signUpResult is { IsAccept: true })
            {
                var info = await _onlineStoreCustomerService
                                 .GetUserInfo(signUpResult.Id)
                                 .ConfigureAwait(false);

                if (info is null)
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailed, null);

                var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

                userSettings.UserId = info.Id;
                userSettings.Email = info.Email;
                userSettings.PhoneNumber = info.PhoneNumber;
                userSettings.Password = info.Password;
                userSettings.CountryCode = info.CountryCode;

                await StartSession(userSettings).ConfigureAwait(false);

                await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

                return (await SignUpSuccessStatus().ConfigureAwait(false), signUpResult.ValidationTime);
            }

            switch (signUpResult?.ErrorNumber)
            {
                case 17003:
                {
                    if (string.Equals(signUpInfo.Email, signUpInfo.PhoneNumber, StringComparison.Ordinal))
                        return (Abstractions.Enums.OnlineStore.SignUpStatus.FailedPhoneNumberAndEmailAreSame, null);

                    if (signUpInfo.PhoneNumber != null && signUpInfo.CountryCode != null)
                        return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedEmailAlreadyExists, null);

                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedPhoneNumberAlreadyExists, null);
                }
                case 17004:
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedPhoneNumberAlreadyExists, null);
                case 17005:
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailedEmailAlreadyExists, null);
                default:
                    return (Abstractions.Enums.OnlineStore.SignUpStatus.SignUpFailed, null);
            }
        }

        /// <summary>
        /// Reads the user id from stored settings rather than from the session. Sign-up and
        /// SendForgotPasswordRequest both store that id.
        /// </summary>
        public async Task<bool> ResendSms()
        {
            var userId = (await _userSettingsManager.GetSettings().ConfigureAwait(false)).UserId;

            // Null, 0 and long.MaxValue are all refused with false, without calling the service.
            if (userId is not null and not 0 and not long.MaxValue)
                return await _onlineStoreCustomerService.ResendSms(userId.Value).ConfigureAwait(false);

            return false;
        }

        /// <summary>
        /// Needs a non-anonymous session, because the user id is taken from the session rather than
        /// from settings.
        /// </summary>
        public async Task<Abstractions.Interfaces.PhoneNumberValidationStatus> ValidatePhoneNumber(string code)
        {
            var session = await _sessionManager.GetCurrentSession().ConfigureAwait(false);

            if (session.IsAnonymous)
                return Abstractions.Interfaces.PhoneNumberValidationStatus.Failed;

            var userId = session.GetUidAsLong();

            var response = await _onlineStoreCustomerService.ValidatePhoneNumber(userId, code).ConfigureAwait(false);

            if (response is null)
                return Abstractions.Interfaces.PhoneNumberValidationStatus.Failed;

            // Result 1 marks the phone verified and saves the settings. Result 2 maps to
            // FailedExpired, 0 to FailedInvalid, and any other value to Failed.
            switch (response.Result)
            {
                case 1:
                    var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);
                    userSettings.IsPhoneNumberVerified = true;
                    await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.Success;
                case 2:
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.FailedExpired;
                case 0:
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.FailedInvalid;
                default:
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.Failed;
            }
        }

        /// <summary>
        /// Validates a code for the user stored in settings; a missing id is sent as 0. On success,
        /// identifierType picks which verification flag is set.
        /// </summary>
        public async Task<Abstractions.Interfaces.PhoneNumberValidationStatus> ValidateIdentifier(
            string code,
            int identifierType)
        {
            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            var response = await _onlineStoreCustomerService
                                 .ValidatePhoneNumber(userSettings.UserId.GetValueOrDefault(),
                                                      code).ConfigureAwait(false);

            if (response is null)
                return Abstractions.Interfaces.PhoneNumberValidationStatus.Failed;

            switch (response.Result)
            {
                case 1:
                    // Type 1 sets the phone flag and type 2 the e-mail flag. Any other type sets
                    // neither, but the settings are still saved and Success is returned.
                    switch (identifierType)
                    {
                        case 1:
                            userSettings.IsPhoneNumberVerified = true;
                            break;
                        case 2:
                            userSettings.IsEmailVerified = true;
                            break;
                    }

                    await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

                    return Abstractions.Interfaces.PhoneNumberValidationStatus.Success;
                case 2:
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.FailedExpired;
                case 0:
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.FailedInvalid;
                default:
                    return Abstractions.Interfaces.PhoneNumberValidationStatus.Failed;
            }
        }

        /// <summary>
        /// Starts a password reset for a phone number or e-mail and stores the returned user id.
        /// ResendSms and ChangeForgottenPassword later read that id from settings.
        /// </summary>
        public async Task<(Abstractions.Enums.OnlineStore.ForgotPasswordStatus, int?)>
            SendForgotPasswordRequest(string identifier, int identifierType)
        {
            var forgotPasswordRequestResult = await _onlineStoreCustomerService
                                                    .ForgotPasswordRequest(identifier,
                                                                           identifierType).ConfigureAwait(false);

            if (forgotPasswordRequestResult is null)
                return (Abstractions.Enums.OnlineStore.ForgotPasswordStatus.Failed, null);

            // A refused request maps 17005 to FailedIdentifierDoesntExist and every other code to
            // Failed.
            if (!forgotPasswordRequestResult.IsAccept)
            {
                return forgotPasswordRequestResult.ErrorNumber switch
                {
                    17005 =>
                        (Abstractions.Enums.OnlineStore.ForgotPasswordStatus.FailedIdentifierDoesntExist, null),
                    _ => (Abstractions.Enums.OnlineStore.ForgotPasswordStatus.Failed, null)
                };
            }

            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            // Type 1 stores the identifier as the phone number and type 2 as the e-mail. Other
            // types change no field, yet the settings are still saved and Success is returned.
            switch (identifierType)
            {
                case 1:
                    userSettings.UserId = forgotPasswordRequestResult.Id;
                    userSettings.PhoneNumber = identifier;
                    break;
                case 2:
                    userSettings.UserId = forgotPasswordRequestResult.Id;
                    userSettings.Email = identifier;
                    break;
            }

            await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

            return (Abstractions.Enums.OnlineStore.ForgotPasswordStatus.Success,
                    forgotPasswordRequestResult.ValidationTime);
        }

        /// <summary>
        /// Uses the user id already in settings, such as one stored by SendForgotPasswordRequest; a
        /// missing id is sent as 0.
        /// </summary>
        public async Task<bool> ChangeForgottenPassword(string newPassword)
        {
            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            var isPasswordChanged = await _onlineStoreCustomerService.ChangeForgottenPassword(
                userSettings.UserId.GetValueOrDefault(),
                newPassword).ConfigureAwait(false);

            // The stored password is replaced only after the server accepts the change.
            if (!isPasswordChanged) return isPasswordChanged;

            userSettings.Password = newPassword;

            await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);

            return isPasswordChanged;
        }

        /// <summary>
        /// Sends the stored user id with both passwords. Only an accepted reply updates the stored
        /// password.
        /// </summary>
        public async Task<Abstractions.Enums.OnlineStore.ChangePasswordStatus> ChangePassword(string oldPassword,
            string newPassword)
        {
            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(false);

            var response = await _onlineStoreCustomerService.ChangePassword(userSettings.UserId.GetValueOrDefault(),
                                                                            oldPassword, newPassword).ConfigureAwait(false);

            if (response is not null)
            {
                if (response.IsAccept)
                {
                    userSettings.Password = newPassword;
                    await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(false);
                    return Abstractions.Enums.OnlineStore.ChangePasswordStatus.Success;
                }

                // 17006 maps to FailedInvalidOldPassword and 17007 to FailedUserDoesntExist. A
                // null reply or any other code gives Failed.
                switch (response.ErrorNumber)
                {
                    case 17006:
                        return Abstractions.Enums.OnlineStore.ChangePasswordStatus.FailedInvalidOldPassword;
                    case 17007:
                        return Abstractions.Enums.OnlineStore.ChangePasswordStatus.FailedUserDoesntExist;
                }
            }

            return Abstractions.Enums.OnlineStore.ChangePasswordStatus.Failed;
        }

        // the session's token is the e-mail or phone number the user signs in with (the server issues none)
        private Task StartSession(Abstractions.Models.UserSettings userSettings) =>
            _sessionManager.StartSession(new Core.FE.Models.UserSession(userSettings.UserId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture), userSettings.Email ?? userSettings.PhoneNumber, null));

        // the server sends a verification code after sign-up unless the configured verified field is None
        private async Task<Abstractions.Enums.OnlineStore.SignUpStatus> SignUpSuccessStatus()
        {
            // Loading is awaited first so that VerifiedField is read after the configuration load
            // has finished.
            await _configurationsManager.EnsureConfigurationsLoaded().ConfigureAwait(false);
            // Null and None both give SignUpSuccess. Every other value gives
            // SignUpSuccessPhoneVerificationRequired.
            return _configurationsManager.VerifiedField is null or Enums.OnlineStore.VerifiedField.None
                ? Abstractions.Enums.OnlineStore.SignUpStatus.SignUpSuccess
                : Abstractions.Enums.OnlineStore.SignUpStatus.SignUpSuccessPhoneVerificationRequired;
        }

        /// <summary>
        /// Raised with LoggedIn by both Login overloads and with LoggedOut by both logout methods.
        /// Because every await uses ConfigureAwait(false), handlers may run off the UI thread.
        /// </summary>
        public event EventHandler<Shared.Events.LoginStatusChangedEvent>? LoginStatusChanged;
    }
}
