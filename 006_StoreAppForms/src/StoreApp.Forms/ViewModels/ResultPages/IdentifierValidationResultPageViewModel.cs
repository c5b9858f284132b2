using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Extensions;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Utilities;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using JetBrains.Annotations;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Resources;
using Resx = Core.FE.Resources;

namespace StoreApp.Forms.ViewModels.ResultPages
{
	public sealed partial class IdentifierValidationResultPageViewModel : ReactivePageViewModel,
                                                                  IResultPageViewModel<(bool? IsSuccess, string ChangedIdentifier)?>,
                                                                  INavigatedAware,
                                                                  IValidatableViewModel
	{
		//Fields
		private const bool DeferReactiveSubs = true;
		private const int DefaultValidationTimeInSeconds = 120;

		[NotNull] private readonly IPageDialogService _pageDialogService;
		[NotNull] private readonly IPopUpService _popUpService;
		[NotNull] private readonly ILoginManager _loginManager;
		[NotNull] private readonly ObservableAsPropertyHelper<string> _fullPhoneNumberOaph;
		[NotNull] private readonly ObservableAsPropertyHelper<string> _identifierToValidateOaph;
		[NotNull] private readonly ObservableAsPropertyHelper<bool> _resendEnabledOaph;
		[NotNull] private readonly ObservableAsPropertyHelper<string> _codeValidationTimeOaph;

		private string _originalPhoneNumber;

		//Properties
		[NotNull] public string FullPhoneNumber => _fullPhoneNumberOaph.Value;
		[NotNull] public string IdentifierToValidate => _identifierToValidateOaph.Value;
		public bool ResendEnabled => _resendEnabledOaph.Value;
		[NotNull] public string CodeValidationTime => _codeValidationTimeOaph.Value;

		[Reactive] public IdentifierValidationResultPageMode? PageMode { get; set; }
		[Reactive] public bool ShowCountryCode { get; set; }
		[Reactive] public string? CountryCallingCode { get; set; }
		[Reactive] public string? PhoneNumber { get; set; }
		[Reactive] public string? Email { get; set; }
		[Reactive] public string? Code { get; set; }
		[Reactive] public int? ValidationTimeInSeconds { get; set; }
		[Reactive] public IObservable<TimeSpan?> RemainingTime { get; set; }

		//Commands
		[NotNull] public ReactiveCommand<Unit, Unit> ValidateCodeCommand { get; }
		[NotNull] public ReactiveCommand<Unit, Unit> GoToChangePhoneNumberCommand { get; }
		[NotNull] public ReactiveCommand<Unit, Unit> ResendCodeCommand { get; }

		//Constructors
		public IdentifierValidationResultPageViewModel([NotNull] IExceptionHandler exceptionHandler,
		                                               [NotNull] ICultureManager cultureManager,
		                                               [NotNull] INavigationService navigationService,
		                                               [NotNull] IPageDialogService pageDialogService,
		                                               [NotNull] IPopUpService popUpService,
		                                               [NotNull] ICustomizationOptionsManager customizationOptionsManager,
		                                               [NotNull] ILoginManager loginManager)
			: base(exceptionHandler, cultureManager, navigationService)
		{
			ValidationContext = new ValidationContext();

			if (customizationOptionsManager is null)
				throw new ArgumentNullException(nameof(customizationOptionsManager));

			_pageDialogService = pageDialogService;
			_popUpService = popUpService;
			_loginManager = loginManager;

			IObservable<IdentifierValidationResultPageMode?> whenPageModeChanged = this.WhenAnyValue(vm => vm.PageMode);
			IObservable<bool> whenShowCountryCodeChanged = this.WhenAnyValue(vm => vm.ShowCountryCode);
			IObservable<string> whenCountryCallingCodeChanged = this.WhenAnyValue(vm => vm.CountryCallingCode);
			IObservable<string> whenPhoneNumberChanged = this.WhenAnyValue(vm => vm.PhoneNumber);
			IObservable<string> whenEmailChanged = this.WhenAnyValue(vm => vm.Email);
			IObservable<string> whenCodeChanged = this.WhenAnyValue(vm => vm.Code);

			ShowCountryCode = customizationOptionsManager.ShowCountryCode;
			CountryCallingCode = "+20";

			IObservable<string> fullPhoneNumberChangedObservable = whenShowCountryCodeChanged.CombineLatest(whenCountryCallingCodeChanged, whenPhoneNumberChanged)
			                                                                                 .Select(changed =>
			                                                                                 {
				                                                                                 string countryCallingCode = (changed.Item1 ? changed.Item2 : "0");
				                                                                                 return countryCallingCode + changed.Item3;
			                                                                                 });

			_fullPhoneNumberOaph = fullPhoneNumberChangedObservable.ToProperty(this,
			                                                                   nameof(FullPhoneNumber),
			                                                                   deferSubscription: DeferReactiveSubs);
			_fullPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions)
			                    .DisposeWith(Disposal);

			IObservable<string> identifierToValidateObservable = whenPageModeChanged.CombineLatest(fullPhoneNumberChangedObservable, whenEmailChanged)
			                                                                        .Select(changed => changed.Item1 switch
			                                                                        {
				                                                                        IdentifierValidationResultPageMode.PhoneNumberValidation                => changed.Item2,
				                                                                        IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword => changed.Item2,
				                                                                        IdentifierValidationResultPageMode.EmailValidation                         => changed.Item3,
				                                                                        IdentifierValidationResultPageMode.EmailValidationFromForgetPassword       => changed.Item3,
				                                                                        _                                                                          => null
			                                                                        });

			_identifierToValidateOaph = identifierToValidateObservable.ToProperty(this,
			                                                                      nameof(IdentifierToValidate),
			                                                                      scheduler: RxApp.MainThreadScheduler,
			                                                                      deferSubscription: DeferReactiveSubs);
			_identifierToValidateOaph.ThrownExceptions.Subscribe(Exceptions)
			                         .DisposeWith(Disposal);

			IObservable<TimeSpan?> remainingTimeChangedObservable = this.WhenAnyObservable(vm => vm.RemainingTime);

			IObservable<bool> resendEnabledObservable = remainingTimeChangedObservable.Select(remainingTime => remainingTime == null || remainingTime <= TimeSpan.Zero);

			_resendEnabledOaph = resendEnabledObservable.ToProperty(this,
			                                                        nameof(ResendEnabled),
			                                                        initialValue: true,
			                                                        scheduler: RxApp.MainThreadScheduler,
			                                                        deferSubscription: DeferReactiveSubs);
			_resendEnabledOaph.ThrownExceptions.Subscribe(Exceptions)
			                  .DisposeWith(Disposal);

			IObservable<string> codeValidationTimeChangedObservable = remainingTimeChangedObservable.Select(remainingTime => remainingTime != null && remainingTime > TimeSpan.Zero
				                                                                                                                  ? NumbersHandler.ConvertToCulture(string.Format(CultureManager.CurrentCulture, $"{remainingTime.Value.TotalSeconds:N0}"), CultureManager.CurrentCulture)
				                                                                                                                  : NumbersHandler.ConvertToCulture("0", CultureManager.CurrentCulture));

			_codeValidationTimeOaph = codeValidationTimeChangedObservable.ToProperty(this,
			                                                                         nameof(CodeValidationTime),
			                                                                         scheduler: RxApp.MainThreadScheduler,
			                                                                         deferSubscription: DeferReactiveSubs);
			_codeValidationTimeOaph.ThrownExceptions.Subscribe(Exceptions)
			                       .DisposeWith(Disposal);

			IObservable<IValidationState> codeValidatorObservable = whenCodeChanged.SkipWhile(string.IsNullOrWhiteSpace)
			                                                                       .Select(code => string.IsNullOrWhiteSpace(code)
				                                                                                       ? new ValidationState(false, AppResources._94)
				                                                                                       : ValidationState.Valid)
			                                                                       .StartWith(new ValidationState(false, string.Empty));

			IObservable<bool> validateCodeCanExecute = NoCommandsIsExecuting.CombineLatest(new[] { codeValidatorObservable }
				                                                                               .CombineLatest()
				                                                                               .Select(changed => changed.All(validationObj => validationObj.IsValid)))
			                                                                .Select(Core.FE.Utilities.ReactiveHelpers.CanExecuteCombiner);

			ValidateCodeCommand = ReactiveCommand.CreateFromTask(ExecuteValidateCodeCommand, validateCodeCanExecute)
			                                     .DisposeWith(Disposal);
			ValidateCodeCommand.ThrownExceptions.Subscribe(Exceptions)
			                   .DisposeWith(Disposal);

			GoToChangePhoneNumberCommand = ReactiveCommand.CreateFromTask(ExecuteGoToChangePhoneNumberCommand, NoCommandsIsExecuting)
			                                              .DisposeWith(Disposal);
			GoToChangePhoneNumberCommand.ThrownExceptions.Subscribe(Exceptions)
			                            .DisposeWith(Disposal);

			IObservable<bool> resendCodeCanExecute = NoCommandsIsExecuting.CombineLatest(this.WhenAnyValue(vm => vm.ResendEnabled))
			                                                              .Select(Core.FE.Utilities.ReactiveHelpers.CanExecuteCombiner);

			ResendCodeCommand = ReactiveCommand.CreateFromTask(ExecuteResendCodeCommand, resendCodeCanExecute)
			                                   .DisposeWith(Disposal);
			ResendCodeCommand.ThrownExceptions.Subscribe(Exceptions)
			                 .DisposeWith(Disposal);

			this.ValidationRule(vm => vm.Code, codeValidatorObservable);

			RegisterNonParallelCommands(ValidateCodeCommand,
			                            GoToChangePhoneNumberCommand,
			                            ResendCodeCommand);
		}

