/*
 * Drives LoginManager.Login against substituted services and checks both the LoginStatus it
 * returns and its side effects: whether a user session is started and whether the user's settings
 * are updated. Each case varies only the answer's Status and the account's AccountStatus.
 */
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using NSubstitute;
using PrinoTec.Shared.Managers;
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Xunit;

namespace StoreApp.Tests.Shared
{
    // What sign-in makes of the server's answer (Status 1 verified, 2 needs verification, 3 wrong credentials;
    // AccountStatus 0 waiting, 1 approved, 2 rejected): the status the sign-in page acts on and the session it starts.
    public class LoginManagerTests
    {
        /// <summary>
        /// Status 2 needs validation; with Status 1, AccountStatus 0 and 2 give two different
        /// not-approved statuses, and Status 3 gives the invalid result.
        /// </summary>
        [Theory]
        [InlineData(1, 1, LoginStatus.LoggedIn)]
        [InlineData(2, 1, LoginStatus.LoggedInButNeedsPhoneNumberValidation)]
        [InlineData(1, 0, LoginStatus.BypassVerificationButNotAllowedToUseWithoutApprovalButItsNotApprovedYet)]
        [InlineData(1, 2, LoginStatus.BypassVerificationButNotAllowedToUseWithoutApproval)]
        [InlineData(3, 1, LoginStatus.NotLoggedInInvalid)]
        public async Task Sign_in_result_maps_to_login_status(int status, int accountStatus, LoginStatus expected)
        {
            var user = new UserInfo { Id = 1001, PhoneNumber = "01000000001", AccountStatus = accountStatus };
            var customers = Substitute.For<IOnlineStoreCustomerService>();
            // For Status 3 the answer carries no AccountInfo. The substitute answers only these
            // exact arguments, so Login must pass them through unchanged.
            customers.SignIn(null!, "01000000001", "secret", "eg").Returns(new LoginInfo { Status = status, AccountInfo = status == 3 ? null : user });
            // A lookup of id 1001 returns the same user object as the sign-in answer.
            customers.GetUserInfo(1001).Returns(user);
            var sessions = Substitute.For<ISessionManager>();
            var settings = Substitute.For<IUserSettingsManager>();
            // The lambda builds a fresh UserSettings on each call, so callers never share one
            // settings object.
            settings.GetSettings().Returns(_ => new UserSettings());
            var manager = new LoginManager(Substitute.For<ICrashesService>(), Substitute.For<IExceptionHandler>(), sessions, settings,
                Substitute.For<IPushNotificationManager>(), Substitute.For<ICustomizationOptionsManager>(), Substitute.For<IConfigurationsManager>(), customers);
            // Only wrong credentials count as not signed in; both not-approved results still
            // expect a session and a settings update.
            var signedIn = expected != LoginStatus.NotLoggedInInvalid;

            Assert.Equal(expected, await manager.Login(null!, "01000000001", "secret", "eg"));

            // The session must carry the user id as text in Uid and the phone number in Token, and
            // must not be anonymous; Received(0) asserts that no matching call happened.
            await sessions.Received(signedIn ? 1 : 0).StartSession(Arg.Is<UserSession>(s => s.Uid == "1001" && s.Token == "01000000001" && !s.IsAnonymous));
            // IsPhoneNumberVerified must be true only for Status 1, so the Status 2 case stores
            // the phone number as not yet verified.
            await settings.Received(signedIn ? 1 : 0).UpdateSettings(Arg.Is<UserSettings>(s => s.UserId == 1001 && s.IsPhoneNumberVerified == (status == 1)));
        }
    }
}
