/*
 * A view model for a page where the user picks a delivery date and time for an order before moving
 * on to payment. A half-second local clock feeds the minimum selectable date and time. The chosen
 * date and time are combined into SelectedDateTime and checked against those minimums by two
 * validation rules. ContinueCommand is enabled only when no command is running, both rules pass
 * and the page has not been submitted. It saves the delivery date through the cart manager, stamps
 * the order received in Initialize, and navigates to the payments page with that order.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Resources;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;
using Prism.Common;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using ReactiveUI.Fody.Helpers;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class DeliveryDatePageViewModel : ReactivePageViewModel, INavigatedAware, IValidatableViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly ICartManager _cartManager;
        private readonly IOnlineOrderService _onlineOrderService;
        private readonly ObservableAsPropertyHelper<DateTime> _minimumDateOaph;
        private readonly ObservableAsPropertyHelper<TimeSpan> _minimumTimeOaph;
        private readonly ObservableAsPropertyHelper<DateTime?> _selectedDateTimeOaph;
        /// <summary>
        /// Set only in Initialize, and only when an "ActiveOrder" parameter is present. The same
        /// instance is stamped and forwarded to the payments page.
        /// </summary>
        private Order _activeOrder;

        public TimeSpan MinimumTime => _minimumTimeOaph.Value;
        public DateTime MinimumDate => _minimumDateOaph.Value;
        public DateTime? SelectedDateTime => _selectedDateTimeOaph.Value;

        [Reactive] public bool IsSubmitted { get; set; }
        [Reactive] public DateTime SelectedDate { get; set; }
        [Reactive] public TimeSpan SelectedTime { get; set; }

        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        public DeliveryDatePageViewModel(IExceptionHandler exceptionHandler,
            ICultureManager cultureManager,
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            ICartManager cartManager,
            IOnlineOrderService onlineOrderService) : base(exceptionHandler, cultureManager, navigationService)
        {

            ValidationContext = new ValidationContext();
            this._pageDialogService = pageDialogService;
            this._cartManager = cartManager;
            this._onlineOrderService = onlineOrderService;

            IObservable<bool> hasBeenSubmittedObservable = this.WhenAnyValue(vm => vm.IsSubmitted);
            IObservable<DateTime> selectedDateObservable = this.WhenAnyValue(vm => vm.SelectedDate);
            IObservable<TimeSpan> selectedTimeObservable = this.WhenAnyValue(vm => vm.SelectedTime);

            // Emits the local time every half second on the main thread. The first tick comes only
            // after half a second, so the derived properties below need their own initial values.
            IObservable<DateTime> currentDateTimeObservable = Observable.Interval(TimeSpan.FromSeconds(0.5), RxApp.MainThreadScheduler).Timestamp().Select(t => t.Timestamp.LocalDateTime);
            IObservable<DateTime> currentDateObservable = currentDateTimeObservable.Select(t => t.Date);
            IObservable<TimeSpan> currentTimeObservable = currentDateTimeObservable.Select(t => t.TimeOfDay);

            IObservable<DateTime> dateMinimumDateObservable = currentDateObservable;
            // DateTime.Now.Date covers the gap before the first clock tick.
            this._minimumDateOaph = dateMinimumDateObservable.ToProperty(this, nameof(this.MinimumDate), DateTime.Now.Date, scheduler: RxApp.MainThreadScheduler).DisposeWith(this.Disposal);
            this._minimumDateOaph.ThrownExceptions.Subscribe(base.Exceptions).DisposeWith(this.Disposal);

            // The time floor applies only when the selected date is today. If it is 14:30 now,
            // today gives a minimum of 14:30 and tomorrow gives 00:00. CombineLatest waits for all
            // three sources, so MinimumTime stays at TimeSpan.Zero until the first tick.
            IObservable<TimeSpan> timeMinimumTimeObservable = currentDateObservable.CombineLatest(currentTimeObservable, selectedDateObservable).Select(changed =>
                   changed.Item3.Date == changed.Item1
                       ? changed.Item2
                       : TimeSpan.Zero);
            this._minimumTimeOaph = timeMinimumTimeObservable.ToProperty(this, nameof(this.MinimumTime), TimeSpan.Zero, scheduler: RxApp.MainThreadScheduler).DisposeWith(this.Disposal);
            this._minimumTimeOaph.ThrownExceptions.Subscribe(base.Exceptions).DisposeWith(this.Disposal);

            // The date's own time part is dropped before the time is added. A SelectedDate
            // carrying 18:15 with SelectedTime 09:30 yields that day at 09:30.
            IObservable<DateTime?> selectedDateTimeObservable = selectedDateObservable.CombineLatest(selectedTimeObservable)
                .Select(changed => new DateTime?(changed.Item1.Date + changed.Item2));


            // No initial value is given, so the property is null until the combined stream first
            // emits.
            this._selectedDateTimeOaph = selectedDateTimeObservable.ToProperty(this, nameof(this.SelectedDateTime), scheduler: RxApp.MainThreadScheduler).DisposeWith(this.Disposal);
            this._selectedDateTimeOaph.ThrownExceptions.Subscribe(base.Exceptions).DisposeWith(this.Disposal);

            // The date is invalid only when it falls before today. Because the clock keeps
            // ticking, a date that was valid becomes invalid once midnight passes.
            IObservable<IValidationState> selectedDateStateChanged = dateMinimumDateObservable.CombineLatest(selectedDateObservable).Select(changed =>
                       changed.Item2 < changed.Item1
                           ? new ValidationState(false, AppResources._189)
                           : ValidationState.Valid).ObserveOn(RxApp.MainThreadScheduler);

           this.ValidationRule(vm => vm.SelectedDate, selectedDateStateChanged).DisposeWith(this.Disposal);

            // The minimum is zero on any day other than today, so only a time chosen for today can
            // fail. At 14:30, choosing 14:00 today is rejected.
            IObservable<IValidationState> selectedTimeStateChanged = timeMinimumTimeObservable.CombineLatest(selectedTimeObservable).Select(changed =>
                    changed.Item2 < changed.Item1
                        ? new ValidationState(false, AppResources._189)
                        : ValidationState.Valid).ObserveOn(RxApp.MainThreadScheduler);

            this.ValidationRule(vm => vm.SelectedTime, selectedTimeStateChanged).DisposeWith(this.Disposal);

            // The negated IsSubmitted flag keeps the command disabled after a successful submit,
            // so the order is not sent twice.
            IObservable<bool> canContinue = base.NoCommandsIsExecuting
                .CombineLatest(
                    ReactiveHelpers.IsAllValidationStatesNullOrValid(new[] { selectedDateStateChanged, selectedTimeStateChanged }),
                    hasBeenSubmittedObservable.Select(isSubmitted => !isSubmitted))
                .Select(ReactiveHelpers.CanExecuteCombiner);

            this.ContinueCommand = ReactiveCommand.CreateFromTask(this.ExecuteContinueCommand, canContinue).DisposeWith(this.Disposal);
            this.ContinueCommand.ThrownExceptions.Subscribe(base.Exceptions).DisposeWith(this.Disposal);

            base.RegisterNonParallelCommands(ContinueCommand);
        }

        /// <summary>
        /// Saves first, then updates the order, then navigates; a failed save stops before the
        /// order is touched.
        /// </summary>
        private async Task ExecuteContinueCommand()
        {
            // On a false result the alert is shown and the method returns. IsSubmitted stays
            // false, so the user can try again.
            if (!await this._cartManager.SaveDeliveryDate(this._selectedDateTimeOaph.Value))
            {
                await this._pageDialogService.DisplayAlertAsync(AppResources._95, AppResources._512, AppResources._559, AppResources._560);
                return;
            }

            // The order gets the same value that was just saved to the cart.
            this._activeOrder.SendDate = this._selectedDateTimeOaph.Value;

            // Set before navigating so the command is disabled while navigation runs.
            this.IsSubmitted = true;

            var result = await NavigationService.NavigateAsync(PageNames.PaymentsPage, new NavigationParameters
            {
                {"ActiveOrder", _activeOrder}
            }, useModalNavigation: false, animated: true).ConfigureAwait(false);

            // A failed navigation re-enables the command and rethrows. The exception reaches
            // base.Exceptions through ThrownExceptions.
            if (!result.Success)
            {
                this.IsSubmitted = false;
                throw result.Exception;
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            base.Initialize(parameters);

            // A missing parameter leaves any earlier order in place.
            if (parameters.TryGetValue("ActiveOrder", out Order activeOrder))
            {
                this._activeOrder = activeOrder;
            }

        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reset on every arrival, so coming back to this page enables Continue again.
            this.IsSubmitted = false;
            // Only a fresh navigation presets the choice; returning to the page keeps what the
            // user picked.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // One hour ahead can cross midnight: at 23:30 the preset becomes 00:30 on the next
                // day.
                DateTime wantedDateTime = DateTime.Now + TimeSpan.FromHours(1);
                // Batching the two changes means dependents see the new date and time together,
                // not a mix of the new date with the old time.
                using (this.DelayChangeNotifications())
                {
                    this.SelectedDate = wantedDateTime.Date;
                    this.SelectedTime = wantedDateTime.TimeOfDay;
                }
            }
        }

        /// <summary>
        /// Created at the start of the constructor, before the validation rules are attached to it.
        /// </summary>
        public ValidationContext ValidationContext { get; }
    }
}
