/*
 * Backs a sign-up form for one of two account kinds, picked once from the customization options. A
 * normal user fills in first name, last name, email and phone. A commercial user fills in full
 * name, commercial name, activity type and phone, plus email when the sign-up field flags ask for
 * it. The constructor wires everything as Rx pipelines: a configuration load sets VerifiedField,
 * which decides whether email and phone are required; typed email and phone text are parsed into
 * derived properties; each field gets a validation rule linked to its property, and the rules
 * together gate SignUpCommand. Activity types are fetched into a keyed cache, bound to
 * ActivityTypes and picked from a popup. Signing up calls the login manager, then shows an error,
 * runs phone verification or goes back to login with the entered credentials.
 */
using Prism.Navigation;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using PrinoTec.Shared.Enums.OnlineStore;
using PrinoTec.Shared.Models.OnlineStore;
using PrinoTec.Shared.Models.Profile.OnlineStore;
using DynamicData.Binding;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Prism.Services;
using Core.Utilities;
using Core.FE.XAM.Prism.Extensions;
using PrinoTec.Shared.Resources;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using Core.FE.Utilities;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.States;
using System.Reactive;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using StoreApp.Forms.Extensions;

namespace StoreApp.Forms.ViewModels.Pages
{
    /// <summary>
    /// Implements IValidatableViewModel through the ValidationContext property at the bottom, which
    /// the constructor creates before any rule is linked. Every subscription made in the
    /// constructor is tied to Disposal, so the pipelines live as long as the view model.
    /// </summary>
    public class SignUpPageViewModel : ReactivePageViewModel, ReactiveUI.Validation.Abstractions.IValidatableViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IPopUpService _popUpService;
        private readonly IConfigurationsManager _configurationsManager;
        private readonly IOnlineStoreCustomerService _onlineStoreCustomerService;
        private readonly ILoginManager _loginManager;
        /// <summary>
        /// Each ObservableAsPropertyHelper field is assigned through an out parameter of ToProperty
        /// in the constructor, so it must stay readonly and be set only there; its public getter
        /// reads Value.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _parsedEmailOaph;
        private readonly ObservableAsPropertyHelper<bool> _isEmailRequiredOaph;
        private readonly ObservableAsPropertyHelper<string> _potentialPhoneNumberOaph;
        private readonly ObservableAsPropertyHelper<string> _parsedPhoneNumberOaph;
        private readonly ObservableAsPropertyHelper<string> _fullPhoneNumberOaph;
        private readonly ObservableAsPropertyHelper<bool> _isPhoneNumberRequiredOaph;
        /// <summary>
        /// Holds the loaded activity types keyed by ActivityId, so reloading with EditDiff updates,
        /// adds or removes by key instead of rebuilding the list. It is disposed in
        /// ReleaseManagedResources.
        /// </summary>
        private readonly SourceCache<ActivityType, string> _activityTypesCache;
        /// <summary>
        /// UI-bound, read-only view of the cache, filled through Bind on the main thread; it is
        /// also watched to re-resolve SelectedActivityType against the loaded items.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ActivityType> _activityTypes;
        /// <summary>
        /// Cache key: two activity types with the same ActivityId occupy one slot, so a later
        /// duplicate replaces the earlier one.
        /// </summary>
        private static readonly Func<ActivityType, string> _activityTypeKeySelector = x => x.ActivityId;
        /// <summary>
        /// Used by EditDiff to decide whether an incoming item whose key already exists differs
        /// from the cached one and must be replaced.
        /// </summary>
        private static readonly Func<ActivityType, ActivityType, bool> _activityTypeEqualityComparer =
            (first, second) => first == second;

        /// <summary>
        /// Exposed as IEnumerable so the popup selector and bindings read the bound collection
        /// without being able to change it.
        /// </summary>
        public IEnumerable<ActivityType> ActivityTypes
        {
            get { return _activityTypes; }
        }
        /// <summary>
        /// The visibility flags below are computed once in the constructor from UserType and
        /// SignUpFields and never recomputed, so changing UserType later does not change which
        /// fields show or which rules apply.
        /// </summary>
        public bool IsFullNameVisible { get; }
        public bool IsFirstNameVisible { get; }
        public bool IsLastNameVisible { get; }
        public bool IsCommercialVisible { get; }
        public bool IsActivityTypesVisible { get; }
        public bool IsEmailVisible { get; }
        public bool IsPhoneNumberVisible { get; }

        /// <summary>
        /// False until VerifiedField contains the Email flag, and always false while the email
        /// field is hidden.
        /// </summary>
        public bool IsEmailRequired
        {
            get { return _isEmailRequiredOaph.Value; }
        }

        /// <summary>
        /// The typed Email when it is non-blank and passes IsValidEmail, otherwise null.
        /// </summary>
        public string ParsedEmail
        {
            get { return _parsedEmailOaph.Value; }
        }

        /// <summary>
        /// True whenever the phone field is visible; the VerifiedField Phone flag can only add to a
        /// result that is already true for both user types.
        /// </summary>
        public bool IsPhoneNumberRequired
        {
            get { return _isPhoneNumberRequiredOaph.Value; }
        }