		private async Task ExecuteValidateCodeCommand()
		{
			PhoneNumberValidationStatus updateUserDetailsResult;
			switch (PageMode)
			{
				case IdentifierValidationResultPageMode.PhoneNumberValidation:
					updateUserDetailsResult = await Task.Run(() => _loginManager.ValidatePhoneNumber(Code!))
					                                    .ConfigureAwait(true);
					break;

				case IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword:
					updateUserDetailsResult = await Task.Run(() => _loginManager.ValidateIdentifier(Code!, 1))
					                                    .ConfigureAwait(true);
					break;

				case IdentifierValidationResultPageMode.EmailValidation:
					updateUserDetailsResult = await Task.Run(() => _loginManager.ValidatePhoneNumber(Code!))
					                                    .ConfigureAwait(true);
					break;

				case IdentifierValidationResultPageMode.EmailValidationFromForgetPassword:
					updateUserDetailsResult = await Task.Run(() => _loginManager.ValidateIdentifier(Code!, 2))
					                                    .ConfigureAwait(true);
					break;

				default:
					return;
			}

			switch (updateUserDetailsResult)
			{
				case PhoneNumberValidationStatus.Success:
					await _popUpService.Dismiss(DismissToken!, (IsSuccess: true, ChangedIdentifier: PageMode is IdentifierValidationResultPageMode.PhoneNumberValidation && !string.Equals(_originalPhoneNumber, PhoneNumber, StringComparison.Ordinal)
						                                                                                  ? PhoneNumber
						                                                                                  : null))
					                   .ConfigureAwait(true);
					break;

				case PhoneNumberValidationStatus.Failed:
				default:
					await _pageDialogService.DisplayAlertAsync(AppResources._16, Resx.AppResources.somethingWentWrong, AppResources._14, CultureManager.GetPrismFlowDirection())
					                        .ConfigureAwait(true);
					break;

				case PhoneNumberValidationStatus.FailedExpired:
					await _pageDialogService.DisplayAlertAsync(AppResources._16, AppResources._96, AppResources._14, CultureManager.GetPrismFlowDirection())
					                        .ConfigureAwait(true);
					break;

				case PhoneNumberValidationStatus.FailedInvalid:
					await _pageDialogService.DisplayAlertAsync(AppResources._16, AppResources._97, AppResources._14, CultureManager.GetPrismFlowDirection())
					                        .ConfigureAwait(true);
					break;
			}
		}

