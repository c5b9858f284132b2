/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class AboutPage {

        public AboutPage() {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }

    }

}
