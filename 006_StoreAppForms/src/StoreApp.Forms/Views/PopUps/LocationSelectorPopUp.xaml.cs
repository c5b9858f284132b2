/*
 * Shows a map popup and keeps the map camera and the view model's SelectedLocation in step in both
 * directions, while an activity indicator follows UpdateCurrentLocationCommand. A new
 * SelectedLocation, or a map resize, moves the camera after a one-second quiet period. Any camera
 * movement writes the visible centre back into SelectedLocation. The NearlyEquals check before
 * moving keeps this loop from repeating once the camera sits on the target. All subscriptions are
 * tied to ViewBindings.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using Rg.Plugins.Popup.Contracts;
using StoreApp.Forms.Constants;
using StoreApp.Forms.Extensions;
using ReactiveUI;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using PrinoTec.Shared.Resources;
using Core.FE.XAM.Prism.Pages;
using Core.FE.XAM.Prism.Pages.Reactive;
using Splat;
using StoreApp.Forms.ViewModels.PopUps;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class LocationSelectorPopUp : LocationSelectorPopUpBase, IEnableLogger
    {
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.
        public LocationSelectorPopUp(IPopUpService popUpService,
            IPopupNavigation popupNavigation,
            IExceptionHandler exceptionHandler) : base(popUpService, popupNavigation)
        {
            // The handler check runs before InitializeComponent, so a missing handler fails before
            // any view or subscription is built.
            if (exceptionHandler is null) throw new ArgumentNullException(nameof(exceptionHandler));

            InitializeComponent();

            var fullLogger = this.Log();

            // The indicator is shown exactly while the command runs, and its changes are
            // marshalled to the main thread.
            this.WhenAnyObservable(v => v.ViewModel.UpdateCurrentLocationCommand.IsExecuting)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isUpdateCurrentLocationCommandExecuting =>
                    {
                        CurrentLocationActivityIndicator.IsVisible = isUpdateCurrentLocationCommandExecuting;
                    }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

            // CombineLatest emits only after both SizeChanged and SelectedLocation have produced a
            // value, so nothing moves before the map's first resize. Throttle then passes only the
            // last pair after one second without new events.
            Observable.Throttle(CurrentLocationMap.Events().SizeChanged.CombineLatest(
                this.WhenAnyValue(vm => vm.ViewModel.SelectedLocation)
            ), TimeSpan.FromMilliseconds(1000))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(changed =>
                {
                    // A map with zero width or height has no usable visible region, so the update
                    // is skipped until a later resize arrives.
                    if(CurrentLocationMap.Width <= 0 || CurrentLocationMap.Height <= 0)
                    {
                        // not visible; cannot update visible part of map yet
                        return;
                    }
                    var oldRegion = CurrentLocationMap.VisibleRegion;
                    var oldCenter = oldRegion?.Center;
                    var oldRadiusKm = oldRegion?.Radius.Kilometers;
                    var newLocation = changed.Item2;
                    // A missing location, or one nearly equal to (0,0) or _romePosition, is
                    // treated as unset. In that case the "DefaultLocation" application resource is
                    // used if it holds a Position, otherwise (0,0). For example, a
                    // SelectedLocation of (0,0) with no such resource resolves to (0,0).
                    var calculatedLocation = newLocation.HasValue &&
                                  !newLocation.Value.NearlyEquals(_nullEquivalentPosition) &&
                                  !newLocation.Value.NearlyEquals(_romePosition)
                        ? newLocation.Value
                        : App.Current?.Resources.TryGetValue("DefaultLocation", out var defaultLocationObj) == true && defaultLocationObj is Position defaultLocationPosition ? defaultLocationPosition : _nullEquivalentPosition;
                    // The current zoom is kept by reusing the visible radius, and 5 km is used
                    // when no region exists yet.
                    var calculatedRadiusKm = oldRadiusKm ?? 5;
                    // With no visible region, the old centre counts as (0,0). The camera moves
                    // only when the resolved target differs from it.
                    if (!(oldCenter ?? _nullEquivalentPosition).NearlyEquals(calculatedLocation))
                    {
                        fullLogger.Debug(newLocation is null ? "SelectedLocation : null" : $"SelectedLocation : {newLocation.Value.Latitude},{newLocation.Value.Longitude}");
                        fullLogger.Debug($"Resolved SelectedLocation : {calculatedLocation.Latitude},{calculatedLocation.Longitude}");
                        fullLogger.Debug("Moving Camera to Resolved SelectedLocation");
                        CurrentLocationMap.MoveToRegion(MapSpan.FromCenterAndRadius(calculatedLocation, Distance.FromKilometers(calculatedRadiusKm)));
                    }
                    else
                    {
                        fullLogger.Debug("Camera already at right location");
                    }
                }, exceptionHandler.Handle).DisposeWith(ViewBindings);
            
            /// <summary>
            /// Raised when <see cref="CurrentLocationMap"/> visible part of map has changed.
            /// This happens when user moves camera, loads map, etc...
            /// </summary>
            CurrentLocationMap.WhenAnyValue(v => v.VisibleRegion)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(visibleRegion =>
                {
                    // Region changes that arrive before a view model is attached are ignored.
                    if (ViewModel is null) return;
                    fullLogger.Debug(visibleRegion is null ? $"VisibleRegion.Center : null" : $"VisibleRegion.Center : {visibleRegion.Center.Latitude},{visibleRegion.Center.Longitude}");
                    // Any visible region, including one from a programmatic MoveToRegion,
                    // overwrites SelectedLocation, and a null region clears it.
                    ViewModel.SelectedLocation = visibleRegion?.Center;
                }, exceptionHandler.Handle)
                .DisposeWith(ViewBindings);

        }
#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.
        /// <summary>
        /// Both positions are static and compared only through NearlyEquals, never by exact
        /// equality.
        /// </summary>
        private static readonly Position _nullEquivalentPosition = new(0, 0), _romePosition = new(41.890202, 12.492049);
    }
}
