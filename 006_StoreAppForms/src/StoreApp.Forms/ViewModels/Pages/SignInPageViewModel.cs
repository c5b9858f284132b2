/*
 * Drives a sign-in page: it turns one free-text field into either an e-mail or a phone number,
 * checks that field and the password, and runs the login and the navigation that follows it. Text
 * typed into PhoneNumberOrEmail, together with CountryCallingCode, feeds derived streams that back
 * ParsedEmail, PotentialPhoneNumber, ParsedPhoneNumber and FullPhoneNumber, and those same streams
 * feed the validation rules that gate LoginCommand. Initialize reads navigation parameters into
 * fields that ExecuteLoginCommand and ExecuteSkipLoginCommand later use to choose where to go.
 * Configuration loads arriving through UpdateConfigurationsCommand refresh
 * IsForgetPasswordEnabled. Every subscription is tied to the base Disposal.
 */
#nullable enable
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.Extensions;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities;
using Core.Utilities.Abstractions.Interfaces;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Models;
using PrinoTec.Shared.Resources;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.States;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using StoreApp.Forms.Extensions;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed partial class SignInPageViewModel : ReactivePageViewModel, INavigatedAware, IValidatableViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IPopUpService _popUpService;
        private readonly INativeService _nativeService;
        private readonly ICustomizationOptionsManager _customizationOptionsManager;
        private readonly IConfigurationsManager _configurationsManager;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ILoginManager _loginManager;
        private readonly ObservableAsPropertyHelper<string?> _parsedEmailOaph;
        private readonly ObservableAsPropertyHelper<string?> _potentialPhoneNumberOaph;
        private readonly ObservableAsPropertyHelper<string?> _parsedPhoneNumberOaph;
        private readonly ObservableAsPropertyHelper<string?> _fullPhoneNumberOaph;

        /// <summary>
        /// Set only in Initialize; when true, a finished login or a skipped login first tries to go
        /// back instead of always replacing the stack with the main page.
        /// </summary>
        private bool _openedFromInside;
        /// <summary>
        /// Optional page name read in Initialize; after a successful login from inside, navigation
        /// goes to it in place of this page.
        /// </summary>
        private string? _navigateToWhenDone;

        public SignInPageViewModel(IExceptionHandler exceptionHandler,
                                   ICultureManager cultureManager,
                                   INavigationService navigationService,
                                   IPageDialogService pageDialogService,
                                   IPopUpService popUpService,
                                   INativeService nativeService,
                                   ICustomizationOptionsManager customizationOptionsManager,
                                   IConfigurationsManager configurationsManager,
                                   IUserSettingsManager userSettingsManager,
                                   ILoginManager loginManager) : base(exceptionHandler, cultureManager, navigationService)
        {
            // Must exist before the ValidationRule calls below, since those rules are added to
            // this context.
            ValidationContext = new ValidationContext();

            _pageDialogService = pageDialogService;
            _popUpService = popUpService;
            _nativeService = nativeService;
            _customizationOptionsManager = customizationOptionsManager;
            _configurationsManager = configurationsManager;
            _userSettingsManager = userSettingsManager;
            _loginManager = loginManager;

            // WhenAnyValue emits the current value to each new subscriber, so the defaults set in
            // the initialization region are the first values the derived properties and rules
            // receive.
            var phoneNumberOrEmailChanged = this.WhenAnyValue(vm => vm.PhoneNumberOrEmail);
            var countryCallingCodeChanged = this.WhenAnyValue(vm => vm.CountryCallingCode);
            var passwordChanged = this.WhenAnyValue(vm => vm.Password);
            var canUseWithoutApprovedAccountChanged = this.WhenAnyValue(vm => vm.CanUseAppWithoutApprovedAccount);
            // Each subscription attaches a handler to ConfigurationsUpdated and disposing it
            // detaches the handler, so disposing Disposal unhooks the page from the manager.
            var configurationsUpdated = Observable.FromEventPattern(h => _configurationsManager.ConfigurationsUpdated += h,
                                                                    h => _configurationsManager.ConfigurationsUpdated -= h);

            #region INITIALIZATION

            // Default calling code used until the view changes it; FullPhoneNumber and the phone
            // parse both start from it.
            CountryCallingCode = "+20";
            CanUseAppWithoutApprovedAccount = _customizationOptionsManager.CanUseAppWithoutApprovedAccount;

            #endregion

            #region COMPUTED PROPERTIES

            // Passes the input through only when it is a non-blank valid e-mail, otherwise null,
            // so ParsedEmail is null for any phone-like text.
            var potentialEmail = phoneNumberOrEmailChanged.Select(phoneNumberOrEmail =>
            {
                if (string.IsNullOrWhiteSpace(phoneNumberOrEmail))
                    return null;
                else if (!ValidationUtilities.IsValidEmail(phoneNumberOrEmail))
                    return null;

                return phoneNumberOrEmail;
            });
            _parsedEmailOaph = potentialEmail
                .ToProperty(this, nameof(ParsedEmail))
                .DisposeWith(Disposal);
            // Errors raised while computing the property go to the base Exceptions observer, as
            // with each derived property below.
            _parsedEmailOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // CombineLatest re-parses whenever either the calling code or the input changes; the
            // current culture's native digits are passed with them to the parse.
            var potentialPhoneNumber = countryCallingCodeChanged.CombineLatest(phoneNumberOrEmailChanged)
                                                                .Select(changed => ValidationUtilities.GetParsedPhoneNumber(changed.Item2,
                                                                                                                            CultureManager.CurrentCulture.NumberFormat.NativeDigits,
                                                                                                                            changed.Item1));
            _potentialPhoneNumberOaph = potentialPhoneNumber.ToProperty(this, nameof(PotentialPhoneNumber))
                                                            .DisposeWith(Disposal);
            _potentialPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Keeps the parsed number only when IsValidPhoneNumber accepts it with the argument
            // 10; otherwise null, which the validation rule reads as "not a phone number".
            var potentialLocalPhoneNumber = potentialPhoneNumber.Select(potentialPhoneNumber =>
            {
                if (potentialPhoneNumber is not null && ValidationUtilities.IsValidPhoneNumber(potentialPhoneNumber, 10))
                    return potentialPhoneNumber;
                return null;
            });
            _parsedPhoneNumberOaph = potentialLocalPhoneNumber.ToProperty(this, nameof(ParsedPhoneNumber))
                                                              .DisposeWith(Disposal);
            _parsedPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Interpolation writes a null as nothing, so with no valid local number the result is
            // just the calling code, e.g. "+20" and null give "+20", while "+20" and "5551234"
            // give "+205551234".
            var fullPhoneNumber = countryCallingCodeChanged.CombineLatest(potentialLocalPhoneNumber)
                                                           .Select(changed => $"{changed.Item1}{changed.Item2}");
            _fullPhoneNumberOaph = fullPhoneNumber.ToProperty(this, nameof(FullPhoneNumber))
                                                  .DisposeWith(Disposal);
            _fullPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            #endregion

            #region VALIDATION RULES

            // Combines the raw input with both parse results; the field counts as valid when at
            // least one of the e-mail or the phone parse produced a value.
            var phoneNumberValidationState = phoneNumberOrEmailChanged.CombineLatest(potentialEmail, potentialLocalPhoneNumber)
                .SkipWhile(changed => string.IsNullOrWhiteSpace(changed.Item1))
                .Select(changed =>
                {
                    if (changed.Item2 is null && changed.Item3 is null)
                    {
                        if (string.IsNullOrWhiteSpace(changed.Item1))
                            return new ValidationState(false, AppResources._25);
                        else
                        {
                            // Input is not blank here, so index 0 exists; a leading digit means
                            // the text was taken as a failed phone number, any other leading
                            // character as a failed e-mail, and each gets its own message.
                            var checkedCharacter = changed.Item1[0].ToString();

                            // Digits are checked in both the invariant and the current culture's
                            // native sets, so a first character typed in either script selects the
                            // phone-number message.
                            if (CultureInfo.InvariantCulture.NumberFormat.NativeDigits.Contains(checkedCharacter) ||
                                CultureManager.CurrentCulture.NumberFormat.NativeDigits.Contains(checkedCharacter))
                                return new ValidationState(false, AppResources._91);
                            else
                                return new ValidationState(false, AppResources._19);
                        }
                    }
                    else
                        return ValidationState.Valid;
                });
            this.ValidationRule(vm => vm.PhoneNumberOrEmail, phoneNumberValidationState)
                .DisposeWith(Disposal);

            // As with the identifier, errors appear only after the first non-blank password; a
            // password of five characters such as "abc12" gets the length message, six or more is
            // valid.
            var passwordValidationState = passwordChanged.SkipWhile(string.IsNullOrWhiteSpace)
                .Select(password =>
                {
                    if (string.IsNullOrWhiteSpace(password))
                        return new ValidationState(false, AppResources._25);
                    else if (password.Length < 6)
                        return new ValidationState(false, AppResources._21);

                    return ValidationState.Valid;
                }).StartWith(new ValidationState(false, string.Empty));
            this.ValidationRule(vm => vm.Password, passwordValidationState)
                .DisposeWith(Disposal);

            #endregion

            #region COMMANDS

            UpdateConfigurationsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateConfigurationsCommand)
                .DisposeWith(Disposal);
            UpdateConfigurationsCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);
            // Each successful run of the update command recomputes IsForgetPasswordEnabled from
            // the managers.
            UpdateConfigurationsCommand.Subscribe(_ => UpdateConfigurationPropertiesFromConfigurationManager(_), ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            configurationsUpdated.Subscribe(_ =>
            {
                // Execute returns a cold observable, so this Subscribe is what actually runs the
                // command; errors go to the exception handler rather than breaking the event
                // subscription.
                UpdateConfigurationsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
            }, ExceptionHandler.Handle).DisposeWith(Disposal);

            // Skipping is offered only while no command runs and while
            // CanUseAppWithoutApprovedAccount is set, the latter taken from the customization
            // options at construction.
            var canSkipLogin = NoCommandsIsExecuting.CombineLatest(canUseWithoutApprovedAccountChanged)
                                                    .Select(ReactiveHelpers.CanExecuteCombiner);
            SkipLoginCommand = ReactiveCommand.CreateFromTask(ExecuteSkipLoginCommand, canSkipLogin)
                .DisposeWith(Disposal);
            SkipLoginCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Both validation streams are combined here and the result feeds LoginCommand's
            // can-execute together with NoCommandsIsExecuting.
            var hasValidationErrors = ReactiveHelpers.IsAllValidationStatesNullOrValid(phoneNumberValidationState,
                                                                                       passwordValidationState);
            var canLogin = NoCommandsIsExecuting.CombineLatest(hasValidationErrors)
                                                .Select(ReactiveHelpers.CanExecuteCombiner);
            LoginCommand = ReactiveCommand.CreateFromTask(ExecuteLoginCommand, canLogin)
                .DisposeWith(Disposal);
            LoginCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            LoginUsingFacebookCommand = ReactiveCommand.CreateFromTask(ExecuteLoginUsingFacebookCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            LoginUsingFacebookCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            LoginUsingGoogleCommand = ReactiveCommand.CreateFromTask(ExecuteLoginUsingGoogleCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            LoginUsingGoogleCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToPasswordResetCommand = ReactiveCommand.CreateFromTask(ExecuteGoToPasswordResetCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            GoToPasswordResetCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToSignUpCommand = ReactiveCommand.CreateFromTask(ExecuteGoToSignUpCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            GoToSignUpCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToPrinoTecWebsiteCommand = ReactiveCommand.CreateFromTask(ExecuteGoToPrinoTecWebsiteCommand, NoCommandsIsExecuting)
                .DisposeWith(Disposal);
            GoToPrinoTecWebsiteCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);



            // All eight commands are passed here, including the configuration refresh, alongside
            // the NoCommandsIsExecuting gate each command uses.
            RegisterNonParallelCommands(UpdateConfigurationsCommand,
                                        SkipLoginCommand,
                                        LoginCommand,
                                        LoginUsingFacebookCommand,
                                        LoginUsingGoogleCommand,
                                        GoToPasswordResetCommand,
                                        GoToSignUpCommand,
                                        GoToPrinoTecWebsiteCommand);

            #endregion
        }

        public ValidationContext ValidationContext { get; }

        /// <summary>
        /// Non-null only when the identifier is a valid e-mail; passed to the login manager as the
        /// e-mail.
        /// </summary>
        public string? ParsedEmail => _parsedEmailOaph.Value;
        public string? PotentialPhoneNumber => _potentialPhoneNumberOaph.Value;
        /// <summary>
        /// Non-null only when the identifier parsed and passed the phone-number check; passed to
        /// the login manager as the phone number.
        /// </summary>
        public string? ParsedPhoneNumber => _parsedPhoneNumberOaph.Value;
        public string? FullPhoneNumber => _fullPhoneNumberOaph.Value;

        [Reactive]
        public string? PhoneNumberOrEmail { get; set; }
        [Reactive]
        public string? CountryCallingCode { get; set; }
        [Reactive]
        public string? Password { get; set; }
        [Reactive]
        public bool CanUseAppWithoutApprovedAccount { get; set; }
        [Reactive]
        public bool IsForgetPasswordEnabled { get; set; }

        public ReactiveCommand<Unit, Unit> UpdateConfigurationsCommand { get; }
        public ReactiveCommand<Unit, Unit> SkipLoginCommand { get; }
        public ReactiveCommand<Unit, Unit> LoginCommand { get; }
        public ReactiveCommand<Unit, Unit> LoginUsingFacebookCommand { get; }
        public ReactiveCommand<Unit, Unit> LoginUsingGoogleCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToPasswordResetCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToSignUpCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToPrinoTecWebsiteCommand { get; }

        /// <summary>
        /// The Unit parameter lets this method serve directly as the update command's result
        /// handler.
        /// </summary>
        public void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
        {
            // True only when the customization option allows it and a verified field is
            // configured: null and None give false, Phone, Email and any other value give true.
            IsForgetPasswordEnabled = _customizationOptionsManager.IsForgetPasswordEnabled &&
                                      _configurationsManager.VerifiedField switch
                                      {
                                          null => false,
                                          VerifiedField.None => false,
                                          VerifiedField.Phone or VerifiedField.Email => true,
                                          _ => true,
                                      };
        }

        private Task ExecuteUpdateConfigurationsCommand()
        {
            // Completes when the manager has its configurations; the command's subscriber then
            // refreshes the dependent properties.
            return _configurationsManager.EnsureConfigurationsLoaded();
        }

        private async Task ExecuteSkipLoginCommand()
        {
            // opened from inside as the side menu's detail, the sign-in page has nothing to go back to: the main page then
            if (!_openedFromInside || !(await NavigationService.GoBackAsync().ConfigureAwait(true)).Success)
                await NavigationService.NavigateToMainPage().ConfigureAwait(true);
        }

        private async Task ExecuteLoginCommand()
        {
            // Login runs on a thread-pool thread so the call does not block the UI, and
            // ConfigureAwait(true) resumes on the captured context because the code below sets
            // properties and navigates.
            var loginStatus = await Task.Run(() => _loginManager.Login(ParsedEmail,
                                                                       ParsedPhoneNumber,
                                                                       Password!,
                                                                       CultureManager.CurrentCountryIso2))
                .ConfigureAwait(true);
            switch (loginStatus)
            {
                case LoginStatus.LoggedIn:
                case LoginStatus.BypassVerificationAndAllowedToUseWithoutApproval:
                    // Shared success target for several other cases reached through goto, so every
                    // route into it navigates in the same way.
                    if (_openedFromInside)
                    {
                        if (string.IsNullOrWhiteSpace(_navigateToWhenDone))
                        {
                            // With no target page, going back is tried first and the main page is
                            // the fallback when going back fails.
                            if (!(await NavigationService.GoBackAsync().ConfigureAwait(true)).Success)
                                await NavigationService.NavigateToMainPage().ConfigureAwait(true);
                        }
                        else
                            await NavigationService.NavigateAsync("../" + _navigateToWhenDone).ConfigureAwait(true);
                    }
                    else
                        await NavigationService.NavigateToMainPage().ConfigureAwait(true);
                    break;

                case LoginStatus.BypassEmailOrPhoneNumberVerification:
                case LoginStatus.BypassEmailVerification:
                case LoginStatus.LoggedInButNeedsPhoneNumberValidation:
                case LoginStatus.BypassFacebookVerification:
                    {
                        // an e-mail sign-in validates the account's phone number (or its e-mail when that is what needs validating)
                        var userSettings = await _userSettingsManager.GetSettings().ConfigureAwait(true);
                        // For BypassEmailVerification no phone is sent, which makes the e-mail be
                        // the identifier to validate; otherwise the typed phone number is
                        // preferred over the stored one.
                        var phoneNumberToValidate = loginStatus == LoginStatus.BypassEmailVerification ? null : ParsedPhoneNumber ?? userSettings.PhoneNumber;
                        // The popup's result is nullable; a null result or a null success leaves
                        // the user on this page with nothing further done.
                        var result = await _popUpService.ShowResultPopUpAsync<(bool? success, string returnedEmail)?>("ResultPage_IdentifierValidation", new NavigationParameters
                        {
                            { "IsForgetPassword", false },
                            { "PhoneNumber", phoneNumberToValidate },
                            { "Email", phoneNumberToValidate is null ? ParsedEmail ?? userSettings.Email : null }
                        }).ConfigureAwait(true);
                        if (result is not null)
                        {
                            if (result.Value.success == true)
                            {
                                // A confirmed validation with no returned e-mail continues the
                                // login according to the original status; a returned e-mail is
                                // written into the field so the user can sign in with it.
                                if (string.IsNullOrWhiteSpace(result.Value.returnedEmail))
                                {
                                    // Traced outcomes: BypassEmailOrPhoneNumberVerification and
                                    // LoggedInButNeedsPhoneNumberValidation go to the success
                                    // path, BypassEmailVerification goes to the not-allowed case,
                                    // and BypassFacebookVerification, the only status left for the
                                    // third test, goes to the not-approved-yet case.
                                    if (loginStatus == LoginStatus.BypassEmailOrPhoneNumberVerification)
                                        goto case LoginStatus.LoggedIn;
                                    if (loginStatus == LoginStatus.BypassEmailVerification)
                                        goto case LoginStatus.BypassVerificationButNotAllowedToUseWithoutApproval;
                                    if (loginStatus != LoginStatus.LoggedInButNeedsPhoneNumberValidation)
                                        goto case LoginStatus.BypassVerificationButNotAllowedToUseWithoutApprovalButItsNotApprovedYet;
                                    goto case LoginStatus.LoggedIn;
                                }
                                else
                                    PhoneNumberOrEmail = result.Value.returnedEmail;
                            }
                            else if (result.Value.success == false)
                            {
                                // A failed validation shows an alert and leaves the user on the
                                // sign-in page.
                                await _pageDialogService.DisplayAlertAsync(AppResources._16,
                                                                           AppResources._160,
                                                                           AppResources._14,
                                                                           CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                            }
                        }
                    }
                    break;

                case LoginStatus.NotLoggedInInvalid:
                    // Rejected credentials show an alert; the entered values stay in place for
                    // another attempt.
                    await _pageDialogService.DisplayAlertAsync(AppResources._9,
                        AppResources._26,
                        AppResources._14,
                        CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                    break;

                case LoginStatus.BypassVerificationButNotAllowedToUseWithoutApproval:
                    // When the app may be used without an approved account, this status is treated
                    // as a successful login.
                    if (_customizationOptionsManager.CanUseAppWithoutApprovedAccount)
                        goto case LoginStatus.LoggedIn;

                    // The logout is started before the alert so it runs while the alert is shown;
                    // a missing user id is sent as 0, formatted as "0" with the invariant culture.
                    var logoutTask = Task.Run(() => _userSettingsManager.GetSettings()
                                                            .ContinueWith(async (resultTask) =>
                                                            {
                                                                await _loginManager.LogoutUsingId(resultTask.Result.UserId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
                                                            }, TaskScheduler.Default).Unwrap());

                    await _pageDialogService.DisplayAlertAsync(AppResources._9,
                        AppResources._157,
                        AppResources._14,
                        CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                    // The app is closed only after both the alert is dismissed and the logout has
                    // finished.
                    await logoutTask.ConfigureAwait(true);
                    _nativeService.CloseApp();
                    break;

                case LoginStatus.BypassVerificationButNotAllowedToUseWithoutApprovalButItsNotApprovedYet:
                    // Same handling as the previous case, with a different alert message.
                    if (_customizationOptionsManager.CanUseAppWithoutApprovedAccount)
                        goto case LoginStatus.LoggedIn;

                    logoutTask = Task.Run(() => _userSettingsManager.GetSettings()
                                                            .ContinueWith(async (resultTask) =>
                                                            {
                                                                await _loginManager.LogoutUsingId(resultTask.Result.UserId.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)).ConfigureAwait(false);
                                                            }, TaskScheduler.Default).Unwrap());

                    await _pageDialogService.DisplayAlertAsync(AppResources._9,
                        AppResources._158,
                        AppResources._14,
                        CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                    await logoutTask.ConfigureAwait(true);
                    _nativeService.CloseApp();
                    break;

                default:
                    // Any status not listed above ends in a generic error alert and no navigation.
                    await _pageDialogService.DisplayAlertAsync(AppResources._9,
                        Core.FE.Resources.AppResources.somethingWentWrong,
                        AppResources._14,
                        CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                    break;
            }
        }

        private Task ExecuteLoginUsingFacebookCommand()
        {
            return Task.CompletedTask;
        }

        private Task ExecuteLoginUsingGoogleCommand()
        {
            return Task.CompletedTask;
        }

        private Task ExecuteGoToPasswordResetCommand()
        {
            // Pushes the password reset page by name on top of this page.
            return NavigationService.NavigateAsync("Page_PasswordReset");
        }

        private Task ExecuteGoToSignUpCommand()
        {
            // Pushes the sign-up page by name on top of this page.
            return NavigationService.NavigateAsync("Page_SignUp");
        }

        private async Task ExecuteGoToPrinoTecWebsiteCommand()
        {
            try
            {
                await Browser.OpenAsync(new Uri("https://store-vendor.example/")).ConfigureAwait(true);
            }
            catch (Exception)
            {
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // Checked before base.Initialize so the base never receives null parameters.
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            base.Initialize(parameters);

            // Optional prefill values; when present they set the field and password, which in turn
            // run the parsing and validation streams.
            if (parameters.TryGetValue("Username", out string? username))
                PhoneNumberOrEmail = username;
            if (parameters.TryGetValue("Password", out string? password))
                Password = password;
            // Treated as true only when the key exists and its value is true; a missing key gives
            // false.
            _openedFromInside = parameters.TryGetValue("OpenedFromInside", out bool openedFromInside) && openedFromInside;
            if (parameters.TryGetValue("NavigateToWhenDone", out string navigateToWhenDone))
                _navigateToWhenDone = navigateToWhenDone;

            // Loads configurations when the page is first set up; errors go to the exception
            // handler.
            UpdateConfigurationsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Only back navigation is handled, so values returned by the page being left can refill
        /// the identifier and password.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                if (parameters.TryGetValue("Username", out string? username))
                    PhoneNumberOrEmail = username;
                if (parameters.TryGetValue("Password", out string? password))
                    Password = password;
            }
        }
    }
}
