/*
 * Fixes the reactive result popup base to the cart quantity selector view model and its
 * selected-unit result type.
 */
namespace StoreApp.Forms.Views.PopUps {
	public class CartQuantitySelectorPopUpBase : Core.FE.XAM.Prism.Pages.Reactive.ReactiveResultPopUpPage<ViewModels.PopUps.CartQuantitySelectorPopUpViewModel, Models.SelectedUnitResult>
	{
		/// <summary>
		/// Forwards both popup services unchanged to the base constructor.
		/// </summary>
		public CartQuantitySelectorPopUpBase(Core.FE.XAM.Prism.Services.Abstractions.Interfaces.IPopUpService popUpService, Rg.Plugins.Popup.Contracts.IPopupNavigation popupNavigation) : base(popUpService, popupNavigation)
		{
		}
	}
}
