/*
 * Code-behind for a popup view: its constructor hands the popup service and popup navigation to
 * the base class, then builds the view's compiled XAML.
 */
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.ViewModels.PopUps;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class UpdateChoiceSelectorPopUp : UpdateChoiceSelectorPopUpBase
    {
        public UpdateChoiceSelectorPopUp(IPopUpService popUpService,
            IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
        {
            // Builds the controls declared in the XAML; without this call the popup has no
            // content.
            InitializeComponent();
        }
    }
}
