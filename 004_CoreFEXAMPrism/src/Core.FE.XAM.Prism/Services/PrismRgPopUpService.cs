/*
 * Opens result pages and popups and hands their result back to the opener that awaits it.
 * ShowResultPopUpAsync wraps a TaskCompletionSource in a DismissToken, puts the token in the
 * navigation parameters and navigates. The opened view model takes the token through
 * SetDismissToken. Dismiss completes the token and goes back with an IsDismissing flag. The opener
 * awaits the result and then the back navigation that the static Closing table records, so it does
 * not navigate again while the dismissed page is still closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Services.Abstractions;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Prism.Navigation;

namespace Core.FE.XAM.Prism.Services
{
    /// <summary>
    /// Result pages and popups (Rg popups through Prism's popup navigation) opened with the page's own navigation
    /// service; the opener's dismiss token travels in the navigation parameters.
    /// </summary>
    public sealed class PrismRgPopUpService : IPopUpService
    {
        /// <summary>
        /// DismissToken and IsDismissing are written and read only in this class; Parameter carries
        /// the single argument of the two-type-parameter overload.
        /// </summary>
        private const string DismissTokenKey = "DismissToken";
        private const string IsDismissingKey = "IsDismissing";
        private const string ParameterKey = "Parameter";

        private readonly INavigationService _navigationService;

        // a dismissed result page's going back, which its opener awaits before it goes on (and navigates again)
        private static readonly ConditionalWeakTable<object, Task> Closing = new ConditionalWeakTable<object, Task>();

        public PrismRgPopUpService(INavigationService navigationService) => _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));

        public async Task<TResult> ShowResultPopUpAsync<TResult>(string name, INavigationParameters parameters = null)
        {
            // RunContinuationsAsynchronously keeps whoever completes this source from running the
            // opener's continuation inline on its own stack.
            var taskCompletionSource = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dismissToken = new DismissToken<TResult>(taskCompletionSource);
            // When the caller passes parameters, the token key is added to the caller's own
            // instance.
            parameters ??= new NavigationParameters();
            parameters.Add(DismissTokenKey, dismissToken);

            var result = await _navigationService.NavigateAsync(name, parameters).ConfigureAwait(true);
            // The result is awaited only after navigation succeeds, because a failed navigation
            // opens no page that could ever complete the token.
            if (!(result.Exception is null))
            {
                throw result.Exception;
            }

            // This waits until the opened page is dismissed, which can be long after NavigateAsync
            // has returned.
            var dismissResult = await taskCompletionSource.Task.ConfigureAwait(true);
            // Closing has an entry only when Dismiss went back itself; with isAlreadyDismissing
            // nothing is registered, so there is nothing to await.
            if (Closing.TryGetValue(dismissToken, out var closing))
            {
                await closing.ConfigureAwait(true);
            }

            return dismissResult;
        }

        public Task<TResult> ShowResultPopUpAsync<TParameter, TResult>(string name, TParameter parameter) =>
            ShowResultPopUpAsync<TResult>(name, new NavigationParameters { { ParameterKey, parameter } });

        public async Task<(bool IsSelected, T SelectedValue)> PromptSelectSingle<T>(IEnumerable<T> items, bool isSearchable = false, Func<T, string> keySelector = null, Func<T, string> nameSelector = null)
        {
            nameSelector ??= item => item?.ToString() ?? string.Empty;
            // The selector popup works on objects, so the items are cast to object and the
            // selectors are wrapped to cast back to T. The default name is ToString(), or an empty
            // string for null.
            var parameters = new NavigationParameters
            {
                { "Items", items.Cast<object>() },
                { "IsSearchable", isSearchable },
                { "IsMultiSelect", false },
                { "NameSelector", new Func<object, string>(item => nameSelector((T)item)) },
            };
            if (!(keySelector is null))
            {
                parameters.Add("KeySelector", new Func<object, string>(item => keySelector((T)item)));
            }

            // The popup returns an array even for single selection; only its first element is
            // used.
            var selected = await ShowResultPopUpAsync<object[]>("PopUp_GenericChoiceSelector", parameters).ConfigureAwait(true);

            // A null or empty array, or a first element that is not a T, including null, gives
            // (false, default).
            return selected is { Length: > 0 } && selected[0] is T value
                ? (true, value)
                : (false, default);
        }

        public void SetDismissToken<T>(IResultPageViewModel<T> viewModel, INavigationParameters parameters)
        {
            // Parameters without a token leave the view model's existing token unchanged.
            if (parameters.TryGetValue(DismissTokenKey, out IDismissToken<T> dismissToken))
            {
                viewModel.DismissToken = dismissToken;
            }
        }

        public async Task Dismiss<T>(IDismissToken<T> dismissToken, T result = default, bool isAlreadyDismissing = false)
        {
            // A null or already-dismissed token makes the call a no-op, so a second Dismiss
            // neither sets the result again nor goes back twice.
            if (dismissToken is null || dismissToken.IsDismissed)
            {
                return;
            }

            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!isAlreadyDismissing)
            {
                // The closing task is registered before SetResult, so the opener finds it in
                // Closing once it resumes with the result.
                Closing.AddOrUpdate(dismissToken, closed.Task);
            }

            dismissToken.SetResult(result);

            if (!isAlreadyDismissing)
            {
                try
                {
                    // The IsDismissing flag lets the page that is returned to tell this back
                    // navigation apart from others; see IsDismissing.
                    await _navigationService.GoBackAsync(new NavigationParameters { { IsDismissingKey, true } }).ConfigureAwait(true);
                }
                finally
                {
                    // This runs in finally, so a failing GoBackAsync still releases the opener
                    // that awaits Closing, and the exception still reaches the caller.
                    closed.SetResult(true);
                }
            }
        }

        /// <summary>
        /// Returns false for null parameters, a missing key, or a stored value of false.
        /// </summary>
        public bool IsDismissing(INavigationParameters parameters) =>
            !(parameters is null) && parameters.TryGetValue(IsDismissingKey, out bool isDismissing) && isDismissing;
    }
}