        /// <summary>
        /// Result of GetParsedPhoneNumber on the typed number with the current culture's native
        /// digits and the calling code; it may be null, which ParsedPhoneNumber treats as invalid.
        /// </summary>
        public string PotentialPhoneNumber
        {
            get { return _potentialPhoneNumberOaph.Value; }
        }

        /// <summary>
        /// PotentialPhoneNumber when it passes IsValidPhoneNumber with a length of 10, otherwise
        /// null. This is the value sent on sign-up and passed to verification.
        /// </summary>
        public string ParsedPhoneNumber
        {
            get { return _parsedPhoneNumberOaph.Value; }
        }

        /// <summary>
        /// Calling code followed by ParsedPhoneNumber; a null parsed number interpolates as empty,
        /// so with "+20" and no valid number this is just "+20".
        /// </summary>
        public string FullPhoneNumber
        {
            get { return _fullPhoneNumberOaph.Value; }
        }
        /// <summary>
        /// Set in the constructor to Commercial when the allowed user types include that flag, else
        /// Normal; ExecuteSignUpCommand reads it again with HasFlag to choose the sign-up path.
        /// </summary>
        public PrinoTec.Shared.Enums.OnlineStore.UserType UserType { get; set; }
        public PrinoTec.Shared.Enums.OnlineStore.CommercialCustomerType CustomerType { get; set; }
        /// <summary>
        /// Null until the first configuration load completes; the email and phone requirement
        /// streams start from that null value.
        /// </summary>
        [Reactive] public VerifiedField? VerifiedField { get; set; }
        [Reactive] public string FullName { get; set; }
        [Reactive] public string FirstName { get; set; }
        [Reactive] public string LastName { get; set; }
        [Reactive] public string CommercialName { get; set; }
        /// <summary>
        /// Set only through the activity type popup or by re-resolving to the matching cached
        /// instance. Its rule treats null as invalid, and ExecuteSignUpCommand reads its ActivityId
        /// on the commercial path.
        /// </summary>
        [Reactive] public ActivityType? SelectedActivityType { get; private set; }
        public string SalesmanCode { get; set; }
        [Reactive] public string Email { get; set; }
        [Reactive] public string PhoneNumber { get; set; }
        /// <summary>
        /// Prefix fed to phone parsing and to FullPhoneNumber; the constructor sets a default, and
        /// any change re-runs both.
        /// </summary>
        [Reactive] public string CountryCallingCode { get; set; }
        [Reactive] public bool ShowCountryCode { get; set; }
        [Reactive] public string Password { get; set; }
        [Reactive] public string ConfirmPassword { get; set; }
        /// <summary>
        /// Carried between sign-up attempts: the commercial path passes the current value into the
        /// address popup and stores whatever address it returns.
        /// </summary>
        [Reactive] public CustomerAddress? Address { get; set; }
        /// <summary>
        /// Output is the fetched list, which a subscription in the constructor diffs into the
        /// cache; the command itself does not touch the cache.
        /// </summary>
        public ReactiveCommand<Unit, IEnumerable<ActivityType>> LoadActivityTypesCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToActivityTypesSelectorCommand { get; }
        public ReactiveCommand<Unit, Unit> SignUpCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToLoginCommand { get; }

