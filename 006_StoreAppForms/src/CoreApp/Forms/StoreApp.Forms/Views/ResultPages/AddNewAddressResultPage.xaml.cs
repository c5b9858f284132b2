using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using System.ComponentModel.DataAnnotations;
using StoreApp.Forms.DataAnnotations;
using StoreApp.Forms.DataAnnotations.Fields;
using StoreApp.Forms.DataAnnotations.Fields.Base;
using StoreApp.Forms.Themes.Templates;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.ResultPages
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public sealed partial class AddNewAddressResultPage : AddNewAddressResultPageBase
    {
        public AddNewAddressResultPage(IPopUpService popUpService) : base(popUpService)
        {
            
        }
    }

    public class AddNewAddressResultPageBase : ReactiveResultContentPage<AddNewAddressResultPageViewModel, (bool, object)?>
    {
        protected AddNewAddressResultPageBase(IPopUpService popUpService) : base(popUpService)
        {
        }
    }
}
