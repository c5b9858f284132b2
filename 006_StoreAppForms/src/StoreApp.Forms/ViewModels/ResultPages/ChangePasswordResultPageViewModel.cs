/*
 * Runs a popup page that either resets a forgotten password or changes the current one, and hands
 * a nullable (IsChanged, NewPassword) result back through a dismiss token. Initialize stores that
 * token and sets PageMode from the navigation parameters. The constructor builds reactive
 * validation rules for the three password fields, and the reset command's can-execute state
 * combines these rules with NoCommandsIsExecuting. Only a successful login-manager call dismisses
 * with (true, NewPassword); the back command dismisses with (false, null).
 */
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using PrinoTec.Shared.Resources;
using PrinoTec.Shared.Managers.Abstractions.Enums.OnlineStore;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;
using Prism.Navigation;
using System;
using Prism.Services;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;

namespace StoreApp.Forms.ViewModels.ResultPages
{
    public class ChangePasswordResultPageViewModel : ReactivePageViewModel, IResultPageViewModel<(bool IsChanged, string? NewPassword)?>, IValidatableViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IPopUpService _popUpService;
        private readonly ILoginManager _loginManager;
        [Reactive]
        public ChangePasswordResultPageMode? PageMode { get; set; }

        [Reactive]
        public string? OldPassword { get; set; }

        [Reactive]
        public string? NewPassword { get; set; }

        [Reactive]
        public string? NewPasswordConfirm { get; set; }

        public ReactiveCommand<Unit, Unit> ResetPasswordCommand { get; }

        public ReactiveCommand<Unit, Unit> GoBackCommand { get; }

        public ChangePasswordResultPageViewModel(
            IExceptionHandler exceptionHandler, 
            ICultureManager cultureManager, 
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IPopUpService popUpService,
            ILoginManager loginManager)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _pageDialogService = pageDialogService;
            _popUpService = popUpService;
            _loginManager = loginManager;
            

            // WhenAnyValue emits the current value on subscription and then every change, so each
            // rule below starts from the field's present state.
            var pageModeObs = this.WhenAnyValue(vm => vm.PageMode);
            var oldPasswordObs = this.WhenAnyValue(vm => vm.OldPassword);
            var newPasswordObs = this.WhenAnyValue(vm => vm.NewPassword);
            var newPasswordConfirmObs = this.WhenAnyValue(vm => vm.NewPasswordConfirm);

            // Switch drops the previous inner sequence whenever PageMode changes, so only the
            // current mode's rule feeds validation. The default arm also covers a null mode before
            // Initialize runs.
            var oldPasswordValidationRuleObs = pageModeObs.Select(pageMode =>
            {
                return pageMode switch
                {
                    ChangePasswordResultPageMode.Reset => Observable.Return(ValidationState.Valid),

                    ChangePasswordResultPageMode.Change => oldPasswordObs
                        .SkipWhile(string.IsNullOrWhiteSpace)
                        .Select(oldPassword =>
                        {
                            if (string.IsNullOrWhiteSpace(oldPassword))
                                return new ValidationState(false, AppResources.PasswordIsRequired);

                            // The null-forgiving operator holds because blank values returned
                            // above. Length counts inner spaces, so " ab cd " (7 characters)
                            // passes.
                            if (oldPassword!.Length < 6)
                                return new ValidationState(false, AppResources.PasswordMustContainAtLeast6Characters);

                            return ValidationState.Valid;
                        })
                        .StartWith(new ValidationState(false, string.Empty)),
                    _ => Observable.Return(ValidationState.Valid)
                };
            }).Switch();

            this.ValidationRule(vm => vm.OldPassword, oldPasswordValidationRuleObs);

            // Same rule as the Change-mode old password, applied to the new password in every
            // mode.
            var newPasswordValidationRuleObs = newPasswordObs.SkipWhile(string.IsNullOrWhiteSpace)
                .Select(oldPassword =>
                {
                    if (string.IsNullOrWhiteSpace(oldPassword))
                        return new ValidationState(false, AppResources.PasswordIsRequired);

                    if (oldPassword!.Length < 6)
                        return new ValidationState(false, AppResources.PasswordMustContainAtLeast6Characters);

                    return ValidationState.Valid;
                })
                .StartWith(new ValidationState(false, string.Empty));

            this.ValidationRule(vm => vm.NewPassword, newPasswordValidationRuleObs);

            // CombineLatest emits only after both fields have emitted. It then waits until both
            // are non-blank, so a mismatch is not flagged while the user is still filling in the
            // first field.
            var newPasswordConfirmValidationRuleObs = newPasswordObs.CombineLatest(newPasswordConfirmObs)
                .SkipWhile(changed => string.IsNullOrWhiteSpace(changed.Item1) || string.IsNullOrWhiteSpace(changed.Item2))
                .Select(changed =>
                {
                    var confirm = changed.Item2;

                    // Null and empty give "required", and lengths under 6 give "too short". For
                    // length 6 or more, the trimmed length must also reach 6: "abc   " is 6 long
                    // but trims to 3, so it is too short. Only then does an ordinal,
                    // case-sensitive comparison run, so "Secret1" and "secret1" get "must be
                    // identical".
                    return confirm?.Length switch
                    {
                        0 => new ValidationState(false, AppResources.PasswordIsRequired),
                        null => new ValidationState(false, AppResources.PasswordIsRequired),
                        < 6 => new ValidationState(false, AppResources.PasswordMustContainAtLeast6Characters),
                        _ => confirm.Trim().Length >= 6
                            ? (!string.Equals(changed.Item1, changed.Item2, StringComparison.Ordinal) ? new ValidationState(false, AppResources.PasswordsMustBeIdentical) : ValidationState.Valid)
                            : new ValidationState(false, AppResources.PasswordMustContainAtLeast6Characters)
                    };
                })
                .StartWith(new ValidationState(false, string.Empty));

