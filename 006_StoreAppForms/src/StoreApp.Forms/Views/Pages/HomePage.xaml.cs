/*
 * Code-behind for a reactive tabbed page typed to HomePageViewModel.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    public sealed partial class HomePage : ReactiveTabbedContentPage<HomePageViewModel>
    {
        public HomePage()
        {   
            // Builds the elements declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
