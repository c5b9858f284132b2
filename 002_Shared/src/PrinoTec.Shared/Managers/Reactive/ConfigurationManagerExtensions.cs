/*
 * Exposes a configurations manager as one shared observable per manager, which replays the latest
 * emitted manager to each new subscriber. Subscribe registers the observer under _gate and starts
 * two sources on demand: a background EnsureConfigurationsLoaded call, which yields at most one
 * value, and the ConfigurationsUpdated event, which yields the sender each time it is raised. Both
 * sources write the same _lastValue and emitted flags, then notify a snapshot of observers outside
 * the lock. When the last observer unsubscribes, the state is reset so that the next subscriber
 * triggers a fresh load.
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
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.Abstractions.Models;

namespace PrinoTec.Shared.Managers.Reactive
{
	public static class ConfigurationManagerExtensions
	{
		/// <summary>
		/// Each subscription to the returned observable attaches its own handler to
		/// ConfigurationsUpdated and detaches it when disposed.
		/// </summary>
		static public IObservable<EventPattern<EventArgs>> ToConfigurationsUpdatedEventObservable(this IConfigurationsManager configurationsManager)
		{
			return Observable.FromEventPattern<EventHandler, EventArgs>
			(
				h => configurationsManager.ConfigurationsUpdated += h,
				h => configurationsManager.ConfigurationsUpdated -= h
			);
		}

		/// <summary>
		/// Keyed by manager instance, so every caller for the same manager shares one
		/// ConfigurationManagerObservable and its cached value; nothing in this class removes
		/// entries.
		/// </summary>
		static readonly ConcurrentDictionary<IConfigurationsManager, IObservable<IConfigurationsManager>> _configurationsManagers = new ConcurrentDictionary<IConfigurationsManager, IObservable<IConfigurationsManager>>();

		/// <summary>
		/// Under contention GetOrAdd may run the factory more than once, but only one result is
		/// stored and returned to all callers; a discarded instance has no observers and has
		/// started no sources.
		/// </summary>
		static public IObservable<IConfigurationsManager> GetConfigurationsManagerObservable(this IConfigurationsManager configurationsManager)
		{
			IObservable<IConfigurationsManager> ConfigurationsManagersFactory(IConfigurationsManager innerConfigurationsManager) => 
				new ConfigurationManagerObservable(innerConfigurationsManager);
			return _configurationsManagers.GetOrAdd(configurationsManager, ConfigurationsManagersFactory);
		}

		private sealed class ConfigurationManagerObservable : IObservable<IConfigurationsManager>, IDisposable, IAsyncDisposable
		{
			private readonly IConfigurationsManager _configurationsManager;
			private readonly object _gate;
			/// <summary>
			/// Replaced wholesale under _gate, so the notify paths can copy it and call observers
			/// without holding the lock.
			/// </summary>
			private ImmutableList<IObserver<IConfigurationsManager>> _observers;

			/// <summary>
			/// Replayed to late subscribers, but only when one of the emitted flags is set.
			/// </summary>
			private IConfigurationsManager _lastValue;
			private bool _isTaskSetup;
			private bool _isEventSetup;
			/// <summary>
			/// Once either flag is set, the Where filter in EnsureTaskSetup drops a pending load
			/// result, so the event value is not overwritten by an older load.
			/// </summary>
			private bool _valueFromTaskEmitted;
			private bool _valueFromEventEmitted;
			private IDisposable _taskDisposable;
			private IDisposable _eventDisposable;
			private bool _isDisposed;

			public ConfigurationManagerObservable(IConfigurationsManager configurationsManager)
			{
				_configurationsManager = configurationsManager ?? throw new ArgumentNullException(nameof(configurationsManager));
				_gate = new object();
				_observers = ImmutableList<IObserver<IConfigurationsManager>>.Empty;
			}

			~ConfigurationManagerObservable()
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
			/// After this runs, Subscribe and both OnNext handlers throw ObjectDisposedException
			/// through CheckDisposed.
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

				// Each source subscription is awaited through IAsyncDisposable when it supports
				// it, and disposed synchronously otherwise.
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
			/// Callers must already hold _gate. Clearing both setup flags and subscriptions lets
			/// the next EnsureTaskSetup and EnsureEventSetup start over.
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

			private void OnTaskNext(IConfigurationsManager latestValue)
			{
				IObserver<IConfigurationsManager>[] observersSnapshot;

				lock (_gate)
				{
					CheckDisposed();
					_lastValue = latestValue;
					_valueFromTaskEmitted = true;

					// Copies the list inside the lock so that observer callbacks run outside it,
					// where a callback that subscribes or unsubscribes cannot deadlock on _gate.
					observersSnapshot = new IObserver<IConfigurationsManager>[_observers.Count];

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
			/// A failed load is not passed to observers; all state is reset and both sources
			/// restart, so the load is retried from scratch.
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
			/// _isTaskSetup stays true, so the load is not repeated while observers remain
			/// subscribed.
			/// </summary>
			private void OnTaskCompleted()
			{
				// Dispose current task
				_taskDisposable?.Dispose();
				_taskDisposable = null;
			}

			/// <summary>
			/// Runs for every ConfigurationsUpdated raise, with the sender as the value, and sets
			/// _valueFromEventEmitted so that a load still in flight is dropped.
			/// </summary>
			private void OnEventNext(IConfigurationsManager latestValue)
			{
				IObserver<IConfigurationsManager>[] observersSnapshot;

				lock (_gate)
				{
					CheckDisposed();
					_lastValue = latestValue;
					_valueFromEventEmitted = true;

					observersSnapshot = new IObserver<IConfigurationsManager>[_observers.Count];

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
			/// Called only under _gate; the flag makes repeated Subscribe calls start a single
			/// load.
			/// </summary>
			private void EnsureTaskSetup()
			{
				if (_isTaskSetup)
					return;
				
				// Set up task observable for the configurations manager
				_taskDisposable = Task.Run(async () =>
				{
					// Emits the manager itself once its configurations are loaded, not a
					// configuration object.
					await _configurationsManager.EnsureConfigurationsLoaded().ConfigureAwait(false);
					return _configurationsManager;
				})
				.ToObservable()
				.Where(_ => !_valueFromTaskEmitted && !_valueFromEventEmitted) // drop late tasks in case the event has emitted a first value
				.Take(1) // only one value expected from task, maybe none because the event may emit first
				.Subscribe(OnTaskNext, OnTaskError, OnTaskCompleted);

				_isTaskSetup = true;
			}

			private void EnsureEventSetup()
			{
				if (_isEventSetup)
					return;

				// This null check, together with _isEventSetup, keeps the manager from receiving a
				// second handler.
				if (_eventDisposable == null)
				{
					// Set up event observable for the configurations manager
#pragma warning disable PC001 // API on possibly null reference is called
					_eventDisposable = ConfigurationManagerExtensions.ToConfigurationsUpdatedEventObservable(_configurationsManager)
						.Select(x => x.Sender as IConfigurationsManager)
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
			/// For example, the first subscriber starts both sources and gets no replay, then
			/// receives the value later through OnTaskNext; a subscriber arriving after the load
			/// gets _lastValue at once. That replay happens while _gate is held.
			/// </summary>
			IDisposable IObservable<IConfigurationsManager>.Subscribe(IObserver<IConfigurationsManager> observer)
			{
				lock (_gate)
				{
					CheckDisposed();
					_observers = _observers.Add(observer);
					EnsureTaskSetup();
					EnsureEventSetup();

					if (_valueFromTaskEmitted || _valueFromEventEmitted)
						observer.OnNext(_lastValue);

					// The returned disposable takes _gate itself, so it must not be disposed from
					// code that already holds it on another thread while waiting on this one.
					return Disposable.Create
					(
						() =>
						{
							lock (_gate)
							{
								_observers = _observers.Remove(observer);

								// Reset when all observers are unsubscribed. This frees up resources and also allows us to reload the configurations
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
