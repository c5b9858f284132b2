/*
 * Compiled XAML popup view whose constructor passes the popup service and popup navigation to its
 * base class, then builds its markup.
 */
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class GenericChoiceSelectorPopUp : GenericChoiceSelectorPopUpBase
    {
        public GenericChoiceSelectorPopUp(
            IPopUpService popUpService,
            IPopupNavigation popupNavigation)
            : base(popUpService, popupNavigation)
        {
            // Creates the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
