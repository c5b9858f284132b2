/*
 * Drives a popup where the user types a phone number under a calling code, parses and checks it
 * reactively, and on confirm hands it to the login manager before dismissing with the outcome.
 * Calling code and number feed PotentialPhoneNumber; a length-10 check turns that into
 * ParsedPhoneNumber or null. ParsedPhoneNumber in turn drives FullPhoneNumber and the validation
 * state that enables the change command. Both commands dismiss through DismissToken, which
 * Initialize passes to the popup service together with the navigation parameters.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.Utilities;
using Core.Utilities.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Resources;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;

namespace StoreApp.Forms.ViewModels.PopUps;

/// <summary>
/// ChangePhoneNumberPopUp ViewModel.
/// </summary>
public sealed class ChangePhoneNumberPopUpViewModel : ReactivePageViewModel, IResultPageViewModel<(bool, string)?>, IValidatableViewModel
{
    private readonly IPopUpService _popUpService;
    private readonly ILoginManager _loginManager;

    /// <summary>
    /// Backing helper for PotentialPhoneNumber; it holds the latest value emitted by the parsing
    /// stream built in the constructor.
    /// </summary>
    private readonly ObservableAsPropertyHelper<string> _potentialPhoneNumberOaph;

    /// <summary>
    /// The potential phone number.
    /// </summary>
    public string PotentialPhoneNumber => _potentialPhoneNumberOaph.Value;

    private readonly ObservableAsPropertyHelper<string> _parsedPhoneNumberOaph;

    /// <summary>
    /// The parsed phone number.
    /// </summary>
    public string ParsedPhoneNumber => _parsedPhoneNumberOaph.Value;

    private readonly ObservableAsPropertyHelper<string> _fullPhoneNumberOaph;

    /// <summary>
    /// The full phone number.
    /// </summary>
    public string FullPhoneNumber => _fullPhoneNumberOaph.Value;

    /// <summary>
    /// Gets or sets the country's calling code.
    /// </summary>
    [Reactive] public string CountryCallingCode { get; set; }

    /// <summary>
    /// Gets or sets the phone number.
    /// </summary>
    [Reactive] public string PhoneNumber { get; set; }

    /// <summary>
    /// The ChangePhoneNumberCommand.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ChangePhoneNumberCommand { get; }

    /// <summary>
    /// The CloseChangePhoneNumberCommand.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseChangePhoneNumberCommand { get; }

    /// <summary>
    /// Instantiates a new <see cref="ChangePhoneNumberPopUpViewModel"/>.
    /// </summary>
    /// <param name="exceptionHandler">The exception handler.</param>
    /// <param name="cultureManager">The culture manager.</param>
    /// <param name="navigationService">The navigation service.</param>
    /// <param name="popUpService">The popup service.</param>
    /// <param name="loginManager">The login manager.</param>
    public ChangePhoneNumberPopUpViewModel(
        IExceptionHandler exceptionHandler,
        ICultureManager cultureManager,
        INavigationService navigationService,
        IPopUpService popUpService,
        ILoginManager loginManager) : base(exceptionHandler, cultureManager, navigationService)
    {
        // Created before any rule is attached, because the ValidationRule call further down
        // registers its rule on this context.
        ValidationContext = new ValidationContext();

        _popUpService = popUpService;
        _loginManager = loginManager;

        // Set before the streams below are built, so the first emission of each WhenAnyValue
        // already carries this default code.
        CountryCallingCode = "+20";

        // WhenAnyValue emits once on subscription and again on each change of either property;
        // Item2 is PhoneNumber and Item1 the calling code, and parsing uses the current culture's
        // native digits.
        var potentialPhoneNumberWhenAnyValue = this.WhenAnyValue(vm => vm.CountryCallingCode, vm => vm.PhoneNumber)
            .Select(changed => ValidationUtilities.GetParsedPhoneNumber(changed.Item2,
                CultureManager.CurrentCulture.NumberFormat.NativeDigits, changed.Item1));
        _potentialPhoneNumberOaph =
            potentialPhoneNumberWhenAnyValue.ToProperty(this, nameof(PotentialPhoneNumber)).DisposeWith(Disposal);
        // Errors thrown while computing the property go to the base Exceptions handler instead of
        // tearing down the binding.
        _potentialPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

        // Subscribes to the parsing chain again rather than reading PotentialPhoneNumber, so
        // parsing runs once per subscriber; a null parse or a failed check with 10 and null yields
        // null.
        var parsedPhoneNumberWhenAnyValue = potentialPhoneNumberWhenAnyValue.Select(potentialPhoneNumber =>
            (potentialPhoneNumber != null) &&
            ValidationUtilities.IsValidPhoneNumber(potentialPhoneNumber, 10, null) ? potentialPhoneNumber : null);
        _parsedPhoneNumberOaph =
            parsedPhoneNumberWhenAnyValue.ToProperty(this, nameof(ParsedPhoneNumber)).DisposeWith(Disposal);
        _parsedPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

        // String concatenation treats null as empty, so with "+20" and a null parsed number
        // FullPhoneNumber becomes just "+20".
        var fullPhoneNumberWhenAnyValue =
            this.WhenAnyValue(vm => vm.CountryCallingCode, vm => vm.ParsedPhoneNumber)
            .Select(changed => changed.Item1 + changed.Item2);
        _fullPhoneNumberOaph =
            fullPhoneNumberWhenAnyValue.ToProperty(this, nameof(FullPhoneNumber)).DisposeWith(Disposal);
        _fullPhoneNumberOaph.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

        // A null parsed number maps to the required message; a non-null one is checked again, this
        // time with the culture's native digits, and maps to either the invalid message or Valid.
        var validationObjWhenAnyValue = this.WhenAnyValue(vm => vm.ParsedPhoneNumber)
            .Select<string, IValidationState>(parsedPhoneNumber =>
            {
                if (parsedPhoneNumber == null)
                    return new ValidationState(false, AppResources.ErrorMessage_PhoneNumberIsRequired);

                return !ValidationUtilities.IsValidPhoneNumber(parsedPhoneNumber, 10,
                    CultureManager.CurrentCulture.NumberFormat.NativeDigits) ?
                    new ValidationState(false, AppResources.ErrorMessage_PleaseEnterValidPhoneNumber) :
                    ValidationState.Valid;
            });

        // The change command can run only while NoCommandsIsExecuting and every validation state
        // is valid; CombineLatest over the single source yields a one-item list, so All reduces to
        // that state's IsValid.
        var changePhoneNumberCommandAllow = NoCommandsIsExecuting
            .CombineLatest(
                Observable
                    .CombineLatest(validationObjWhenAnyValue)
                    .Select(changed => changed.All(validationObj => validationObj.IsValid)))
            .Select(ReactiveHelpers.CanExecuteCombiner);
        ChangePhoneNumberCommand = ReactiveCommand.CreateFromTask(ExecuteChangePhoneNumberCommand,
            changePhoneNumberCommandAllow).DisposeWith(Disposal);
        ChangePhoneNumberCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

        CloseChangePhoneNumberCommand = ReactiveCommand.CreateFromTask(ExecuteCloseChangePhoneNumberCommand,
            NoCommandsIsExecuting).DisposeWith(Disposal);
        CloseChangePhoneNumberCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

        //Validation
        this.ValidationRule(vm => vm.PhoneNumber, validationObjWhenAnyValue).DisposeWith(Disposal);

        // Both commands go to the base class as non-parallel; each also takes
        // NoCommandsIsExecuting as part of its can-execute input.
        RegisterNonParallelCommands(ChangePhoneNumberCommand, CloseChangePhoneNumberCommand);
    }

    private async Task ExecuteChangePhoneNumberCommand()
    {
        // The login manager call runs on the thread pool, and ConfigureAwait(true) resumes on the
        // captured context before dismissing. It receives ParsedPhoneNumber without the calling
        // code.
        var answer = await Task.Run(() => _loginManager.ChangePhoneNumber(ParsedPhoneNumber))
            .ConfigureAwait(true);
        // The popup result pairs the manager's answer with the number that was sent.
        await _popUpService.Dismiss<(bool, string)?>(DismissToken, (answer, ParsedPhoneNumber))
            .ConfigureAwait(true);
    }

    /// <summary>
    /// A null result lets the caller tell a plain close apart from an attempted change.
    /// </summary>
    private Task ExecuteCloseChangePhoneNumberCommand() => _popUpService.Dismiss<(bool, string)?>(DismissToken, null);

    public override void Initialize(INavigationParameters parameters)
    {
        base.Initialize(parameters);

        // Gives the popup service this instance and the parameters so it can supply the token that
        // both commands pass to Dismiss.
        _popUpService.SetDismissToken<(bool, string)?>(this, parameters);
    }

    public IDismissToken<(bool, string)?> DismissToken { get; set; }

    #region Validation

    /// <summary>
    /// Assigned once in the constructor; IValidatableViewModel requires it, and the phone number
    /// rule is registered on it.
    /// </summary>
    public ValidationContext ValidationContext { get; }

    #endregion Validation
}
