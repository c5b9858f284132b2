/*
 * Declares a popup page bound to FiltersSelectorPopUpViewModel whose result type is a sequence of
 * FilterDto, with all behavior coming from ReactiveResultPopUpPage.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using PrinoTec.Shared.Models;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.ViewModels.PopUps;
using System.Collections.Generic;

namespace StoreApp.Forms.Views.PopUps
{
    public class FiltersSelectorPopUpBase : ReactiveResultPopUpPage<FiltersSelectorPopUpViewModel, IEnumerable<FilterDto>>
    {
        /// <summary>
        /// Adds no setup of its own; both services are passed unchanged to the base constructor.
        /// </summary>
        public FiltersSelectorPopUpBase(IPopUpService popUpService, IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
        {
        }
    }
}
