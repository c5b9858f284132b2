using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Essentials;

namespace StoreApp.Forms.Extensions
{
    /// <summary>
    /// NavigateToMainPage prefixes "/" to make the URI absolute, so the existing stack is replaced.
    /// OnInitialized navigates with the bare path. A null package name still launches the URI, just
    /// with an empty id.
    /// </summary>
    public static class NavigationServiceExtensions
    {
        /// <summary>
        /// The main page: the side menu's flyout page, its detail the tabbed page with the home, search and cart tabs.
        /// </summary>
        public const string MainPagePath = "NavigationPage/Page_Main/Page_MainTabbed?createTab=NavigationPage|Page_Home&createTab=NavigationPage|Page_Search&createTab=NavigationPage|Page_Cart";

        /// <summary>
        /// Replaces the whole navigation stack with the main page, as the app starts.
        /// </summary>
        public static Task<INavigationResult> NavigateToMainPage(this INavigationService navigationService)
            => navigationService.NavigateAsync("/" + MainPagePath);

        /// <summary>
        /// Opens the store page of the app with the given package name.
        /// </summary>
        public static Task<bool> NavigateToPlayStoreForApp(this INavigationService navigationService, string? appPackageName)
            => Launcher.TryOpenAsync("market://details?id=" + appPackageName);
    }
}
