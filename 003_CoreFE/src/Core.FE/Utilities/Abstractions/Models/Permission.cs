namespace Core.FE.Utilities.Abstractions.Models
{
    /// <summary>
    /// The device permissions the app may ask for (<see cref="Interfaces.IPermissionHandler"/>).
    /// </summary>
    public enum Permission
    {
        Battery,
        CalendarRead,
        CalendarWrite,
        Camera,
        ContactsRead,
        ContactsWrite,
        Flashlight,
        LaunchApp,
        /// <summary>Both <see cref="LocationAlways"/> and <see cref="LocationWhenInUse"/>.</summary>
        Location,
        LocationAlways,
        LocationWhenInUse,
        Maps,
        Media,
        Microphone,
        NetworkState,
        Phone,
        Photos,
        Reminders,
        Sensors,
        Sms,
        Speech,
        StorageRead,
        StorageWrite,
        Vibrate
    }
}
