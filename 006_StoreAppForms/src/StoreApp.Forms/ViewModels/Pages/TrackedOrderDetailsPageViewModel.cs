/*
 * Drives a page that shows one tracked online order with its line items and lets the user cancel
 * the order or open it for editing in the cart. The order arrives as a navigation parameter in
 * Initialize, and each change of its OrderId runs LoadOrderItemsCommand, whose result is diffed
 * into a keyed SourceCache that is bound to OrderItems on the main thread. Whether cancelling or
 * editing is possible depends on license and customization options, the order status and
 * NoCommandsIsExecuting. Coming back from another page with IsOrderUpdated set to true reloads the
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Models.Inventory.OnlineStore;
using PrinoTec.Shared.Models.Orders;
using PrinoTec.Shared.Models.Orders.OnlineStore;
using PrinoTec.Shared.Resources;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities;
using Core.FE.XAM.Prism.ViewModels.Abstractions.Base.Reactive;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Unit = System.Reactive.Unit;

namespace StoreApp.Forms.ViewModels.Pages
{
    public sealed class TrackedOrderDetailsPageViewModel : ReactivePageViewModel, INavigatedAware
    {
        public TrackedOrderDetailsPageViewModel(
            IExceptionHandler exceptionHandler, ICultureManager cultureManager,
            INavigationService navigationService, IPageDialogService pageDialogService,
            ICustomizationOptionsManager customizationOptionsManager, ILicenseOptionsManager licenseOptionsManager,
            IOnlineOrderService onlineOrderService, ICartManager cartManager) :
            base(exceptionHandler, cultureManager, navigationService)
        {
            if (customizationOptionsManager == null)
                throw new ArgumentNullException(nameof(customizationOptionsManager));
            if (licenseOptionsManager == null)
                throw new ArgumentNullException(nameof(licenseOptionsManager));

            _pageDialogService = pageDialogService ?? throw new ArgumentNullException(nameof(pageDialogService));
            _onlineOrderService = onlineOrderService ?? throw new ArgumentNullException(nameof(onlineOrderService));
            _cartManager = cartManager ?? throw new ArgumentNullException(nameof(cartManager));

            // These flags are read once, and the can-execute observables below branch on the same
            // values, so later option changes have no effect on this instance.
            HasOrderCancelling = licenseOptionsManager.HasOrderCancelling;
            HasOrderEditing = customizationOptionsManager.IsEditingOrderAllowed;
            Currency = CultureManager.RegionInfo.CurrencySymbol;

            // The command result can arrive off the UI thread because of ConfigureAwait(false) in
            // the loader, so ObserveOn moves changes to the main thread before they reach the
            // bound collection. DisposeMany disposes removed items that implement IDisposable.
            _orderItemsCache.Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(out _orderItems)
                .DisposeMany()
                .Subscribe(_ => { }, ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            LoadOrderItemsCommand = ReactiveHelpers.CreateResultCommandFromTask<long?, IEnumerable<ItemTrans>>(
                ExecuteLoadOrderItemsCommand,
                NoCommandsIsExecuting,
                Exceptions);

            // A null result is treated as an empty list, which clears the cache. EditDiff with the
            // comparer adds new keys, updates changed items and removes keys that are no longer
            // present.
            LoadOrderItemsCommand
                .Subscribe(orderItems => _orderItemsCache.EditDiff(orderItems ?? Enumerable.Empty<ItemTrans>(),
                    ItemTrans.EqualityComparer), ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // StartWith(null) causes one execution before any order is set, which returns an empty
            // list without calling the service. The inner Subscribe is needed because Execute is
            // cold and runs only when subscribed.
            this.WhenAnyValue(vm => vm.TrackedOrder.OrderId)
                .Select<long, long?>(x => x)
                .StartWith(default(long?))
                .Subscribe(trackedOrderId => LoadOrderItemsCommand.Execute(trackedOrderId).Subscribe(_ => { },
                    ExceptionHandler.Handle), ExceptionHandler.Handle)
                .DisposeWith(Disposal);

            // The nullable status with an initial null gives CombineLatest a value right away, and
            // a null status disables both commands below.
            var orderStatusObservable = this.WhenAnyValue(vm => vm.TrackedOrder.OrderStatus)
                .Select<OrderStatus, OrderStatus?>(x => x)
                .StartWith(default(OrderStatus?));

            // For example, Accepted enables cancelling but not editing, while New enables both.
            // Any other status disables both.
            var canCancelOrderObservable = licenseOptionsManager.HasOrderCancelling
                ? NoCommandsIsExecuting
                    .CombineLatest(orderStatusObservable.Select(orderStatus =>
                        orderStatus is OrderStatus.New or OrderStatus.Accepted))
                    .Select(ReactiveHelpers.CanExecuteCombiner)
                : Observable.Return(false);

            // Errors from this command and from GoToModifyOrderCommand go to the same Exceptions
            // sink that LoadOrderItemsCommand uses.
            CancelOrderCommand = ReactiveCommand.CreateFromTask(ExecuteCancelOrderCommand, canCancelOrderObservable)
                .DisposeWith(Disposal);
            CancelOrderCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            var canModifyOrderObservable = customizationOptionsManager.IsEditingOrderAllowed
                ? NoCommandsIsExecuting
                    .CombineLatest(orderStatusObservable.Select(orderStatus =>
                        orderStatus.HasValue && orderStatus.Value == OrderStatus.New))
                    .Select(ReactiveHelpers.CanExecuteCombiner)
                : Observable.Return(false);

            GoToModifyOrderCommand =
                ReactiveCommand.CreateFromTask(ExecuteGoToModifyOrderCommand, canModifyOrderObservable)
                    .DisposeWith(Disposal);
            GoToModifyOrderCommand.ThrownExceptions
                .Subscribe(Exceptions)
                .DisposeWith(Disposal);

            // The three commands are passed to RegisterNonParallelCommands together, alongside the
            // NoCommandsIsExecuting gate used above.
            RegisterNonParallelCommands(LoadOrderItemsCommand, CancelOrderCommand, GoToModifyOrderCommand);
            Disposal.Add(_orderItemsCache);
        }

        readonly IPageDialogService _pageDialogService;
        readonly IOnlineOrderService _onlineOrderService;
        readonly ICartManager _cartManager;
        /// <summary>
        /// Items are keyed by ItemTrans.KeyGetter, so two items with the same key keep only one
        /// entry.
        /// </summary>
        readonly SourceCache<ItemTrans, string> _orderItemsCache = new(ItemTrans.KeyGetter);
        readonly ReadOnlyObservableCollection<ItemTrans> _orderItems;
        public ReadOnlyObservableCollection<ItemTrans> OrderItems => _orderItems;
        public bool HasOrderCancelling { get; }
        public bool HasOrderEditing { get; }
        [Reactive] public TrackedOrder TrackedOrder { get; set; }
        public string Currency { get; }

        public ReactiveCommand<long?, IEnumerable<ItemTrans>> LoadOrderItemsCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelOrderCommand { get; }
        public ReactiveCommand<Unit, Unit> GoToModifyOrderCommand { get; }

        async Task<IEnumerable<ItemTrans>> ExecuteLoadOrderItemsCommand(long? orderId)
        {
            // An id of 0 is handled like null: no service call is made and the list is emptied.
            if (orderId == null || orderId == 0)
                return Array.Empty<ItemTrans>();
            return await _onlineOrderService.GetTrackedOrderDetails(orderId.Value).ConfigureAwait(false);
        }

        async Task ExecuteCancelOrderCommand()
        {
            // CancelOrder runs on a worker thread. ConfigureAwait(true) returns to the captured
            // context, because the dialogs and navigation that follow run there.
            var cancellingStatus = await Task.Run(() => _onlineOrderService.CancelOrder(TrackedOrder.OrderId))
                .ConfigureAwait(true);
            // A null status and IsCanceled false both count as failure. The server message is
            // shown when it is not blank; otherwise a generic text is shown.
            if (cancellingStatus == null || !cancellingStatus.IsCanceled)
            {
                var message = !string.IsNullOrWhiteSpace(cancellingStatus?.Message)
                    ? cancellingStatus.Message
                    : AppResources.OrderCancellingFailed;
                await _pageDialogService
                    .DisplayAlertAsync(AppResources.Error, message, AppResources.Ok)
                    .ConfigureAwait(true);
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync(null, AppResources.OrderIsCancelled, AppResources.Ok)
                    .ConfigureAwait(true);
                // The previous page receives IsOrderCancelled and the order id, so it can react to
                // the cancellation.
                await NavigationService.GoBackAsync(new NavigationParameters
                {
                    { "IsOrderCancelled", true },
                    { "OrderId", TrackedOrder.OrderId }
                }).ConfigureAwait(true);
            }
        }

        async Task ExecuteGoToModifyOrderCommand()
        {
            // The order is copied into a local before the await, so the navigation parameters keep
            // the order that was current when the command started.
            var order = TrackedOrder;
            if (order == null) return;
            var parameters = new NavigationParameters
            {
                {"IsEditingCart", true},
                {"Order", order},
            };
            // The cart manager receives the items currently shown and runs on a worker thread. Its
            // result is passed on to the cart page as ExternalItems.
            var externalItems = await Task
                .Run(() => _cartManager.GetAllExternalServerSynced(OrderItems))
                .ConfigureAwait(true);
            parameters.Add("ExternalItems", externalItems);

            await NavigationService.NavigateAsync("Page_Cart", parameters).ConfigureAwait(true);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            base.Initialize(parameters);
            // Assigning TrackedOrder raises the OrderId change that starts loading the items.
            if (parameters.TryGetValue<TrackedOrder>("TrackedOrder", out var trackedOrder))
                TrackedOrder = trackedOrder;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // The reload runs only on back navigation with IsOrderUpdated set to true. If
            // TrackedOrder is null, null is passed and the list is cleared.
            if (parameters.GetNavigationMode() == NavigationMode.Back &&
                parameters.TryGetValue<bool>("IsOrderUpdated", out var isOrderUpdated) && isOrderUpdated)
                LoadOrderItemsCommand.Execute(TrackedOrder?.OrderId)
                    .Subscribe(_ => { }, ExceptionHandler.Handle);
        }
    }
}
