/*
 * Declares a popup page base, bound to LocationSelectorPopUpViewModel, whose result type is a
 * nullable map Position.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.ViewModels.PopUps;
using Xamarin.Forms.Maps;

namespace StoreApp.Forms.Views.PopUps
{
    public class LocationSelectorPopUpBase : ReactiveResultPopUpPage<LocationSelectorPopUpViewModel, Position?>
    {
        /// <summary>
        /// Hands both services straight to the base page and adds no setup of its own.
        /// </summary>
        public LocationSelectorPopUpBase(IPopUpService popUpService, IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
        {
        }
    }
}
