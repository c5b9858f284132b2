/*
 * Drives account, language, sharing, contact, update, push-notification and back-button flows end
 * to end, through a running app and its in-process server from the shared AppFixture. Each action
 * runs a view-model command on the UI thread through AppFixture.OnUiThread. The test then waits
 * for the next page or view model with Shown or WaitUntil. AppFixture.Output captures what
 * platform services write while an action runs, such as launcher, dialer and alert text, so the
 * tests can assert on it. Tests leave the app on its main page through BackToMainPage, so each
 * fact finds the shared app in the state it expects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.Utilities.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using Prism.Ioc;
using Rg.Plugins.Popup.Services;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.ViewModels.PopUps;
using StoreApp.Forms.Views.Pages;
using StoreApp.Tests.App;
using StoreServer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace StoreApp.Tests.Jobs
{
    /// <summary>
    /// Putting the class in the AppCollection collection makes xUnit give it the one shared
    /// AppFixture and run it in sequence with the other classes in that collection.
    /// </summary>
    [Collection(AppCollection.Name)]
    public sealed class AccountJobsTests
    {
        private readonly AppFixture _app;

        public AccountJobsTests(AppFixture app) => _app = app;

        /// <summary>
        /// Read again on each use, because a language switch replaces AppFixture.MainPage and with
        /// it this view model.
        /// </summary>
        private static MainPageViewModel Main => (MainPageViewModel)AppFixture.MainPage.BindingContext;

        /// <summary>
        /// Done only once the home page has appeared and the pop-up stack is empty, so the next
        /// step starts from a settled main page.
        /// </summary>
        private static async Task BackToMainPage()
        {
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage());
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage { HasAppeared: true } && PopupNavigation.Instance.PopupStack.Count == 0);
        }

        /// <summary>
        /// The id is used to build the e-mail and phone number, so each test passes its own id to
        /// keep them unique. Sign-in is by phone with country "eg", and the helper returns only
        /// after the main view model reports IsLoggedIn.
        /// </summary>
        private async Task<User> SignIn(long id)
        {
            var user = new User { Id = id, Email = $"account{id}@store.example", PhoneNumber = $"0100000{id}", Password = "Acc@1234", CountryCode = "eg", FirstName = "Amal", LastName = "Saleh", CommercialCustomerId = "0", AccountStatus = 1, Verified = true };
            lock (_app.Server.Store) _app.Server.Store.Users.Add(user);
            await AppFixture.Resolve<ILoginManager>().Login(null, user.PhoneNumber, user.Password, "eg");
            await BackToMainPage();
            await AppFixture.WaitUntil(() => Main.IsLoggedIn);
            return user;
        }

        [Fact]
        public async Task My_account_shows_the_servers_account_requests_a_commercial_account_and_signs_out()
        {
            var user = await SignIn(1301);
            // user is the server store's own object, so this change shows in the server's next
            // answer. The account page must therefore load the account afresh instead of keeping
            // the name it had at sign-in.
            user.LastName = "Saleh-Nour"; // changed on the server since the sign-in

            await AppFixture.OnUiThread(() => Main.GoToMyAccountCommand.Execute().ToTask());
            var myAccount = await AppFixture.Shown<MyAccountPageViewModel>();
            await AppFixture.WaitUntil(() => myAccount.UserSettings?.LastName == "Saleh-Nour");
            // The request command is executed only after it can run, so the execution is not
            // dropped by a disabled command.
            await AppFixture.Settled(() => myAccount.IsLoggedIn && ((ICommand)myAccount.RequestCommercialCustomerStatusCommand).CanExecute(null)); // the account loaded
            Assert.True(myAccount.CanRequestCommercialCustomer);

            await AppFixture.OnUiThread(() => myAccount.RequestCommercialCustomerStatusCommand.Execute().ToTask());
            // The request is written to the server's user record, setting
            // CommCustomerRequestStatus to 1.
            Assert.Equal(1, user.CommCustomerRequestStatus);
            await AppFixture.WaitUntil(() => myAccount.CommercialCustomerStatus == PrinoTec.Shared.Resources.AppResources._225);
            Assert.False(myAccount.CanRequestCommercialCustomer);

            // The handlers are attached only now, so the events list holds just what the sign-out
            // raises, and exactly one LoggedOut is expected.
            var events = new List<LoginAction>();
            var sectionsRefreshed = false;
            AppFixture.Resolve<ILoginManager>().LoginStatusChanged += (_, e) => events.Add(e.CurrentStatus);
            AppFixture.Resolve<ISectionsManager>().SectionsChanged += (_, _) => sectionsRefreshed = true;
            await AppFixture.OnUiThread(() => myAccount.LogInOrOutCommand.Execute().ToTask());

            Assert.Equal(new[] { LoginAction.LoggedOut }, events);
            Assert.True(await AppFixture.Resolve<ISessionManager>().IsAnonymousSession());
            Assert.False((await AppFixture.Resolve<IUserSettingsManager>().GetSettings()).IsLoggedIn);
            await AppFixture.WaitUntil(() => sectionsRefreshed && !myAccount.IsLoggedIn);
            await BackToMainPage();
        }

        /// <summary>
        /// fromSystem true changes the Android configuration's locale. False picks the language in
        /// the app's own chooser pop-up.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task The_language_switches_the_culture_and_flow_direction_is_kept_and_the_main_page_shown_again(bool fromSystem)
        {
            async Task Switch(string language)
            {
                var before = AppFixture.MainPage;
                if (fromSystem)
                {
                    // The tag is the language plus "-EG", so "en" becomes "en-EG", the culture
                    // name asserted afterwards.
                    AppFixture.Host.ChangeConfiguration(new Configuration { Locale = Java.Util.Locale.ForLanguageTag(language + "-EG") });
                }
                else
                {
                    // Subscribed instead of awaited, since the chooser pop-up has to be answered
                    // first; the empty handlers ignore the result and any error.
                    await AppFixture.OnUiThread(async () => Main.ChangeLanguageCommand.Execute().Subscribe(_ => { }, _ => { }));
                    var choice = await AppFixture.Shown<GenericChoiceSelectorPopUpViewModel>();
                    await AppFixture.WaitUntil(() => choice.Items?.Count > 0);
                    // Single picks the one item whose CultureInfo has the wanted two-letter name,
                    // and throws if there is no match or more than one.
                    await AppFixture.OnUiThread(() => choice.SelectedItemChangedCommand.Execute(choice.Items.Single(item => ((System.Globalization.CultureInfo)item.Data).TwoLetterISOLanguageName == language)).ToTask());
                }
                // A switch replaces the main page, so the wait compares against the page held
                // before the switch.
                await AppFixture.WaitUntil(() => AppFixture.MainPage != before && AppFixture.CurrentPage is HomePage { HasAppeared: true });
            }

            var cultureManager = AppFixture.Resolve<ICultureManager>();
            await Switch("en");
            Assert.Equal("en-EG", cultureManager.CurrentCulture.Name);
            Assert.Equal(FlowDirection.LeftToRight, AppFixture.MainPage.Detail.FlowDirection);
            // The chosen culture is persisted in the "AppCulture" preference.
            Assert.StartsWith("en", Preferences.Get("AppCulture", null));
            // Resource strings follow the new culture at once, as the Arabic value after the
            // second switch shows.
            Assert.Equal("Favorites", PrinoTec.Shared.Resources.AppResources._54); // the side menu's Favorites

            await Switch("ar");
            Assert.Equal("ar-EG", cultureManager.CurrentCulture.Name);
            Assert.Equal(FlowDirection.RightToLeft, AppFixture.MainPage.Detail.FlowDirection);
            Assert.StartsWith("ar", Preferences.Get("AppCulture", null));
            Assert.Equal("المفضلة", PrinoTec.Shared.Resources.AppResources._54);
        }

        [Fact]
        public async Task Share_about_and_contact_us_give_what_they_name()
        {
            var shared = await AppFixture.Output(() => AppFixture.OnUiThread(() => Main.ShareCommand.Execute().ToTask()));
            Assert.Contains("Share: IXVANO: https://play.google.com/store/apps/details?id=" + AppInfo.PackageName, shared);

            await AppFixture.OnUiThread(() => Main.GoToAboutCommand.Execute().ToTask());
            var about = await AppFixture.Shown<AboutPageViewModel>();
            // The about page must show the application manager's name with version "1.0.0" and
            // build "1".
            Assert.Equal((AppFixture.Resolve<IApplicationManager>().Name, "1.0.0", "1"), (about.AppName, about.Version, about.Build));
            await BackToMainPage();

            // Not awaited: this task finishes only when the contact pop-up closes, which the back
            // press at the end of the test causes.
            var closed = AppFixture.OnUiThread(() => Main.ContactUsCommand.Execute().ToTask());
            var contactUs = await AppFixture.Shown<ContactUsPopUpViewModel>();
            await AppFixture.WaitUntil(() => contactUs.PhoneNumbers != null);
            var opened = await AppFixture.Output(async () =>
            {
                var call = AppFixture.OnUiThread(() => contactUs.CallUsCommand.Execute().ToTask());
                var number = await AppFixture.Shown<GenericChoiceSelectorPopUpViewModel>();
                // Calling offers two numbers; the second is picked, so the dialer line names that
                // one.
                await AppFixture.WaitUntil(() => number.Items?.Count == 2);
                await AppFixture.OnUiThread(() => number.SelectedItemChangedCommand.Execute(number.Items[1]).ToTask());
                await call;
                await AppFixture.OnUiThread(async () =>
                {
                    await contactUs.WhatsAppUsCommand.Execute();
                    await contactUs.MailUsCommand.Execute();
                    await contactUs.SuggestToUsCommand.Execute();
                });
            });
            Assert.Contains("PhoneDialer: call 0225550100", opened);
            // WhatsAppUs and SuggestToUs both open WhatsApp, each with its own number.
            Assert.Contains("Launcher: open whatsapp://send/?phone=+201000000091", opened);
            Assert.Contains("Email: to support@store.example", opened);
            Assert.Contains("Launcher: open whatsapp://send/?phone=+201000000099", opened);

            await AppFixture.Host.PressBack();
            // WaitAsync fails the test if the pop-up's command has not finished within ten
            // seconds.
            await closed.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        /// <summary>
        /// The installed version is "1.0.0". A newer latest version with a required version of
        /// "1.0.0" gives an optional prompt, while a required version of "1.1.0" makes it forced.
        /// </summary>
        [Theory]
        [InlineData("1.1.0", "1.0.0", false)]
        [InlineData("1.1.0", "1.1.0", true)]
        public async Task A_newer_version_prompts_for_the_update_and_opens_the_store(string latest, string required, bool isForced)
        {
            // The server's shared settings are changed. The finally block puts both back to
            // "1.0.0", so later navigations to the main page show no prompt.
            var settings = _app.Server.Store.Settings;
            (settings.LatestVersion, settings.MinimumRequiredVersion) = (latest, required);
            try
            {
                // Showing the main page again is what brings up the update prompt.
                await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage());
                var prompt = await AppFixture.Shown<UpdateChoiceSelectorPopUpViewModel>();
                Assert.Equal(isForced, prompt.IsForceUpdate);
                var opened = await AppFixture.Output(async written =>
                {
                    await AppFixture.OnUiThread(() => prompt.UpdateCommand.Execute().ToTask());
                    // The written delegate returns the output so far, so the wait can poll until
                    // the launcher line appears and the pop-up has closed.
                    await AppFixture.WaitUntil(() => PopupNavigation.Instance.PopupStack.Count == 0 && written().Contains("Launcher: "));
                });
                Assert.Contains("Launcher: open market://details/?id=", opened);
            }
            finally
            {
                (settings.LatestVersion, settings.MinimumRequiredVersion) = ("1.0.0", "1.0.0");
                await BackToMainPage();
            }
        }

        /// <summary>
        /// Rows with itemCode (types 3 and 5) must end on item details for that code. Rows with
        /// sectionId (4) or categoryCode (6) must end on a results page that has results. Each
        /// payload is delivered three ways in turn.
        /// </summary>
        [Theory]
        [InlineData("3", "itemCode", "I01")]
        [InlineData("4", "sectionId", "1")]
        [InlineData("5", "itemCode", "I02")]
        [InlineData("6", "categoryCode", "G1")]
        public async Task A_tapped_push_opens_what_its_payload_names_live_parked_or_from_the_notifications_list(string typeId, string key, string value)
        {
            Intent Tapped()
            {
                var intent = new Intent().PutExtra("type_id", typeId).PutExtra(key, value).PutExtra("title", "Offer " + typeId).PutExtra("silent", "false");
                // A type 6 payload also carries categoryType "Group".
                return typeId == "6" ? intent.PutExtra("categoryType", "Group") : intent;
            }

            async Task OpenedWhatThePushNames()
            {
                // Either outcome ends the wait, and the assertion below then requires item details
                // exactly when the key is itemCode.
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage?.BindingContext is ItemDetailsViewModel { Item: { } item } && item.Code == value
                    || AppFixture.CurrentPage?.BindingContext is ResultBarePageViewModel { Results.Count: > 0 });
                Assert.Equal(key == "itemCode", AppFixture.CurrentPage.BindingContext is ItemDetailsViewModel);
                await BackToMainPage();
            }

            // running app: the tap navigates at once
            AppFixture.Host.DeliverIntent(Tapped());
            await OpenedWhatThePushNames();

            // not at its main page (e.g. sent to sign in): the tap is parked and picked up when the main page starts
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync("/NavigationPage/Page_SignIn"));
            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is SignInPage);
            AppFixture.Host.DeliverIntent(Tapped());
            var storage = AppFixture.Resolve<IStorageManager>();
            // The parked payload is polled under the "PushNotificationData" key with both flags
            // false; .Result blocks on each read inside the wait.
            await AppFixture.WaitUntil(() => storage.GetItemAsync<Dictionary<string, object>>("PushNotificationData", false, false).Result is not null); // parked
            Assert.IsType<SignInPage>(AppFixture.CurrentPage);
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateToMainPage());
            await OpenedWhatThePushNames();

            // received while running: kept and listed; tapping it in the list opens it too
            Plugin.PushNotification.PushNotificationManager.ReceiveMessage(Tapped().Extras.KeySet().ToDictionary(k => k, k => (object)Tapped().Extras.GetString(k)));
            await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync("NavigationPage/Page_Notifications"));
            var notifications = await AppFixture.Shown<NotificationsPageViewModel>();
            // The list's command is used only once the notification appears and the command can
            // run.
            await AppFixture.Settled(() => notifications.Notifications.Any(n => n.Title == "Offer " + typeId) && ((ICommand)notifications.NotificationTappedCommand).CanExecute(null));
            await AppFixture.OnUiThread(() => notifications.NotificationTappedCommand.Execute(notifications.Notifications.First(n => n.Title == "Offer " + typeId)).ToTask());
            await OpenedWhatThePushNames();
        }

        [Fact]
        public async Task A_tapped_push_that_asks_first_opens_what_it_names_only_when_answered_ok()
        {
            // alert "1" makes the app show the body in an alert before it opens anything.
            var tapped = new Intent().PutExtra("type_id", "3").PutExtra("itemCode", "I01").PutExtra("title", "Offer").PutExtra("body", "See it?").PutExtra("alert", "1");
            var output = await AppFixture.Output(async written =>
            {
                // No answer is queued, so the alert is cancelled and the app stays on the home
                // page.
                AppFixture.Host.DeliverIntent(tapped); // nothing answered: cancelled
                await AppFixture.WaitUntil(() => written().Contains("See it?"));
                Assert.IsType<HomePage>(AppFixture.CurrentPage);
                // Queues an OK answer for the next alert, so the second delivery opens the item.
                Xamarin.Forms.Page.AnswerNextAlert(true);
                AppFixture.Host.DeliverIntent(tapped);
                await AppFixture.WaitUntil(() => AppFixture.CurrentPage?.BindingContext is ItemDetailsViewModel { Item.Code: "I01" });
            });
            // Two occurrences of the text split the output into three parts, so Length - 1 equals
            // 2, one alert per delivery.
            Assert.Equal(2, output.Split("See it?").Length - 1);
            await BackToMainPage();
        }

        /// <summary>
        /// Each expected string is Code|Title|Body|Type|Alert|Silent|extras. The second row has no
        /// code or title, so its title is the application name (the "App" placeholder is replaced
        /// before comparing). In the third row the body comes from "message", the type becomes TXT
        /// and the extras are empty.
        /// </summary>
        [Theory]
        [InlineData("{\"code\":\"7\",\"title\":\"T\",\"body\":\"B\",\"type_id\":\"3\",\"alert\":\"1\",\"itemCode\":\"1001\"}", "7|T|B|3|True|True|itemCode=1001")]
        [InlineData("{\"msg\":\"M\",\"type\":\"TXT\",\"alert\":\"false\",\"is_silent\":\"0\",\"sectionId\":\"4\"}", "|App|M|TXT|False|False|sectionId=4")]
        [InlineData("{\"message\":\"M\",\"silent\":\"true\"}", "|App|M|TXT|False|True|")]
        public void A_push_payload_is_read_into_a_notification(string payload, string expected)
        {
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(payload);
            var n = AppFixture.Resolve<IPushNotificationFactory>().Create(data);

            Assert.Equal(expected.Replace("App", AppFixture.Resolve<IApplicationManager>().Name), $"{n.Code}|{n.Title}|{n.Body}|{n.Type}|{n.Alert}|{n.Silent}|{string.Join(",", n.ExtraParams.Select(p => p.Key + "=" + p.Value))}");
        }

        /// <summary>
        /// The state the app is put in before back is pressed.
        /// </summary>
        public enum BackState { Root, Popup, Modal, Pushed, Flyout, SecondTab }

        [Theory]
        [InlineData(BackState.Popup)]
        [InlineData(BackState.Modal)]
        [InlineData(BackState.Pushed)]
        [InlineData(BackState.Flyout)]
        [InlineData(BackState.SecondTab)]
        [InlineData(BackState.Root)]
        public async Task Back_closes_a_popup_a_modal_a_page_the_flyout_returns_to_the_first_tab_else_asks_to_exit(BackState state)
        {
            // Every case starts from the main page, so a single back press acts on just the state
            // set up below.
            await BackToMainPage();
            switch (state)
            {
                case BackState.Popup:
                    await AppFixture.OnUiThread(async () => Main.ContactUsCommand.Execute().Subscribe(_ => { }, _ => { }));
                    await AppFixture.Shown<ContactUsPopUpViewModel>();
                    break;
                case BackState.Modal:
                    // The third argument opens About modally, unlike the plain push in the Pushed
                    // case.
                    await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync("NavigationPage/Page_About", null, true, false));
                    await AppFixture.Shown<AboutPageViewModel>();
                    break;
                case BackState.Pushed:
                    await AppFixture.OnUiThread(() => AppFixture.NavigationService.NavigateAsync("Page_About"));
                    await AppFixture.Shown<AboutPageViewModel>();
                    break;
                case BackState.Flyout:
                    await AppFixture.OnUiThread(async () => AppFixture.MainPage.IsPresented = true);
                    break;
                case BackState.SecondTab:
                    // Opening the cart selects a tab other than the first, so back is expected to
                    // return to the home tab.
                    await AppFixture.OnUiThread(() => Main.GoToCartCommand.Execute().ToTask());
                    break;
            }

            // The output of the back press is captured so the exit prompt's text can be looked
            // for.
            var output = await AppFixture.Output(() => AppFixture.Host.PressBack());

            await AppFixture.WaitUntil(() => AppFixture.CurrentPage is HomePage && !AppFixture.MainPage.IsPresented && AppFixture.MainPage.Detail.Navigation.ModalStack.Count == 0);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            // Only at the root does back show the exit prompt, whose text is Res._75.
            Assert.Equal(state == BackState.Root, output.Contains(PrinoTec.Shared.Resources.AppResources._75));
            // The activity is still there after the prompt, so pressing back did not close the
            // app.
            Assert.NotNull(AppFixture.Host.Activity); // the exit prompt is answered "no"
        }
    }
}
