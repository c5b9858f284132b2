using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Prism.Navigation;

namespace Core.FE.XAM.Prism.Services.Abstractions.Interfaces
{
    /// <summary>Opens result pages and popups by navigation name and waits for the result they are dismissed with.</summary>
    public interface IPopUpService
    {
        /// <summary>Navigates to <paramref name="name"/>; completes with the result the page is dismissed with.</summary>
        Task<TResult> ShowResultPopUpAsync<TResult>(string name, INavigationParameters parameters = null);

        /// <summary>As above, handing <paramref name="parameter"/> to the page under the "Parameter" key.</summary>
        Task<TResult> ShowResultPopUpAsync<TParameter, TResult>(string name, TParameter parameter);

        /// <summary>Lets the user pick one of <paramref name="items"/> in the generic choice popup.</summary>
        Task<(bool IsSelected, T SelectedValue)> PromptSelectSingle<T>(IEnumerable<T> items, bool isSearchable = false, Func<T, string> keySelector = null, Func<T, string> nameSelector = null);

        /// <summary>Takes the dismiss token the opener passed in <paramref name="parameters"/>.</summary>
        void SetDismissToken<T>(IResultPageViewModel<T> viewModel, INavigationParameters parameters);

        /// <summary>Hands <paramref name="result"/> to the opener and closes the page, unless it is already being closed (<paramref name="isAlreadyDismissing"/>).</summary>
        Task Dismiss<T>(IDismissToken<T> dismissToken, T result = default, bool isAlreadyDismissing = false);

        /// <summary>Whether these are the parameters of a navigation back that <see cref="Dismiss{T}"/> started.</summary>
        bool IsDismissing(INavigationParameters parameters);
    }
}
