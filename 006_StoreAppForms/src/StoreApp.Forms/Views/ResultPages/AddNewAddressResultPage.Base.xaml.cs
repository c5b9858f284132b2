/*
 * Gives the add-new-address result page a non-generic base that ties it to its view model and a
 * nullable (bool, object) result, and hands the pop-up service to the generic base.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using System.ComponentModel.DataAnnotations;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.ResultPages
{
    public sealed partial class AddNewAddressResultPage : AddNewAddressResultPageBase
    {
    }

    public class AddNewAddressResultPageBase : ReactiveResultContentPage<AddNewAddressResultPageViewModel, (bool, object)?>
    {
        /// <summary>
        /// Protected, so only derived pages can construct it.
        /// </summary>
        protected AddNewAddressResultPageBase(IPopUpService popUpService) : base(popUpService)
        {
        }
    }
}
