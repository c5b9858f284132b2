/*
 * Code-behind for a compiled XAML page that shows the view model's phone-number-or-email
 * validation message in a label.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.FE.XAM.Prism.Pages.Reactive;
using ReactiveUI;
using ReactiveUI.Validation.Extensions;
using StoreApp.Forms.ViewModels.Pages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class PasswordResetPage : ReactiveContentPage<PasswordResetPageViewModel>
    {
        public PasswordResetPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the label. DisposeWith adds the
            // binding to ViewBindings, so the binding is released when that composite is disposed.
            this.BindValidation(ViewModel, vm => vm.PhoneNumberOrEmail, v => v.PhoneNumberOrEmailValidationLabel.Text).DisposeWith(ViewBindings);
        }
    }
}
