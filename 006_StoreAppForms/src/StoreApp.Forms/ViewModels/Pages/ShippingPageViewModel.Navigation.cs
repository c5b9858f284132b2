using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Prism.Navigation;
using PrinoTec.Shared.Managers.Reactive;
using PrinoTec.Shared.Models.Orders.OnlineStore;

namespace StoreApp.Forms.ViewModels.Pages
{
	public sealed partial class ShippingPageViewModel
	{
		public override void Initialize(INavigationParameters parameters)
		{
			// A null argument throws before base.Initialize runs.
			if (parameters is null)
				throw new ArgumentNullException(nameof(parameters));

			base.Initialize(parameters);

			if (parameters.TryGetValue("ActiveOrder", out Order activeOrder))
				_activeOrder = activeOrder;

			// User settings are applied on the main-thread scheduler. The subscription is added to
			// Disposal, so it ends when the view model is disposed.
			_userSettingsManager.GetUserSettingsObservable()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(ApplyUserSettings, ExceptionHandler.Handle)
				.DisposeWith(Disposal);
		}
	}
}
