/*
 * Binds the generic reactive result pop-up page to the phone-number view model with a nullable
 * (isSuccess, phoneNumber) result, passing both pop-up services unchanged to the base constructor.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.ViewModels.PopUps;

namespace StoreApp.Forms.Views.PopUps
{
    public class ChangePhoneNumberPopUpBase : ReactiveResultPopUpPage<ChangePhoneNumberPopUpViewModel, (bool isSuccess, string phoneNumber)?>
    {
        public ChangePhoneNumberPopUpBase(IPopUpService popUpService, IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
        {

        }
    }
}