        public SignUpPageViewModel(Core.Utilities.Abstractions.Interfaces.IExceptionHandler exceptionHandler, ICultureManager cultureManager, INavigationService navigationService, IPageDialogService pageDialogService, IPopUpService popUpService, ICustomizationOptionsManager customizationOptionsManager, IConfigurationsManager configurationsManager, IOnlineStoreCustomerService onlineStoreCustomerService, ILoginManager loginManager) : base(exceptionHandler, cultureManager, navigationService)
        {
            // The cache must exist before the binding pipeline below connects to it, and
            // ValidationContext must exist before any LinkValidationStateAndValidationRule call.
            _activityTypesCache = new SourceCache<ActivityType, string>(_activityTypeKeySelector);
            ValidationContext = new ValidationContext();
            {
                // Checked by hand because it is only read during construction and never stored in
                // a field.
                if (customizationOptionsManager is null)
                {
                    throw new ArgumentNullException(nameof(customizationOptionsManager));
                }

                _pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
                _popUpService = popUpService ?? throw new ArgumentNullException(nameof(popUpService));
                _configurationsManager = configurationsManager ?? throw new ArgumentNullException(nameof(configurationsManager));
                _onlineStoreCustomerService = onlineStoreCustomerService ?? throw new ArgumentNullException(nameof(onlineStoreCustomerService));
                _loginManager = loginManager ?? throw new ArgumentNullException(nameof(loginManager));

                // WhenAnyValue emits the current value on subscription and then every change. The
                // validation rules below rely on that first emission when they use Skip(1), which
                // drops it so no message shows before the user edits.
                var appVerifiedFieldChanged = this.WhenAnyValue(vm => vm.VerifiedField);

                var fullNameChanged = this.WhenAnyValue(vm => vm.FullName);
                var firstNameChanged = this.WhenAnyValue(vm => vm.FirstName);
                var lastNameChanged = this.WhenAnyValue(vm => vm.LastName);

                var commercialNameChanged = this.WhenAnyValue(vm => vm.CommercialName);
                var selectedActivityTypeChanged = this.WhenAnyValue(vm => vm.SelectedActivityType);

                var emailObs = this.WhenAnyValue(vm => vm.Email);

                var phoneNumberChanged = this.WhenAnyValue(vm => vm.PhoneNumber);
                var countryCallingCodeChanged = this.WhenAnyValue(vm => vm.CountryCallingCode);

                var passwordChanged = this.WhenAnyValue(vm => vm.Password);
                var confirmPasswordChanged = this.WhenAnyValue(vm => vm.ConfirmPassword);

                // Runs the configuration load once at start and again on each
                // ConfigurationsUpdated event. The load runs on a background task; the result is
                // moved back to the main thread before VerifiedField is written, because that
                // write drives UI-bound OAPHs. Errors go to the exception handler and end this
                // subscription, so later update events are no longer handled after a failure.
                Observable
                    .FromEventPattern<EventHandler, EventArgs>(eh => _configurationsManager.ConfigurationsUpdated += eh,
                                                               eh => _configurationsManager.ConfigurationsUpdated -= eh)
                    .Select(_ => Unit.Default).StartWith(Unit.Default) // VerifiedField known when the form opens
                    .SelectMany(_ => Task.Run(() => _configurationsManager.EnsureConfigurationsLoaded()).ToObservable())
                    .Select(_ => Unit.Default)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(UpdateConfigurationPropertiesFromConfigurationManager, ExceptionHandler.Handle)
                    .DisposeWith(Disposal);

                // Set after the phone pipelines are declared but before anything subscribes to
                // them, so their first evaluation already sees this prefix.
                CountryCallingCode = "+20";
                ShowCountryCode = customizationOptionsManager.ShowCountryCode;
                // A commercial-capable configuration always wins: when both user types are
                // allowed, the form is the commercial one.
                UserType = customizationOptionsManager.AllowedUserTypes.HasFlag(PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial)
                    ? PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial
                    : PrinoTec.Shared.Enums.OnlineStore.UserType.Normal;
                CustomerType = customizationOptionsManager.CustomerType;

                // The switch arms set normal users to first/last name and email, and commercial
                // users to full name, commercial name and activity type; the default arm covers
                // any other UserType value.
                IsFullNameVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => false,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => true,
                    _ => false,
                };
                IsFirstNameVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => true,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => false,
                    _ => false,
                };
                IsLastNameVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => true,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => false,
                    _ => false,
                };

                IsCommercialVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => false,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => true,
                    _ => false,
                };
                IsActivityTypesVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => false,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => true,
                    _ => false,
                };
                // The SignUpFields flag can turn email on for a commercial user; it cannot hide
                // email for a normal user.
                IsEmailVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => true,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => false,
                    _ => false,
                } || customizationOptionsManager.SignUpFields.HasFlag(PrinoTec.Shared.Enums.OnlineStore.VerifiedField.Email);

                // Both known user types map to true here, so with UserType set just above to one
                // of them the phone field is visible whatever SignUpFields holds.
                IsPhoneNumberVisible = UserType switch
                {
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => true,
                    PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => true,
                    _ => false,
                } || customizationOptionsManager.SignUpFields.HasFlag(PrinoTec.Shared.Enums.OnlineStore.VerifiedField.Phone);

                // Returns false while email is hidden, so a hidden field is never required. The
                // initial null VerifiedField also yields false until configurations arrive.
                var isEmailRequiredChanged = appVerifiedFieldChanged
                    .Select(verifiedField => IsEmailVisible
                        ? verifiedField is not null && verifiedField.Value.HasFlag(PrinoTec.Shared.Enums.OnlineStore.VerifiedField.Email)
                        : false);

                // Scheduled on the main thread because VerifiedField can change after a background
                // load and this property is bound to the view.
                isEmailRequiredChanged
                    .ToProperty(this, vm => vm.IsEmailRequired, out _isEmailRequiredOaph, scheduler: RxApp.MainThreadScheduler)
                    .DisposeWith(Disposal);

                // Errors raised inside the OAPH pipeline are routed to the base Exceptions sink
                // instead of surfacing as unhandled.
                _isEmailRequiredOaph
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                // Combining with the email stream only makes this emit after both sources have
                // produced a value; the result itself is computed from the verified field in Item2
                // and UserType.
                var isPhoneNumberRequiredChanged = isEmailRequiredChanged
                    .CombineLatest(appVerifiedFieldChanged)
                    .Select(changed =>
                    {
                        if (!IsPhoneNumberVisible)
                            return false;

                        // Both known user types count as verified by the API, so for them this is
                        // true and the phone number is required whenever it is visible.
                        var apiVerified = UserType switch
                        {
                            PrinoTec.Shared.Enums.OnlineStore.UserType.Normal => true,
                            PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial => true,
                            _ => false,
                        };
                        var appVerified = (changed.Item2 is not null && changed.Item2.Value.HasFlag(PrinoTec.Shared.Enums.OnlineStore.VerifiedField.Phone));
                        return apiVerified || appVerified;
                    });

                isPhoneNumberRequiredChanged
                    .ToProperty(this, vm => vm.IsPhoneNumberRequired, out _isPhoneNumberRequiredOaph, scheduler: RxApp.MainThreadScheduler)
                    .DisposeWith(Disposal);

                _isPhoneNumberRequiredOaph
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                // Pushes cache changes onto the main thread before binding, because _activityTypes
                // is read by the UI. DisposeMany disposes any removed item that implements
                // IDisposable; the empty onNext only keeps the pipeline subscribed.
                _activityTypesCache
                    .Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(out _activityTypes)
                    .DisposeMany()
                    .Subscribe(_ => { }, ExceptionHandler.Handle)
                    .DisposeWith(Disposal);

                // Whenever the loaded list or the selection changes, swaps the selection for the
                // cached instance with the same ActivityId. If no match exists, for example before
                // the list loads, the current selection is left as it is rather than cleared.
                _activityTypes
                    .ToObservableChangeSet()
                    .ToCollection()
                    .CombineLatest(selectedActivityTypeChanged)
                    .Subscribe(changed =>
                    {
                        var selectedActivityType = changed.Item1
                                                     .FirstOrDefault(activityType => string.Equals(changed.Item2?.ActivityId, activityType.ActivityId));
                        if (selectedActivityType is not null)
                            SelectedActivityType = selectedActivityType;
                    },
                    ExceptionHandler.Handle)
                    .DisposeWith(Disposal);

                // Blank input and input that fails IsValidEmail both map to null, so ParsedEmail
                // never holds an invalid address.
                var parsedEmailChanged = emailObs
                   .Select(email => !string.IsNullOrWhiteSpace(email)
                       ? !ValidationUtilities.IsValidEmail(email)
                          ? null
                          : email
                       : null);

                parsedEmailChanged.ToProperty(this, vm => vm.ParsedEmail, out _parsedEmailOaph, scheduler: RxApp.MainThreadScheduler)
                                  .DisposeWith(Disposal);

                _parsedEmailOaph
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                // Re-parses whenever the calling code or the typed number changes. CombineLatest
                // waits until both have emitted once, which WhenAnyValue does immediately on
                // subscription.
                var potentialPhoneNumberChanged = countryCallingCodeChanged.CombineLatest(phoneNumberChanged)
                                                                         .Select(changed => ValidationUtilities.GetParsedPhoneNumber(changed.Item2, CultureManager.CurrentCulture.NumberFormat.NativeDigits, changed.Item1));

                potentialPhoneNumberChanged.ToProperty(this, vm => vm.PotentialPhoneNumber, out _potentialPhoneNumberOaph, scheduler: RxApp.MainThreadScheduler)
                                           .DisposeWith(Disposal);

                _potentialPhoneNumberOaph
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                // Keeps the parsed number only when it is non-null and passes the 10-digit length
                // check; every other case becomes null.
                var parsedPhoneNumberChanged = potentialPhoneNumberChanged
                    .Select(potentialPhoneNumber => !(potentialPhoneNumber is null || !ValidationUtilities.IsValidPhoneNumber(potentialPhoneNumber, phoneNumberLength: 10))
                                                       ? potentialPhoneNumber
                                                       : null);

                // No scheduler is given here or for FullPhoneNumber, so these OAPHs use
                // ToProperty's default scheduling, unlike the email and required flags above.
                parsedPhoneNumberChanged.ToProperty(this, vm => vm.ParsedPhoneNumber, out _parsedPhoneNumberOaph)
                                        .DisposeWith(Disposal);

                _parsedPhoneNumberOaph
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                // Recombines the calling code with the parsed number, so FullPhoneNumber updates
                // when either the code or the typed number changes.
                var fullPhoneNumberChanged = countryCallingCodeChanged.CombineLatest(parsedPhoneNumberChanged)
                                                                     .Select(changed => $"{changed.Item1}{changed.Item2}");

                fullPhoneNumberChanged.ToProperty(this, vm => vm.FullPhoneNumber, out _fullPhoneNumberOaph)
                                      .DisposeWith(Disposal);

                _fullPhoneNumberOaph
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);


                #region FullName Validation Rule

                // Pattern shared by the visible-field rules: Skip(1) ignores the initial value, so
                // no error appears until the user edits; StartWith marks the field invalid with an
                // empty message, which keeps the form invalid without showing text. A hidden field
                // gets a single Valid state, so it never blocks sign-up.
                IObservable<IValidationState> fullNameValidationRule =
                    IsFullNameVisible
                    ? fullNameChanged
                    .Skip(1)
                    .Select(fullName =>
                    {
                        if (!string.IsNullOrWhiteSpace(fullName))
                        {
                            return ValidationState.Valid;
                        }

                        IValidationState validState = new ValidationState(false, AppResources._165);

                        return validState;
                    })
                    .StartWith(new ValidationState(false, string.Empty))
                    : Observable
                    .Return<IValidationState>(ValidationState.Valid);


                // Links the rule to FullName for the view's validation display. The same
                // observable is also combined into the form-wide check further down.
                this.LinkValidationStateAndValidationRule(vm => vm.FullName,
                                                         fullNameValidationRule)
                    .DisposeWith(Disposal);

                #endregion FullName Validation Rule

                #region FirstName Validation Rule

                IObservable<IValidationState> firstNameValidationRule =
                    IsFirstNameVisible
                    ? firstNameChanged
                    .Skip(1)
                    .Select(firstName =>
                    {
                        if (!string.IsNullOrWhiteSpace(firstName))
                        {
                            return ValidationState.Valid;
                        }

                        IValidationState validState = new ValidationState(false, AppResources._15);

                        return validState;
                    })
                    .StartWith(new ValidationState(false, string.Empty))
                    : Observable
                    .Return<IValidationState>(ValidationState.Valid);


                this.LinkValidationStateAndValidationRule(vm => vm.FirstName,
                                                         firstNameValidationRule)
                    .DisposeWith(Disposal);

                #endregion FirstName Validation Rule

                #region LastName Validation Rule

                IObservable<IValidationState> lastNameValidationRule =
                    IsLastNameVisible
                    ? lastNameChanged
                    .Skip(1)
                    .Select(lastName =>
                    {
                        if (!string.IsNullOrWhiteSpace(lastName))
                        {
                            return ValidationState.Valid;
                        }

                        IValidationState validState = new ValidationState(false, AppResources._17);

                        return validState;
                    })
                    .StartWith(new ValidationState(false, string.Empty))
                    : Observable.Return<IValidationState>(ValidationState.Valid);

                this.LinkValidationStateAndValidationRule(vm => vm.LastName,
                                                         lastNameValidationRule)
                    .DisposeWith(Disposal);

                #endregion LastName Validation Rule

                #region CommercialName Validation Rule

                IObservable<IValidationState> commercialNameValidationRule =
                    IsCommercialVisible
                    ? commercialNameChanged
                    .Skip(1)
                    .Select(commercialName =>
                    {
                        if (!string.IsNullOrWhiteSpace(commercialName))
                        {
                            return ValidationState.Valid;
                        }


                        // The empty-name message depends on the configured commercial customer
                        // type, with a general message for any other type.
                        var errorMessage = customizationOptionsManager.CustomerType switch
                        {
                            CommercialCustomerType.RealEstate => AppResources._262,
                            CommercialCustomerType.Corporate => AppResources._264,
                            CommercialCustomerType.Business => AppResources._263,
                            _ => AppResources._166,
                        };

                        IValidationState validState = new ValidationState(false, errorMessage);

                        return validState;
                    })
                    .StartWith(new ValidationState(false, string.Empty))
                    : Observable
                    .Return<IValidationState>(ValidationState.Valid);

                this.LinkValidationStateAndValidationRule(vm => vm.CommercialName,
                                                         commercialNameValidationRule)
                    .DisposeWith(Disposal);

                #endregion CommercialName Validation Rule

                #region SelectedActivityType Validation Rule

                // Null is the only invalid selection; the popup and the re-resolving subscription
                // are the only ways to set it.
                IObservable<IValidationState> selectedActivityTypeValidationRule =
                    IsActivityTypesVisible
                    ? selectedActivityTypeChanged
                    .Skip(1)
                    .Select(selectedActivityType =>
                    {
                        if (selectedActivityType is not null)
                        {
                            return ValidationState.Valid;
                        }

                        IValidationState validState = new ValidationState(false, AppResources._167);

                        return validState;
                    })
                    .StartWith(new ValidationState(false, string.Empty))
                    : Observable
                    .Return<IValidationState>(ValidationState.Valid);

                this.LinkValidationStateAndValidationRule(vm => vm.SelectedActivityType,
                                                         selectedActivityTypeValidationRule)
                    .DisposeWith(Disposal);

                #endregion SelectedActivityType Validation Rule

                #region Email Validation Rule

                // Switch resubscribes whenever the requirement flag changes: a required field
                // validates each later edit, with one message for blank and another for a
                // malformed address, and a not-required field becomes Valid at once. The required
                // branch has no StartWith, so after switching to it nothing is emitted until the
                // next edit.
                IObservable<IValidationState> emailValidationRule =
                    IsEmailVisible
                    ? isEmailRequiredChanged
                    .Select(isEmailRequired =>
                    {
                        return isEmailRequired
                               ? emailObs
                               .Skip(1)
                               .Select(email =>
                               {
                                   if (!string.IsNullOrWhiteSpace(email))
                                   {
                                       if (!ValidationUtilities.IsValidEmail(email))
                                       {
                                           IValidationState notValidState = new ValidationState(false, AppResources._19);

                                           return notValidState;
                                       }

                                       return ValidationState.Valid;
                                   }
                                   else
                                   {
                                       IValidationState notValidState = new ValidationState(false, AppResources._18);

                                       return notValidState;
                                   }
                               })
                               : Observable
                               .Return<IValidationState>(ValidationState.Valid);
                    })
                    .Switch()
                    : Observable.Return<IValidationState>(ValidationState.Valid);

                this.LinkValidationStateAndValidationRule(vm => vm.Email,
                                                         emailValidationRule)
                    .DisposeWith(Disposal);

                #endregion Email Validation Rule

                #region PhoneNumber Validation Rule

                // SkipWhile holds back every state until the user has typed a non-blank number;
                // from then on even a blank entry is validated. Only the StartWith state is
                // emitted before that, so the field is invalid but silent.
                IObservable<IValidationState> phoneNumberValidationRule =
                    IsPhoneNumberVisible
                    ? countryCallingCodeChanged
                    .CombineLatest(phoneNumberChanged)
                    .SkipWhile(changed => string.IsNullOrWhiteSpace(changed.Item2))
                    .Select(changed =>
                    {
                        var parsedPhoneNumber = ValidationUtilities.GetParsedPhoneNumber(changed.Item2, CultureManager.CurrentCulture.NumberFormat.NativeDigits, changed.Item1);
                        // A number that cannot be parsed gets a different message from one that
                        // parses but fails the 10-digit check.
                        if (parsedPhoneNumber is null)
                        {
                            IValidationState notValidState = new ValidationState(false, AppResources._53);

                            return notValidState;
                        }

                        if (!ValidationUtilities.IsValidPhoneNumber(parsedPhoneNumber, phoneNumberLength: 10))
                        {
                            IValidationState notValidState = new ValidationState(false, AppResources._91);

                            return notValidState;
                        }

                        return ValidationState.Valid;
                    })
                    .StartWith(new ValidationState(false, string.Empty))
                    : Observable
                    .Return<IValidationState>(ValidationState.Valid);

                this.LinkValidationStateAndValidationRule(vm => vm.PhoneNumber,
                                                         phoneNumberValidationRule)
                    .DisposeWith(Disposal);

                #endregion PhoneNumber Validation Rule

                #region Password Validation Rule

                // Typed as nullable IValidationState; the form-wide check drops null states and
                // treats any null state as valid.
                IObservable<IValidationState?> passwordValidationRule =
                    passwordChanged
                    .Skip(1)
                    .Select(password =>
                    {
                        if (string.IsNullOrWhiteSpace(password))
                        {
                            IValidationState notValidState = new ValidationState(false, AppResources._20);

                            return notValidState;
                        }

                        // Minimum length is 6: "abc12" (5 characters) fails here, "abc123" passes.
                        if (password.Length < 6)
                        {
                            IValidationState notValidState = new ValidationState(false, AppResources._21);

                            return notValidState;
                        }

                        return ValidationState.Valid;
                    })
                    .StartWith(new ValidationState(false, string.Empty));

                this.LinkValidationStateAndValidationRule(vm => vm.Password,
                                                         passwordValidationRule)
                    .DisposeWith(Disposal);

                // Re-evaluates when either password changes, so editing Password after
                // ConfirmPassword updates the match result. Skip(2) drops the first two combined
                // pairs, and StartWith keeps the field invalid and silent until then. The
                // comparison is ordinal and case-sensitive.
                IObservable<IValidationState> confirmPasswordValidationRule =
                    passwordChanged
                    .CombineLatest(confirmPasswordChanged)
                    .Skip(2)
                    .Select(changed =>
                    {
                        if (string.IsNullOrWhiteSpace(changed.Item2))
                        {
                            IValidationState notValidState = new ValidationState(false, AppResources._22);

                            return notValidState;
                        }
                        else if (string.Equals(changed.Item1, changed.Item2))
                        {
                            return ValidationState.Valid;
                        }

                        IValidationState validState = new ValidationState(false, AppResources._23);

                        return validState;
                    })
                    .StartWith(new ValidationState(false, string.Empty));

                this.LinkValidationStateAndValidationRule(vm => vm.ConfirmPassword,
                                                         confirmPasswordValidationRule)
                    .DisposeWith(Disposal);
                #endregion

                // Created before the subscriptions that consume its results, so the first
                // execution below is observed.
                LoadActivityTypesCommand = ReactiveCommand.CreateFromTask(ExecuteLoadActivityTypesCommand)
                                                   .DisposeWith(Disposal);
                LoadActivityTypesCommand
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                LoadActivityTypesCommand
                    .Subscribe(activityTypes =>
                    {
                        // A null result is treated as an empty list, which makes EditDiff remove
                        // every cached activity type.
                        _activityTypesCache
                            .EditDiff(activityTypes ?? Array.Empty<ActivityType>(), _activityTypeEqualityComparer);
                    },
                    ExceptionHandler.Handle)
                    .DisposeWith(Disposal);
                // Activity types are fetched only for the commercial form; the normal form never
                // loads them.
                if (IsActivityTypesVisible)
                {
                    LoadActivityTypesCommand.Execute()
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
                }
                // Opens the popup only while NoCommandsIsExecuting allows it.
                GoToActivityTypesSelectorCommand = ReactiveCommand.CreateFromTask(ExecuteGoToActivityTypesSelectorCommand, NoCommandsIsExecuting)
                                                                  .DisposeWith(Disposal);
                GoToActivityTypesSelectorCommand
                    .ThrownExceptions
                    .Subscribe(Exceptions)
                    .DisposeWith(Disposal);

                // CombineLatest over the nine rules emits only after every rule has emitted at
                // least once; null states are filtered out.
                var isFormValidChanged = new[]
                {
                    fullNameValidationRule,
                    firstNameValidationRule,
                    lastNameValidationRule,
                    commercialNameValidationRule,
                    selectedActivityTypeValidationRule,
                    emailValidationRule,
                    phoneNumberValidationRule,
                    passwordValidationRule,
                    confirmPasswordValidationRule,
                }
                .CombineLatest()
                .Select(changed => changed.Where(x => x is not null)
                                          .ToList());

                // Sign-up is gated both by the form check, where every remaining state must be
                // valid, and by NoCommandsIsExecuting, merged through
                // ReactiveHelpers.CanExecuteCombiner.
                var canSignUpChanged = NoCommandsIsExecuting
                                      .CombineLatest(isFormValidChanged.Select(changed =>
                                      {
                                          return changed
                                          .All(validationObj => validationObj is not null ? validationObj.IsValid : true);
                                      }))
                                      .Select(ReactiveHelpers.CanExecuteCombiner);

                SignUpCommand = ReactiveCommand.CreateFromTask(ExecuteSignUpCommand, canSignUpChanged)
                                               .DisposeWith(Disposal);
                SignUpCommand
                   .ThrownExceptions
                   .Subscribe(Exceptions)
                   .DisposeWith(Disposal);
            }

            GoToLoginCommand = ReactiveCommand.CreateFromTask(ExecuteGoToLoginCommand, NoCommandsIsExecuting)
                                              .DisposeWith(Disposal);
            GoToLoginCommand
                .ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // Hands all four commands to the base class's RegisterNonParallelCommands; the GoTo
            // and sign-up commands also take NoCommandsIsExecuting as their can-execute input.
            RegisterNonParallelCommands(LoadActivityTypesCommand,
                                       GoToActivityTypesSelectorCommand,
                                       SignUpCommand,
                                       GoToLoginCommand);
        }

        private async Task<IEnumerable<ActivityType>> ExecuteLoadActivityTypesCommand()
        {
            // ConfigureAwait(false) is fine here because the result is consumed through the
            // command's subscription, and the cache binding marshals to the main thread.
            return await _onlineStoreCustomerService.GetAllActivityTypes()
                            .ConfigureAwait(false);
        }
        private async Task ExecuteGoToActivityTypesSelectorCommand()
        {
            // Shows the bound list in a searchable popup, keyed by ActivityId and labelled by
            // ActivityName; it resumes on the captured context so SelectedActivityType is set
            // there.
            var selectActivityTypeResult = await _popUpService.PromptSelectSingle(ActivityTypes, isSearchable: true, activityType => activityType.ActivityId, activityType => activityType.ActivityName)
                                                              .ConfigureAwait(true);

            // A dismissed popup leaves the previous selection unchanged.
            if (selectActivityTypeResult
                .IsSelected)
            {
                var selectedActivityType = selectActivityTypeResult
                                        .SelectedValue;
                SelectedActivityType = selectedActivityType;
            }
        }

        /// <summary>
        /// Picks the sign-up path from UserType. The result defaults to the zero value of
        /// SignUpStatus with no validation time, and each branch replaces it before the outcome
        /// handling at the end.
        /// </summary>
        private async Task ExecuteSignUpCommand()
        {
            (SignUpStatus SignUpStatus, int? ValidationTime) signUpResult = default;


            if (UserType.HasFlag(PrinoTec.Shared.Enums.OnlineStore.UserType.Normal))
            {
                // The manager call runs on a background task; ConfigureAwait(true) brings
                // execution back to resume UI work afterwards. The normal account is sent with the
                // parsed phone number and a NotRequested commercial status.
                signUpResult = await Task.Run(() => _loginManager.SignUp(new UserInfo
                {
                    FirstName = FirstName,
                    LastName = LastName,
                    Email = Email,
                    PhoneNumber = ParsedPhoneNumber,
                    Password = Password,
                    CommercialCustomerRequestStatus = (int)CommercialCustomerRequestStatus.NotRequested
                }))
                .ConfigureAwait(true);
            }
            else if (UserType.HasFlag(PrinoTec.Shared.Enums.OnlineStore.UserType.Commercial))
            {
                // Preset to failure so the tuple holds a defined status before the address step.
                signUpResult = (SignUpStatus.SignUpFailed, default);

                // The commercial path collects an address first through a non-cancellable popup,
                // seeded with any address from an earlier attempt.
                var dialogResult = await _popUpService.ShowResultPopUpAsync<(bool IsDone, object Result)?>("ResultPage_AddNewAddress",
                        new NavigationParameters
                    {
                        { "CustomerAddress", Address }, // the key that ResultPage_AddNewAddress reads a CustomerAddress under
                        { "IsPartOfSignUpProcess", true },
                        { "IsCancellable", false }
                    })
                .ConfigureAwait(true);

                // If the popup returns nothing, is not done, or gives back something other than a
                // CustomerAddress, the method returns here with no alert and no navigation, and
                // the command completes.
                if (dialogResult is null || !dialogResult.Value.IsDone || dialogResult.Value.Result is not CustomerAddress newCustomerAddress) return;
                Address = newCustomerAddress;

                // The commercial request is sent with Waiting status, the culture's country code,
                // the new address as its single address, and the selected activity's id; the
                // customer type code passed is RealEstate.
                signUpResult = await Task.Run(() => _loginManager.CommercialSignUp(new CommercialUserInfo
                {
                    Name = FullName,
                    Email = Email,
                    PhoneNumber = ParsedPhoneNumber,
                    CountryCode = CultureManager.CurrentCountryIso2,
                    Password = Password,
                    CommercialCustomerRequestStatus = (int)CommercialCustomerRequestStatus.Waiting,
                    CommercialCustomerInfo = new CommercialCustomerInfo(CommercialName,
                                                                        commercialCustomerId: null,
                                                                        (int)CommercialCustomerType.RealEstate,
                                                                        customerAddress: new CustomerAddress[] { Address },
                                                                        SelectedActivityType.ActivityId)
                })).ConfigureAwait(true);

            }
            else
            {
                signUpResult.SignUpStatus = SignUpStatus.SignUpFailed;
            }

            // Any status other than the two success values shows an alert whose message is mapped
            // from the status, with a general message for unmapped codes.
            if (signUpResult.SignUpStatus is not SignUpStatus.SignUpSuccess and not SignUpStatus.SignUpSuccessPhoneVerificationRequired)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources._16,
                                            signUpResult.SignUpStatus switch
                                            {
                                                SignUpStatus.SignUpFailed => Core.FE.Resources.AppResources.somethingWentWrong,
                                                SignUpStatus.SignUpFailedEmailAndPhoneNumberAlreadyExists or SignUpStatus.SignUpFailedEmailAlreadyExists or SignUpStatus.SignUpFailedPhoneNumberAlreadyExists => AppResources._159,
                                                SignUpStatus.InvalidUsernameOrPassword => AppResources._30,
                                                SignUpStatus.NoUserFound => AppResources._31,
                                                SignUpStatus.SignUpFailedPhoneNumberEmpty => AppResources._53,
                                                _ => Core.FE.Resources.AppResources.somethingWentWrong
                                            },
                                            AppResources._14,
                                            flowDirection: CultureManager.GetPrismFlowDirection())
                    .ConfigureAwait(true);
                // After the alert, unknown-user, bad-credentials and already-exists failures go
                // back to login; any other failure keeps the user on the form to retry.
                switch (signUpResult.SignUpStatus)
                {
                    case SignUpStatus.NoUserFound:
                        await GoToLogin()
                            .ConfigureAwait(true);
                        break;
                    case SignUpStatus.InvalidUsernameOrPassword:
                        await GoToLogin()
                            .ConfigureAwait(true);
                        break;
                    case SignUpStatus.SignUpFailedEmailAndPhoneNumberAlreadyExists:
                    case SignUpStatus.SignUpFailedEmailAlreadyExists:
                    case SignUpStatus.SignUpFailedPhoneNumberAlreadyExists:
                        await GoToLogin()
                            .ConfigureAwait(true);
                        break;
                    default:
                        break;
                }
            }
            else if (signUpResult.SignUpStatus is SignUpStatus.SignUpSuccessPhoneVerificationRequired)
            {
                // Phone verification is done in a popup that receives the parsed phone number and
                // the validation time returned by sign-up.
                var identifierValidationResult = await _popUpService.ShowResultPopUpAsync<(bool? Confirmed, string? EnteredCode)?>(
                    "ResultPage_IdentifierValidation",
                    new NavigationParameters
                    {
                        { "IsForgetPassword", false },
                        { "PhoneNumber", ParsedPhoneNumber },
                        { "ValidationTime", signUpResult.ValidationTime },
                    })
                .ConfigureAwait(true);

                // A null result or a null Confirmed value, for example a dismissed popup, leaves
                // the user on the form without navigating.
                if (identifierValidationResult?.Confirmed is not null)
                {
                    // Confirmed true goes straight to login. False first shows an alert and then
                    // also goes to login.
                    if (identifierValidationResult.Value.Confirmed.Value)
                    {
                        await GoToLogin()
                            .ConfigureAwait(true);
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources._16,
                        AppResources._160,
                        AppResources._14,
                        flowDirection: CultureManager.GetPrismFlowDirection())
                            .ConfigureAwait(true);

                        await GoToLogin()
                            .ConfigureAwait(true);
                    }
                }
            }
            else
            {
                // Plain SignUpSuccess needs no verification and returns to login directly.
                await GoToLogin()
                    .ConfigureAwait(true);
            }
        }

        private Task ExecuteGoToLoginCommand()
        {
            // Goes back with the parsed phone number and password as navigation parameters,
            // presumably to pre-fill login; ParsedPhoneNumber is null when the typed number did
            // not validate.
            return NavigationService.GoBackAsync(new NavigationParameters
            {
                {"Username", ParsedPhoneNumber },
                {"Password", Password }
            });
        }

        private async Task GoToLogin()
        {
            // Sends the phone number exactly as typed, not ParsedPhoneNumber, together with the
            // password.
            await NavigationService.GoBackAsync(new NavigationParameters
            {
                {"Username", PhoneNumber },
                {"Password", Password }
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// Runs on the main thread (see the ObserveOn above), so the VerifiedField write and the
        /// requirement OAPHs it drives update where the view can observe them.
        /// </summary>
        private void UpdateConfigurationPropertiesFromConfigurationManager(Unit _)
        {
            VerifiedField = _configurationsManager.VerifiedField;
        }

        protected override void ReleaseManagedResources()
        {
            // Base resources are released first, then the cache this class owns; the Disposal
            // subscriptions are left to the base class.
            base.ReleaseManagedResources();
            _activityTypesCache.Dispose();
        }

        /// <summary>
        /// Get-only and assigned at the start of the constructor, before any
        /// LinkValidationStateAndValidationRule call.
        /// </summary>
        public ValidationContext ValidationContext { get; }
    }
}
