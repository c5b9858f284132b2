/*
 * Hosts the Prism application for a Xamarin.Forms store app: it registers services and named
 * navigation routes with a DryIoc container, applies a white-label style dictionary and navigates
 * to the main page on start. Shared services are resolved lazily from ContainerLocator and cached
 * in static fields, so they work only once the container exists. PromptToExit walks the visible
 * page tree to decide whether a back request should close the app, run a local action such as
 * closing a flyout or resetting a tab, or do nothing. ShouldExit asks the user to confirm leaving,
 * and OnNavigationError filters Prism navigation errors before reporting them.
 */
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Core.FE.XAM.Prism.Extensions;
using DryIoc;
using JetBrains.Annotations;
using Prism;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Regions;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using Splat;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Core;
using Core.FE;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Events;
using Core.FE.XAM.Prism.Events.Models;
using Core.FE.XAM.Prism.Shared.Helpers;
using Core.Utilities;
using Core.Utilities.Abstractions.Interfaces;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.Styles;
using StoreApp.Forms.ViewModels.PopUps;
using StoreApp.Forms.ViewModels.ResultPages;
using StoreApp.Forms.ViewModels.Pages;
using StoreApp.Forms.Views.PopUps;
using StoreApp.Forms.Views.ResultPages;
using StoreApp.Forms.Views.Pages;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces;
using FFImageLoading;
using FFImageLoading.Config;
using PrinoTec.Shared.Resources;
using Xamarin.CommunityToolkit.Helpers;

namespace StoreApp.Forms
{
    public sealed partial class App : PrismApplication, IEnableLogger
    {
        #region Fields

        /// <summary>
        /// Read once in OnInitialized to choose the style dictionary, so it must be set before the
        /// app initializes; null or an unmatched value selects the general style.
        /// </summary>
        public static string WhiteLabelId;
        private static AsyncLazy<(bool hasInternet, bool restrictedAccess)> _internetStatusCheckLazyTask;
        /// <summary>
        /// Static so that every call to CreateStoreAppContainerExtension returns the same container
        /// for the life of the process.
        /// </summary>
        private static DryIocContainerExtension _singletonContainer;
        private static IExceptionHandler _exceptionHandler;
        private static ICultureManager _cultureManager;
        private static IPageDialogService _pageDialogService;
        private static IPopupNavigation _popupNavigation;
        private static INativeService _nativeService;
        private static ICustomizationOptionsManager _customizationOptionsManager;
        private static IPushNotificationManager _pushNotificationManager;
        private static ISessionManager _sessionManager;
        private static IUserSettingsManager _userSettingsManager;
        private static IServerService _serverService;
        private static ILoginManager _loginManager;
        #endregion

        #region Properties

        /// <summary>
        /// Hides Application.Current; the `as` cast yields null when the running application is not
        /// an App.
        /// </summary>
        public new static App Current => Application.Current as App;

        /// <summary>
        /// Each of these properties resolves its service on first read and stores it in the
        /// matching static field, so later reads skip the container; the first read must come after
        /// ContainerLocator has a container.
        /// </summary>
        private static IExceptionHandler ExceptionHandler => _exceptionHandler ?? (_exceptionHandler = ContainerLocator.Current.Resolve<IExceptionHandler>());
        private static ICultureManager CultureManager => _cultureManager ?? (_cultureManager = ContainerLocator.Current.Resolve<ICultureManager>());
        private static IPageDialogService PageDialogService => _pageDialogService ?? (_pageDialogService = ContainerLocator.Current.Resolve<IPageDialogService>());
        private static IPopupNavigation PopupNavigation => _popupNavigation ?? (_popupNavigation = ContainerLocator.Current.Resolve<IPopupNavigation>());
        private static INativeService NativeService => _nativeService ?? (_nativeService = ContainerLocator.Current.Resolve<INativeService>());
        private static ICustomizationOptionsManager CustomizationOptionsManager => _customizationOptionsManager ?? (_customizationOptionsManager = ContainerLocator.Current.Resolve<ICustomizationOptionsManager>());
        private static IPushNotificationManager PushNotificationManager => _pushNotificationManager ?? (_pushNotificationManager = ContainerLocator.Current.Resolve<IPushNotificationManager>());
        private static ISessionManager SessionManager => _sessionManager ?? (_sessionManager = ContainerLocator.Current.Resolve<ISessionManager>());
        private static IUserSettingsManager UserSettingsManager => _userSettingsManager ?? (_userSettingsManager = ContainerLocator.Current.Resolve<IUserSettingsManager>());
        private static IServerService ServerService => _serverService ?? (_serverService = ContainerLocator.Current.Resolve<IServerService>());
        private static ILoginManager LoginManager => _loginManager ?? (_loginManager = ContainerLocator.Current.Resolve<ILoginManager>());
        #endregion

