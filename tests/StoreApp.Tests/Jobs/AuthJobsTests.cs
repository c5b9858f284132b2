using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Prism.Ioc;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using ReactiveUI;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.ViewModels.PopUps;
using StoreApp.Forms.ViewModels.ResultPages;
using StoreApp.Forms.Views.Pages;
using StoreApp.Tests.App;
using Xunit;
using Res = PrinoTec.Shared.Resources.AppResources;
using User = StoreServer.User;
using Session = global::Core.FE.Managers.Abstractions.Interfaces.ISessionManager;

namespace StoreApp.Tests.Jobs
{
    [Collection(AppCollection.Name)]
    public sealed class AuthJobsTests
    {
        private readonly AppFixture _app;

        public AuthJobsTests(AppFixture app) => _app = app;


        /// <summary>What the app writes to standard output (its alerts, the browser) while <paramref name="act"/> runs.</summary>
        private static async Task<string> Output(Func<Task> act)
        {
            var output = Console.Out;
            var written = new StringWriter();
            Console.SetOut(written);
            try { await act(); }
            finally { Console.SetOut(output); }
            return written.ToString();
        }

        /// <summary>A user of this test, in the server's state (as if signed up earlier); verified or waiting for a code.</summary>
        private User NewUser(string name, bool verified, bool withPhone = true)
        {
            var store = _app.Server.Store;
            var user = new User { Email = $"{name}.{Guid.NewGuid():N}@store.example", Password = "Secret@1", CountryCode = "eg", AccountStatus = 1, Verified = verified };
            lock (store)
            {
                user.Id = user.OnlineID = store.Users.Count + 2000;
                user.PhoneNumber = withPhone ? $"0102{user.Id:D7}" : null;
                store.Users.Add(user);
            }
            if (!verified)
                (user.Code, user.CodeTo, user.CodeExpires) = ("111111", user.PhoneNumber ?? user.Email, DateTime.Now.AddMinutes(2));
            return user;
        }

        /// <summary>Signs out (if signed in) and goes back to the main page, as a next test expects the app.</summary>
        private static async Task Reset()
        {
            var settings = await AppFixture.Resolve<IUserSettingsManager>().GetSettings();
            if (settings.UserId is { } id)
                await AppFixture.Resolve<ILoginManager>().LogoutUsingId(id.ToString());
            await AppFixture.NavigationService.NavigateToMainPage();
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
        }

        private static async Task<SignInPageViewModel> OpenSignIn()
        {
            await ((MainPageViewModel)AppFixture.MainPage.BindingContext).GoToMyAccountCommand.Execute();
            return await AppFixture.Shown<SignInPageViewModel>();
        }

        [Theory]
        [InlineData("demo@store.example", nameof(MainPageViewModel.GoToMyAccountCommand), typeof(HomePage))]
        [InlineData("01000000001", nameof(MainPageViewModel.GoToFavoritesCommand), typeof(FavoritesPage))]
        public async Task Sign_in_from_the_side_menu_starts_the_session_and_goes_where_asked(string username, string menuCommand, Type shownThen)
        {
            var main = (MainPageViewModel)AppFixture.MainPage.BindingContext;
            await ((ReactiveCommand<Unit, Unit>)typeof(MainPageViewModel).GetProperty(menuCommand)!.GetValue(main)!).Execute();
            var signIn = await AppFixture.Shown<SignInPageViewModel>();
            LoginAction? published = null;
            EventHandler<LoginStatusChangedEvent> onChanged = (_, e) => published = e.CurrentStatus;
            AppFixture.Resolve<ILoginManager>().LoginStatusChanged += onChanged;

            signIn.PhoneNumberOrEmail = username;
            signIn.Password = "Demo@1234";
            await signIn.LoginCommand.Execute();

            AppFixture.Resolve<ILoginManager>().LoginStatusChanged -= onChanged;
            Assert.Equal(LoginAction.LoggedIn, published);
            Assert.Equal("1001", (await AppFixture.Resolve<Session>().GetCurrentSession()).Uid);
            await AppFixture.Resolve<IFavoriteItemsManager>().GetAll(); // the session's calls reach the server
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage.GetType() == shownThen);
            await Reset();
        }

