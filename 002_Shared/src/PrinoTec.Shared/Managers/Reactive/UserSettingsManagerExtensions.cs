/*
 * Exposes a user settings manager as one shared observable per manager, which replays the latest
 * UserSettings to each new subscriber. On first subscription a background GetSettings call
 * supplies at most one initial value, while the UserSettingsUpdated event supplies each later
 * value from its event args. Both sources store into _lastValue and set their emitted flag under
 * _gate, then notify a copy of the observer list outside the lock. Removing the last observer
 * resets all state, so the next subscriber fetches the settings again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using PrinoTec.Shared.Events.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Models;

namespace PrinoTec.Shared.Managers.Reactive
{
	public static class UserSettingsManagerExtensions
	{
		/// <summary>
		/// Every subscription adds its own UserSettingsUpdated handler and removes it when
		/// disposed.
		/// </summary>
		static public IObservable<EventPattern<UserSettingsUpdatedEventArgs>> ToUserSettingsChangedEventObservable(this IUserSettingsManager userSettingsManager)
		{
			return Observable.FromEventPattern<EventHandler<UserSettingsUpdatedEventArgs>, UserSettingsUpdatedEventArgs>
			(
				h => userSettingsManager.UserSettingsUpdated += h,
				h => userSettingsManager.UserSettingsUpdated -= h
			);
		}

		/// <summary>
		/// One observable per manager instance, shared by all callers, so subscribers to the same
		/// manager see the same cached settings.
		/// </summary>
		static readonly ConcurrentDictionary<IUserSettingsManager, IObservable<UserSettings>> _userSettings = new ConcurrentDictionary<IUserSettingsManager, IObservable<UserSettings>>();

		/// <summary>
		/// GetOrAdd keeps a single stored observable even if concurrent callers run the factory
		/// more than once.
		/// </summary>
		static public IObservable<UserSettings> GetUserSettingsObservable(this IUserSettingsManager userSettingsManager)
		{
			System.IObservable<PrinoTec.Shared.Managers.Abstractions.Models.UserSettings> UserSettingsFactory(IUserSettingsManager innerUserSettingsManager) => 
				new UserSettingsManagerObservable(innerUserSettingsManager);

			return _userSettings.GetOrAdd(userSettingsManager, UserSettingsFactory);
		}

		private sealed class UserSettingsManagerObservable : IObservable<UserSettings>, IDisposable, IAsyncDisposable
		{
			private readonly IUserSettingsManager _userSettingsManager;
			private readonly object _gate;
			/// <summary>
			/// Immutable, so a snapshot taken under the lock stays valid while observers are called
			/// without it.
			/// </summary>
			private ImmutableList<IObserver<UserSettings>> _observers;

			/// <summary>
			/// Only meaningful once an emitted flag is set, which lets Subscribe tell "no value
			/// yet" from a stored null.
			/// </summary>
			private UserSettings _lastValue;
			private bool _isTaskSetup;
			private bool _isEventSetup;
			/// <summary>
			/// Either flag makes the task pipeline's Where drop a GetSettings result that finishes
			/// after an event has already delivered settings.
			/// </summary>
			private bool _valueFromTaskEmitted;
			private bool _valueFromEventEmitted;
			private IDisposable _taskDisposable;
			private IDisposable _eventDisposable;
			private bool _isDisposed;

			public UserSettingsManagerObservable(IUserSettingsManager userSettingsManager)
			{
				_userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
				_gate = new object();
				_observers = ImmutableList<IObserver<UserSettings>>.Empty;
			}

			~UserSettingsManagerObservable()
			{
				Dispose(false);
			}

			private void ReleaseUnmanagedResources()
			{
			}

			private ValueTask ReleaseUnmanagedResourcesAsync()
			{
				return default(ValueTask);
			}

			/// <summary>
			/// Marks the instance disposed so later Subscribe or OnNext calls throw
			/// ObjectDisposedException, then releases both source subscriptions.
			/// </summary>
			private void ReleaseManagedResources()
			{
				lock (_gate)
				{
					_isDisposed = true;
					_observers = _observers.Clear();
					_lastValue = null;
					_isTaskSetup = false;
					_isEventSetup = false;
					_valueFromTaskEmitted = false;
					_valueFromEventEmitted = false;
					_taskDisposable?.Dispose();
					_taskDisposable = null;
					_eventDisposable?.Dispose();
					_eventDisposable = null;
				}
			}

			private async ValueTask ReleaseManagedResourcesAsync()
			{
				_isDisposed = true;
				_observers = _observers.Clear();
				_lastValue = null;
				_isTaskSetup = false;
				_isEventSetup = false;
				_valueFromTaskEmitted = false;
				_valueFromEventEmitted = false;

				// Prefers asynchronous disposal of each source subscription when it is available.
				if (_taskDisposable is IAsyncDisposable asyncdisposable)
					await asyncdisposable.DisposeAsync().ConfigureAwait(false);
				else
					_taskDisposable?.Dispose();
				_taskDisposable = null;

				if (_eventDisposable is IAsyncDisposable asyncDisposable)
					await asyncDisposable.DisposeAsync().ConfigureAwait(false);
				else
					_eventDisposable?.Dispose();
				_eventDisposable = null;
			}

			private void Dispose(bool disposing)
			{
				ReleaseUnmanagedResources();
				if (disposing)
				{
					ReleaseManagedResources();
				}
			}

			private async ValueTask DisposeAsyncCore()
			{
				await ReleaseUnmanagedResourcesAsync().ConfigureAwait(false);
				await ReleaseManagedResourcesAsync().ConfigureAwait(false);
			}

			/// <summary>
			/// Must be called with _gate held; it returns the instance to its unsubscribed state so
			/// the task and event sources can be set up anew.
			/// </summary>
			private void ResetWithoutLock()
			{
				_isDisposed = false;
				_lastValue = null;
				_isTaskSetup = false;
				_isEventSetup = false;
				_valueFromTaskEmitted = false;
				_valueFromEventEmitted = false;
				_taskDisposable?.Dispose();
				_taskDisposable = null;
				_eventDisposable?.Dispose();
				_eventDisposable = null;
			}

			private void CheckDisposed()
			{
				if(_isDisposed)
					throw new ObjectDisposedException(string.Empty);
			}

			private void OnTaskNext(UserSettings latestValue)
			{
				IObserver<UserSettings>[] observersSnapshot;

				lock (_gate)
				{
					CheckDisposed();
					_lastValue = latestValue;
					_valueFromTaskEmitted = true;

					// Observers are notified outside the lock, so a slow or re-entrant observer
					// does not block other emissions or subscriptions.
					observersSnapshot = new IObserver<UserSettings>[_observers.Count];

					var index = 0;
					foreach (var observer in _observers)
					{
						observersSnapshot[index] = observer;
						index++;
					}
				}
				foreach (var observer in observersSnapshot)
					observer.OnNext(latestValue);
			}

			/// <summary>
			/// Errors from GetSettings reach no observer; the instance resets and immediately
			/// retries both the fetch and the event subscription.
			/// </summary>
			private void OnTaskError(Exception ex)
			{
				lock (_gate)
				{
					ResetWithoutLock();
					EnsureTaskSetup();
					EnsureEventSetup();
				}
			}

			/// <summary>
			/// _isTaskSetup remains true, so GetSettings is not called again until a reset.
			/// </summary>
			private void OnTaskCompleted()
			{
				// Dispose current task
				_taskDisposable?.Dispose();
				_taskDisposable = null;
			}

			/// <summary>
			/// The value is the UserSettings carried in the event args, not fetched again from the
			/// manager.
			/// </summary>
			private void OnEventNext(UserSettings latestValue)
			{
				IObserver<UserSettings>[] observersSnapshot;

				lock (_gate)
				{
					CheckDisposed();
					_lastValue = latestValue;
					_valueFromEventEmitted = true;

					observersSnapshot = new IObserver<UserSettings>[_observers.Count];

					var index = 0;
					foreach (var observer in _observers)
					{
						observersSnapshot[index] = observer;
						index++;
					}
				}
				foreach (var observer in observersSnapshot)
					observer.OnNext(latestValue);
			}

			/// <summary>
			/// Runs under _gate like OnTaskError, so the restarted sources cannot interleave with
			/// Subscribe.
			/// </summary>
			private void OnEventError(Exception ex)
			{
				lock (_gate)
				{
					ResetWithoutLock();
					EnsureTaskSetup();
					EnsureEventSetup();
				}
			}

			private void OnEventCompleted()
			{
				// Dispose current event subscription
				_eventDisposable?.Dispose();
				_eventDisposable = null;
			}

			/// <summary>
			/// The flag ensures one GetSettings call per setup cycle, however many observers
			/// subscribe.
			/// </summary>
			private void EnsureTaskSetup()
			{
				if (_isTaskSetup)
					return;
				
				// Set up task observable for the user settings manager
				_taskDisposable = Task.Run(_userSettingsManager.GetSettings)
					.ToObservable()
					.Where(_ => !_valueFromTaskEmitted && !_valueFromEventEmitted) // drop late tasks in case the event has emitted a first value
					.Take(1) // only one value expected from task, maybe none because the event may emit first
					.Subscribe(OnTaskNext, OnTaskError, OnTaskCompleted);

				_isTaskSetup = true;
			}

			/// <summary>
			/// Checking _eventDisposable as well keeps the manager from receiving a second handler.
			/// </summary>
			private void EnsureEventSetup()
			{
				if (_isEventSetup)
					return;

				if (_eventDisposable == null)
				{
					// Set up event observable for the user settings manager
#pragma warning disable PC001 // API on possibly null reference is called
					_eventDisposable = ToUserSettingsChangedEventObservable(_userSettingsManager)
						.Select(x => x.EventArgs.UserSettings)
						.Subscribe(OnEventNext, OnEventError, OnEventCompleted);
#pragma warning restore PC001 // API on possibly null reference is called
				}

				_isEventSetup = true;
			}

			#region IDisposable Support
			/// <inheritdoc />
			public async ValueTask DisposeAsync()
			{
				await DisposeAsyncCore().ConfigureAwait(false);
				GC.SuppressFinalize(this);
			}

			/// <inheritdoc />
			public void Dispose()
			{
				Dispose(disposing: true);
				GC.SuppressFinalize(this);
			}
			#endregion

			/// <summary>
			/// Order matters: the observer is added before the sources start, and only then is a
			/// stored value replayed. For example, a subscriber arriving after GetSettings has
			/// returned gets those settings immediately, while the first subscriber waits for
			/// OnTaskNext.
			/// </summary>
			IDisposable IObservable<UserSettings>.Subscribe(IObserver<UserSettings> observer)
			{
				lock (_gate)
				{
					CheckDisposed();
					_observers = _observers.Add(observer);
					EnsureTaskSetup();
					EnsureEventSetup();

					if (_valueFromTaskEmitted || _valueFromEventEmitted)
						observer.OnNext(_lastValue);

					// Unsubscribing takes _gate, so it waits for any Subscribe or error reset in
					// progress before removing the observer.
					return Disposable.Create
					(
						() =>
						{
							lock (_gate)
							{
								_observers = _observers.Remove(observer);

								// Reset when all observers are unsubscribed. This frees up resources and also allows us to reload the user settings
								if (_observers.Count == 0)
									ResetWithoutLock();
							}
						}
					);
				}
			}
		}
	}
}
