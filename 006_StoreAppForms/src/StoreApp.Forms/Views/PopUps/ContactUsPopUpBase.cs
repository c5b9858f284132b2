using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StoreApp.Forms.ViewModels.PopUps;

namespace StoreApp.Forms.Views.PopUps
{
    /// <summary>
    /// Base class for the ContactUsPopUp
    /// </summary>  
    public class ContactUsPopUpBase : Core.FE.XAM.Prism.Pages.Reactive.ReactiveResultPopUpPage<ContactUsPopUpViewModel, bool?>
    {
        /// <summary>
        /// New ObjectInstance with dedicated Parameter
        /// </summary>        
        public ContactUsPopUpBase(IPopUpService popUpService, IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
        {
        }
    }
}
