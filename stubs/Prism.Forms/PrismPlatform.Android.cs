// Stand-in for Prism.Forms (its Android part): the system's back press handed to Prism's navigation.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public interface IBackPressedResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public static class PrismPlatform
    {
        /// <summary>
        /// The shown page (of the top modal page, else of the main page) goes back with its own navigation service;
        /// where there is nothing to go back to, the activity finishes as Android's back does.
        /// </summary>
        public static async Task<IBackPressedResult> OnBackPressed(Activity activity)
        {
            var mainPage = Xamarin.Forms.Application.Current?.MainPage;
            INavigationResult result = new NavigationResult { Exception = new NavigationException(NavigationException.CannotPopApplicationMainPage, null) };
            if (mainPage != null)
            {
                var page = PageUtilities.GetCurrentPage(mainPage.Navigation.ModalStack.LastOrDefault() ?? mainPage);
                result = await Navigation.Xaml.Navigation.GetNavigationService(page).GoBackAsync().ConfigureAwait(true);
            }
            if (result.Exception is NavigationException { Message: NavigationException.CannotPopApplicationMainPage or NavigationException.CannotGoBackFromRoot })
            {
                activity.Finish();
                return new BackPressedResult { Success = true };
            }
            return new BackPressedResult { Success = result.Success, Exception = result.Exception };
        }

        private sealed class BackPressedResult : IBackPressedResult
        {
            public bool Success { get; set; }
            public Exception Exception { get; set; }
        }
    }
}
