/*
 * Page code-behind that, once its XAML is loaded, shows the view model's validation messages for
 * the old, new and confirmed passwords in three labels.
 */
using System.Reactive.Disposables;
using Prism;
using Prism.Navigation;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using ReactiveUI.Validation.Extensions;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace StoreApp.Forms.Views.ResultPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ChangePasswordResultPage: ChangedPasswordResultPageBase
    {
        public ChangePasswordResultPage(IPopUpService popUpService)
            : base(popUpService)
        {
            // Must run first, since it creates the labels that the bindings below write to.
            InitializeComponent();
            // Each binding is added to ViewBindings so that it is disposed along with it.
            this.BindValidation(ViewModel, vm => vm.OldPassword, v => v.OldPasswordValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.NewPassword, v => v.NewPasswordValidationLabel.Text).DisposeWith(ViewBindings);
            this.BindValidation(ViewModel, vm => vm.NewPasswordConfirm, v => v.NewPasswordConfirmValidationLabel.Text).DisposeWith(ViewBindings);
        }
    }
}