            this.ValidationRule(vm => vm.NewPasswordConfirm, newPasswordConfirmValidationRuleObs);

            // The reset command is enabled according to ReactiveHelpers.CanExecuteCombiner,
            // applied to NoCommandsIsExecuting and the helper's verdict over all three validation
            // observables.
            var resetPasswordCommandCanExecuteObs =
                NoCommandsIsExecuting
                    .CombineLatest(
                        ReactiveHelpers.IsAllValidationStatesNullOrValid(oldPasswordValidationRuleObs,
                            newPasswordValidationRuleObs, newPasswordConfirmValidationRuleObs))
                    .Select(ReactiveHelpers.CanExecuteCombiner);

            ResetPasswordCommand = ReactiveCommand.CreateFromTask(ExecuteResetPasswordCommand, resetPasswordCommandCanExecuteObs)
                .DisposeWith(Disposal);

            // Exceptions from the command go to the base class's Exceptions sink instead of
            // breaking the command pipeline.
            ResetPasswordCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Going back needs no validation, only that no other command is running.
            GoBackCommand = ReactiveCommand.CreateFromTask(ExecuteGoBackCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            GoBackCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            RegisterNonParallelCommands(ResetPasswordCommand, GoBackCommand);
        }

        /// <summary>
        /// When PageMode is null, neither case matches and the command finishes without doing
        /// anything.
        /// </summary>
        private async Task ExecuteResetPasswordCommand()
        {
            switch (PageMode)
            {
                case ChangePasswordResultPageMode.Reset:
                    // The login manager call is synchronous, so Task.Run moves it off the UI
                    // thread.
                    var resetResult = await Task.Run(() =>
                    {
                        return _loginManager.ChangeForgottenPassword(NewPassword!);
                    });
                    // Only a result equal to false shows the error; any other result is handled as
                    // success and dismisses the popup.
                    if (resetResult == false)
                    {
                        await _pageDialogService.DisplayAlertAsync(null, AppResources.UnknownErrorDuringPasswordChangeOccurred, AppResources.Ok);
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(null, AppResources.PasswordHasBeenChangedSuccessfully, AppResources.Ok);
                        await _popUpService.Dismiss(DismissToken, (true, NewPassword));
                    }

                    break;
                case ChangePasswordResultPageMode.Change:
                    // ConfigureAwait(true) resumes on the captured context, so the following
                    // dialog and dismiss calls run where they started.
                    var passwordChangeResult = await Task.Run(() =>
                        {
                            return _loginManager.ChangePassword(OldPassword!, NewPassword!);
                        })
                        .ConfigureAwait(true);
                    switch (passwordChangeResult)
                    {
                        case ChangePasswordStatus.FailedInvalidOldPassword:
                            await _pageDialogService.DisplayAlertAsync(null, AppResources.OldPasswordIsIvalid, AppResources.Ok);
                            // Returning without dismissing keeps the popup open, so the user can
                            // retype the old password. The default branch leaves it open as well.
                            return;
                        case ChangePasswordStatus.Success:
                            await _pageDialogService.DisplayAlertAsync(null, AppResources.PasswordHasBeenChangedSuccessfully, AppResources.Ok);
                            await _popUpService.Dismiss(DismissToken, (true, NewPassword));
                            break;
                        default:
                            await _pageDialogService.DisplayAlertAsync(null, AppResources.UnknownErrorDuringPasswordChangeOccurred, AppResources.Ok);
                            break;
                    }

                    
                    break;
            }

        }

        private async Task ExecuteGoBackCommand()
        {
            // The explicit tuple type with a typed null matches the dismiss token's result type.
            await _popUpService.Dismiss(DismissToken, (IsChanged: false, NewPassword: (string?)null));
        }

        #region IResultPageViewModel

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // The token must be set here, because both commands pass DismissToken to Dismiss.
            _popUpService.SetDismissToken(this, parameters);
            // Reset is chosen only when "IsForgetPassword" is present, reads as a bool and is
            // true. A missing, false or non-bool value selects Change.
            PageMode = parameters.TryGetValue("IsForgetPassword", out bool isForgetPasswordMode) && isForgetPasswordMode ? ChangePasswordResultPageMode.Reset : ChangePasswordResultPageMode.Change;
        }

        /// <summary>
        /// Popup dismiss token.
        /// </summary>
        public IDismissToken<(bool IsChanged, string? NewPassword)?>? DismissToken { get; set; }

        #endregion

        #region IValidatableViewModel

        /// <inheritdoc />
        public ValidationContext ValidationContext { get; } = new();

        #endregion
    }
}
