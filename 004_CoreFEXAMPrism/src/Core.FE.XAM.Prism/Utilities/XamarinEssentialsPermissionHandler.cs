/*
 * Checks a runtime permission through Xamarin.Essentials, requests it when it is not granted, and
 * reduces the outcome to true or false. CheckPermission is the only public entry point. It reads
 * the current status, shows an explanatory alert when the platform says a rationale should be
 * shown, requests the permission, and then maps the final status. A disabled or restricted result
 * leads to a dialog that offers to open the app's settings. Three private switch helpers map each
 * Permission value to the matching Essentials permission type; Location combines LocationAlways
 * and LocationWhenInUse, and AggregatePermissionStatus reduces the two results to one. Dialog text
 * comes from resources, and dialog layout direction comes from the injected culture manager.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Resources;
using Core.FE.Utilities;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.FE.Utilities.Abstractions.Models;
using Core.FE.XAM.Prism.Extensions;
using Prism.Services;
using Xamarin.Essentials;

namespace Core.FE.XAM.Prism.Utilities {
    /// <summary>
    /// Internal, so code outside this assembly reaches it only through IPermissionHandler.
    /// </summary>
    internal sealed class XamarinEssentialsPermissionHandler : IPermissionHandler {
        /// <summary>
        /// Neither dependency is checked for null here. The page dialog service is used only when a
        /// dialog is shown, inside CheckPermission's try block, so a null there surfaces as a false
        /// result rather than an exception.
        /// </summary>
        public XamarinEssentialsPermissionHandler([NotNull] ICultureManager cultureManager, [NotNull] IPageDialogService pageDialogService) {
            _cultureManager = cultureManager;
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// Picks the most severe status in a fixed order: Unknown, then Disabled, then Denied, then
        /// Restricted, else Granted. For example, {Granted, Denied} gives Denied, {Restricted,
        /// Granted} gives Restricted, and {Granted, Granted} gives Granted. An empty array matches
        /// nothing and also gives Granted.
        /// </summary>
        private static PermissionStatus AggregatePermissionStatus([NotNull] PermissionStatus[] permissionStatuses) {
            if (permissionStatuses.Any(perm => perm == PermissionStatus.Unknown)) {
                return PermissionStatus.Unknown;
            }
            if (permissionStatuses.Any(perm => perm == PermissionStatus.Disabled)) {
                return PermissionStatus.Disabled;
            }
            if (permissionStatuses.Any(perm => perm == PermissionStatus.Denied)) {
                return PermissionStatus.Denied;
            }
            return permissionStatuses.Any(perm => perm == PermissionStatus.Restricted) ? PermissionStatus.Restricted : PermissionStatus.Granted;
        }

        /// <summary>
        /// For Location, both status checks start together, and the continuation on
        /// TaskScheduler.Current aggregates them, so Location counts as granted only when both are
        /// granted. If either check faults, task.Result throws inside the continuation and the
        /// returned task faults. A value with no branch throws InvalidEnumArgumentException while
        /// the switch runs. CheckPermission catches both cases and returns false.
        /// </summary>
        [return: NotNull]
        private static Task<PermissionStatus> CheckStatusAsync(Permission permission) => permission switch {
            Permission.Battery => Permissions.CheckStatusAsync<Permissions.Battery>(),
            Permission.CalendarRead => Permissions.CheckStatusAsync<Permissions.CalendarRead>(),
            Permission.CalendarWrite => Permissions.CheckStatusAsync<Permissions.CalendarWrite>(),
            Permission.Camera => Permissions.CheckStatusAsync<Permissions.Camera>(),
            Permission.ContactsRead => Permissions.CheckStatusAsync<Permissions.ContactsRead>(),
            Permission.ContactsWrite => Permissions.CheckStatusAsync<Permissions.ContactsWrite>(),
            Permission.Flashlight => Permissions.CheckStatusAsync<Permissions.Flashlight>(),
            Permission.LaunchApp => Permissions.CheckStatusAsync<Permissions.LaunchApp>(),
            Permission.Location =>
                Task.WhenAll(Permissions.CheckStatusAsync<Permissions.LocationAlways>(), Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>())
                    .ContinueWith(task => AggregatePermissionStatus(task.Result), TaskScheduler.Current),
            Permission.LocationAlways => Permissions.CheckStatusAsync<Permissions.LocationAlways>(),
            Permission.LocationWhenInUse => Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>(),
            Permission.Maps => Permissions.CheckStatusAsync<Permissions.Maps>(),
            Permission.Media => Permissions.CheckStatusAsync<Permissions.Media>(),
            Permission.Microphone => Permissions.CheckStatusAsync<Permissions.Microphone>(),
            Permission.NetworkState => Permissions.CheckStatusAsync<Permissions.NetworkState>(),
            Permission.Phone => Permissions.CheckStatusAsync<Permissions.Phone>(),
            Permission.Photos => Permissions.CheckStatusAsync<Permissions.Photos>(),
            Permission.Reminders => Permissions.CheckStatusAsync<Permissions.Reminders>(),
            Permission.Sensors => Permissions.CheckStatusAsync<Permissions.Sensors>(),
            Permission.Sms => Permissions.CheckStatusAsync<Permissions.Sms>(),
            Permission.Speech => Permissions.CheckStatusAsync<Permissions.Speech>(),
            Permission.StorageRead => Permissions.CheckStatusAsync<Permissions.StorageRead>(),
            Permission.StorageWrite => Permissions.CheckStatusAsync<Permissions.StorageWrite>(),
            Permission.Vibrate => Permissions.CheckStatusAsync<Permissions.Vibrate>(),
            _ => throw new InvalidEnumArgumentException(nameof(permission), (int) permission, typeof(Permission))
        };

        /// <summary>
        /// For Location, the result is true if either location type wants a rationale. Because ||
        /// short-circuits, WhenInUse is not queried when LocationAlways already returns true.
        /// </summary>
        private static Boolean ShouldShowRationale(Permission permission) => permission switch {
            Permission.Battery => Permissions.ShouldShowRationale<Permissions.Battery>(),
            Permission.CalendarRead => Permissions.ShouldShowRationale<Permissions.CalendarRead>(),
            Permission.CalendarWrite => Permissions.ShouldShowRationale<Permissions.CalendarWrite>(),
            Permission.Camera => Permissions.ShouldShowRationale<Permissions.Camera>(),
            Permission.ContactsRead => Permissions.ShouldShowRationale<Permissions.ContactsRead>(),
            Permission.ContactsWrite => Permissions.ShouldShowRationale<Permissions.ContactsWrite>(),
            Permission.Flashlight => Permissions.ShouldShowRationale<Permissions.Flashlight>(),
            Permission.LaunchApp => Permissions.ShouldShowRationale<Permissions.LaunchApp>(),
            Permission.Location => Permissions.ShouldShowRationale<Permissions.LocationAlways>() || Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>(),
            Permission.LocationAlways => Permissions.ShouldShowRationale<Permissions.LocationAlways>(),
            Permission.LocationWhenInUse => Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>(),
            Permission.Maps => Permissions.ShouldShowRationale<Permissions.Maps>(),
            Permission.Media => Permissions.ShouldShowRationale<Permissions.Media>(),
            Permission.Microphone => Permissions.ShouldShowRationale<Permissions.Microphone>(),
            Permission.NetworkState => Permissions.ShouldShowRationale<Permissions.NetworkState>(),
            Permission.Phone => Permissions.ShouldShowRationale<Permissions.Phone>(),
            Permission.Photos => Permissions.ShouldShowRationale<Permissions.Photos>(),
            Permission.Reminders => Permissions.ShouldShowRationale<Permissions.Reminders>(),
            Permission.Sensors => Permissions.ShouldShowRationale<Permissions.Sensors>(),
            Permission.Sms => Permissions.ShouldShowRationale<Permissions.Sms>(),
            Permission.Speech => Permissions.ShouldShowRationale<Permissions.Speech>(),
            Permission.StorageRead => Permissions.ShouldShowRationale<Permissions.StorageRead>(),
            Permission.StorageWrite => Permissions.ShouldShowRationale<Permissions.StorageWrite>(),
            Permission.Vibrate => Permissions.ShouldShowRationale<Permissions.Vibrate>(),
            _ => throw new InvalidEnumArgumentException(nameof(permission), (int) permission, typeof(Permission))
        };

        /// <summary>
        /// For Location, both requests are started before Task.WhenAll combines them, and the same
        /// aggregation applies. For example, Always Denied plus WhenInUse Granted yields Denied, so
        /// CheckPermission returns false even though in-use location was allowed.
        /// </summary>
        [return: NotNull]
        private static Task<PermissionStatus> RequestAsync(Permission permission) => permission switch {
            Permission.Battery => Permissions.RequestAsync<Permissions.Battery>(),
            Permission.CalendarRead => Permissions.RequestAsync<Permissions.CalendarRead>(),
            Permission.CalendarWrite => Permissions.RequestAsync<Permissions.CalendarWrite>(),
            Permission.Camera => Permissions.RequestAsync<Permissions.Camera>(),
            Permission.ContactsRead => Permissions.RequestAsync<Permissions.ContactsRead>(),
            Permission.ContactsWrite => Permissions.RequestAsync<Permissions.ContactsWrite>(),
            Permission.Flashlight => Permissions.RequestAsync<Permissions.Flashlight>(),
            Permission.LaunchApp => Permissions.RequestAsync<Permissions.LaunchApp>(),
            Permission.Location => Task.WhenAll(Permissions.RequestAsync<Permissions.LocationAlways>(), Permissions.RequestAsync<Permissions.LocationWhenInUse>()).ContinueWith(task => AggregatePermissionStatus(task.Result), TaskScheduler.Current),
            Permission.LocationAlways => Permissions.RequestAsync<Permissions.LocationAlways>(),
            Permission.LocationWhenInUse => Permissions.RequestAsync<Permissions.LocationWhenInUse>(),
            Permission.Maps => Permissions.RequestAsync<Permissions.Maps>(),
            Permission.Media => Permissions.RequestAsync<Permissions.Media>(),
            Permission.Microphone => Permissions.RequestAsync<Permissions.Microphone>(),
            Permission.NetworkState => Permissions.RequestAsync<Permissions.NetworkState>(),
            Permission.Phone => Permissions.RequestAsync<Permissions.Phone>(),
            Permission.Photos => Permissions.RequestAsync<Permissions.Photos>(),
            Permission.Reminders => Permissions.RequestAsync<Permissions.Reminders>(),
            Permission.Sensors => Permissions.RequestAsync<Permissions.Sensors>(),
            Permission.Sms => Permissions.RequestAsync<Permissions.Sms>(),
            Permission.Speech => Permissions.RequestAsync<Permissions.Speech>(),
            Permission.StorageRead => Permissions.RequestAsync<Permissions.StorageRead>(),
            Permission.StorageWrite => Permissions.RequestAsync<Permissions.StorageWrite>(),
            Permission.Vibrate => Permissions.RequestAsync<Permissions.Vibrate>(),
            _ => throw new InvalidEnumArgumentException(nameof(permission), (int) permission, typeof(Permission))
        };

        /// <inheritdoc />
        [return: NotNull]
        public async Task<Boolean> CheckPermission(Permission permission) {
            // Every failure from the status check, the dialogs, the request, or an unmapped enum
            // value ends in the catch below and returns false instead of propagating.
            try {
                // ConfigureAwait(true) resumes on the captured context, so the dialogs and the
                // permission request that follow run where the caller started. This is typically
                // the main thread, which Xamarin.Essentials needs for permission requests.
                var status = await CheckStatusAsync(permission).ConfigureAwait(true);
                // The display name serves as both dialog titles and fills the {0} slot of the
                // formatted resource messages.
                var permissionName = permission.GetPermissionName();
                // An already granted permission skips the rationale and the request and falls
                // straight through to return true, with no dialog shown.
                if (status != PermissionStatus.Granted) {
                    // The one-button alert is awaited before the request, so the user dismisses it
                    // before the system prompt appears. Its result is ignored.
                    if (ShouldShowRationale(permission)) {
                        var title = permissionName;
                        var message = String.Format(CultureInfo.InvariantCulture, AppResources.useThisFeaturePermissionRequired, permissionName);
                        var accept = AppResources.ok;
                        await _pageDialogService.DisplayAlertAsync(title, message, accept, _cultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                    }
                    // Overwrites status with the outcome of the request, so the switch below
                    // judges the state after the user answered.
                    status = await RequestAsync(permission).ConfigureAwait(true);
                }
                // Only Granted returns true. Every other status, including ones the switch does
                // not list, returns false.
                switch (status) {
                    case PermissionStatus.Granted:
                        return true;
                    case PermissionStatus.Denied:
                        return false;
                    case PermissionStatus.Disabled:
                    // Both cases mean the app cannot ask again by itself. The message joins the
                    // two formatted resource strings with one space.
                    case PermissionStatus.Restricted: {
                        var title = permissionName;
                        var message = String.Format(CultureInfo.InvariantCulture, AppResources.useThisFeaturePermissionRequired, permissionName) + " " + String.Format(CultureInfo.InvariantCulture, AppResources.goToSettingsPermissionForTheApp, permissionName);
                        var setting = AppResources.setting;
                        var maybeLater = AppResources.maybeLater;
                        var result = await _pageDialogService.DisplayAlertAsync(title, message, setting, maybeLater, _cultureManager.GetPrismFlowDirection()).ConfigureAwait(true);
                        // The settings screen opens only when the accept (setting) button returns
                        // true. Any change the user makes there is not re-checked here, so the
                        // caller must call CheckPermission again.
                        if (result) {
                            AppInfo.ShowSettingsUI();
                        }
                        return false;
                    }
                    // Unknown, such as after a location aggregation that included an unknown part,
                    // is treated as not granted.
                    case PermissionStatus.Unknown:
                        return false;
                    default:
                        return false;
                }
            }
            catch (Exception) {
                // The exception is discarded, so callers cannot tell a failure apart from a
                // refusal.
                return false;
            }
        }

        /// <summary>
        /// Supplies the flow direction for both dialogs through GetPrismFlowDirection.
        /// </summary>
        [NotNull]
        private readonly ICultureManager _cultureManager;
        /// <summary>
        /// Shows the rationale alert and the settings prompt; only its two-button alert result
        /// affects control flow.
        /// </summary>
        [NotNull]
        private readonly IPageDialogService _pageDialogService;
    }
}