        #region ExitPromption

        /// <summary>
        /// Returns whether a back request may close the app and, if not, an optional action that
        /// undoes the top UI state instead; a false result with a null action means the request is
        /// consumed with nothing more to do.
        /// </summary>
        public (bool exitingPossible, Action exitingAction) PromptToExit
        {
            get
            {
                // Maps every page in the tree under MainPage to its INavigation so each parent of
                // the current page can be paired with its stacks below.
                var allNavigationInstances = PageTreeWalker.GetAllINavigationInstancesDictionary(MainPage);
                // Walks from the current page up through its parents and keys each one to its
                // navigation object; only this chain is inspected by the checks that follow.
                var pages = PageTreeWalker.GetAllPageParents(PageTreeWalker.GetCurrentPage(MainPage, false, false), true)
                    .Select(page => new KeyValuePair<Page, INavigation>(page, allNavigationInstances[page]))
                    .ToDictionary(x => x.Key, x => x.Value);

                // Checks run from most to least blocking: an open popup, then any modal page, then
                // any stack deeper than its root, each blocks exit with no action.
                if (PopupNavigation.PopupStack.Count > 0)
                    // Popup showing:
                    return (false, null);

                if (pages.Any(kvp => kvp.Value.ModalStack.Count > 0))
                    // Modal popup showing:
                    return (false, null);

                // A stack count of 1 is just the root page, so only more than one page means there
                // is somewhere to go back to.
                if (pages.Any(kvp => kvp.Value.NavigationStack.Count > 1))
                    // Back navig to prev. page:
                    return (false, null);

                Action action;

                // FlyoutPage showing?
                if (pages.LastOrDefault(kvp => kvp.Key is FlyoutPage {IsPresented: true}).Key is FlyoutPage openedFlyoutPage)
                {
                    // The captured flyout page is closed only when the caller runs this action,
                    // not while the property is read.
                    action = () =>
                    {
                        // Hide flyout
                        openedFlyoutPage.IsPresented = false;
                    };

                    // Exit is refused so that the first back press closes the flyout and a later
                    // press can reach the exit prompt.
                    return (false, action);
                }

                // Is there a tabbed page selected a tab other than the first?
                if (pages.LastOrDefault(kvp => kvp.Key is TabbedPage tabbedPage && tabbedPage.Children.IndexOf(tabbedPage.CurrentPage) != 0).Key is TabbedPage switchedTabbedPagePage)
                {
                    // Matches a tabbed page whose selected child is not at index 0; a CurrentPage
                    // missing from Children gives IndexOf -1 and also matches. For example, with
                    // the third tab selected, IndexOf is 2 and the action reselects index 0.
                    action = () =>
                    {
                        // Switch to the first tab
                        if (switchedTabbedPagePage.Children.Count > 0)
                        {
                            var firstTab = switchedTabbedPagePage.Children[0];
                            switchedTabbedPagePage.CurrentPage = firstTab;
                        }
                    };

                    return (false, action);
                }

                // None of the above = Exit the app
                action = null;
                // Reached only when no popup, modal page, back stack, open flyout or non-first tab
                // was found in the parent chain.
                return (true, action);
            }
        }

