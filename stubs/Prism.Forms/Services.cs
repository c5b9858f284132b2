// Stand-in for Prism.Forms (Prism.Services, Prism.Services.Dialogs): page dialogs through the Xamarin.Forms alerts,
// action-sheet buttons and the dialog service's types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Common;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IActionSheetButton
    {
        bool IsCancel { get; }
        bool IsDestroy { get; }
        string Text { get; }
        Task PressButtonAsync();
    }

    public class ActionSheetButton : IActionSheetButton
    {
        private readonly Action _action;

        protected ActionSheetButton(string text, Action action, bool isCancel, bool isDestroy)
        {
            Text = text;
            _action = action;
            IsCancel = isCancel;
            IsDestroy = isDestroy;
        }

        public bool IsCancel { get; }
        public bool IsDestroy { get; }
        public string Text { get; }

        public Task PressButtonAsync()
        {
            _action?.Invoke();
            return Task.CompletedTask;
        }

        public static IActionSheetButton CreateButton(string text, Action action) => new ActionSheetButton(text, action, false, false);
        public static IActionSheetButton CreateCancelButton(string text, Action action) => new ActionSheetButton(text, action, true, false);
        public static IActionSheetButton CreateDestroyButton(string text, Action action) => new ActionSheetButton(text, action, false, true);
    }

    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton, FlowDirection flowDirection);
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task DisplayAlertAsync(string title, string message, string cancelButton, FlowDirection flowDirection);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, FlowDirection flowDirection, params string[] otherButtons);
        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
        Task DisplayActionSheetAsync(string title, FlowDirection flowDirection, params IActionSheetButton[] buttons);
        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, KeyboardType keyboardType = KeyboardType.Default, string initialValue = "");
    }

    /// <summary>Shows dialogs on the application's main page (the Xamarin.Forms stand-in writes them to standard output).</summary>
    public class PageDialogService : IPageDialogService
    {
        protected readonly IApplicationProvider _applicationProvider;
        protected readonly IKeyboardMapper _keyboardMapper;

        public PageDialogService(IApplicationProvider applicationProvider, IKeyboardMapper keyboardMapper)
        {
            _applicationProvider = applicationProvider;
            _keyboardMapper = keyboardMapper;
        }

        private static Xamarin.Forms.FlowDirection Map(FlowDirection flowDirection) => flowDirection switch
        {
            FlowDirection.LeftToRight => Xamarin.Forms.FlowDirection.LeftToRight,
            FlowDirection.RightToLeft => Xamarin.Forms.FlowDirection.RightToLeft,
            _ => Xamarin.Forms.FlowDirection.MatchParent,
        };

        public virtual Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            _applicationProvider.MainPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public virtual Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton, FlowDirection flowDirection) =>
            _applicationProvider.MainPage.DisplayAlert(title, message, acceptButton, cancelButton, Map(flowDirection));

        public virtual Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            _applicationProvider.MainPage.DisplayAlert(title, message, cancelButton);

        /// <summary>
        /// The flow direction is ignored in this stub and never reaches the alert, unlike Prism,
        /// which passes it on mapped to the Xamarin.Forms value.
        /// </summary>
        public virtual Task DisplayAlertAsync(string title, string message, string cancelButton, FlowDirection flowDirection) =>
            _applicationProvider.MainPage.DisplayAlert(title, message, cancelButton);

        public virtual Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) =>
            _applicationProvider.MainPage.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);

        public virtual Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, FlowDirection flowDirection, params string[] otherButtons) =>
            _applicationProvider.MainPage.DisplayActionSheet(title, cancelButton, destroyButton, Map(flowDirection), otherButtons);

        public virtual Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons) =>
            DisplayActionSheetAsync(title, FlowDirection.MatchParent, buttons);

        /// <summary>Shows the buttons' texts and presses the button whose text comes back.</summary>
        public virtual async Task DisplayActionSheetAsync(string title, FlowDirection flowDirection, params IActionSheetButton[] buttons)
        {
            buttons = buttons ?? throw new ArgumentNullException(nameof(buttons));
            var cancel = buttons.FirstOrDefault(b => b.IsCancel);
            var destroy = buttons.FirstOrDefault(b => b.IsDestroy);
            var others = buttons.Where(b => !b.IsCancel && !b.IsDestroy).Select(b => b.Text).ToArray();
            var pressed = await DisplayActionSheetAsync(title, cancel?.Text, destroy?.Text, flowDirection, others).ConfigureAwait(true);
            var button = buttons.FirstOrDefault(b => b.Text == pressed);
            if (button != null)
                await button.PressButtonAsync().ConfigureAwait(true);
        }

        public virtual Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, KeyboardType keyboardType = KeyboardType.Default, string initialValue = "") =>
            _applicationProvider.MainPage.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, _keyboardMapper.Map(keyboardType), initialValue);
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogParameters : IParameters
    {
    }

    public interface IDialogAware
    {
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
        event Action<IDialogParameters> RequestClose;
    }

    /// <summary>The app registers the dialog service but opens no dialog.</summary>
    public interface IDialogService
    {
    }

    /// <summary>
    /// An empty class in this stub with no way to open a dialog, unlike Prism, whose DialogService
    /// shows dialogs built from registered views.
    /// </summary>
    public class DialogService : IDialogService
    {
    }
}