		private async Task ExecuteGoToChangePhoneNumberCommand()
		{
			(bool IsSuccess, string PhoneNumber)? popupResult = await _popUpService.ShowResultPopUpAsync<(bool, string)?>("PopUp_ChangePhoneNumber")
			                                                                       .ConfigureAwait(true);

			if (popupResult.HasValue && popupResult.Value.IsSuccess)
			{
				PhoneNumber = popupResult.Value.PhoneNumber;
				ResetRemainingTime();
			}
		}

		private async Task ExecuteResendCodeCommand()
		{
			if (await Task.Run(() => _loginManager.ResendSms()).ConfigureAwait(true))
			{
				ResetRemainingTime();
				return;
			}

			await _pageDialogService.DisplayAlertAsync(AppResources._16, Resx.AppResources.somethingWentWrong, AppResources._14, CultureManager.GetPrismFlowDirection())
			                        .ConfigureAwait(true);
		}

		private void ResetRemainingTime()
		{
			if (ValidationTimeInSeconds == null || ValidationTimeInSeconds == 0 || string.IsNullOrWhiteSpace(PhoneNumber))
			{
				RemainingTime = Observable.Return<TimeSpan?>(null);
				return;
			}

			var fullDuration = new TimeSpan(0, 0, 0, ValidationTimeInSeconds!.Value);
			var interval = TimeSpan.FromSeconds(1);
			RemainingTime = Observable.Interval(interval, RxApp.TaskpoolScheduler)
			                          .ObserveOn(RxApp.TaskpoolScheduler)
			                          .TakeWhile(intervalIndex => (intervalIndex + 1) * interval <= fullDuration)
			                          .Select(intervalIndex =>
			                          {
				                          TimeSpan currentRemainingTime = fullDuration.Subtract((intervalIndex + 1) * interval);
				                          return currentRemainingTime <= TimeSpan.Zero ? (TimeSpan?)null : currentRemainingTime;
			                          });
		}

