/*
 * Drives sign-in, sign-up, code validation, phone change and password reset and change through the
 * app's pages, against the server store held by the shared AppFixture. NewUser adds users straight
 * into the store, and unverified ones start with a fixed code. Tests read the codes the server
 * sent with Store.LastCode and type them into the validation page. A flow that opens a result page
 * is started without awaiting; the test fetches that page's view model with Shown, drives it, and
 * then awaits the started task. Each test ends with Reset, so the next one finds a guest session
 * on the home page.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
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
    /// <summary>
    /// Shares the one AppFixture, and its app and server, with the other classes in the collection,
    /// which xUnit runs in sequence.
    /// </summary>
    [Collection(AppCollection.Name)]
    public sealed class AuthJobsTests
    {
        private readonly AppFixture _app;

        public AuthJobsTests(AppFixture app) => _app = app;

        /// <summary>A user of this test, in the server's state (as if signed up earlier); verified or waiting for a code.</summary>
        private User NewUser(string name, bool verified, bool withPhone = true)
        {
            var store = _app.Server.Store;
            // The Guid in the address keeps each e-mail unique, even for users made with the same
            // name.
            var user = new User { Email = $"{name}.{Guid.NewGuid():N}@store.example", Password = "Secret@1", CountryCode = "eg", AccountStatus = 1, Verified = verified };
            lock (store)
            {
                // The id is taken under the store lock from the user count plus 2000, and the
                // phone number is "0102" plus the id padded to seven digits. For example, with
                // five users already stored the id is 2005 and the phone is "01020002005".
                user.Id = user.OnlineID = store.Users.Count + 2000;
                user.PhoneNumber = withPhone ? $"0102{user.Id:D7}" : null;
                store.Users.Add(user);
            }
            // An unverified user gets code "111111", sent to the phone or, without one, to the
            // e-mail, and expiring two minutes later.
            if (!verified)
                (user.Code, user.CodeTo, user.CodeExpires) = ("111111", user.PhoneNumber ?? user.Email, DateTime.Now.AddMinutes(2));
            return user;
        }

        /// <summary>Signs out (if signed in) and goes back to the main page, as a next test expects the app.</summary>
        private static async Task Reset()
        {
            var settings = await AppFixture.Resolve<IUserSettingsManager>().GetSettings();
            // Signs out only when the settings hold a user id; a guest is left as is.
            if (settings.UserId is { } id)
                await AppFixture.Resolve<ILoginManager>().LogoutUsingId(id.ToString());
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
        }

        private static async Task<SignInPageViewModel> OpenSignIn()
        {
            // For a guest, the side menu's My account entry opens sign-in.
            await AppFixture.OnUiThread(() => ((MainPageViewModel)AppFixture.MainPage.BindingContext).GoToMyAccountCommand.Execute().ToTask());
            return await AppFixture.Shown<SignInPageViewModel>();
        }

        /// <summary>
        /// The menu command is looked up by name through reflection. After sign-in the app goes
        /// where that command leads: the home page for My account, the favorites page for
        /// Favorites. Both rows sign in as the seeded user, whose uid is "1001", once by e-mail and
        /// once by phone.
        /// </summary>
        [Theory]
        [InlineData("demo@store.example", nameof(MainPageViewModel.GoToMyAccountCommand), typeof(HomePage))]
        [InlineData("01000000001", nameof(MainPageViewModel.GoToFavoritesCommand), typeof(FavoritesPage))]
        public async Task Sign_in_from_the_side_menu_starts_the_session_and_goes_where_asked(string username, string menuCommand, Type shownThen)
        {
            var main = (MainPageViewModel)AppFixture.MainPage.BindingContext;
            await AppFixture.OnUiThread(() => ((ReactiveCommand<Unit, Unit>)typeof(MainPageViewModel).GetProperty(menuCommand)!.GetValue(main)!).Execute().ToTask());
            var signIn = await AppFixture.Shown<SignInPageViewModel>();
            LoginAction? published = null;
            // Detached right after the login, so later status changes cannot overwrite published.
            EventHandler<LoginStatusChangedEvent> onChanged = (_, e) => published = e.CurrentStatus;
            AppFixture.Resolve<ILoginManager>().LoginStatusChanged += onChanged;

            await AppFixture.OnUiThread(async () =>
            {
                signIn.PhoneNumberOrEmail = username;
                signIn.Password = "Demo@1234";
                await signIn.LoginCommand.Execute();
            });

            AppFixture.Resolve<ILoginManager>().LoginStatusChanged -= onChanged;
            Assert.Equal(LoginAction.LoggedIn, published);
            Assert.Equal("1001", (await AppFixture.Resolve<Session>().GetCurrentSession()).Uid);
            await AppFixture.Resolve<IFavoriteItemsManager>().GetAll(); // the session's calls reach the server
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage.GetType() == shownThen);
            await Reset();
        }

        [Fact]
        public async Task The_side_menu_follows_a_sign_in_from_my_orders_and_the_sign_out()
        {
            var main = (MainPageViewModel)AppFixture.MainPage.BindingContext;
            await AppFixture.OnUiThread(() => main.GoToMyOrdersCommand.Execute().ToTask());
            var signIn = await AppFixture.Shown<SignInPageViewModel>();
            await AppFixture.OnUiThread(async () =>
            {
                signIn.PhoneNumberOrEmail = "demo@store.example";
                signIn.Password = "Demo@1234";
                await signIn.LoginCommand.Execute();
            });
            await AppFixture.Shown<TrackedOrdersPageViewModel>(); // the main page is not shown again
            await AppFixture.WaitUntil(() => main.IsLoggedIn);

            await AppFixture.OnUiThread(() => main.GoToFavoritesCommand.Execute().ToTask());
            await AppFixture.Shown<FavoritesPageViewModel>();
            await AppFixture.OnUiThread(() => main.GoToMyAccountCommand.Execute().ToTask());
            // The predicate makes Shown wait for a My account model that is already logged in.
            var myAccount = await AppFixture.Shown<MyAccountPageViewModel>(vm => vm.IsLoggedIn);

            await AppFixture.OnUiThread(() => myAccount.LogInOrOutCommand.Execute().ToTask());
            await AppFixture.WaitUntil(() => !main.IsLoggedIn);
            await AppFixture.OnUiThread(() => main.GoToMyAccountCommand.Execute().ToTask());
            await AppFixture.Shown<SignInPageViewModel>();
            await Reset();
        }

        /// <summary>
        /// Each row sets a username and password that must bring up the message of the named
        /// resource: an empty or malformed field, or a wrong password.
        /// </summary>
        [Theory]
        [InlineData("demo", "Demo@1234", nameof(Res._19))]
        [InlineData("0100", "Demo@1234", nameof(Res._91))]
        [InlineData("", "Demo@1234", nameof(Res._25))]
        [InlineData("demo@store.example", "Demo", nameof(Res._21))]
        [InlineData("demo@store.example", "Wrong@1234", nameof(Res._26))]
        public async Task Sign_in_shows_the_message_of_an_empty_or_malformed_field_or_wrong_credentials(string username, string password, string message)
        {
            var signIn = await OpenSignIn();
            await AppFixture.OnUiThread(async () =>
            {
                // Setting "x" first makes the real value a change even when it is an empty string,
                // so its validation runs.
                signIn.PhoneNumberOrEmail = "x";
                signIn.PhoneNumberOrEmail = username;
                signIn.Password = password;
            });

            var output = await AppFixture.Output(async () =>
            {
                // When validation disables the command, nothing is executed and the message is
                // only in the validation text. That is why the assertion searches both the
                // validation text and the output.
                if (await signIn.LoginCommand.CanExecute.FirstAsync())
                    await AppFixture.OnUiThread(() => signIn.LoginCommand.Execute().ToTask());
            });

            Assert.Contains(Res.ResourceManager.GetString(message)!, signIn.ValidationContext.Text.ToSingleLine() + output);
            // A failed sign-in must leave the session anonymous.
            Assert.True((await AppFixture.Resolve<Session>().GetCurrentSession()).IsAnonymous);
            await Reset();
        }

        [Fact]
        public async Task Skip_sign_in_goes_to_the_main_page_and_the_vendor_link_opens_the_vendors_site()
        {
            var signIn = await OpenSignIn();
            // The vendor command is checked by the address it writes to the output.
            Assert.Contains("https://store-vendor.example/", await AppFixture.Output(() => AppFixture.OnUiThread(() => signIn.GoToPrinoTecWebsiteCommand.Execute().ToTask())));

            await AppFixture.OnUiThread(() => signIn.SkipLoginCommand.Execute().ToTask());

            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
            Assert.True((await AppFixture.Resolve<Session>().GetCurrentSession()).IsAnonymous);
        }
    
        /// <summary>Signs an account in by its e-mail; it needs its code validated, so the validation page opens.</summary>
        private async Task<(Task Login, IdentifierValidationResultPageViewModel Validation)> SignInUnverified(User user)
        {
            var signIn = await OpenSignIn();
            // Not awaited: the login finishes only after the validation page is answered, so the
            // task is returned for the caller to await later.
            var login = AppFixture.OnUiThread(() =>
            {
                (signIn.PhoneNumberOrEmail, signIn.Password) = (user.Email, user.Password);
                return signIn.LoginCommand.Execute().ToTask();
            });
            return (login, await AppFixture.Shown<IdentifierValidationResultPageViewModel>());
        }

        [Theory]
        [InlineData(true, IdentifierValidationResultPageMode.PhoneNumberValidation)]
        [InlineData(false, IdentifierValidationResultPageMode.EmailValidation)]
        public async Task Code_validation_after_sign_in_by_e_mail_validates_the_accounts_phone_or_e_mail(bool withPhone, IdentifierValidationResultPageMode mode)
        {
            // With a phone the validation page checks the phone; without one it checks the e-mail.
            var user = NewUser("unverified", verified: false, withPhone);
            var (login, validation) = await SignInUnverified(user);
            Assert.Equal(mode, validation.PageMode);

            await AppFixture.OnUiThread(async () => validation.Code = "000000");
            // A wrong code shows the Res._97 message and leaves the page open for another try.
            Assert.Contains(Res._97, await AppFixture.Output(() => AppFixture.OnUiThread(() => validation.ValidateCodeCommand.Execute().ToTask())));
            if (withPhone)
                await AppFixture.WaitUntil(() => !validation.ResendEnabled); // the countdown runs: no resend yet
            else
            {
                await AppFixture.OnUiThread(() => validation.ResendCodeCommand.Execute().ToTask());
                Assert.NotEqual("111111", user.Code);
            }
            await AppFixture.OnUiThread(async () =>
            {
                // The last code is looked up by the user's e-mail in both rows.
                validation.Code = _app.Server.Store.LastCode(user.Email);
                await validation.ValidateCodeCommand.Execute();
            });
            await login;

            var settings = await AppFixture.Resolve<IUserSettingsManager>().GetSettings();
            // Only the identifier that was validated is marked verified in the settings.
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
            // Kept so the test can check that a new countdown object replaces it.
            var countdown = validation.RemainingTime;

            var changing = AppFixture.OnUiThread(() => validation.GoToChangePhoneNumberCommand.Execute().ToTask());
            var popUp = await AppFixture.Shown<ChangePhoneNumberPopUpViewModel>();
            await AppFixture.OnUiThread(async () =>
            {
                // The new number is "01099999" plus the id without its first digit. For id 2003
                // that gives "01099999003", eleven digits.
                popUp.PhoneNumber = "01099999" + user.Id.ToString()[1..];
                await popUp.ChangePhoneNumberCommand.Execute();
            });
            await changing;

            // Both the validation page and the server user now hold the new number, in the
            // pop-up's parsed form.
            Assert.Equal(user.PhoneNumber, validation.PhoneNumber);
            Assert.Equal(popUp.ParsedPhoneNumber, user.PhoneNumber);
            Assert.NotSame(countdown, validation.RemainingTime); // the countdown restarts
            await AppFixture.OnUiThread(async () =>
            {
                validation.Code = _app.Server.Store.LastCode(user.PhoneNumber);
                await validation.ValidateCodeCommand.Execute();
            });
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
            await AppFixture.OnUiThread(() => signIn.GoToPasswordResetCommand.Execute().ToTask());
            var reset = await AppFixture.Shown<PasswordResetPageViewModel>();
            // Not awaited: the reset finishes only after the code and the new password are entered
            // on the pages that follow.
            var resetting = AppFixture.OnUiThread(() =>
            {
                reset.PhoneNumberOrEmail = byPhone ? user.PhoneNumber : user.Email;
                return reset.ResetPasswordCommand.Execute().ToTask();
            });

            var validation = await AppFixture.Shown<IdentifierValidationResultPageViewModel>();
            // The page mode depends on whether the reset was asked by phone or by e-mail.
            Assert.Equal(byPhone ? IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword : IdentifierValidationResultPageMode.EmailValidationFromForgetPassword, validation.PageMode);
            await AppFixture.OnUiThread(async () =>
            {
                // The code is looked up by e-mail in both rows.
                validation.Code = _app.Server.Store.LastCode(user.Email);
                await validation.ValidateCodeCommand.Execute();
            });

            var change = await AppFixture.Shown<ChangePasswordResultPageViewModel>();
            Assert.Equal(ChangePasswordResultPageMode.Reset, change.PageMode);
            await AppFixture.OnUiThread(async () =>
            {
                change.NewPassword = change.NewPasswordConfirm = "Renewed@1";
                await change.ResetPasswordCommand.Execute();
            });
            // Awaited only now, once the change page has set the password.
            await resetting;

            // The same sign-in view model is shown again, with the username filled in: the parsed
            // phone when resetting by phone, otherwise the e-mail.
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
            await AppFixture.OnUiThread(async () =>
            {
                (signIn.PhoneNumberOrEmail, signIn.Password) = (user.Email, user.Password);
                await signIn.LoginCommand.Execute();
            });
            // as the side menu does for a signed-in user (its GoToMyAccountCommand does not know the user's settings yet)
            await AppFixture.OnUiThread(() => Prism.Navigation.Xaml.Navigation.GetNavigationService(AppFixture.MainPage).NavigateAsync("NavigationPage/Page_MyAccount"));
            await AppFixture.Shown<MyAccountPageViewModel>();
            // as My account's GoToChangePasswordCommand does, with the page's pop-up service
            var changing = AppFixture.OnUiThread(() => new global::Core.FE.XAM.Prism.Services.PrismRgPopUpService(AppFixture.NavigationService).ShowResultPopUpAsync<(bool, string)?>("ResultPage_ChangePassword", new Prism.Navigation.NavigationParameters { { "IsForgetPassword", false } }));
            // Opening the page with IsForgetPassword false must put it in Change mode.
            var change = await AppFixture.Shown<ChangePasswordResultPageViewModel>();
            Assert.Equal(ChangePasswordResultPageMode.Change, change.PageMode);
            await AppFixture.OnUiThread(async () => (change.OldPassword, change.NewPassword, change.NewPasswordConfirm) = ("Wrong@12", "Changed@1", "Changed@1"));
            // A wrong old password is refused with the OldPasswordIsIvalid message, and the page
            // stays open for the retry below.
            Assert.Contains(Res.OldPasswordIsIvalid, await AppFixture.Output(() => AppFixture.OnUiThread(() => change.ResetPasswordCommand.Execute().ToTask())));
            await AppFixture.OnUiThread(async () =>
            {
                change.OldPassword = user.Password;
                await change.ResetPasswordCommand.Execute();
            });
            await changing;

            // The server user now holds the new password.
            Assert.Equal("Changed@1", user.Password);
            await Reset();
            // After Reset signs out, a direct login by e-mail with the new password must return
            // LoggedIn.
            Assert.Equal(PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore.LoginStatus.LoggedIn, await AppFixture.Resolve<ILoginManager>().Login(user.Email, null!, "Changed@1"));
            await Reset();
        }

        [Fact]
        public async Task Sign_up_opens_from_sign_in_with_the_servers_verified_field_and_goes_back_with_the_user_name()
        {
            var signIn = await OpenSignIn();
            await AppFixture.OnUiThread(() => signIn.GoToSignUpCommand.Execute().ToTask());
            var signUp = await AppFixture.Shown<SignUpPageViewModel>();
            // The verified field comes from the server, so the test waits until the page has
            // loaded it.
            await AppFixture.WaitUntil(() => signUp.VerifiedField is not null);
            Assert.Equal(PrinoTec.Shared.Enums.OnlineStore.VerifiedField.Phone, signUp.VerifiedField); // the server's 03004

            // The confirmation differs from the password, so the label named
            // ConfirmPasswordValidationLabel must come to show Res._23.
            await AppFixture.OnUiThread(async () => (signUp.PhoneNumber, signUp.Password, signUp.ConfirmPassword) = ("01055500011", "Secret@1", "Secret@2"));
            await AppFixture.WaitUntil(() => ((Xamarin.Forms.Label)AppFixture.CurrentPage.FindByName("ConfirmPasswordValidationLabel")).Text == Res._23);
            await AppFixture.OnUiThread(() => signUp.GoToLoginCommand.Execute().ToTask());
            Assert.Same(signIn, await AppFixture.Shown<SignInPageViewModel>());
            // Going back to sign-in carries the parsed phone and the password into the sign-in
            // fields.
            Assert.Equal((signUp.ParsedPhoneNumber, "Secret@1"), (signIn.PhoneNumberOrEmail, signIn.Password));
            await Reset();
        }

        /// <summary>
        /// The first row is a new phone with no e-mail and must succeed. The second reuses the
        /// seeded user's phone and the third the seeded user's e-mail; both must end with the
        /// Res._159 alert.
        /// </summary>
        [Theory]
        [InlineData("01055500012", null, null)]
        [InlineData("01000000001", null, nameof(Res._159))] // the seeded user's phone or e-mail: taken
        [InlineData("01055500013", "demo@store.example", nameof(Res._159))]
        public async Task Commercial_sign_up_takes_the_new_address_and_validates_the_code_or_says_the_phone_or_e_mail_is_taken(string phone, string email, string alert)
        {
            var signIn = await OpenSignIn();
            await AppFixture.OnUiThread(() => signIn.GoToSignUpCommand.Execute().ToTask());
            var signUp = await AppFixture.Shown<SignUpPageViewModel>();
            await AppFixture.OnUiThread(async () => (signUp.FullName, signUp.CommercialName, signUp.PhoneNumber, signUp.Email, signUp.Password, signUp.ConfirmPassword) = ("New Trader", "Trader Co", phone, email, "Secret@1", "Secret@1"));
            // Activity types load after the page opens, so the test waits for them before picking
            // "Pharmacy".
            await AppFixture.WaitUntil(() => signUp.ActivityTypes.Any());
            await CheckoutJobsTests.Pick(signUp.GoToActivityTypesSelectorCommand, "Pharmacy");
            // Not awaited: sign-up finishes only after the address page, and for a new account the
            // code validation, are done.
            var signingUp = AppFixture.OnUiThread(() => signUp.SignUpCommand.Execute().ToTask());

            // Set before the address page is fetched, so the location it asks for on opening uses
            // these coordinates; the test later asserts them on the saved address.
            Environment.SetEnvironmentVariable("STOREAPP_DEVICE_LOCATION", "29.97,30.95"); // the device is in 6th of October
            var address = await AppFixture.Shown<AddNewAddressResultPageViewModel>();
            await AppFixture.Settled(() => ((ICommand)address.GoToLocationSelectorCommand).CanExecute(null)); // enabled once the page has asked the device on opening
            await AppFixture.OnUiThread(() => address.GoToLocationSelectorCommand.Execute(address.IsFreeLocation).ToTask()); // the location button: IXVANO's location is the device's
            // Each list fills only after the pick before it, so the test waits for two
            // governorates and then two cities.
            await AppFixture.WaitUntil(() => address.Governorates.Count == 2);
            await CheckoutJobsTests.Pick(address.GoToGovernoratesSelectorCommand, "Giza");
            await AppFixture.WaitUntil(() => address.Cities.Count == 2);
            await CheckoutJobsTests.Pick(address.GoToCitiesSelectorCommand, "6th of October");
            await AppFixture.OnUiThread(async () => address.Street = "26th of July St");
            // Wait() blocks on the command's first CanExecute value inside each poll, until the
            // filled-in address can be added.
            await AppFixture.WaitUntil(() => address.AddNewAddressCommand.CanExecute.FirstAsync().Wait());
            var output = await AppFixture.Output(async () =>
            {
                await AppFixture.OnUiThread(() => address.AddNewAddressCommand.Execute().ToTask());
                // Only a new phone and e-mail reach code validation; a taken one ends with the
                // alert, which the captured output must contain.
                if (alert is null)
                {
                    var validation = await AppFixture.Shown<IdentifierValidationResultPageViewModel>();
                    await AppFixture.OnUiThread(async () =>
                    {
                        validation.Code = _app.Server.Store.LastCode(signUp.ParsedPhoneNumber);
                        await validation.ValidateCodeCommand.Execute();
                    });
                }
                await signingUp;
            });

            // Either way the flow returns to the same sign-in view model.
            Assert.Same(signIn, await AppFixture.Shown<SignInPageViewModel>());
            if (alert is null)
            {
                var user = _app.Server.Store.UserOf(signUp.ParsedPhoneNumber);
                Assert.True(user.Verified);
                // The server keeps the commercial info as a JsonElement, and the first
                // CustomerAddress must hold city code "CT3" and the device coordinates.
                var saved = ((System.Text.Json.JsonElement)user.CommercialCustomerInfo!).GetProperty("CustomerAddress")[0];
                Assert.Equal(("CT3", 29.97, 30.95), (saved.GetProperty("CityCode").GetString(), saved.GetProperty("Latitude").GetDouble(), saved.GetProperty("Longitude").GetDouble()));
                // The sign-in fields are already filled from sign-up, so the login runs as is and
                // the session's uid must be the new user's id.
                await AppFixture.OnUiThread(() => signIn.LoginCommand.Execute().ToTask());
                Assert.Equal(user.Id.ToString(), (await AppFixture.Resolve<Session>().GetCurrentSession()).Uid);
            }
            else
                Assert.Contains(Res.ResourceManager.GetString(alert)!, output);
            // Every row, successful or not, ends with Reset, so the next test starts as a guest on
            // the home page.
            await Reset();
        }
}
}