        [Theory]
        [InlineData("demo", "Demo@1234", nameof(Res._19))]
        [InlineData("0100", "Demo@1234", nameof(Res._91))]
        [InlineData("", "Demo@1234", nameof(Res._25))]
        [InlineData("demo@store.example", "Demo", nameof(Res._21))]
        [InlineData("demo@store.example", "Wrong@1234", nameof(Res._26))]
        public async Task Sign_in_shows_the_message_of_an_empty_or_malformed_field_or_wrong_credentials(string username, string password, string message)
        {
            var signIn = await OpenSignIn();
            signIn.PhoneNumberOrEmail = "x";
            signIn.PhoneNumberOrEmail = username;
            signIn.Password = password;

            var output = await Output(async () =>
            {
                if (await signIn.LoginCommand.CanExecute.FirstAsync())
                    await signIn.LoginCommand.Execute();
            });

            Assert.Contains(Res.ResourceManager.GetString(message)!, signIn.ValidationContext.Text.ToSingleLine() + output);
            Assert.True((await AppFixture.Resolve<Session>().GetCurrentSession()).IsAnonymous);
            await Reset();
        }

        [Fact]
        public async Task Skip_sign_in_goes_to_the_main_page_and_the_vendor_link_opens_the_vendors_site()
        {
            var signIn = await OpenSignIn();
            Assert.Contains("https://store-vendor.example/", await Output(() => signIn.GoToPrinoTecWebsiteCommand.Execute().ToTask()));

            await signIn.SkipLoginCommand.Execute();

            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
            Assert.True((await AppFixture.Resolve<Session>().GetCurrentSession()).IsAnonymous);
        }
    
        /// <summary>Signs an account in by its e-mail; it needs its code validated, so the validation page opens.</summary>
        private async Task<(Task Login, IdentifierValidationResultPageViewModel Validation)> SignInUnverified(User user)
        {
            var signIn = await OpenSignIn();
            signIn.PhoneNumberOrEmail = user.Email;
            signIn.Password = user.Password;
            var login = signIn.LoginCommand.Execute().ToTask();
            return (login, await AppFixture.Shown<IdentifierValidationResultPageViewModel>());
        }

        [Theory]
        [InlineData(true, IdentifierValidationResultPageMode.PhoneNumberValidation)]
        [InlineData(false, IdentifierValidationResultPageMode.EmailValidation)]
        public async Task Code_validation_after_sign_in_by_e_mail_validates_the_accounts_phone_or_e_mail(bool withPhone, IdentifierValidationResultPageMode mode)
        {
            var user = NewUser("unverified", verified: false, withPhone);
            var (login, validation) = await SignInUnverified(user);
            Assert.Equal(mode, validation.PageMode);

            validation.Code = "000000";
            Assert.Contains(Res._97, await Output(() => validation.ValidateCodeCommand.Execute().ToTask()));
            if (withPhone)
                await AppFixture.WaitUntil(() => !validation.ResendEnabled); // the countdown runs: no resend yet
            else
            {
                await validation.ResendCodeCommand.Execute();
                Assert.NotEqual("111111", user.Code);
            }
            validation.Code = _app.Server.Store.LastCode(user.Email);
            await validation.ValidateCodeCommand.Execute();
            await login;

            var settings = await AppFixture.Resolve<IUserSettingsManager>().GetSettings();
            Assert.Equal((withPhone, !withPhone), (settings.IsPhoneNumberVerified, settings.IsEmailVerified));
            Assert.True(user.Verified);
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
            await Reset();
        }

