#nullable enable
using System.Threading.Tasks;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed partial class SignInPageViewModel
    {
        // both pages come back here with "Username" (and "Password"), read in OnNavigatedTo
        private Task ExecuteGoToPasswordResetCommand()
        {
            return NavigationService.NavigateAsync("Page_PasswordReset");
        }

        private Task ExecuteGoToSignUpCommand()
        {
            return NavigationService.NavigateAsync("Page_SignUp");
        }
    }
}
