/*
 * Shows a phone-number popup whose label displays the view model's validation message for the
 * phone number, with that binding released alongside the view's other bindings.
 */
using System.Reactive.Disposables;
using ReactiveUI.Validation.Extensions;

namespace StoreApp.Forms.Views.PopUps {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public sealed partial class ChangePhoneNumberPopUp : StoreApp.Forms.Views.PopUps.ChangePhoneNumberPopUpBase {
        
        public ChangePhoneNumberPopUp(Core.FE.XAM.Prism.Services.Abstractions.Interfaces.IPopUpService popUpService, Rg.Plugins.Popup.Contracts.IPopupNavigation popupNavigation) : 
                base(popUpService, popupNavigation) {
            this.InitializeComponent();
            // The label field is assigned by InitializeComponent, so this binding must come after
            // it; registering with ViewBindings ends the binding when they are disposed.
            ViewForExtensions.BindValidation<ChangePhoneNumberPopUp, global::StoreApp.Forms.ViewModels.PopUps.ChangePhoneNumberPopUpViewModel, string, string>(this, this.ViewModel, vm => vm.PhoneNumber, view => view.PhoneNumberValidationLabel.Text).DisposeWith(this.ViewBindings);
        }
    }
}
