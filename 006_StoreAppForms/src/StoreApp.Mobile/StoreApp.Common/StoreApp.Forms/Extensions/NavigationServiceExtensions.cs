using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Essentials;

namespace StoreApp.Forms.Extensions
{
    public static class NavigationServiceExtensions
    {
        /// <summary>
        /// Replaces the whole navigation stack with the main page, as the app starts.
        /// </summary>
        public static Task<INavigationResult> NavigateToMainPage(this INavigationService navigationService)
            => navigationService.NavigateAsync("/NavigationPage/Page_Main");

        /// <summary>
        /// Opens the store page of the app with the given package name.
        /// </summary>
        public static Task<bool> NavigateToPlayStoreForApp(this INavigationService navigationService, string? appPackageName)
            => Launcher.TryOpenAsync("market://details?id=" + appPackageName);
    }
}
