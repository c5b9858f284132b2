/*
 * Builds the payment step of checkout: it shows a list of selectable payment options, tracks the
 * chosen one and submits the active order with that choice. Payment option DTOs live in a keyed
 * SourceCache that is projected into SelectableDisplayModel items and bound to PaymentOptions on
 * the main thread. A second subscription keeps each item's IsSelected flag in line with
 * SelectedPaymentOption. Initialize must run before Continue, since it stores the order that
 * ExecuteContinueCommand posts and starts loading the options.
 */
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Resources;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using StoreApp.Forms.Models;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class PaymentOptionsPageViewModel : ReactivePageViewModel
    {
        /// <summary>
        /// Keys the cache by Id, so two DTOs with the same Id occupy a single cache entry and the
        /// later one replaces the earlier.
        /// </summary>
        private static readonly Func<PaymentOptionDto, int> _paymentOptionKeySelector = p => p.Id;

        private readonly IPageDialogService _pageDialogService;
        private readonly ICartManager _cartManager;
        private readonly IOnlineOrderService _onlineOrderService;

        private readonly PaymentOptionDto _cashOnDeliveryPaymentOption;
        private readonly PaymentOptionDto _creditCardPaymentOption;

        private readonly ReadOnlyObservableCollection<SelectableDisplayModel> _paymentOptions;
        public ReadOnlyObservableCollection<SelectableDisplayModel> PaymentOptions { get => _paymentOptions; }

        /// <summary>
        /// Used by EditDiff to decide whether an item already in the cache under the same key has
        /// changed; items judged equal by == are left untouched.
        /// </summary>
        private readonly static Func<PaymentOptionDto, PaymentOptionDto, bool> _paymentOptionEqualityComparer = (f, s) => f == s;

        /// <summary>
        /// Single source of truth for the options; _paymentOptions is only a read-only projection
        /// of it and is never edited directly.
        /// </summary>
        private readonly SourceCache<PaymentOptionDto, int> _paymentOptionsCache = new SourceCache<PaymentOptionDto, int>(_paymentOptionKeySelector);

        /// <summary>
        /// Set only in Initialize; ExecuteContinueCommand writes the payment type onto it and posts
        /// it.
        /// </summary>
        private Order _activeOrder;

        [Reactive]
        public bool IsSubmitted { get; set; }

        [Reactive]
        public bool IsDeliveryTimeRequired { get; set; }

        [Reactive]
        public PaymentOptionDto SelectedPaymentOption { get; private set; }

        public ReactiveCommand<Unit, System.Collections.Generic.IEnumerable<PaymentOptionDto>> LoadPaymentOptionsCommand { get; }
        public ReactiveCommand<SelectableDisplayModel, Unit> PaymentOptionSelectedCommand { get; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        public PaymentOptionsPageViewModel(IExceptionHandler exceptionHandler,
                                           ICultureManager cultureManager,
                                           INavigationService navigationService,
                                           IPageDialogService pageDialogService,
                                           ICustomizationOptionsManager customizationOptionsManager,
                                           ICartManager cartManager,
                                           IOnlineOrderService onlineOrderService) : base(exceptionHandler, cultureManager, navigationService)
        {
            if (customizationOptionsManager is null) throw new ArgumentNullException(nameof(customizationOptionsManager));
            _pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
            _cartManager = cartManager ?? throw new ArgumentNullException(nameof(cartManager));
            _onlineOrderService = onlineOrderService ?? throw new ArgumentNullException(nameof(onlineOrderService));

            var isSubmitted = this.WhenAnyValue(vm => vm.IsSubmitted);
            var selectedPaymentOption = this.WhenAnyValue(vm => vm.SelectedPaymentOption);

            // Read once at construction, so later changes in the customization manager are not
            // reflected here.
            IsDeliveryTimeRequired = customizationOptionsManager.IsDeliveryTimeRequired;

            // The two options are built locally with fixed Ids 1 and 2; those Ids become the
            // display items' string Ids and, on Continue, the order's PaymentType.
            _cashOnDeliveryPaymentOption = new PaymentOptionDto(1, AppResources._218);
            _creditCardPaymentOption = new PaymentOptionDto(2, AppResources._219);

            // DisposeMany disposes each projected item when it leaves the cache, and ObserveOn
            // marshals changes to the main thread before Bind touches the UI-bound collection.
            _paymentOptionsCache.Connect()
                                .Transform(x => new SelectableDisplayModel(x.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), x.Name, x))
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Bind(out _paymentOptions)
                                .DisposeMany()
                                .Subscribe(_ => { }, ExceptionHandler.Handle)
                                .DisposeWith(Disposal);

            //set and find current selection
            _paymentOptions.ToObservableChangeSet()
                           .ToCollection()
                           .CombineLatest(selectedPaymentOption)
                           .Subscribe(changed =>
                           {
                               // Compares by invariant-culture string because display items carry
                               // the Id as text; e.g. selecting the DTO with Id 2 gives "2", so
                               // only the item with Id "2" is flagged. A null selection gives
                               // null, which matches no item, so every item is cleared.
                               var selectedId = changed.Item2?.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                               foreach (var t in changed.Item1)
                                   t.IsSelected = string.Equals(t.Id, selectedId, StringComparison.OrdinalIgnoreCase);
                           },
                           ExceptionHandler.Handle)
                           .DisposeWith(Disposal);

            LoadPaymentOptionsCommand = ReactiveCommand.CreateFromTask(ExecuteLoadPaymentOptionsCommand)
                                                       .DisposeWith(Disposal);
            LoadPaymentOptionsCommand.ThrownExceptions
                                     .Subscribe(Exceptions)
                                     .DisposeWith(Disposal);
            // A null result is treated as an empty list, so EditDiff then removes every option
            // from the cache.
            LoadPaymentOptionsCommand.Subscribe(paymentOptions =>
                                     {
                                         _paymentOptionsCache.EditDiff(paymentOptions ?? Enumerable.Empty<PaymentOptionDto>(), _paymentOptionEqualityComparer);
                                     },
                                     ExceptionHandler.Handle)
                                     .DisposeWith(Disposal);

            // Gated by NoCommandsIsExecuting so a tap cannot change the selection while another
            // command, such as Continue, is running.
            PaymentOptionSelectedCommand = ReactiveCommand.CreateFromTask<SelectableDisplayModel>(ExecutePaymentOptionSelectedCommand, NoCommandsIsExecuting)
                                                          .DisposeWith(Disposal);
            PaymentOptionSelectedCommand.ThrownExceptions
                                        .Subscribe(Exceptions)
                                        .DisposeWith(Disposal);

            // Seeds the cache with cash on delivery only, so the page shows a usable default and
            // Continue can run before the load command adds credit card.
            _paymentOptionsCache.EditDiff(new[] {
                _cashOnDeliveryPaymentOption
            }, _paymentOptionEqualityComparer);
            SelectedPaymentOption = _cashOnDeliveryPaymentOption;

            // Continue is enabled only through ReactiveHelpers.CanExecuteCombiner over three
            // inputs: the busy state, a non-null selection and IsSubmitted being false.
            var canCreateUserIdentity = NoCommandsIsExecuting.CombineLatest(selectedPaymentOption.Select(paymentOption => paymentOption != null), isSubmitted.Select(isSubmitted => !isSubmitted)).Select(ReactiveHelpers.CanExecuteCombiner);
            ContinueCommand = ReactiveCommand.CreateFromTask(ExecuteContinueCommand, canCreateUserIdentity).DisposeWith(Disposal);
            ContinueCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // Hands all three commands to the base class; the NoCommandsIsExecuting stream it
            // exposes gates the selection and Continue commands above.
            RegisterNonParallelCommands(LoadPaymentOptionsCommand,
                                        PaymentOptionSelectedCommand,
                                        ContinueCommand
                                        );
            // Ties the cache's lifetime to the view model so it is disposed along with the
            // subscriptions.
            Disposal.Add(_paymentOptionsCache);
        }

        private Task ExecutePaymentOptionSelectedCommand(SelectableDisplayModel selectedPaymentOption)
        {
            // Maps the tapped display item back to its DTO by the same string comparison used for
            // IsSelected; a null argument or an unknown Id yields null, which disables Continue
            // until a valid option is chosen.
            SelectedPaymentOption = _paymentOptionsCache.Items
                                                        .FirstOrDefault(paymentOption => string.Equals(paymentOption.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                                                                                       selectedPaymentOption?.Id,
                                                                                                       StringComparison.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        private Task<System.Collections.Generic.IEnumerable<PaymentOptionDto>> ExecuteLoadPaymentOptionsCommand()
        {
            return Task.FromResult<System.Collections.Generic.IEnumerable<PaymentOptionDto>>(new[] {
                _cashOnDeliveryPaymentOption,
                _creditCardPaymentOption
            });
        }

        private async Task ExecuteContinueCommand()
        {
            // Set first so the canExecute stream turns Continue off at once and a second tap
            // cannot post the order twice.
            IsSubmitted = true;

            var order = _activeOrder;
            // Relies on Initialize having stored an order; the selected DTO's Id becomes the
            // order's PaymentType.
            order.PaymentType = SelectedPaymentOption.Id;
            //order.Outlet = null; //must not be within POST Json body
            //order.WaiterID = null;
            //order.PaymentMethodID = null;
            //order.PaymentMethodName = null;
            //order.PaymentMethodKind = 0;

            if (!await _cartManager.PostOrder(() => _onlineOrderService.SaveOrder(_activeOrder)).ConfigureAwait(true))
            {
                // Cleared on failure so Continue is enabled again and the user can retry after the
                // alert.
                IsSubmitted = false;
                // ConfigureAwait(true) resumes on the captured context, so the property changes
                // and the dialog stay on the UI thread.
                await _pageDialogService.DisplayAlertAsync(AppResources._63, Core.FE.Resources.AppResources.somethingWentWrong, AppResources._14).ConfigureAwait(true);
                return;
            }
            // The completed order goes back to the root page together with a flag marking the
            // order as completed.
            var navParams = new NavigationParameters {
                    { "activeOrder", order },
                    { "IsOrderCompleted", true }
                };

            await NavigationService.GoBackToRootAsync(navParams).ConfigureAwait(true);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));

            base.Initialize(parameters);

            // Without an "ActiveOrder" entry the previously stored order, if any, is kept.
            if (parameters.TryGetValue("ActiveOrder", out Order newOrder))
            {
                _activeOrder = newOrder;
            }

            // ReactiveCommand.Execute only runs the command once it is subscribed to, so this
            // empty subscription is what triggers the load; errors go to the exception handler.
            LoadPaymentOptionsCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
        }
    }
}
