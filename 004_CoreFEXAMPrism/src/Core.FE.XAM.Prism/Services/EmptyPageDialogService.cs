using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Services;

namespace Core.FE.XAM.Prism.Services {
    /// <summary>
    /// Empty implementation of the page dialog service.
    /// </summary>
    public sealed class EmptyPageDialogService : IPageDialogService {
        /// <inheritdoc />
        [return: NotNull]
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => Task.FromResult(false);

        /// <inheritdoc />
        [return: NotNull]
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton, FlowDirection flowDirection)
            => Task.FromResult(false);

        /// <inheritdoc />
        [return: NotNull]
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => Task.CompletedTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task DisplayAlertAsync(string title, string message, string cancelButton, FlowDirection flowDirection)
            => Task.CompletedTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string? destroyButton, params string[] otherButtons)
            => Task.FromResult(string.Empty);

        /// <inheritdoc />
        [return: NotNull]
        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string? destroyButton, FlowDirection flowDirection, params string[] otherButtons)
            => Task.FromResult(string.Empty);

        /// <inheritdoc />
        [return: NotNull]
        public Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
            => Task.CompletedTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task DisplayActionSheetAsync(string title, FlowDirection flowDirection, params IActionSheetButton[] buttons)
            => Task.CompletedTask;

        /// <inheritdoc />
        [return: NotNull]
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string? placeholder = null, int maxLength = -1, KeyboardType keyboardType = KeyboardType.Default, string? initialValue = "")
            => Task.FromResult(string.Empty);
    }
}
