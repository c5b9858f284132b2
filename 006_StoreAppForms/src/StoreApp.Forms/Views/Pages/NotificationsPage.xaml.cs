/*
 * Code-behind for a XAML page typed to NotificationsPageViewModel, with its XAML compiled at build
 * time.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class NotificationsPage : ReactiveContentPage<NotificationsPageViewModel>
    {
        public NotificationsPage()
        {
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
