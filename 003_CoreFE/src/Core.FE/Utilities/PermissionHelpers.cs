/*
 * Maps each Permission value to a localized display name taken from the AppResources strings,
 * through one extension method built on a switch expression; values without a case throw
 * InvalidEnumArgumentException.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Core.FE.Utilities.Abstractions.Models;

namespace Core.FE.Utilities
{
    public static class PermissionHelpers
    {
        /// <summary>
        /// Each listed member returns its own resource string, and there is no fallback name. A
        /// value with no case here, such as a member added to Permission later or an integer cast
        /// to Permission, reaches the discard arm. That arm throws with the parameter name, the
        /// numeric value and the enum type, so the missing mapping shows up at runtime rather than
        /// as a blank label.
        /// </summary>
        [return: NotNull]
        public static string GetPermissionName(this Permission permission) =>
            permission switch
            {
                Permission.Battery => Resources.AppResources.permissionBattery,
                Permission.CalendarRead => Resources.AppResources.permissionCalendarRead,
                Permission.CalendarWrite => Resources.AppResources.permissionCalendarWrite,
                Permission.Camera => Resources.AppResources.permissionCamera,
                Permission.ContactsRead => Resources.AppResources.permissionContactsRead,
                Permission.ContactsWrite => Resources.AppResources.permissionContactsWrite,
                Permission.Flashlight => Resources.AppResources.permissionFlashlight,
                Permission.LaunchApp => Resources.AppResources.permissionLaunchApp,
                Permission.Location => Resources.AppResources.permissionLocation,
                Permission.LocationAlways => Resources.AppResources.permissionLocationAlways,
                Permission.LocationWhenInUse => Resources.AppResources.permissionLocationWhenInUse,
                Permission.Maps => Resources.AppResources.permissionMaps,
                Permission.Media => Resources.AppResources.permissionMedia,
                Permission.Microphone => Resources.AppResources.permissionMicrophone,
                Permission.NetworkState => Resources.AppResources.permissionNetworkState,
                Permission.Phone => Resources.AppResources.permissionPhone,
                Permission.Photos => Resources.AppResources.permissionPhotos,
                Permission.Reminders => Resources.AppResources.permissionReminders,
                Permission.Sensors => Resources.AppResources.permissionSensors,
                Permission.Sms => Resources.AppResources.permissionSms,
                Permission.Speech => Resources.AppResources.permissionSpeech,
                Permission.StorageRead => Resources.AppResources.permissionStorageRead,
                Permission.StorageWrite => Resources.AppResources.permissionStorageWrite,
                Permission.Vibrate => Resources.AppResources.permissionVibrate,
                _ => throw new InvalidEnumArgumentException(nameof(permission), (int) permission, typeof(Permission))
            };
    }
}
