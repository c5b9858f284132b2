/*
 * Ties the generic choice selector view model to a reactive popup page whose result is an object
 * array, passing both popup services straight to the base page.
 */
using System.Reactive.Linq;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.ViewModels.PopUps;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.PopUps
{
    public class
        GenericChoiceSelectorPopUpBase : Core.FE.XAM.Prism.Pages.Reactive.ReactiveResultPopUpPage<GenericChoiceSelectorPopUpViewModel
            , object[]>
    {
        /// <summary>
        /// The class declares nothing besides this constructor, so all behavior comes from the base
        /// page.
        /// </summary>
        public GenericChoiceSelectorPopUpBase(
            Core.FE.XAM.Prism.Services.Abstractions.Interfaces.IPopUpService popUpService,
            IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
        {
        }
    }
}