        [Fact]
        public async Task Change_phone_during_validation_sends_the_new_number_and_validates_it()
        {
            var user = NewUser("newphone", verified: false);
            var (login, validation) = await SignInUnverified(user);
            var countdown = validation.RemainingTime;

            var changing = validation.GoToChangePhoneNumberCommand.Execute().ToTask();
            var popUp = await AppFixture.Shown<ChangePhoneNumberPopUpViewModel>();
            popUp.PhoneNumber = "01099999" + user.Id.ToString()[1..];
            await popUp.ChangePhoneNumberCommand.Execute();
            await changing;

            Assert.Equal(user.PhoneNumber, validation.PhoneNumber);
            Assert.Equal(popUp.ParsedPhoneNumber, user.PhoneNumber);
            Assert.NotSame(countdown, validation.RemainingTime); // the countdown restarts
            validation.Code = _app.Server.Store.LastCode(user.PhoneNumber);
            await validation.ValidateCodeCommand.Execute();
            await login;
            Assert.True(user.Verified);
            Assert.Equal(user.PhoneNumber, (await AppFixture.Resolve<IUserSettingsManager>().GetSettings()).PhoneNumber);
            await Reset();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Password_reset_by_phone_or_e_mail_validates_the_code_sets_the_new_password_and_fills_in_the_user_name(bool byPhone)
        {
            var user = NewUser("forgetful", verified: true);
            var signIn = await OpenSignIn();
            await signIn.GoToPasswordResetCommand.Execute();
            var reset = await AppFixture.Shown<PasswordResetPageViewModel>();
            reset.PhoneNumberOrEmail = byPhone ? user.PhoneNumber : user.Email;
            var resetting = reset.ResetPasswordCommand.Execute().ToTask();

            var validation = await AppFixture.Shown<IdentifierValidationResultPageViewModel>();
            Assert.Equal(byPhone ? IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword : IdentifierValidationResultPageMode.EmailValidationFromForgetPassword, validation.PageMode);
            validation.Code = _app.Server.Store.LastCode(user.Email);
            await validation.ValidateCodeCommand.Execute();

            var change = await AppFixture.Shown<ChangePasswordResultPageViewModel>();
            Assert.Equal(ChangePasswordResultPageMode.Reset, change.PageMode);
            change.NewPassword = change.NewPasswordConfirm = "Renewed@1";
            await change.ResetPasswordCommand.Execute();
            await resetting;

            Assert.Same(signIn, await AppFixture.Shown<SignInPageViewModel>());
            Assert.Equal(reset.ParsedPhoneNumber ?? user.Email, signIn.PhoneNumberOrEmail);
            Assert.Equal("Renewed@1", user.Password);
            await Reset();
        }

        [Fact]
        public async Task Change_password_refuses_a_wrong_old_password_and_makes_the_new_one_sign_in()
        {
            var user = NewUser("changer", verified: true);
            var signIn = await OpenSignIn();
            (signIn.PhoneNumberOrEmail, signIn.Password) = (user.Email, user.Password);
            await signIn.LoginCommand.Execute();
            // as the side menu does for a signed-in user (its GoToMyAccountCommand does not know the user's settings yet)
            await Prism.Navigation.Xaml.Navigation.GetNavigationService(AppFixture.MainPage).NavigateAsync("NavigationPage/Page_MyAccount");
            await AppFixture.Shown<MyAccountPageViewModel>();
            // as My account's GoToChangePasswordCommand does, with the page's pop-up service
            var changing = new global::Core.FE.XAM.Prism.Services.PrismRgPopUpService(AppFixture.NavigationService).ShowResultPopUpAsync<(bool, string)?>("ResultPage_ChangePassword", new Prism.Navigation.NavigationParameters { { "IsForgetPassword", false } });
            var change = await AppFixture.Shown<ChangePasswordResultPageViewModel>();
            Assert.Equal(ChangePasswordResultPageMode.Change, change.PageMode);
            (change.OldPassword, change.NewPassword, change.NewPasswordConfirm) = ("Wrong@12", "Changed@1", "Changed@1");
            Assert.Contains(Res.OldPasswordIsIvalid, await Output(() => change.ResetPasswordCommand.Execute().ToTask()));
            change.OldPassword = user.Password;
            await change.ResetPasswordCommand.Execute();
            await changing;

            Assert.Equal("Changed@1", user.Password);
            await Reset();
            Assert.Equal(PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore.LoginStatus.LoggedIn, await AppFixture.Resolve<ILoginManager>().Login(user.Email, null!, "Changed@1"));
            await Reset();
        }

        [Fact]
        public async Task Sign_up_opens_from_sign_in_with_the_servers_verified_field_and_goes_back_with_the_user_name()
        {
            var signIn = await OpenSignIn();
            await signIn.GoToSignUpCommand.Execute();
            var signUp = await AppFixture.Shown<SignUpPageViewModel>();
            await AppFixture.WaitUntil(() => signUp.VerifiedField is not null);
            Assert.Equal(PrinoTec.Shared.Enums.OnlineStore.VerifiedField.Phone, signUp.VerifiedField); // the server's 03004

            (signUp.PhoneNumber, signUp.Password, signUp.ConfirmPassword) = ("01055500011", "Secret@1", "Secret@2");
            await AppFixture.WaitUntil(() => ((Xamarin.Forms.Label)AppFixture.CurrentPage.FindByName("ConfirmPasswordValidationLabel")).Text == Res._23);
            await signUp.GoToLoginCommand.Execute();
            Assert.Same(signIn, await AppFixture.Shown<SignInPageViewModel>());
            Assert.Equal((signUp.ParsedPhoneNumber, "Secret@1"), (signIn.PhoneNumberOrEmail, signIn.Password));
            await Reset();
        }

        [Theory]
        [InlineData("01055500012", null, null)]
        [InlineData("01000000001", null, nameof(Res._159))] // the seeded user's phone or e-mail: taken
        [InlineData("01055500013", "demo@store.example", nameof(Res._159))]
        public async Task Commercial_sign_up_takes_the_new_address_and_validates_the_code_or_says_the_phone_or_e_mail_is_taken(string phone, string email, string alert)
        {
            var signIn = await OpenSignIn();
            await signIn.GoToSignUpCommand.Execute();
            var signUp = await AppFixture.Shown<SignUpPageViewModel>();
            (signUp.FullName, signUp.CommercialName, signUp.PhoneNumber, signUp.Email, signUp.Password, signUp.ConfirmPassword) = ("New Trader", "Trader Co", phone, email, "Secret@1", "Secret@1");
            await AppFixture.WaitUntil(() => signUp.ActivityTypes.Any());
            await CheckoutJobsTests.Pick(signUp.GoToActivityTypesSelectorCommand, "Pharmacy");
            var signingUp = signUp.SignUpCommand.Execute().ToTask();

            Environment.SetEnvironmentVariable("STOREAPP_DEVICE_LOCATION", "29.97,30.95"); // the device is in 6th of October
            var address = await AppFixture.Shown<AddNewAddressResultPageViewModel>();
            await address.GoToLocationSelectorCommand.CanExecute.Where(can => can).FirstAsync(); // enabled once the page has asked the device on opening
            await address.GoToLocationSelectorCommand.Execute(address.IsFreeLocation); // the location button: IXVANO's location is the device's
            await AppFixture.WaitUntil(() => address.Governorates.Count == 2);
            await CheckoutJobsTests.Pick(address.GoToGovernoratesSelectorCommand, "Giza");
            await AppFixture.WaitUntil(() => address.Cities.Count == 2);
            await CheckoutJobsTests.Pick(address.GoToCitiesSelectorCommand, "6th of October");
            address.Street = "26th of July St";
            await AppFixture.WaitUntil(() => address.AddNewAddressCommand.CanExecute.FirstAsync().Wait());
            var output = await Output(async () =>
            {
                await address.AddNewAddressCommand.Execute();
                if (alert is null)
                {
                    var validation = await AppFixture.Shown<IdentifierValidationResultPageViewModel>();
                    validation.Code = _app.Server.Store.LastCode(signUp.ParsedPhoneNumber);
                    await validation.ValidateCodeCommand.Execute();
                }
                await signingUp;
            });

            Assert.Same(signIn, await AppFixture.Shown<SignInPageViewModel>());
            if (alert is null)
            {
                var user = _app.Server.Store.UserOf(signUp.ParsedPhoneNumber);
                Assert.True(user.Verified);
                var saved = ((System.Text.Json.JsonElement)user.CommercialCustomerInfo!).GetProperty("CustomerAddress")[0];
                Assert.Equal(("CT3", 29.97, 30.95), (saved.GetProperty("CityCode").GetString(), saved.GetProperty("Latitude").GetDouble(), saved.GetProperty("Longitude").GetDouble()));
                await signIn.LoginCommand.Execute();
                Assert.Equal(user.Id.ToString(), (await AppFixture.Resolve<Session>().GetCurrentSession()).Uid);
            }
            else
                Assert.Contains(Res.ResourceManager.GetString(alert)!, output);
            await Reset();
        }
}
}
