/*
 * Shows the app's push notifications as a newest-first list and passes a tapped notification on to
 * the messaging handler. A load asks the notifications manager for all notifications and diffs the
 * result into a cache keyed by code. The cache's change stream drops silent items, sorts by
 * received time and binds to a read-only collection on the main thread. A load runs on Initialize
 * and again on every NotificationsChanged event. The page layout state is Loading while a load
 * runs and Success otherwise. Commands, subscriptions and the cache are all added to Disposal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Resources;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Models;
using Core.FE.XAM.Prism.Shared.Handlers.Abstractions;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.Utilities.Abstractions.Interfaces;
using DynamicData;
using DynamicData.Binding;
using Prism.Navigation;
using ReactiveUI;
using Xamarin.CommunityToolkit.UI.Views;

namespace StoreApp.Forms.ViewModels.Pages
{
	public class NotificationsPageViewModel : ReactivePageViewModel
	{
		/// <summary>
		/// Notifications are keyed by Code, so two notifications with the same code share one cache
		/// entry.
		/// </summary>
		private static readonly Func<PushNotification, string> _notificationKeySelector = x => x.Code;
		/// <summary>
		/// EditDiff uses this comparison to decide whether an item under an existing key has
		/// changed and must be replaced.
		/// </summary>
		private static readonly Func<PushNotification, PushNotification, bool> _notificationEqualityComparer = (first, second) => first == second;


		private readonly INotificationsManager _notificationsManager;
		private readonly IMessagingHandler _messagingHandler;

		private readonly SourceCache<PushNotification, string> _notificationsCache = new SourceCache<PushNotification, string>(_notificationKeySelector);
		private readonly ReadOnlyObservableCollection<PushNotification> _notifications;

		private readonly ObservableAsPropertyHelper<LayoutState> _notificationsStateOaph;

		public ReadOnlyObservableCollection<PushNotification> Notifications => _notifications;
		public LayoutState NotificationsState => _notificationsStateOaph.Value;

		public ReactiveCommand<Unit, IEnumerable<PushNotification>> LoadNotificationsCommand { get; }
		public ReactiveCommand<PushNotification, Unit> NotificationTappedCommand { get; }

		public NotificationsPageViewModel(IExceptionHandler exceptionHandler,
			ICultureManager cultureManager,
			INavigationService navigationService,
			INotificationsManager notificationsManager,
			IMessagingHandler messagingHandler)
			: base(exceptionHandler, cultureManager, navigationService)
		{
			_notificationsManager = notificationsManager;
			_messagingHandler = messagingHandler;

			Title = AppResources.Notifications;

			var notificationsChangedObservable = Observable.FromEventPattern(h => _notificationsManager.NotificationsChanged += h,
				h => _notificationsManager.NotificationsChanged -= h);

			// Filtering and sorting run on the task pool, and binding switches to the main thread
			// so the UI collection only changes there. A change set with more than 100 items
			// resets the sorted list instead of moving items one at a time.
			var notificationsChangeObservable = _notificationsCache.Connect(suppressEmptyChangeSets: true)
				.ObserveOn(RxApp.TaskpoolScheduler)
				.Filter(p => !p.Silent)
				.Sort(SortExpressionComparer<PushNotification>.Descending(p => p.ReceivedTime), resetThreshold: 100)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Bind(out _notifications)
				.DisposeMany();

			// The pipeline only runs while subscribed, so this empty subscription is what fills
			// the bound collection; errors go to the exception handler.
			notificationsChangeObservable.Subscribe(_ =>
				{
				},
				ExceptionHandler.Handle)
				.DisposeWith(Disposal);

			LoadNotificationsCommand = ReactiveCommand.CreateFromTask(ExecuteLoadNotificationsCommand)
				.DisposeWith(Disposal);
			LoadNotificationsCommand.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);
			// EditDiff adds new codes, removes codes missing from the result and replaces changed
			// items. A null result is treated as empty and clears the list.
			LoadNotificationsCommand.Subscribe(result =>
						_notificationsCache.EditDiff(result ?? Array.Empty<PushNotification>(), _notificationEqualityComparer),
					ExceptionHandler.Handle)
				.DisposeWith(Disposal);
			// Each manager change event starts a fresh full load, whose result reaches the cache
			// through the subscription above.
			notificationsChangedObservable
				.Subscribe(a =>
						LoadNotificationsCommand.Execute().Subscribe(_ =>
							{
							},
							ExceptionHandler.Handle),
					ExceptionHandler.Handle)
				.DisposeWith(Disposal);

			var notificationsStateObservable = LoadNotificationsCommand.IsExecuting
				.Select(isLoadNotificationsCommandExecuting => isLoadNotificationsCommandExecuting
					? LayoutState.Loading
					: LayoutState.Success);
			// Starts as Loading, so the page shows the loading state before the first load
			// reports.
			_notificationsStateOaph = notificationsStateObservable
				.ToProperty(this, nameof(NotificationsState), LayoutState.Loading, scheduler: RxApp.MainThreadScheduler)
				.DisposeWith(Disposal);
			_notificationsStateOaph.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);

			// A tap is accepted only when NoCommandsIsExecuting allows it.
			NotificationTappedCommand = ReactiveCommand.CreateFromTask<PushNotification>(ExecuteNotificationTappedCommand, NoCommandsIsExecuting)
				.DisposeWith(Disposal);
			NotificationTappedCommand.ThrownExceptions.Subscribe(Exceptions)
				.DisposeWith(Disposal);

			RegisterNonParallelCommands(LoadNotificationsCommand, NotificationTappedCommand);

			// The cache is disposed together with the subscriptions.
			Disposal.Add(_notificationsCache);
		}


		private async Task ExecuteNotificationTappedCommand(PushNotification pushNotification)
		{
			// Booleans are sent as the lowercase strings "true" and "false". The Silent flag is
			// sent under both "silent" and "is_silent".
			var predefinedKeys = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
			{
				{"code", pushNotification.Code},
				{"title", pushNotification.Title},
				{"body", pushNotification.Body},
				{"type_id", pushNotification.Type},
				{"alert", pushNotification.Alert ? true.ToString().ToLowerInvariant() : false.ToString().ToLowerInvariant()},
				{"silent", pushNotification.Silent ? true.ToString().ToLowerInvariant() : false.ToString().ToLowerInvariant()},
				{"is_silent", pushNotification.Silent ? true.ToString().ToLowerInvariant() : false.ToString().ToLowerInvariant()}
			};
			var alreadyAddedKeys = new[]
				{"code", "title", "body", "type_id", "alert", "silent", "is_silent"};
			// Extra params whose key matches a predefined key in any letter case are dropped, so
			// they cannot collide in the final case-insensitive dictionary. For example, extras
			// {"Title":"x","order_id":"7"} add only order_id. A null ExtraParams adds nothing.
			var @params = predefinedKeys
				.Concat((pushNotification.ExtraParams ?? new Dictionary<string, string>(0, StringComparer.InvariantCultureIgnoreCase))
					.Where(kvp => alreadyAddedKeys.All(alreadyAddedKey => !String.Equals(alreadyAddedKey, kvp.Key, StringComparison.InvariantCultureIgnoreCase)))
					.ToDictionary(x => x.Key, x => (object) x.Value, StringComparer.InvariantCultureIgnoreCase))
				.ToDictionary(x => x.Key, x => x.Value, StringComparer.InvariantCultureIgnoreCase);
			// ConfigureAwait(true) resumes on the captured context after the handler finishes.
			await _messagingHandler.HandleTappedNotification(@params).ConfigureAwait(true);
		}

		private async Task<IEnumerable<PushNotification>> ExecuteLoadNotificationsCommand()
		{
			// ConfigureAwait(false) is used here because the command result is marshalled through
			// its own subscription.
			return await _notificationsManager.GetAllNotifications().ConfigureAwait(false);
		}

		public override void Initialize(INavigationParameters parameters)
		{
			base.Initialize(parameters);

			// The first load when the page is initialized; failures go to the exception handler
			// instead of being thrown.
			LoadNotificationsCommand.Execute().Subscribe(_ =>
				{
				},
				ExceptionHandler.Handle);
		}
	}
}
