/*
 * Keeps the view model's selected time in step with the time picker, cycles focus through the
 * page's controls once the picker loses focus, and shows the view model's time and date validation
 * messages in labels. Every subscription is added to ViewBindings so they are disposed together,
 * and the exception handler receives errors from each of them.
 */
using Core.FE.XAM.Prism.Pages.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Formatters;
using ReactiveUI.Validation.Formatters.Abstractions;
using Splat;
using StoreApp.Forms.ViewModels.Pages;
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public sealed partial class DeliveryDatePage : ReactiveContentPage<DeliveryDatePageViewModel>
	{
		public DeliveryDatePage(IExceptionHandler exceptionHandler)
		{
			// The handler is checked first because both subscriptions below pass its Handle method
			// as their error callback.
			if (exceptionHandler is null) { throw new ArgumentNullException(nameof(exceptionHandler)); }

			InitializeComponent();

			// CombineLatest emits only after every source has produced a value, so StartWith on
			// each stream gives one immediate copy of the time; after that, any one of the six
			// events triggers a copy.
			Observable.CombineLatest(SelectedTimePicker.Events().FocusChangeRequested.Select(_ => Unit.Default).StartWith(Unit.Default),
						SelectedTimePicker.Events().Focused.Select(_ => Unit.Default).StartWith(Unit.Default),
						SelectedTimePicker.Events().Unfocused.Select(_ => Unit.Default).StartWith(Unit.Default),
						SelectedTimePicker.Events().MeasureInvalidated.Select(_ => Unit.Default).StartWith(Unit.Default),
						SelectedTimePicker.Events().SizeChanged.Select(_ => Unit.Default).StartWith(Unit.Default),
						SelectedTimePicker.Events().PropertyChanged.Select(_ => Unit.Default).StartWith(Unit.Default))
						.Subscribe(_ =>
										{
											// The local copy makes the null check and the
											// assignment use the same reference; while no view
											// model is set, the time is skipped until a later
											// event.
											var viewModel = ViewModel;
											if (viewModel is not null)
											{
												viewModel.SelectedTime = SelectedTimePicker.Time;
											}
										}, exceptionHandler.Handle)
						.DisposeWith(ViewBindings);

			// Observed on the main thread scheduler because the handler changes focus on UI
			// controls.
			SelectedTimePicker.Events().Unfocused.ObserveOn(RxApp.MainThreadScheduler).Subscribe(dummy =>
						{
							//NOTE: Hack for fixing the time picker measurement issue in the views following to this one
							//NOTE: Corresponding bug report: https://github.com/dotnet/maui/issues/13897
							TitleLabel.Focus();
							TitleLabel.Unfocus();
							DateLabel.Focus();
							DateLabel.Unfocus();
							Calendar.Focus();
							Calendar.Unfocus();
							SelectedDateValidationLabel.Focus();
							SelectedDateValidationLabel.Unfocus();
							TimeLabel.Focus();
							TimeLabel.Unfocus();
							SelectedTimeValidationLabel.Focus();
							SelectedTimeValidationLabel.Unfocus();
							FullTimeLabel.Focus();
							FullTimeLabel.Unfocus();
							// Focus is left on the continue button, with no matching Unfocus.
							ContinueButton.Focus();
						}, exceptionHandler.Handle)
						.DisposeWith(ViewBindings);

			// Binds the validation text for SelectedTime to its label, and the next line does the
			// same for SelectedDate.
			this.BindValidation(ViewModel, vm => vm.SelectedTime, v => v.SelectedTimeValidationLabel.Text).DisposeWith(ViewBindings);
			this.BindValidation(ViewModel, vm => vm.SelectedDate, v => v.SelectedDateValidationLabel.Text).DisposeWith(ViewBindings);
		}
	}
}
