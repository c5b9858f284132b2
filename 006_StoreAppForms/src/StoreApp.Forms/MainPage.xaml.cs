/*
 * Main flyout page, typed to MainPageViewModel, with its XAML compiled at build time.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms;

[XamlCompilation(XamlCompilationOptions.Compile)]
public sealed partial class MainPage : ReactiveFlyoutPage<MainPageViewModel>
{
    /// <summary>
    /// InitializeComponent builds the page from its compiled XAML.
    /// </summary>
    public MainPage()
        => InitializeComponent();
}
