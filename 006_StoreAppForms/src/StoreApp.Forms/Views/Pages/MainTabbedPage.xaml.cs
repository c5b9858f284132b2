/*
 * Pops a reselected tab's navigation stack back to its root page through Prism's navigation
 * service. An atomic flag makes reselections that arrive while one is still running return at
 * once.
 */
using System;
using System.Linq;
using System.Threading;
using Prism.Navigation;
using Prism.Navigation.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class MainTabbedPage : TabbedPage
    {
        private const int TabReselectedNotBeingHandled = 0;
        private const int TabReselectedBeingHandled = 1;

        private int _isTabReselectedBeingHandled;

        public MainTabbedPage()
        {
            InitializeComponent();
        }

        public async void SendTabReselected(Page reselectedPage)
        {
            // This sets the flag to 1 only if it was 0, so a second overlapping call sees 1 and
            // returns.
            if (Interlocked.CompareExchange(ref _isTabReselectedBeingHandled, TabReselectedBeingHandled, TabReselectedNotBeingHandled) != TabReselectedNotBeingHandled)
            {
                return;
            }

            if (reselectedPage is NavigationPage navigationPage && navigationPage.CurrentPage is { } currentPage)
            {
                var numberOfPagesInStack = navigationPage.Pages.Count();
                // A stack of one page is already at its root.
                if (numberOfPagesInStack > 1)
                {
                    await Prism.Navigation.Xaml.Navigation.GetNavigationService(currentPage).GoBackToRootAsync().ConfigureAwait(true);
                }
            }

            // Reopens the guard for the next reselection, including when no navigation happened.
            Interlocked.Exchange(ref _isTabReselectedBeingHandled, TabReselectedNotBeingHandled);
        }
    }
}
