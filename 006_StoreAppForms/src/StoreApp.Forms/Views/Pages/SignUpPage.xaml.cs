/*
 * The page builds its XAML layout, then links nine view-model properties to nine labels so each
 * label's text shows that property's validation message. All nine links are added to ViewBindings,
 * so they are released together with it.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class SignUpPage : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<SignUpPageViewModel>
    {
        public SignUpPage()
        {
            // This must run before the bindings below, since their lambdas reach label fields that
            // only the loaded XAML assigns.
            InitializeComponent();

            // DisposeWith adds the returned subscription to ViewBindings. A new validated field
            // needs one more line like this and a matching label in the XAML.
            this.BindValidation(ViewModel, vm => vm.FullName, v => v.FullNameValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.FirstName, v => v.FirstNameValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.LastName, v => v.LastNameValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.CommercialName, v => v.CommercialNameValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.SelectedActivityType, v => v.ActivityTypeValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.Email, v => v.EmailValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.PhoneNumber, v => v.PhoneNumberValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.Password, v => v.PasswordValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.ConfirmPassword, v => v.ConfirmPasswordValidationLabel.Text).DisposeWith(ViewBindings);
        }
    }
}
