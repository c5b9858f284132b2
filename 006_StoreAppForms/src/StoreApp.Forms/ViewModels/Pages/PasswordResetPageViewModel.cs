/*
 * Drives a password-reset page where the user types either a phone number or an email address. The
 * constructor builds reactive pipelines from the typed text and the country calling code. They
 * produce a parsed email, a parsed phone number, the full number and a validation state, and that
 * state gates the reset command. Running the reset sends the request for whichever identifier
 * parsed, off the UI thread. On success it shows an identifier-validation popup and then a
 * change-password popup, then navigates back with the identifier. Failure statuses show an alert
 * instead. Every subscription and command is tied to Disposal.
 */
using PrinoTec.Shared.Managers.Abstractions.Enums;
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Resources;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.Extensions;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.States;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class PasswordResetPageViewModel : ReactivePageViewModel, IValidatableViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IPopUpService _popUpService;
        private readonly ILoginManager _loginManager;
        /// <summary>
        /// Each helper backs one of the read-only properties below and is fed by the pipelines
        /// built in the constructor; each starts as null.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> _parsedEmailOaph, _potentialPhoneNumberOaph, _parsedPhoneNumberOaph, _fullPhoneNumberOaph;

        public string ParsedEmail => _parsedEmailOaph.Value;
        public string PotentialPhoneNumber => _potentialPhoneNumberOaph.Value;
        public string ParsedPhoneNumber => _parsedPhoneNumberOaph.Value;
        public string FullPhoneNumber => _fullPhoneNumberOaph.Value;

        [Reactive] public string PhoneNumberOrEmail { get; set; }
        [Reactive] public string? CountryCallingCode { get; set; }

        public ReactiveCommand<Unit, Unit> ResetPasswordCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToLoginCommand { get; }

        private const bool DeferReactiveSubs = true;

        public PasswordResetPageViewModel(IExceptionHandler exceptionHandler, ICultureManager cultureManager, INavigationService navigationService, IPageDialogService pageDialogService, IPopUpService popUpService, ILoginManager loginManager) : base(exceptionHandler, cultureManager, navigationService)
        {
            // Created before the ValidationRule call near the end of the constructor, which
            // registers its rule into this context.
            ValidationContext = new ValidationContext();

            _pageDialogService = pageDialogService;
            _popUpService = popUpService;
            _loginManager = loginManager;

            // WhenAnyValue emits the current value when subscribed and then each change, so
            // pipelines built from these see whatever the property holds when ToProperty
            // subscribes.
            var phoneNumberOrEmailAssigned = this.WhenAnyValue(vm => vm.PhoneNumberOrEmail);
            var countryCallingCodeAssigned = this.WhenAnyValue(vm => vm.CountryCallingCode);

            // Assigned before any pipeline is subscribed, so the calling-code stream starts with
            // "+20" rather than null.
            CountryCallingCode = "+20";

            // Yields the text unchanged only when it is a non-blank, valid email; otherwise null.
            IObservable<string?> parsedEmail = phoneNumberOrEmailAssigned.Select(phoneNumberOrEmail =>
           !string.IsNullOrWhiteSpace(phoneNumberOrEmail) && ValidationUtilities.IsValidEmail(phoneNumberOrEmail)
             ? phoneNumberOrEmail
             : null);

            _parsedEmailOaph = parsedEmail
                .ToProperty(this, nameof(ParsedEmail), initialValue: null)
                .DisposeWith(Disposal);
            _parsedEmailOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // CombineLatest emits only once both properties have emitted, with First being the
            // calling code and Second the typed text. The current culture's native digits are
            // passed to the parser along with both.
            IObservable<string?> parsedPotentialPhoneNumber = countryCallingCodeAssigned.CombineLatest(phoneNumberOrEmailAssigned).
                Select(changed => ValidationUtilities.GetParsedPhoneNumber(changed.Second, CultureManager.CurrentCulture.NumberFormat.NativeDigits, changed.First));

            _potentialPhoneNumberOaph = parsedPotentialPhoneNumber
              .ToProperty(this, nameof(PotentialPhoneNumber), initialValue: null)
              .DisposeWith(Disposal);
            _potentialPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Keeps the parsed number only when IsValidPhoneNumber accepts it with 10 as the
            // second argument. Because these are plain Select chains, each subscriber (this helper
            // and the full-number pipeline) runs the parser separately.
            IObservable<string?> parsedPhoneNumber = parsedPotentialPhoneNumber.Select(potentialPhoneNumber =>
            potentialPhoneNumber != null && ValidationUtilities.IsValidPhoneNumber(potentialPhoneNumber, 10)
            ? potentialPhoneNumber
            : null);

            _parsedPhoneNumberOaph = parsedPhoneNumber
              .ToProperty(this, nameof(ParsedPhoneNumber), initialValue: null)
              .DisposeWith(Disposal);
            _parsedPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Plain string concatenation: with "+20" and "1012345678" this gives "+201012345678",
            // and while no phone number parses the null adds nothing, giving just "+20".
            IObservable<string?> fullPhoneNumber = countryCallingCodeAssigned.CombineLatest(parsedPhoneNumber).
                    Select(changed => changed.First + changed.Second);

            _fullPhoneNumberOaph = fullPhoneNumber
                .ToProperty(this, nameof(FullPhoneNumber), initialValue: null)
                .DisposeWith(Disposal);
            _fullPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // SkipWhile holds back every state until the field first holds non-blank text, so an
            // untouched field shows no error. StartWith supplies an invalid state with an empty
            // message so the reset command starts disabled. After that, a blank field yields the
            // _25 message.
            var mobileNumberValidationStateChanged = phoneNumberOrEmailAssigned.CombineLatest(parsedEmail, parsedPhoneNumber).
            SkipWhile(changed => string.IsNullOrWhiteSpace(changed.First)).Select(changed =>
            {
                // Either parse succeeding is enough to be valid.
                if (changed.Item2 != null || changed.Item3 != null) return ValidationState.Valid;
                else if (string.IsNullOrWhiteSpace(changed.Item1)) return new ValidationState(false, AppResources._25);
                else
                {
                    // Item1 is non-blank here, so index 0 exists. A leading space such as " 5" is
                    // not a digit and falls through to _19.
                    var firstPhoneNumberCharacter = changed.Item1[0].ToString();
                    // Text that starts with a digit in the invariant or current culture, like
                    // "12ab", gets the _91 message; other unparsed text, like "abc", gets _19.
                    if (CultureInfo.InvariantCulture.NumberFormat.NativeDigits.Contains(firstPhoneNumberCharacter)
                         || CultureManager.CurrentCulture.NumberFormat.NativeDigits.Contains(firstPhoneNumberCharacter))
                        return new ValidationState(false, AppResources._91);

                    return new ValidationState(false, AppResources._19);
                }
            }).StartWith(new ValidationState(false, string.Empty));

            // Reset is enabled only when no command is running and the validation stream reports
            // null or valid.
            var resetPasswordCommandCanExecute = NoCommandsIsExecuting.CombineLatest(ReactiveHelpers.IsAllValidationStatesNullOrValid(mobileNumberValidationStateChanged)).
                Select((Func<(bool First, bool Second), bool>)ReactiveHelpers.CanExecuteCombiner);

            ResetPasswordCommand = ReactiveCommand.CreateFromTask(ExecuteResetPasswordCommand, resetPasswordCommandCanExecute).DisposeWith(Disposal);
            ResetPasswordCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            GoToLoginCommand = ReactiveCommand.CreateFromTask(ExecuteGoToLoginCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            GoToLoginCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            this.ValidationRule(vm => vm.PhoneNumberOrEmail, mobileNumberValidationStateChanged).DisposeWith(Disposal);

            RegisterNonParallelCommands(ResetPasswordCommand, GoToLoginCommand);
        }

        private async Task ExecuteResetPasswordCommand()
        {
            var parsedPhoneNumber = ParsedPhoneNumber;
            var parsedEmail = ParsedEmail;

            // Only an input where exactly one parse succeeded is sent. If neither or both parsed,
            // the identifier is null and the command returns without doing anything.
            var (identifier, identifierType) = (parsedPhoneNumber != null, parsedEmail != null) switch
            {
                (true, false) => (parsedPhoneNumber, ForgotPasswordIdentifiers.PhoneNumber),
                (false, true) => (parsedEmail, ForgotPasswordIdentifiers.Email),
                _ => ((string?)null, 0),
            };

            if (identifier == null) return;

            // The manager call runs on the thread pool. ConfigureAwait(true) resumes on the
            // captured context, so the popups and navigation that follow run there.
            var (forgotPasswordStatus, timeRemainingToTryAgain) = await Task.Run(() =>
            _loginManager.SendForgotPasswordRequest(identifier, identifierType)).ConfigureAwait(true);

            if (forgotPasswordStatus == ForgotPasswordStatus.Success)
            {
                // A missing wait time is sent as 0. The identifier is then added under a key
                // matching its type.
                var parameters = new NavigationParameters { { "IsForgetPassword", true }, { "ValidationTime", timeRemainingToTryAgain ?? 0 } };
                switch (identifierType)
                {
                    case ForgotPasswordIdentifiers.PhoneNumber:
                        parameters.Add("PhoneNumber", identifier);
                        break;
                    case ForgotPasswordIdentifiers.Email:
                        parameters.Add("Email", identifier);
                        break;
                };

                var result = await _popUpService.ShowResultPopUpAsync<(bool? IsSuccess, string? PassingData)?>("ResultPage_IdentifierValidation", parameters).ConfigureAwait(true);

                // Stops when the popup returns null, or when IsSuccess is false or null.
                if (result is not { IsSuccess: true }) return;

                var passwordChangedResult = await _popUpService.ShowResultPopUpAsync<(bool IsPasswordChanged, string? PassingData)?>("ResultPage_ChangePassword",
                    new NavigationParameters { { "IsForgetPassword", true } }).ConfigureAwait(true);

                // Stops unless the change-password popup returned a value reporting that the
                // password was changed.
                if (passwordChangedResult == null || !passwordChangedResult.Value.IsPasswordChanged) return;

                // The identifier is passed back under "Username" for the page being returned to.
                await NavigationService.GoBackAsync(new NavigationParameters { { "Username", identifier } }).ConfigureAwait(true);
            }
            else if (forgotPasswordStatus == ForgotPasswordStatus.FailedIdentifierDoesntExist)
            {
                // Shown for an unknown identifier. The next branch shows a different message for a
                // general failure, and any other status shows nothing.
                await _pageDialogService.DisplayAlertAsync(null, AppResources._247, AppResources._14, CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
            }
            else if (forgotPasswordStatus == ForgotPasswordStatus.Failed)
            {
                await _pageDialogService.DisplayAlertAsync(null, AppResources._248, AppResources._14, CultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
            }
        }

        private Task ExecuteGoToLoginCommand()
        {
            // Returns to the previous page with no parameters, unlike the success path of the
            // reset.
            return NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Required by IValidatableViewModel. It holds the rule registered on PhoneNumberOrEmail.
        /// </summary>
        public ValidationContext ValidationContext { get; }
    }
}
