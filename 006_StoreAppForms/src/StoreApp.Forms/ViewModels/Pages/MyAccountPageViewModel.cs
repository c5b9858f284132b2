/*
 * Backs the account page: the signed-in user's profile and commercial-customer state, plus
 * commands to log in or out, change the password and request commercial status. Two
 * BehaviorSubjects hold the current session and the known activity types. Together with the
 * reactive UserSettings property, they feed the read-only properties through
 * ObservableAsPropertyHelpers. Initialize runs LoadUserInfoCommand, which merges server data into
 * the stored settings, pushes the session and activity types, and assigns UserSettings, so every
 * derived property recomputes. Afterwards, events from the settings and login managers keep
 * UserSettings and the session current. All four commands are registered as non-parallel, and
 * three of them also wait on NoCommandsIsExecuting.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using PrinoTec.Shared.Resources;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using StoreApp.Forms.Helpers;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class MyAccountPageViewModel : ReactivePageViewModel, INavigatedAware
    {
        #region Attributes

        // Services
        private readonly IPageDialogService _pageDialogService;
        private readonly IPopUpService _popUpService;
        private readonly ISessionManager _sessionManager;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ICustomizationOptionsManager _customizationOptionsManager;

        private readonly ILoginManager _loginManager;
        private readonly IOnlineStoreCustomerService _onlineStoreCustomerService;


        /// <summary>
        /// Read once from the customization options; it gates both IsBothAccountTypesAllowed and
        /// CanRequestCommercialCustomer.
        /// </summary>
        private readonly UserType _allowedUserTypes;

        /// <summary>
        /// The subjects start with a null session and an empty array, so the CombineLatest
        /// pipelines can emit before LoadUserInfoCommand finishes. Both subjects are disposed
        /// through Disposal.
        /// </summary>
        private readonly BehaviorSubject<UserSession> _userSessionObs;
        private readonly BehaviorSubject<ActivityType[]> _activityTypesObs;

        private readonly ObservableAsPropertyHelper<bool> _isLoggedInOaph;
        private readonly ObservableAsPropertyHelper<string> _userActivityTypeNameOaph;

        private readonly ObservableAsPropertyHelper<bool> _isCommercialCustomerOaph;
        private readonly ObservableAsPropertyHelper<bool> _canRequestCommercialCustomerOaph;
        private readonly ObservableAsPropertyHelper<string> _commercialCustomerStatusOaph;

        #endregion

        #region Properties

        public CommercialCustomerType CustomerType { get; }

        public bool IsBothAccountTypesAllowed { get; }

        public bool IsLoggedIn => _isLoggedInOaph.Value;

        public string UserActivityTypeName => _userActivityTypeNameOaph.Value;

        public bool IsCommercialCustomer => _isCommercialCustomerOaph.Value;

        public bool CanRequestCommercialCustomer => _canRequestCommercialCustomerOaph.Value;

        public string CommercialCustomerStatus => _commercialCustomerStatusOaph.Value;

        [Reactive]
        public UserSettings UserSettings { get; private set; }

        [Reactive]
        public string CountryCallingCode { get; private set; }

        [Reactive]
        public bool IsCommercialCustomerRequested { get; set; }

        #region Commands

        public ReactiveCommand<Unit, Unit> RequestCommercialCustomerStatusCommand { get; }

        public ReactiveCommand<Unit, Unit> LogInOrOutCommand { get; }

        public ReactiveCommand<Unit, Unit> GoToChangePasswordCommand { get; }

        public ReactiveCommand<Unit, Unit> LoadUserInfoCommand { get; }

        #endregion

        #endregion

        #region Constructors

        #region Common

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a request counts as made when the settings
        /// have any status other than Failed, a customer id that is set and not "0", or attached
        /// commercial info. Null settings give false. Example: status Rejected gives true, but
        /// status Failed with id "0" and no info gives false, so a new request is allowed.
        /// </summary>
        private static bool GetIsCommercialCustomerRequested(UserSettings userSettings) =>
            userSettings != null &&
            (
                userSettings.CommercialCustomerRequestStatus.HasValue
                && userSettings.CommercialCustomerRequestStatus != CommercialCustomerRequestStatus.Failed
                || userSettings.CommercialCustomerId != null && userSettings.CommercialCustomerId != "0"
                || userSettings.CommercialCustomerInfo != null
            );

        #endregion

        public MyAccountPageViewModel(
            IExceptionHandler exceptionHandler,
            ICultureManager cultureManager,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IPopUpService popUpService,
            ISessionManager sessionManager,
            IUserSettingsManager userSettingsManager,
            ICustomizationOptionsManager customizationOptionsManager,
            ILoginManager loginManager,
            IOnlineStoreCustomerService onlineStoreCustomerService)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _pageDialogService = pageDialogService;
            _popUpService = popUpService;
            _sessionManager = sessionManager;
            _userSettingsManager = userSettingsManager;
            _customizationOptionsManager = customizationOptionsManager;
            _loginManager = loginManager;
            _onlineStoreCustomerService = onlineStoreCustomerService;

            _allowedUserTypes = customizationOptionsManager.AllowedUserTypes;
            CustomerType = customizationOptionsManager.CustomerType;
            // HasFlag is true only when every bit of CommercialAndConsumer is also set in the
            // allowed types.
            IsBothAccountTypesAllowed = _allowedUserTypes.HasFlag(UserType.CommercialAndConsumer);
            CountryCallingCode = "+20";

            _userSessionObs = new BehaviorSubject<UserSession>(null);
            _activityTypesObs = new BehaviorSubject<ActivityType[]>(Array.Empty<ActivityType>());

            // WhenAnyValue emits the current UserSettings on subscription and again on each
            // reassignment, but not when members of the same instance change.
            var userSettingsObs = this.WhenAnyValue(vm => vm.UserSettings);

            _isLoggedInOaph = _userSessionObs.CombineLatest(userSettingsObs, LoginHelper.IsLoggedIn)
                .ToProperty(this, nameof(IsLoggedIn))
                .DisposeWith(Disposal);
            // Looks up the name for the commercial info's activity id in the loaded list. With no
            // match, for example while the list is still empty, it falls back to the raw
            // ActivityType value; with no commercial info the result is null.
            _userActivityTypeNameOaph = userSettingsObs.CombineLatest(_activityTypesObs,
                    (userSettings, activityTypes) => activityTypes.FirstOrDefault(activityType => activityType.ActivityId == userSettings?.CommercialCustomerInfo?.ActivityType)?.ActivityName
                        ?? userSettings?.CommercialCustomerInfo?.ActivityType)
                .ToProperty(this, nameof(UserActivityTypeName))
                .DisposeWith(Disposal);
            _isCommercialCustomerOaph = userSettingsObs
                .Select(userSettings => userSettings?.CommercialCustomerRequestStatus == CommercialCustomerRequestStatus.Approved)
                .ToProperty(this, nameof(IsCommercialCustomer))
                .DisposeWith(Disposal);
            // Requires login, the Commercial flag among the allowed types, and no earlier request;
            // this value also gates RequestCommercialCustomerStatusCommand.
            _canRequestCommercialCustomerOaph = this.WhenAnyValue(vm => vm.IsLoggedIn, vm => vm.UserSettings,
                    (isLoggedIn, userSettings) => isLoggedIn && _allowedUserTypes.HasFlag(UserType.Commercial) && !GetIsCommercialCustomerRequested(userSettings))
                .ToProperty(this, nameof(CanRequestCommercialCustomer))
                .DisposeWith(Disposal);
            // Only Waiting and Rejected produce status text; Approved, Failed, no status or null
            // settings give null.
            _commercialCustomerStatusOaph = userSettingsObs
                .Select(userSettings => userSettings?.CommercialCustomerRequestStatus switch
                {
                    CommercialCustomerRequestStatus.Waiting => AppResources._225,
                    CommercialCustomerRequestStatus.Rejected => AppResources._226,
                    _ => null
                })
                .ToProperty(this, nameof(CommercialCustomerStatus))
                .DisposeWith(Disposal);

            // Keeps the settable request flag in step with each assigned UserSettings; the request
            // command also sets it directly after changing the settings in place.
            userSettingsObs
                .Subscribe(userSettings => IsCommercialCustomerRequested = GetIsCommercialCustomerRequested(userSettings), ExceptionHandler.Handle)
                .DisposeWith(Disposal);
            // Events may arrive off the UI thread, so ObserveOn moves the assignment, and the
            // change notifications it raises, onto the main scheduler.
            Observable.FromEventPattern<UserSettingsUpdatedEventArgs>(h => userSettingsManager.UserSettingsUpdated += h, h => userSettingsManager.UserSettingsUpdated -= h)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(e => UserSettings = e.EventArgs.UserSettings, ExceptionHandler.Handle)
                .DisposeWith(Disposal);
            // On every login status change, the session is read again and pushed into the subject,
            // which recomputes IsLoggedIn.
            Observable.FromEventPattern<LoginStatusChangedEvent>(h => loginManager.LoginStatusChanged += h, h => loginManager.LoginStatusChanged -= h)
                .SelectMany(_ => _sessionManager.GetCurrentSession())
                .Subscribe(_userSessionObs.OnNext, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            LoadUserInfoCommand = ReactiveCommand.CreateFromTask(ExecuteLoadUserInfoCommand).DisposeWith(Disposal);
            LoadUserInfoCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Enabled only while NoCommandsIsExecuting and CanRequestCommercialCustomer are both
            // true.
            RequestCommercialCustomerStatusCommand = ReactiveCommand.CreateFromTask(ExecuteRequestCommercialCustomerStatusCommand,
                    NoCommandsIsExecuting.CombineLatest(this.WhenAnyValue(vm => vm.CanRequestCommercialCustomer), (a, b) => a && b))
                .DisposeWith(Disposal);
            RequestCommercialCustomerStatusCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            LogInOrOutCommand = ReactiveCommand.CreateFromTask(ExecuteLogoutCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            LogInOrOutCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToChangePasswordCommand = ReactiveCommand.CreateFromTask(ExecuteGoToChangePasswordCommand,
                    NoCommandsIsExecuting.CombineLatest(this.WhenAnyValue(vm => vm.IsLoggedIn), (a, b) => a && b))
                .DisposeWith(Disposal);
            GoToChangePasswordCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Registers the four commands with the base class as non-parallel; LoadUserInfoCommand
            // is the only one without a NoCommandsIsExecuting condition.
            RegisterNonParallelCommands(LoadUserInfoCommand, RequestCommercialCustomerStatusCommand, LogInOrOutCommand, GoToChangePasswordCommand);

            // The subjects are owned here and are completed and released together with the other
            // subscriptions.
            Disposal.Add(_userSessionObs);
            Disposal.Add(_activityTypesObs);
        }

        #endregion

        #region Methods

        #region Commands

        private async Task ExecuteLoadUserInfoCommand()
        {
            // ConfigureAwait(true) keeps the continuations on the captured context, where the
            // subject push and the UserSettings assignment below take place.
            var userSession = await _sessionManager.GetCurrentSession().ConfigureAwait(true);
            var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(true);

            // The short-circuit && calls the server only when logged in, which is also when
            // UserId.Value is read. A null userInfo skips the merge, and the local settings are
            // still published below.
            if (LoginHelper.IsLoggedIn(userSession, userSettings)
                && await _onlineStoreCustomerService.GetUserInfo(userSettings.UserId.Value).ConfigureAwait(true) is { } userInfo)
            {
                // The account as the server holds it now
                userSettings.FirstName = userInfo.FirstName ?? userSettings.FirstName;
                userSettings.LastName = userInfo.LastName ?? userSettings.LastName;
                userSettings.Email = userInfo.Email ?? userSettings.Email;
                userSettings.PhoneNumber = userInfo.PhoneNumber ?? userSettings.PhoneNumber;
                // Unlike the four fields above, the order-stop and commercial fields take the
                // server value as is, so a null from the server clears them.
                userSettings.IsOrderStopped = userInfo.IsOrderStopped;
                userSettings.CommercialCustomerId = userInfo.CommercialCustomerId;
                userSettings.CommercialCustomerInfo = userInfo.CommercialCustomerInfo;
                userSettings.CommercialCustomerRequestStatus = (CommercialCustomerRequestStatus?)userInfo.CommercialCustomerRequestStatus;

                // The merged settings are saved before UserSettings is reassigned, so the derived
                // properties recompute from the persisted values.
                await _userSettingsManager.UpdateSettings(userSettings).ConfigureAwait(true);

                // Activity names are fetched only when the account has an activity type; a null
                // list becomes empty, so the name lookup falls back to the raw value.
                if (userInfo.CommercialCustomerInfo?.ActivityType != null)
                    _activityTypesObs.OnNext(await _onlineStoreCustomerService.GetAllActivityTypes().ConfigureAwait(true) ?? Array.Empty<ActivityType>());
            }

            // The session and settings are published even when the user is logged out or the
            // server returned nothing, so the page shows the local state.
            _userSessionObs.OnNext(userSession);
            UserSettings = userSettings;
        }

        private async Task ExecuteRequestCommercialCustomerStatusCommand()
        {
            // A missing UserId becomes 0 and is still sent to the service.
            long userId = UserSettings.UserId ?? 0;

            ResultDto result = await Task.Run(() => _onlineStoreCustomerService.RequestSwitchToCommercialCustomer(userId))
                .ConfigureAwait(true);

            // Any status other than true leaves the settings unchanged and shows no message.
            if (result.Status == true)
            {
                // User info is read again after a successful request so the returned id decides
                // the status. For example, an id of "0" or whitespace gives Waiting, while "57"
                // gives Approved.
                UserInfo userInfo = await Task.Run(() => _onlineStoreCustomerService.GetUserInfo(userId))
                    .ConfigureAwait(true);

                // If the customer does not have an id, then the request status is waiting approval.
                UserSettings.CommercialCustomerRequestStatus = string.IsNullOrWhiteSpace(userInfo.CommercialCustomerId) == true || userInfo.CommercialCustomerId == "0"
                    ? CommercialCustomerRequestStatus.Waiting
                    : CommercialCustomerRequestStatus.Approved;

                UserSettings.CommercialCustomerId = userInfo.CommercialCustomerId;
                UserSettings.CommercialCustomerInfo = userInfo.CommercialCustomerInfo;

                await _userSettingsManager.UpdateSettings(UserSettings)
                    .ConfigureAwait(true);

                // The settings object was changed in place rather than reassigned, so the request
                // flag is refreshed here by hand.
                IsCommercialCustomerRequested = GetIsCommercialCustomerRequested(UserSettings);

                // The confirmation is shown only after the settings have been saved.
                await _pageDialogService.DisplayAlertAsync(AppResources._130, AppResources._131, AppResources._55)
                   .ConfigureAwait(true);
            }
        }
        
        private async Task ExecuteLogoutCommand()
        {
            // The login state picks the branch: a logged-in user is logged out and leaves the
            // page; otherwise the sign-in page opens.
            if (IsLoggedIn == true)
            {
                // The Uid comes from the session subject's current value, and logout runs on the
                // thread pool.
                Task exitProcess = Task.Run(() =>
                    _loginManager.LogoutUsingId(_userSessionObs.Value.Uid));

                // Because this task is already complete, WhenAll waits only for the logout. Any
                // exception from it is swallowed below, and navigation continues either way.
                Task delayDisplay = Task.CompletedTask;

                try
                {
                    await Task.WhenAll(exitProcess, delayDisplay).ConfigureAwait(true);
                }
                catch (Exception)
                {
                }

                // If the app may be used without an approved account, the user simply goes back.
                // Otherwise the stack is reset to a blank page, then sign-in becomes a new
                // navigation root with OpenedFromInside false.
                if (_customizationOptionsManager.CanUseAppWithoutApprovedAccount == true)
                {
                    await NavigationService.GoBackAsync().ConfigureAwait(true);
                }
                else
                {
                    await NavigationService.NavigateAsync("/Page_Blank")
                       .ConfigureAwait(true);
                    await NavigationService.NavigateAsync("/NavigationPage/Page_SignIn",
                        new NavigationParameters { { "OpenedFromInside", false } }).ConfigureAwait(true);
                }
            }
            else
            {
                // The absolute navigation clears the stack to the blank page first; sign-in is
                // then pushed relative to it with OpenedFromInside true.
                await NavigationService.NavigateAsync("/Page_Blank")
                   .ConfigureAwait(true); 
                await NavigationService.NavigateAsync("Page_SignIn",
                       new NavigationParameters { { "OpenedFromInside", true } })
                   .ConfigureAwait(true);
            }
        }

        private async Task ExecuteGoToChangePasswordCommand()
        {
            // The popup's result tuple is awaited and then discarded.
            await _popUpService.ShowResultPopUpAsync<(bool isAuthorized, string password)?>("ResultPage_ChangePassword", 
                new NavigationParameters { { "IsForgetPassword", false } })
                .ConfigureAwait(true);
        }

        #endregion

        #region Navigation

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Starts the first load. Errors reach both the command's Exceptions subscription and
            // ExceptionHandler.Handle here, instead of escaping the subscription.
            LoadUserInfoCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        #endregion

        #endregion
    }
}
