/*
 * Pop-up view model that lets the user pick a map position and hands it back to the caller as a
 * nullable Position through a dismiss token. On a new navigation it either takes a position passed
 * in as "Location" or asks the device for its location; that requires the location-when-in-use
 * permission and gives up after 30 seconds. Saving is enabled only while no command runs and the
 * selection is set and not near the configured default, the origin or the fixed Rome coordinates.
 * Save dismisses with the selection, and cancel dismisses without passing a position.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Core.FE.XAM.Pages.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.ViewModels.Reactive;
using Core.FE.XAM.Services.Abstractions.Interfaces;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.FE.Utilities.Abstractions.Models;
using Core.Utilities.Abstractions.Interfaces;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using RxApp = ReactiveUI.RxApp;
using Task = System.Threading.Tasks.Task;
using StoreApp.Forms.Extensions;

#nullable disable

namespace StoreApp.Forms.ViewModels.PopUps
{
    public sealed class LocationSelectorPopUpViewModel : ReactivePageViewModel, IResultPageViewModel<Position?>, INavigatedAware, IEnableLogger
    {
        #region Fields
        /// <summary>
        /// The origin is treated like a missing position: selections near it fail validation,
        /// incoming values near it are ignored, and it is the fallback when no DefaultLocation
        /// resource exists.
        /// </summary>
        private static readonly Position _nullEquivalentPosition = new Position(0, 0);
        /// <summary>
        /// Positions near these coordinates are handled like the origin: saving is refused and a
        /// passed-in value is ignored.
        /// </summary>
        private static readonly Position _romePosition = new Position(41.890202, 12.492049);
        private readonly IPopUpService _popUpService;
        private readonly IPermissionHandler _permissionHandler;
        #endregion

        #region Properties
        /// <summary>
        /// Stays null until a position is passed in or a device fix arrives, and every change
        /// re-runs the save validation.
        /// </summary>
        [Reactive]
        public Position? SelectedLocation { get; set; }

        public ReactiveCommand<Unit, Location> UpdateCurrentLocationCommand { get; }

        public ReactiveCommand<Unit, Unit> SaveLocationCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        #endregion

        #region Constructors
        public LocationSelectorPopUpViewModel(IExceptionHandler exceptionHandler, ICultureManager cultureManager, INavigationService navigationService, IPopUpService popUpService, IPermissionHandler permissionHandler)
            : base(exceptionHandler, cultureManager, navigationService)
        {
            _popUpService = popUpService;
            _permissionHandler = permissionHandler;

            // This logger receives the debug messages that explain why a selection fails
            // validation.
            var logger = Splat.LogHost.Log(this);

            var selectedLocationObs = this.WhenAnyValue(vm => vm.SelectedLocation);
            UpdateCurrentLocationCommand = ReactiveCommand.CreateFromObservable(ExecuteUpdateCurrentLocationCommand, NoCommandsIsExecuting).DisposeWith(Disposal);

            UpdateCurrentLocationCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            // A null result clears the selection, which disables save. It is null when permission
            // is denied, the lookup times out, location services are off, or the fix is exactly
            // 0,0.
            UpdateCurrentLocationCommand.Subscribe(l => SelectedLocation = l != null ? new Position(l.Latitude, l.Longitude) : null,
                                                   ExceptionHandler.Handle)
                                        .DisposeWith(Disposal);

            // Reads a Position resource keyed "DefaultLocation" once, at construction. If there is
            // no current application, the key is missing, or the value is not a Position, it falls
            // back to the origin.
            var defaultPosition = Application.Current?.Resources.TryGetValue("DefaultLocation", out object defaultPositionObj) == true && defaultPositionObj is Position position ? position : _nullEquivalentPosition;

            var isValidSelectedLocationObs = selectedLocationObs.Select(selectedLocation =>
                                            {
                                                if (!selectedLocation.HasValue)
                                                {
                                                    logger.Debug("The selected location is null. Can't be valid.");
                                                    return false;
                                                }

                                                // NearlyEquals is a project extension. It is called
                                                // here with a tolerance of 0.0001, the same
                                                // tolerance used for the origin and Rome checks
                                                // below.
                                                if (selectedLocation.Value.NearlyEquals(defaultPosition, 0.0001))
                                                {
                                                    logger.Debug($"The selected location is {selectedLocation.Value.Latitude},{selectedLocation.Value.Longitude} and equal to {defaultPosition.Latitude},{defaultPosition.Longitude} with a differnce of {Math.Abs(selectedLocation.Value.Latitude - defaultPosition.Latitude)},{Math.Abs(selectedLocation.Value.Longitude - defaultPosition.Longitude)}. Can't be valid.");
                                                    return false;
                                                }

                                                if (selectedLocation.Value.NearlyEquals(_nullEquivalentPosition, 0.0001))
                                                {
                                                    logger.Debug($"The selected location is {selectedLocation.Value.Latitude},{selectedLocation.Value.Longitude} and equal to {_nullEquivalentPosition.Latitude},{_nullEquivalentPosition.Longitude} with a differnce of {Math.Abs(selectedLocation.Value.Latitude - _nullEquivalentPosition.Latitude)},{Math.Abs(selectedLocation.Value.Longitude - _nullEquivalentPosition.Longitude)}. Can't be valid.");
                                                    return false;
                                                }

                                                if (selectedLocation.Value.NearlyEquals(_romePosition, 0.0001))
                                                {
                                                    logger.Debug($"The selected location is {selectedLocation.Value.Latitude},{selectedLocation.Value.Longitude} and equal to {_romePosition.Latitude},{_romePosition.Longitude} with a differnce of {Math.Abs(selectedLocation.Value.Latitude - _romePosition.Latitude)},{Math.Abs(selectedLocation.Value.Longitude - _romePosition.Longitude)}. Can't be valid.");
                                                    return false;
                                                }

                                                // Only a non-null position that is near none of the
                                                // three rejected positions is valid.
                                                return true;
                                            });

            // CombineLatest emits only after both sources have produced a value. WhenAnyValue
            // emits the current selection at once, so the first can-execute value appears as soon
            // as NoCommandsIsExecuting emits.
            var isValidAndNotExecutingSaveLocationCommandObs = NoCommandsIsExecuting.CombineLatest(isValidSelectedLocationObs)
                                                                                    .Select(Core.FE.Utilities.ReactiveHelpers.CanExecuteCombiner);
            SaveLocationCommand = ReactiveCommand.CreateFromTask(ExecuteSaveLocationCommand, isValidAndNotExecutingSaveLocationCommandObs).DisposeWith(Disposal);
            SaveLocationCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            CancelCommand = ReactiveCommand.CreateFromTask(ExecuteCancelCommand, NoCommandsIsExecuting).DisposeWith(Disposal);
            CancelCommand.ThrownExceptions.Subscribe(Exceptions).DisposeWith(Disposal);

            RegisterNonParallelCommands(UpdateCurrentLocationCommand, SaveLocationCommand, CancelCommand);
        }
        #endregion

        #region Commands        
        /// <summary>
        /// Checks the permission on the main-thread scheduler, then continues on the task pool. If
        /// permission is refused, it emits null. Otherwise it requests a best-accuracy fix.
        /// Cancellation and disabled location services turn into null, while any other exception
        /// reaches the command's ThrownExceptions.
        /// </summary>
        private IObservable<Location> ExecuteUpdateCurrentLocationCommand() => _permissionHandler.CheckPermission(Permission.LocationWhenInUse)
                                                                                                 .ToObservable(RxApp.MainThreadScheduler)
                                                                                                 .ObserveOn(RxApp.TaskpoolScheduler)
                                                                                                 .SelectMany(permission =>
                                                                                                             {
                                                                                                                 if (!permission)
                                                                                                                     return Observable.Return((Location)null);

                                                                                                                 // A new token source is created on each execution
                                                                                                                 // and cancels the request 30 seconds after it
                                                                                                                 // starts.
                                                                                                                 var cts = new CancellationTokenSource();
                                                                                                                 cts.CancelAfter(TimeSpan.FromSeconds(30));
                                                                                                                 // A fix at exactly 0,0 is mapped to null, so the
                                                                                                                 // origin is never stored as a device location.
                                                                                                                 return Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best), cts.Token)
                                                                                                                                   .ToObservable(RxApp.TaskpoolScheduler)
                                                                                                                                   .Catch<Location, TaskCanceledException>(_ => Observable.Return((Location)null))
                                                                                                                                   .Catch<Location, FeatureNotEnabledException>(_ => Observable.Return((Location)null))
                                                                                                                                   .Select(l => (l is not null && (l.Latitude != 0 || l.Longitude != 0)) ? l : null);
                                                                                             });

        /// <summary>
        /// Save can only run while the selection is valid, so the dismiss normally carries a
        /// non-null position.
        /// </summary>
        private Task ExecuteSaveLocationCommand() => _popUpService.Dismiss<Position?>(DismissToken, SelectedLocation);

        /// <summary>
        /// Cancel passes no value to the dismiss call, unlike save.
        /// </summary>
        private Task ExecuteCancelCommand() => _popUpService.Dismiss<Position?>(DismissToken);
        #endregion

        #region State methods
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // Gives this view model and the navigation parameters to the pop-up service, which
            // sets up the dismiss token used by both commands. It must run before either command
            // dismisses.
            _popUpService.SetDismissToken((IResultPageViewModel<Position?>)this, parameters);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            // The position is only chosen on a new navigation, so returning to an already open
            // pop-up keeps the current selection.
            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // The tolerance here is 0.00001, ten times tighter than the 0.0001 used in save
                // validation. Positions rejected here trigger a device lookup instead.
                if (parameters.TryGetValue("Location", out Position location) && !location.NearlyEquals(_nullEquivalentPosition, 0.00001) && !location.NearlyEquals(_romePosition, 0.00001))
                    SelectedLocation = location;
                else
                    UpdateCurrentLocationCommand.Execute().Subscribe(_ => { }, ExceptionHandler.Handle);
            }
        }
        #endregion

        #region IResultPageViewModel
        /// <summary>
        /// The pop-up service fills this token through SetDismissToken, and both commands read it
        /// when they dismiss.
        /// </summary>
        public IDismissToken<Position?> DismissToken { get; set; }
        #endregion
    }
}
