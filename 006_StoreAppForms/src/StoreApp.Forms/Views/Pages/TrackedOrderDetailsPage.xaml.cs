/*
 * Code-behind for a page whose XAML is compiled at build time and which is typed to its
 * tracked-order-details view model through a reactive page base.
 */
namespace StoreApp.Forms.Views.Pages {
    using Xamarin.Forms.Xaml;


    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public sealed partial class TrackedOrderDetailsPage : global::Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<global::StoreApp.Forms.ViewModels.Pages.TrackedOrderDetailsPageViewModel> {

        public TrackedOrderDetailsPage() {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
