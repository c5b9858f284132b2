namespace StoreApp.IXVANO.Droid;

/// <summary>
/// The app's handler for the notifications that arrive (given to PushNotificationManager.Initialize); the plugin's
/// defaults (channel, icon, activity to open) are set in MainApplication.
/// </summary>
sealed class CustomPushNotificationHandler : Plugin.PushNotification.IPushNotificationHandler
{
}
