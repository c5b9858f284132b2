/*
 * Code-behind for an authentication view control that can be built plain or bound to a Login or
 * Register view model, chosen by a type string.
 */
using StoreApp.Forms.ViewModels.AuthenticationViewControls;
using StoreApp.Forms.ViewModels.AuthenticationViewControls.Variants.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Controls.AuthenticationViewControls
{
    public partial class GoogleCaptchaAuthenticationViewControl
    {
        public GoogleCaptchaAuthenticationViewControl()
        {
            this.InitializeComponent();
        }

        public GoogleCaptchaAuthenticationViewControl(string type)
        {
            // Any other type string leaves BindingContext unset, so the control inherits its
            // parent's context.
            switch (type)
            {
                case AuthenticationViewControlTypes.Login:
                    BindingContext = StoreAppIOCExtension.Resolve<LoginAuthenticationViewControlViewModel>();
                    break;
                    case AuthenticationViewControlTypes.Register:
                    BindingContext = StoreAppIOCExtension.Resolve<RegisterAuthenticationViewControlViewModel>();
                    break;
            }
            // Runs after BindingContext is set, so elements built from the XAML already see the
            // chosen view model.
            this.InitializeComponent();
        }
    }
}
