/*
 * Loads the shipping page's compiled XAML, then shows the view model's phone-number validation
 * message in a label until the view bindings are disposed.
 */
using ReactiveUI.Validation.Extensions;
using System.Reactive.Disposables;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ShippingPage
    {
        public ShippingPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the validation label this binding
            // writes to.
            this.BindValidation(ViewModel, vm => vm.NewPhoneNumber, v => v.NewPhoneNumberValidationLabel.Text)
                .DisposeWith(ViewBindings);
        }
    }
}
