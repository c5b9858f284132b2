/*
 * Xamarin.Forms page backed by FavoritesPageViewModel that tells Prism's flyout navigation to keep
 * the flyout menu closed after navigating here.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class FavoritesPage : ReactiveContentPage<FavoritesPageViewModel>, IFlyoutPageOptions
    {
        public FavoritesPage()
        {
            // Builds the controls declared in the page's XAML, so it must run before they are
            // touched.
            InitializeComponent();
        }

        public bool IsPresentedAfterNavigation => false;
    }
}
