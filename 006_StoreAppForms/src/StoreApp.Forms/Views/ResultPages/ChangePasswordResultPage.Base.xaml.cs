/*
 * Base page for the change-password result view, tying a reactive result page to
 * ChangePasswordResultPageViewModel.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Prism.Navigation;
using StoreApp.Forms.ViewModels.ResultPages;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.ResultPages
{
    /// <summary>
    /// The nullable tuple lets the page's result be absent as well as carry values.
    /// </summary>
    public class ChangedPasswordResultPageBase : ReactiveResultContentPage<ChangePasswordResultPageViewModel, (bool Changed, string UserNameInitial)?>
    {
        /// <summary>
        /// Protected, so only subclasses can call it; it passes the pop-up service straight to the
        /// base.
        /// </summary>
        protected ChangedPasswordResultPageBase(IPopUpService popUpService) : base(popUpService)
        {

        }
    }

    public partial class ChangedPasswordResultPage
    {
       
        //public ChangedPasswordResultPage(INavigationService navigationService, IPopUpService popUpService) : base(popUpService)
        //{
        //    InitializeComponent();
        //}
    }
}
