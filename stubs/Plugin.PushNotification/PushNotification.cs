// Stand-in for Plugin.PushNotification: settings, events, and the opening of a tapped notification's intent.
// No Firebase here: no token; a host plays Firebase's part with ReceiveMessage; a tapped notification comes as an intent with extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Plugin.PushNotification
{
    /// <summary>Shows the notifications that arrive from Firebase (none arrive here).</summary>
    public interface IPushNotificationHandler { }

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class PushNotificationErrorEventArgs : EventArgs { }

    public class PushNotificationDataEventArgs : EventArgs
    {
        public PushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public class PushNotificationResponseEventArgs : EventArgs
    {
        public PushNotificationResponseEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public interface IPushNotification
    {
        event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
        event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted;
    }

    public static class CrossPushNotification
    {
        public static IPushNotification Current => PushNotificationManager.Instance;
    }

    public sealed class PushNotificationManager : IPushNotification
    {
        internal static readonly PushNotificationManager Instance = new PushNotificationManager();

        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }
        public static NotificationImportance DefaultNotificationChannelImportance { get; set; }
        public static int IconResource { get; set; }
        public static Android.Net.Uri SoundUri { get; set; }
        public static Type NotificationActivityType { get; set; }
        public static ActivityFlags NotificationActivityFlags { get; set; }
        public static bool ShouldShowWhen { get; set; }

        public static IPushNotificationHandler NotificationHandler { get; private set; }

        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<PushNotificationErrorEventArgs> OnNotificationError;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<PushNotificationResponseEventArgs> OnNotificationOpened;
        public event EventHandler<PushNotificationDataEventArgs> OnNotificationDeleted;

        public static void Initialize(Context context, IPushNotificationHandler pushNotificationHandler, bool resetToken) =>
            NotificationHandler = pushNotificationHandler;

        /// <summary>Firebase's part, played by a host: a message arrives while the app runs and OnNotificationReceived gets its data.</summary>
        public static void ReceiveMessage(IDictionary<string, object> data) =>
            Instance.OnNotificationReceived?.Invoke(Instance, new PushNotificationDataEventArgs(data));

        /// <summary>An intent that carries extras opens a tapped notification: OnNotificationOpened gets the extras as its data.</summary>
        public static void ProcessIntent(Activity activity, Intent intent)
        {
            var extras = intent?.Extras;
            if (extras == null || extras.IsEmpty)
                return;
            var data = extras.KeySet().ToDictionary(key => key, key => (object)extras.GetString(key));
            Instance.OnNotificationOpened?.Invoke(Instance, new PushNotificationResponseEventArgs(data));
        }
    }
}