		#region Preparations

		public override void Initialize(INavigationParameters parameters)
		{
			base.Initialize(parameters);

			_popUpService.SetDismissToken(this, parameters);

			string? phoneNumber = parameters.TryGetValue("PhoneNumber", out string? paramPhoneNumber)
				                      ? paramPhoneNumber?.Trim() is {} paramPhoneNumberTrimmed && !string.IsNullOrWhiteSpace(paramPhoneNumberTrimmed)
					                        ? paramPhoneNumberTrimmed
					                        : null
				                      : null;

			string? email = parameters.TryGetValue("Email", out string? paramEmail)
				                ? paramEmail?.Trim() is {} paramEmailTrimmed && !string.IsNullOrWhiteSpace(paramEmailTrimmed)
					                  ? paramEmailTrimmed
					                  : null
				                : null;

			bool isForgetPassword = parameters.TryGetValue("IsForgetPassword", out bool paramIsForgetPassword) && paramIsForgetPassword;

			ValidationTimeInSeconds = parameters.TryGetValue("ValidationTime", out int paramValidationTime)
				                          ? paramValidationTime == default

					                            ? DefaultValidationTimeInSeconds
					                            : paramValidationTime
				                          : DefaultValidationTimeInSeconds;

			switch (phoneNumber, email)
			{
				case (null, null):                 return;
				case (var pNumber, null) when isForgetPassword:
					PhoneNumber = pNumber;
					_originalPhoneNumber = pNumber;
					PageMode = IdentifierValidationResultPageMode.PhoneNumberValidationFromForgetPassword;
					break;

				case (var pNumber, null): 
					PhoneNumber = pNumber;
					_originalPhoneNumber = pNumber;
					PageMode = IdentifierValidationResultPageMode.PhoneNumberValidation;
					break;

				case (null, var eMail) when isForgetPassword:
					Email = eMail;
					PageMode = IdentifierValidationResultPageMode.EmailValidationFromForgetPassword;
					break;

				case (null, var eMail):
					Email = eMail;
					PageMode = IdentifierValidationResultPageMode.EmailValidation;
					break;
			}
		}

		#endregion

		#region Implementation of LifeCycle

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			if (parameters.GetNavigationMode() is NavigationMode.New)
				ResetRemainingTime();
		}

		#endregion

		#region Implementation of IResultPageVm

		public IDismissToken<(bool? IsSuccess, string? ChangedIdentifier)?>? DismissToken { get; set; }

		#endregion

		#region Implementation of IValidatableViewModel

		public ValidationContext ValidationContext { get; }

		#endregion
	}
}
