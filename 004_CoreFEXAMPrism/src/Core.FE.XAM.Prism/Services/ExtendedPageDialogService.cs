/*
 * Wraps Prism's page dialog service so that no dialog is attempted while the application has no
 * main page, and so that a blank title is replaced by the application manager's name. Every
 * override follows the same order: check for a main page, return a ready-made result if there is
 * none, fill in the title, and pass all arguments unchanged to the base method. The fallback
 * result is chosen to look like a dismissed dialog of that kind.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Prism.AppModel;
using Prism.Common;
using Prism.Services;

namespace Core.FE.XAM.Prism.Services
{
    public sealed class ExtendedPageDialogService : PageDialogService
    {
        /// <summary>
        /// Read only for its Name, which serves as the fallback title.
        /// </summary>
        private IApplicationManager _applicationManager;

        public ExtendedPageDialogService([DisallowNull] IApplicationProvider applicationProvider, [DisallowNull] IKeyboardMapper keyboardMapper, [DisallowNull] IApplicationManager applicationManager) : base(applicationProvider, keyboardMapper) => _applicationManager = applicationManager;

        private bool IsMainPageAvailable()
        {
            // A NullReferenceException while reading MainPage counts as having no main page, so
            // the dialog is skipped instead of the exception reaching the caller.
            try
            {
                return !(_applicationProvider.MainPage is null);
            }
            catch(System.NullReferenceException)
            {
                return false;
            }
        }

        private void EnsureTitleIsNotNull([AllowNull] [NotNull] ref string title)
        {
            // Null, "" and whitespace such as "   " are all replaced by the application name,
            // while a title such as "Error" passes through unchanged. The argument is passed by
            // ref, so the caller's local variable is updated before the base call.
            if (string.IsNullOrWhiteSpace(title))
            {
                title = _applicationManager.Name;
            }
        }

        [return: NotNull]
        public override Task DisplayAlertAsync([AllowNull] string title, [AllowNull] string message, [AllowNull] string cancelButton)
        {
            if (!IsMainPageAvailable())
            {
                // With no main page, the call completes at once and nothing is shown.
                return Task.CompletedTask;
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayAlertAsync(title, message, cancelButton);
        }

        [return: NotNull]
        public override Task<bool> DisplayAlertAsync([AllowNull] string title, [AllowNull] string message, [AllowNull] string acceptButton, [AllowNull] string cancelButton)
        {
            if (!IsMainPageAvailable())
            {
                // False is what a user choosing the cancel button would return, so callers take
                // the no-main-page case as a refusal.
                return Task.FromResult(false);
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayAlertAsync(title, message, acceptButton, cancelButton);
        }

        [return: NotNull]
        public override Task DisplayAlertAsync([AllowNull] string title, [AllowNull] string message, [AllowNull] string cancelButton, FlowDirection flowDirection)
        {
            if (!IsMainPageAvailable())
            {
                return Task.CompletedTask;
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayAlertAsync(title, message, cancelButton, flowDirection);
        }

        [return: NotNull]
        public override Task<bool> DisplayAlertAsync([AllowNull] string title, [AllowNull] string message, [AllowNull] string acceptButton, [AllowNull] string cancelButton, FlowDirection flowDirection)
        {
            if (!IsMainPageAvailable())
            {
                return Task.FromResult(false);
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayAlertAsync(title, message, acceptButton, cancelButton, flowDirection);
        }

        [return: NotNull]
        public override Task<string> DisplayActionSheetAsync([AllowNull] string title, [AllowNull] string cancelButton, [AllowNull] string destroyButton, [AllowNull] params string[] otherButtons)
        {
            if (!IsMainPageAvailable())
            {
                // An empty string stands for "no button chosen" so that callers comparing against
                // button labels match nothing.
                return Task.FromResult(string.Empty);
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayActionSheetAsync(title, cancelButton, destroyButton, otherButtons);
        }

        [return: NotNull]
        public override Task DisplayActionSheetAsync([AllowNull] string title, [DisallowNull] params IActionSheetButton[] buttons)
        {
            if (!IsMainPageAvailable())
            {
                // Button-based sheets report no choice, because none of the buttons' actions run.
                return Task.CompletedTask;
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayActionSheetAsync(title, buttons);
        }

        [return: NotNull]
        public override Task<string> DisplayActionSheetAsync([AllowNull] string title, [AllowNull] string cancelButton, [AllowNull] string destroyButton, FlowDirection flowDirection, [AllowNull] params string[] otherButtons)
        {
            if (!IsMainPageAvailable())
            {
                return Task.FromResult(string.Empty);
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayActionSheetAsync(title, cancelButton, destroyButton, flowDirection, otherButtons);
        }

        [return: NotNull]
        public override Task DisplayActionSheetAsync([AllowNull] string title, FlowDirection flowDirection, [DisallowNull] params IActionSheetButton[] buttons)
        {
            if (!IsMainPageAvailable())
            {
                return Task.CompletedTask;
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayActionSheetAsync(title, flowDirection, buttons);
        }

        /// <summary>
        /// These defaults apply only when the call is made through this type; a call through a
        /// base-typed reference uses the base declaration's defaults.
        /// </summary>
        [return: NotNull]
        public override Task<string> DisplayPromptAsync([AllowNull] string title, [AllowNull] string message, [AllowNull] string accept = "OK", [AllowNull] string cancel = "Cancel", [AllowNull] string placeholder = null, int maxLength = -1, KeyboardType keyboardType = KeyboardType.Default, [AllowNull] string initialValue = "")
        {
            if (!IsMainPageAvailable())
            {
                // Returns null, the same value a cancelled prompt returns, so callers handle the
                // two cases alike.
                return Task.FromResult<string>(default);
            }

            EnsureTitleIsNotNull(ref title);

            return base.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboardType, initialValue);
        }
    }
}
