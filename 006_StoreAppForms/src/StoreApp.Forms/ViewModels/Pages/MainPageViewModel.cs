/*
 * Runs the main shell page: it shows whether the user is signed in, lists side-menu category
 * items, and exposes commands that switch tabs, open account pages and show popups. Session and
 * settings flow through two behavior subjects that feed IsLoggedIn and the account checks.
 * Sections reach a keyed cache from UpdateSectionsCommand results and from the sections manager's
 * change event, both applied as diffs. A flattened side-menu list is bound from that cache on the
 * main thread. Each navigation to the page re-reads session and settings, and the first one also
 * loads sections, handles stored push data and checks for app updates.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using Prism.Services;
using StoreApp.Forms.Extensions;
using StoreApp.Forms.Helpers;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Essentials;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Prism.Plugin.Popups;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Services.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using Newtonsoft.Json;
using System.Reactive;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using Core.FE.Models;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using PrinoTec.Shared.Enums;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using StoreApp.Forms.Handlers;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Events;
using PrinoTec.Shared.Managers.Reactive;
using Xamarin.CommunityToolkit.UI.Views;

namespace StoreApp.Forms.ViewModels.Pages;

/// <summary>
/// Reactive view model for the main page; its subscriptions and commands are registered with
/// Disposal so they end together with the view model.
/// </summary>
public sealed class MainPageViewModel : ReactivePageViewModel, INavigatedAware
{
    /// <summary>
    /// With deferred subscription an ObservableAsPropertyHelper does not subscribe to its source
    /// until its Value is first read.
    /// </summary>
    private const bool DeferReactiveSubs = true;
    private readonly IPageDialogService _pageDialogService;
    private readonly IPopUpService _popUpService;
    private readonly INativeService _nativeService;
    private readonly IResourcesManager _resourcesManager;
    private readonly IStorageManager _storageManager;
    private readonly ISessionManager _sessionManager;
    private readonly IAppVersionChecker _appVersionChecker;
    private readonly ISectionsManager _sectionsManager;
    private readonly IUserSettingsManager _userSettingsManager;

    /// <summary>
    /// Holds null until a session is published, so IsLoggedIn reads false before the first session
    /// arrives.
    /// </summary>
    private readonly BehaviorSubject<UserSession?> _userSessionObs = new(null);
    /// <summary>
    /// Read synchronously through Value in ExecuteGoToMyAccountCommand, so it holds null until
    /// GetSettings completes or a settings-changed event arrives.
    /// </summary>
    private readonly BehaviorSubject<UserSettings?> _userSettingsObs = new(null);
    /// <summary>
    /// Keyed by SectionId, so a section with an existing id replaces the cached one instead of
    /// being added twice.
    /// </summary>
    private readonly SourceCache<SectionDto, long> _sectionsCache = new(x => x.SectionId);
    private readonly ReadOnlyObservableCollection<ItemDef> _sideMenuSectionItems;
    public bool IsLoggedIn => _isLoggedInOaph.Value;
    public LayoutState SideMenuSectionsState => _sideMenuSectionsStateOaph.Value;
    public ReadOnlyObservableCollection<ItemDef> SideMenuSectionItems => _sideMenuSectionItems;

    private readonly ObservableAsPropertyHelper<bool> _isLoggedInOaph;
    private readonly ObservableAsPropertyHelper<LayoutState> _sideMenuSectionsStateOaph;

    /// <summary>
    /// False during the first update check, so NoUpdate and AppUpdateCheckFailed show a popup only
    /// from the second execution of CheckForAppUpdatesCommand onward.
    /// </summary>
    private bool _isAlreadyChecked;
    /// <summary>
    /// Guards the one-time loading steps in OnNavigatedTo.
    /// </summary>
    private bool _isInitialized;

    public ReactiveCommand<Unit, Unit> CheckForAppUpdatesCommand { get; }
    public ReactiveCommand<Unit, Unit> CheckForNotificationPayloadsCommand { get; }
    public ReactiveCommand<Unit, IEnumerable<SectionDto>> UpdateSectionsCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToHomeCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToSearchCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToCartCommand { get; }
    public ReactiveCommand<ItemDef, Unit> GoToSideMenuSectionItemCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToMyAccountCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToFavoritesCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToMyOrdersCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToMyNotificationsCommand { get; }
    public ReactiveCommand<Unit, Unit> ContactUsCommand { get; }
    public ReactiveCommand<Unit, Unit> ShareCommand { get; }
    public ReactiveCommand<Unit, Unit> ChangeLanguageCommand { get; }
    public ReactiveCommand<Unit, Unit> GoToAboutCommand { get; }

    public MainPageViewModel(
        IExceptionHandler exceptionHandler,
        ICultureManager cultureManager,
        INavigationService navigationService,
        IPageDialogService pageDialogService,
        IPopUpService popUpService,
        INativeService nativeService,
        IResourcesManager resourcesManager,
        IStorageManager storageManager,
        ISessionManager sessionManager,
        IAppVersionChecker appVersionChecker,
        ISectionsManager sectionsManager,
        IUserSettingsManager userSettingsManager,
        ILoginManager loginManager
    ) : base(
        exceptionHandler,
        cultureManager,
        navigationService
    )
    {
        _pageDialogService = pageDialogService;
        _popUpService = popUpService;
        _nativeService = nativeService;
        _resourcesManager = resourcesManager;
        _storageManager = storageManager;
        _sessionManager = sessionManager;
        _appVersionChecker = appVersionChecker;
        _sectionsManager = sectionsManager;
        _userSettingsManager = userSettingsManager;

        // A null session and an anonymous session both give false; only a non-null session with
        // IsAnonymous false counts as logged in.
        _isLoggedInOaph = _userSessionObs.Select(userSession => userSession is { IsAnonymous: false })
            .ToProperty(this, nameof(IsLoggedIn), deferSubscription: DeferReactiveSubs)
            .DisposeWith(Disposal);
        // The side menu follows sign-in and sign-out wherever they happen, not only when the main page is shown again
        Observable.FromEventPattern<LoginStatusChangedEvent>(h => loginManager.LoginStatusChanged += h, h => loginManager.LoginStatusChanged -= h)
            .SelectMany(_ => _sessionManager.GetCurrentSession())
            .Subscribe(_userSessionObs.OnNext, ExceptionHandler.Handle)
            .DisposeWith(Disposal);
        // Pushes every settings change into the subject, so the verification checks in
        // ExecuteGoToMyAccountCommand see current flags.
        _userSettingsManager.ToUserSettingsChangedEventObservable()
            .Subscribe(e => _userSettingsObs.OnNext(e.EventArgs.UserSettings), ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Keeps only ProductsSideMenu sections and flattens their Items into one list keyed by
        // (CategoryType, Code), treating null Items as empty. ObserveOn puts Bind's collection
        // updates on the UI thread. The empty Subscribe is what starts the pipeline.
        _sectionsCache.Connect()
            .Filter(section => section.Type == SectionType.ProductsSideMenu)
            .TransformMany(section => section.Items ?? Array.Empty<ItemDef>(), item => (item.CategoryType, item.Code))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _sideMenuSectionItems)
            .Subscribe(_ => { }, ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Built directly instead of through CreateCommand because its output is the section list
        // rather than Unit.
        UpdateSectionsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateSectionsCommand).DisposeWith(Disposal);
        UpdateSectionsCommand.ThrownExceptions.Subscribe(ExceptionHandler.Handle).DisposeWith(Disposal);
        // EditDiff removes cached sections whose id is missing from the result, adds new ids and
        // replaces entries the comparer sees as changed. For example, cache {1, 2} with result {2
        // changed, 3} drops 1, updates 2 and adds 3. A null result is treated as empty and clears
        // the cache.
        UpdateSectionsCommand.Subscribe(sections => _sectionsCache.EditDiff(sections ?? Array.Empty<SectionDto>(), SectionDto.EqualityComparer), ExceptionHandler.Handle)
            .DisposeWith(Disposal);
        // Applies the manager's new sections the same way, so changes made elsewhere reach the
        // side menu without running the command.
        Observable.FromEventPattern<EventHandler<SectionsChangedEvent>, SectionsChangedEvent>(h => _sectionsManager.SectionsChanged += h, h => _sectionsManager.SectionsChanged -= h)
            .Subscribe(e => _sectionsCache.EditDiff(e.EventArgs.NewSections ?? Array.Empty<SectionDto>(), SectionDto.EqualityComparer), ExceptionHandler.Handle)
            .DisposeWith(Disposal);

        // Loading while the command runs and Success when IsExecuting returns to false, which also
        // happens after a failed run. The initial value is Loading.
        _sideMenuSectionsStateOaph = UpdateSectionsCommand.IsExecuting
            .Select(isExecuting => isExecuting ? LayoutState.Loading : LayoutState.Success)
            .ToProperty(this, nameof(SideMenuSectionsState), initialValue: LayoutState.Loading, deferSubscription: DeferReactiveSubs)
            .DisposeWith(Disposal);

        CheckForAppUpdatesCommand = CreateCommand(ExecuteCheckForAppUpdatesCommand);
        CheckForNotificationPayloadsCommand = CreateCommand(ExecuteCheckForNotificationPayloadsCommand);
        GoToHomeCommand = CreateCommand(ExecuteGoToHomeCommand);
        GoToSearchCommand = CreateCommand(ExecuteGoToSearchCommand);
        GoToCartCommand = CreateCommand(ExecuteGoToCartCommand);
        // Built directly because it takes the tapped ItemDef as its parameter.
        GoToSideMenuSectionItemCommand = ReactiveCommand.CreateFromTask<ItemDef>(ExecuteGoToSideMenuSectionItemCommand).DisposeWith(Disposal);
        GoToSideMenuSectionItemCommand.ThrownExceptions.Subscribe(ExceptionHandler.Handle).DisposeWith(Disposal);
        GoToMyAccountCommand = CreateCommand(ExecuteGoToMyAccountCommand);
        GoToFavoritesCommand = CreateCommand(ExecuteGoToFavoritesCommand);
        GoToMyOrdersCommand = CreateCommand(ExecuteGoToMyOrdersCommand);
        GoToMyNotificationsCommand = CreateCommand(ExecuteGoToMyNotificationsCommand);
        ContactUsCommand = CreateCommand(ExecuteContactUsCommand);
        ShareCommand = CreateCommand(ExecuteShareCommand);
        ChangeLanguageCommand = CreateCommand(ExecuteChangeLanguageCommand);
        GoToAboutCommand = CreateCommand(ExecuteGoToAboutCommand);
    }

    /// <summary>
    /// Subscribing ThrownExceptions routes a failing task to the shared exception handler instead
    /// of ReactiveUI's default handler.
    /// </summary>
    private ReactiveCommand<Unit, Unit> CreateCommand(Func<Task> execute)
    {
        var command = ReactiveCommand.CreateFromTask(execute).DisposeWith(Disposal);
        command.ThrownExceptions.Subscribe(ExceptionHandler.Handle).DisposeWith(Disposal);
        return command;
    }

    private async Task ExecuteCheckForAppUpdatesCommand()
    {
        // The check runs on the thread pool. ConfigureAwait(true) resumes on the captured context,
        // so the popups that follow are shown from it.
        var appUpdateCheckStatus = await Task.Run(async () => await _appVersionChecker.CheckUpdate().ConfigureAwait(true)).ConfigureAwait(true);
        switch (appUpdateCheckStatus)
        {
            // On the first check a NoUpdate result stays silent; on later checks the user is told,
            // after a one-second wait.
            case AppUpdateStatus.NoUpdate:
                {
                    if (_isAlreadyChecked)
                    {
                        await Task.Delay(1000).ConfigureAwait(true);
                        await _popUpService.ShowResultPopUpAsync<bool?>("PopUp_UpdateChoiceSelector", new NavigationParameters { { "AppUpdateStatus", appUpdateCheckStatus } }).ConfigureAwait(true);
                    }

                    break;
                }
            case AppUpdateStatus.OptionalUpdate:
                {
                    await Task.Delay(1000).ConfigureAwait(true);
                    // Only an explicit true answer opens the app's store listing; false or null,
                    // as from a dismissed popup, does nothing.
                    if (await _popUpService.ShowResultPopUpAsync<bool?>("PopUp_UpdateChoiceSelector", new NavigationParameters { { "AppUpdateStatus", appUpdateCheckStatus } }).ConfigureAwait(true) == true)
                    {
                        await NavigationService.NavigateToPlayStoreForApp(PrinoTec.Shared.Extensions.CustomizationOptionsExtensions.AppId).ConfigureAwait(true);
                    }

                    break;
                }
            // Handled the same way as an optional update here: if the answer is not true, the
            // method simply continues.
            case AppUpdateStatus.RequiredUpdate:
                {
                    await Task.Delay(1000).ConfigureAwait(true);
                    var popUpResult = await _popUpService.ShowResultPopUpAsync<bool?>("PopUp_UpdateChoiceSelector", new NavigationParameters { { "AppUpdateStatus", appUpdateCheckStatus } }).ConfigureAwait(true);
                    if (popUpResult == true)
                    {
                        await NavigationService.NavigateToPlayStoreForApp(PrinoTec.Shared.Extensions.CustomizationOptionsExtensions.AppId).ConfigureAwait(true);
                    }

                    break;
                }
            // Failure is reported only on repeat checks, like NoUpdate.
            case AppUpdateStatus.AppUpdateCheckFailed:
                {
                    if (_isAlreadyChecked)
                    {
                        await Task.Delay(1000).ConfigureAwait(true);
                        await _popUpService.ShowResultPopUpAsync<bool?>("PopUp_UpdateChoiceSelector", new NavigationParameters { { "AppUpdateStatus", appUpdateCheckStatus } }).ConfigureAwait(true);
                    }

                    break;
                }
        }

        // Set after any status, including values not matched above. An exception from CheckUpdate
        // skips it, so the next check still counts as the first.
        _isAlreadyChecked = true;
    }

    private async Task ExecuteCheckForNotificationPayloadsCommand()
    {
        // A missing entry gives null, and then nothing is done.
        var pushNotificationData = await Task.Run(() => _storageManager.GetItemAsync<Dictionary<string, object>>("PushNotificationData", false, false))
                                             .ConfigureAwait(true);
        if (pushNotificationData is not null)
        {
            // The entry is deleted before it is handled, so a later run does not process the same
            // payload again, even if handling throws.
            await Task.Run(() => _storageManager.DeleteItemAsync("PushNotificationData", false, false)).ConfigureAwait(true);
            // The copy uses case-insensitive keys, so the handler's lookups match regardless of
            // how the payload cased them. Two keys differing only in case make ToDictionary throw.
            var ignoreCasePushData =
                pushNotificationData.ToDictionary(
                    x => x.Key,
                    x => x.Value,
                    StringComparer.InvariantCultureIgnoreCase
                );
            // Navigation from the payload happens only when HandleAction returns true.
            if (await NotificationNavigationHandler.HandleAction(ignoreCasePushData, CultureManager, _pageDialogService)
                                                   .ConfigureAwait(true))
            {
                await NotificationNavigationHandler.Handle(ignoreCasePushData, NavigationService).ConfigureAwait(true);
            }
        }
    }

    private Task ExecuteGoToHomeCommand()
    {
        return SelectTabAsync("NavigationPage/Page_Home");
    }

    private Task ExecuteGoToSearchCommand()
    {
        return SelectTabAsync("NavigationPage/Page_Search");
    }

    private Task ExecuteGoToCartCommand()
    {
        return SelectTabAsync("NavigationPage/Page_Cart");
    }

    /// <summary>
    /// Selects a tab of the tabbed detail; a side-menu page replaces that detail (Prism sets it), so it is put back first.
    /// </summary>
    private async Task SelectTabAsync(string name)
    {
        // Success means the tabbed page is still the detail and the tab is now selected.
        if ((await NavigationService.SelectTabAsync(name).ConfigureAwait(true)).Success)
            return;
        // Keeps MainPagePath from the first "Page_MainTabbed" onward, so only the tabbed page is
        // navigated to. If that text is absent, IndexOf gives -1 and Substring throws.
        var tabbedPath = NavigationServiceExtensions.MainPagePath.Substring(NavigationServiceExtensions.MainPagePath.IndexOf("Page_MainTabbed", StringComparison.Ordinal));
        await NavigationService.NavigateAsync(tabbedPath).ConfigureAwait(true);
        // The result of this second attempt is not checked.
        await NavigationService.SelectTabAsync(name).ConfigureAwait(true);
    }

    private async Task ExecuteGoToSideMenuSectionItemCommand(ItemDef? selectedSideMenuSectionItem)
    {
        if (selectedSideMenuSectionItem is null)
            return;
        // Searches every cached section, not only side-menu ones, for the first whose Items
        // contain an item equal by ==. If none matches, SectionId 0 is passed below.
        var dto = _sectionsCache.Items.FirstOrDefault(section => section.Items?.FirstOrDefault(item => item == selectedSideMenuSectionItem) != null);
        await NavigationService.NavigateAsync("NavigationPage/Page_Result2", new NavigationParameters
        {
            ["Title"] = selectedSideMenuSectionItem.Name,
            ["SectionId"] = dto?.SectionId ?? 0,
            ["CategoryType"] = selectedSideMenuSectionItem.CategoryType,
            ["CategoryCode"] = selectedSideMenuSectionItem.Code
        }).ConfigureAwait(true);
    }

    private async Task ExecuteGoToMyAccountCommand()
    {
        // Both phone and email must be verified. A logged-in user with either one unverified is
        // sent to sign-in instead.
        if (IsLoggedIn && _userSettingsObs.Value is { IsPhoneNumberVerified: true, IsEmailVerified: true })
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_MyAccount").ConfigureAwait(true);
            return;
        }

        var navigationParams = new NavigationParameters
        {
            ["OpenedFromInside"] = true
        };
        // The username is prefilled from the phone number first, then the email. Null or
        // whitespace values are skipped, and with neither available no Username parameter is
        // added.
        if (_userSettingsObs.Value is { } userSettings)
        {
            var username = (string?)null;
            if (userSettings.PhoneNumber is { } phoneNumber &&
                !string.IsNullOrWhiteSpace(phoneNumber))
                username = phoneNumber;
            else if (userSettings.Email is { } email &&
                     !string.IsNullOrWhiteSpace(email))
                username = email;
            if (username is not null)
                navigationParams.Add("Username", username);
        }

        await NavigationService.NavigateAsync("NavigationPage/Page_SignIn", navigationParams).ConfigureAwait(true);
    }

    private async Task ExecuteGoToFavoritesCommand()
    {
        // Anonymous users go to sign-in with the target page name in NavigateToWhenDone; signed-in
        // users go straight to the page.
        if (!IsLoggedIn)
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_SignIn",
                                                  new NavigationParameters
                                                  {
                                                      ["OpenedFromInside"] = true,
                                                      ["NavigateToWhenDone"] = "Page_Favorites"
                                                  }).ConfigureAwait(true);
        }
        else
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_Favorites").ConfigureAwait(true);
        }
    }

    private async Task ExecuteGoToMyOrdersCommand()
    {
        // Same sign-in gate as favorites, with Page_TrackedOrders as the target.
        if (!IsLoggedIn)
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_SignIn",
                                                  new NavigationParameters
                                                  {
                                                      ["OpenedFromInside"] = true,
                                                      ["NavigateToWhenDone"] = "Page_TrackedOrders"
                                                  }).ConfigureAwait(true);
        }
        else
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_TrackedOrders").ConfigureAwait(true);
        }
    }

    private async Task ExecuteGoToMyNotificationsCommand()
    {
        // Same sign-in gate, with Page_Notifications as the target.
        if (!IsLoggedIn)
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_SignIn",
                                                  new NavigationParameters
                                                  {
                                                      ["OpenedFromInside"] = true,
                                                      ["NavigateToWhenDone"] = "Page_Notifications"
                                                  }).ConfigureAwait(true);
        }
        else
        {
            await NavigationService.NavigateAsync("NavigationPage/Page_Notifications").ConfigureAwait(true);
        }
    }

    private async Task<IEnumerable<SectionDto>> ExecuteUpdateSectionsCommand()
    {
        // ConfigureAwait(false) may leave the rest of the method off the UI thread. This is fine
        // because the cache pipeline moves to the main thread with ObserveOn before Bind.
        await _sectionsManager.EnsureSectionsLoaded().ConfigureAwait(false);
        return _sectionsManager.GetSections();
    }

    private async Task ExecuteContactUsCommand()
    {
        // The popup's result is ignored.
        await _popUpService.ShowResultPopUpAsync<bool?>("PopUp_ContactUs", null).ConfigureAwait(true);
    }

    private async Task ExecuteShareCommand()
    {
        // The links are used by position: the first element is the share text and the second the
        // title, so at least two elements are required.
        var pieces = await _nativeService
                           .GetStoreLinks()
                           .ConfigureAwait(true);
        await Share.RequestAsync(new ShareTextRequest
        {
            Text = pieces[0],
            Title = pieces[1]
        }).ConfigureAwait(true);
    }

    private async Task ExecuteChangeLanguageCommand()
    {
        // The current culture is left out, so the prompt offers only the other supported cultures,
        // listed by native name.
        var cultures = CultureManager.SupportedCultures.Where(culture => culture!.Equals(CultureManager.CurrentCulture) is false);
        var selectionResult = await _popUpService.PromptSelectSingle(cultures, false, c => c.NativeName, c => c.NativeName).ConfigureAwait(true);
        if (selectionResult.IsSelected &&
            selectionResult.SelectedValue is { } selectedCulture)
        {
            // The culture is set first, then the resources, and only then does navigation go back
            // to the main page, so pages built by that navigation use the new language.
            CultureManager.CurrentCulture = selectedCulture;
            _resourcesManager.UpdateResourcesCulture(selectedCulture, true);

            await NavigationService.NavigateToMainPage().ConfigureAwait(true);
        }
    }

    private Task ExecuteGoToAboutCommand()
    {
        return NavigationService.NavigateAsync("NavigationPage/Page_About");
    }

    public void OnNavigatedFrom(INavigationParameters parameters)
    {
        // Do nothing
    }

    /// <summary>
    /// Session and settings are re-read on every navigation here, so returning from sign-in or
    /// account pages updates IsLoggedIn and the settings checks.
    /// </summary>
    public void OnNavigatedTo(INavigationParameters parameters)
    {
        _sessionManager.GetCurrentSession().ToObservable().Subscribe(_userSessionObs.OnNext, ExceptionHandler.Handle);
        _userSettingsManager.GetSettings().ToObservable().Subscribe(_userSettingsObs.OnNext, ExceptionHandler.Handle);
        if (_isInitialized)
            return;
        _isInitialized = true;
        // Execute is cold, so Subscribe is what starts each command. The empty error handlers are
        // there because failures already reach ExceptionHandler through ThrownExceptions. The
        // three commands start in this order but are not awaited, so they run concurrently.
        UpdateSectionsCommand.Execute().Subscribe(_ => { }, _ => { });
        CheckForNotificationPayloadsCommand.Execute().Subscribe(_ => { }, _ => { });
        CheckForAppUpdatesCommand.Execute().Subscribe(_ => { }, _ => { });
    }
}
