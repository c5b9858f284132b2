/*
 * Closes the generic ReactiveResultPopUpPage over UpdateChoiceSelectorPopUpViewModel and a
 * nullable bool into one concrete popup page type.
 */
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;

using StoreApp.Forms.ViewModels.PopUps;


using Core.FE.XAM.Prism.Pages.Reactive;
using Prism.Services;
using Prism.Navigation.Xaml;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;

namespace StoreApp.Forms.Views.PopUps
{
	public class UpdateChoiceSelectorPopUpBase : ReactiveResultPopUpPage<UpdateChoiceSelectorPopUpViewModel, bool?>
	{
		/// <summary>
		/// Passes both services unchanged to the base constructor and adds no state or behavior of
		/// its own.
		/// </summary>
		public UpdateChoiceSelectorPopUpBase(IPopUpService popUpService, IPopupNavigation popupNavigation)
			: base(popUpService, popupNavigation)
		{
		}
	}
}
