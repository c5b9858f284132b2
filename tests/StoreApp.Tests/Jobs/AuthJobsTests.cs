using System;
using System.IO;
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

        private static T Resolve<T>() => ContainerLocator.Container.Resolve<T>();

        private static async Task<T> On<T>()
        {
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage.BindingContext is T);
            return AppFixture.ViewModel<T>();
        }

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
            return user;
        }

        /// <summary>Signs out (if signed in) and goes back to the main page, as a next test expects the app.</summary>
        private static async Task Reset()
        {
            var settings = await Resolve<IUserSettingsManager>().GetSettings();
            if (settings.UserId is { } id)
                await Resolve<ILoginManager>().LogoutUsingId(id.ToString());
            await AppFixture.NavigationService.NavigateToMainPage();
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
        }

        private static async Task<SignInPageViewModel> OpenSignIn()
        {
            await ((MainPageViewModel)AppFixture.MainPage.BindingContext).GoToMyAccountCommand.Execute();
            return await On<SignInPageViewModel>();
        }

        [Theory]
        [InlineData("demo@store.example", nameof(MainPageViewModel.GoToMyAccountCommand), typeof(HomePage))]
        [InlineData("01000000001", nameof(MainPageViewModel.GoToFavoritesCommand), typeof(FavoritesPage))]
        public async Task Sign_in_from_the_side_menu_starts_the_session_and_goes_where_asked(string username, string menuCommand, Type shownThen)
        {
            var main = (MainPageViewModel)AppFixture.MainPage.BindingContext;
            await ((ReactiveCommand<Unit, Unit>)typeof(MainPageViewModel).GetProperty(menuCommand)!.GetValue(main)!).Execute();
            var signIn = await On<SignInPageViewModel>();
            LoginAction? published = null;
            EventHandler<LoginStatusChangedEvent> onChanged = (_, e) => published = e.CurrentStatus;
            Resolve<ILoginManager>().LoginStatusChanged += onChanged;

            signIn.PhoneNumberOrEmail = username;
            signIn.Password = "Demo@1234";
            await signIn.LoginCommand.Execute();

            Resolve<ILoginManager>().LoginStatusChanged -= onChanged;
            Assert.Equal(LoginAction.LoggedIn, published);
            Assert.Equal("1001", (await Resolve<Session>().GetCurrentSession()).Uid);
            await Resolve<IFavoriteItemsManager>().GetAll(); // the session's calls reach the server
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
            Assert.True((await Resolve<Session>().GetCurrentSession()).IsAnonymous);
            await Reset();
        }

        [Fact]
        public async Task Skip_sign_in_goes_to_the_main_page_and_the_vendor_link_opens_the_vendors_site()
        {
            var signIn = await OpenSignIn();
            Assert.Contains("https://store-vendor.example/", await Output(() => signIn.GoToPrinoTecWebsiteCommand.Execute().ToTask()));

            await signIn.SkipLoginCommand.Execute();

            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage);
            Assert.True((await Resolve<Session>().GetCurrentSession()).IsAnonymous);
        }
    }
}
