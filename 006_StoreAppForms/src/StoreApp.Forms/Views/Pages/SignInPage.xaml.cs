/*
 * Sign-in page that shows the view model's validation messages for the phone-or-email and password
 * fields in two labels, binding them when constructed and tying each binding's lifetime to
 * ViewBindings.
 */
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using ReactiveUI.Validation.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // Codebehind generation is enabled: <Generator>MSBuild:Compile</Generator>
    public sealed partial class SignInPage: Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentPage<SignInPageViewModel>
    {
        public SignInPage()
        {
            // Must run before binding, because the bindings reference the validation labels that
            // it creates.
            InitializeComponent();
            // The returned disposable is discarded because DisposeWith hands it to ViewBindings,
            // which disposes it.
            _ = this.BindValidation(ViewModel, x => x.PhoneNumberOrEmail, v => v.EmailOrPhoneNumberValidationLabel.Text)
                .DisposeWith(ViewBindings);
            _ = this.BindValidation(ViewModel, x => x.Password, v => v.PasswordValidationLabel.Text)
                .DisposeWith(ViewBindings);
        }
    }
}