        /// <summary>
        /// Returns true at once when there is no MainPage to show a dialog on; otherwise it shows a
        /// localized alert in the culture's flow direction and returns true only when the accept
        /// button is chosen.
        /// </summary>
        public async Task<bool> ShouldExit()
        {
            var exitConfirmed = MainPage is null;
            if (!exitConfirmed)
                exitConfirmed = await MainPage.DisplayAlert(null, AppResources._75, AppResources._76, AppResources._93, CultureManager.GetXamarinFormsFlowDirection()).ConfigureAwait(true);
            return exitConfirmed;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The optional initializer is handed to Prism so a platform project can register its own
        /// types.
        /// </summary>
        public App(IPlatformInitializer platformInitializer = null) : base(platformInitializer)
        {
        }

        public static IContainerExtension CreateStoreAppContainerExtension()
        {
            // Uses DryIoc's default Prism rules with no scope context; the ??= keeps the first
            // container, so a platform host that creates the app again reuses the same
            // registrations instead of building a new container.
            return _singletonContainer ??= new DryIocContainerExtension(new Container(DryIocContainerExtension.DefaultRules, scopeContext: null));

            /// Resources:
            /// - Trick taken from https://stackoverflow.com/questions/54271488/prism-xamarin-forms-android-handling-navigation-to-mainactivity-doesnt-create#54277620
        }
        #endregion

        /// <summary>
        /// Maps a white-label id to its style dictionary by exact, case-sensitive comparison; null
        /// and any unknown id fall back to GeneralStyle, and a new dictionary is built on every
        /// call.
        /// </summary>
        private static ResourceDictionary GetWhiteLabelResourceDictionary([CanBeNull] string whiteLabel = null)
        {
            switch (whiteLabel)
            {
                case "GALLEVO":
                    return new GALLEVOStyle();
                case "MELVEREL":
                    return new MELVERELStyle();
                case "ZALVETIA":
                    return new ZALVETIAStyle();
                case "IXVANO":
                    return new IXVANOStyle();
                case "RENVOLOR":
                    return new RENVOLORStyle();
                default:
                    return new GeneralStyle();
            }
        }

        private static void InitializeSyncfusion()
        {
            // Registers the license with Syncfusion; this has to happen before any Syncfusion
            // control is created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        }
        #region Notifications

        /// <summary>
        /// Runs push setup on a thread-pool task so the caller is not blocked, and passes
        /// ExceptionHandler.Handle to Await for failures from either step.
        /// </summary>
        private static void SubscribeToNotifications()
        {
            Task.Run(async () =>
            {
                // Registration is awaited before the topic subscription, so the subscription is
                // attempted only after registration has completed without throwing.
                await PushNotificationManager.RegisterForPush().ConfigureAwait(false);
                await PushNotificationManager.SubscribeAsync("TestTopic").ConfigureAwait(false);
            }).Await(ExceptionHandler.Handle);
        }

        #endregion

        /// <summary>
        /// Called for each NavigationErrorEvent published through the event aggregator; it reports
        /// only errors that ShouldReportException does not filter out.
        /// </summary>
        private void OnNavigationError(INavigationError navigationError)
        {
            bool ShouldReportException(INavigationError c)
            {
                // The pattern needs a NavigationException with a non-empty message; other
                // exception types skip this check and go on to the GoBackAsync test.
                if (c.Exception is NavigationException { Message: not null and not "" } ne)
                {
                    if (ne.Message.Contains("IConfirmNavigation", StringComparison.OrdinalIgnoreCase) ||
                        ne.Message.Contains("IConfirmNavigationAsync", StringComparison.OrdinalIgnoreCase))
                    {
                        /*
                        Problem: Applications that were not including Prism will get an IConfirmNavigation error when using Prism 8.0. This occurs because on the new node-based navigation vehicle, the spider web between navigation pages causes the event binding to iConfirmNavigation to fail. The error is displayed when trying to remove the interface or implement either navigation method.
                        Solution: Avoid overriding the IConfirmNavigation inside the View, or implement it only in the ViewModel that corresponds to a navigation PAGE.
                        */
                        return false;
                    }
                }

                // Suppresses the two back-navigation failures that a repeated Android back press
                // produces, when the failed navigation is GoBackAsync itself.
                if (string.Equals(c.NavigationUri, "GoBackAsync", StringComparison.OrdinalIgnoreCase))
                {
                    if (c.Exception.Message?.StartsWith("Index was out of range", StringComparison.OrdinalIgnoreCase) == true ||
                        c.Exception.Message?.StartsWith("Cannot Pop Application MainPage", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // Adroid's back button event DoubleTaps
                        return false;
                    }
                }

                // Any error not matched above is treated as real and reported.
                return true;
            }

            if (ShouldReportException(navigationError))
            {
                ExceptionHandler.Handle(navigationError.Exception);
            }

            // Breaks into an attached debugger for every navigation error, including the
            // suppressed ones, so filtered cases can still be inspected during development.
            if (Debugger.IsAttached)
            {
                // Navigation issue encountered:
                Debugger.Break();
            }
        }

        protected override void Initialize()
        {
            // Container is only available once base.Initialize has built it, so the subscription
            // must come after this call.
            base.Initialize();

            Container.Resolve<IEventAggregator>().GetEvent<NavigationErrorEvent>().Subscribe(OnNavigationError);
        }

        protected override async void OnInitialized()
        {
            // Loads the XAML resources first so the white-label dictionary is merged onto the
            // application's own resources.
            InitializeComponent();
            Resources.MergedDictionaries.Add(GetWhiteLabelResourceDictionary(WhiteLabelId));
            // As an async void override, any exception from this navigation is not returned to
            // Prism's caller.
            await NavigationService.NavigateAsync(new Uri(StoreApp.Forms.Extensions.NavigationServiceExtensions.MainPagePath, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Static so the flag outlives a single App instance; RegisterRequiredTypes does nothing
        /// while it is false.
        /// </summary>
        private static bool _firstRun = true;

        /// <summary>
        /// Guarded by _firstRun so Prism's required services are not added again to the shared
        /// static container when it is already filled.
        /// </summary>
        protected override void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            if (!_firstRun)
                return;
            // The outer Start/Stop pair times the whole method and the inner pair, keyed by the
            // same signature, times the labelled registration step.
            Performance.Start(out string methodSignature);
            Performance.Start(methodSignature, "Registering Required Types");
            // Registering singletons and vital types from Prism
            containerRegistry.RegisterNonBackgroundPrismServices();
            Performance.Stop(methodSignature, "Registering Required Types");
            Performance.Stop(methodSignature);
        }

        /// <summary>
        /// Registers core and store services, then maps each route name used in navigation URIs to
        /// a view and, where given, its view model; these names are the segments a navigation path
        /// must use.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            Performance.Start(out string methodSignature);
            Performance.Start(methodSignature, "Registering Types");
            // Registering singletons and all other common types
            containerRegistry.RegisterNonBackgroundCoreServices();
            containerRegistry.RegisterNonBackgroundStoreAppServices();

            //----- Navigation pages -----
            containerRegistry.RegisterRegionServices().RegisterForNavigation<NavigationPage>("XamarinFormsNavigationPage"); // Used only in html links to "Page_Main" path
            // The plain "NavigationPage" segment resolves to CustomNavigationPage, so URIs that
            // use it get the custom navigation page.
            containerRegistry.RegisterForNavigation<CustomNavigationPage>("NavigationPage");
            // Each route is a fixed string key; a URI segment that is not registered here cannot
            // be navigated to.
            containerRegistry.RegisterForNavigation<BlankPage, BlankPageViewModel>("Page_Blank");
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>("Page_Main");
            containerRegistry.RegisterForNavigation<MainTabbedPage, MainTabbedPageViewModel>("Page_MainTabbed");
            containerRegistry.RegisterForNavigation<HomePage, HomePageViewModel>("Page_Home");
            containerRegistry.RegisterForNavigation<SearchPage, SearchPageViewModel>("Page_Search");
            containerRegistry.RegisterForNavigation<CartPage, CartPageViewModel>("Page_Cart");
            containerRegistry.RegisterForNavigation<SignInPage, SignInPageViewModel>("Page_SignIn");
            containerRegistry.RegisterForNavigation<SignUpPage, SignUpPageViewModel>("Page_SignUp");
            containerRegistry.RegisterForNavigation<PasswordResetPage, PasswordResetPageViewModel>("Page_PasswordReset");
            // The "Page_Result" and "Page_Result2" keys resolve to two distinct page and
            // view-model pairs.
            containerRegistry.RegisterForNavigation<ResultPage, ResultPageViewModel>("Page_Result");
            containerRegistry.RegisterForNavigation<ResultBarePage, ResultBarePageViewModel>("Page_Result2");
            containerRegistry.RegisterForNavigation<ItemDetailsPage, ItemDetailsViewModel>("Page_ItemDetails");
            containerRegistry.RegisterForNavigation<FavoritesPage, FavoritesPageViewModel>("Page_Favorites");
            containerRegistry.RegisterForNavigation<MyAccountPage, MyAccountPageViewModel>("Page_MyAccount");
            containerRegistry.RegisterForNavigation<ShippingPage, ShippingPageViewModel>("Page_Shipping");
            containerRegistry.RegisterForNavigation<PaymentOptionsPage, PaymentOptionsPageViewModel>("Page_PaymentOptions");
            containerRegistry.RegisterForNavigation<DeliveryDatePage, DeliveryDatePageViewModel>("Page_DeliveryDate");
            containerRegistry.RegisterForNavigation<TrackedOrdersPage, TrackedOrdersPageViewModel>("Page_TrackedOrders");
            containerRegistry.RegisterForNavigation<TrackedOrderDetailsPage, TrackedOrderDetailsPageViewModel>("Page_TrackedOrderDetails");
            containerRegistry.RegisterForNavigation<NotificationsPage, NotificationsPageViewModel>("Page_Notifications");
            containerRegistry.RegisterForNavigation<AboutPage, AboutPageViewModel>("Page_About");

            //----- Result pages -----
            containerRegistry.RegisterForNavigation<IdentifierValidationResultPage, IdentifierValidationResultPageViewModel>("ResultPage_IdentifierValidation");
            // Result pages are registered like normal pages; only their route names carry the
            // ResultPage_ prefix.
            containerRegistry.RegisterForNavigation<AddNewAddressResultPage, AddNewAddressResultPageViewModel>("ResultPage_AddNewAddress");
            containerRegistry.RegisterForNavigation<ChangePasswordResultPage, ChangePasswordResultPageViewModel>("ResultPage_ChangePassword");

            //----- PopUp pages -----
            containerRegistry.RegisterForNavigation<UpdateChoiceSelectorPopUp, UpdateChoiceSelectorPopUpViewModel>("PopUp_UpdateChoiceSelector");
            // Popup views are registered for navigation as well, under names with the PopUp_
            // prefix.
            containerRegistry.RegisterForNavigation<CartQuantitySelectorPopUp, CartQuantitySelectorPopUpViewModel>("PopUp_CartQuantitySelector");
            containerRegistry.RegisterForNavigation<FiltersSelectorPopUp, FiltersSelectorPopUpViewModel>("PopUp_FiltersSelector");
            containerRegistry.RegisterForNavigation<ChangePhoneNumberPopUp, ChangePhoneNumberPopUpViewModel>("PopUp_ChangePhoneNumber");
            containerRegistry.RegisterForNavigation<LocationSelectorPopUp, LocationSelectorPopUpViewModel>("PopUp_LocationSelector");
            containerRegistry.RegisterForNavigation<GenericChoiceSelectorPopUp, GenericChoiceSelectorPopUpViewModel>("PopUp_GenericChoiceSelector");
            containerRegistry.RegisterForNavigation<ContactUsPopUp, ContactUsPopUpViewModel>("PopUp_ContactUs");
            // Closes the inner and outer timings in reverse order of their Start calls.
            Performance.Stop(methodSignature, "Registering Types");
            Performance.Stop(methodSignature);
        }
    }
}
