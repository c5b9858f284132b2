/*
 * Android application class that sets up the Prism container before any activity exists and
 * connects push notifications to the app's services. The Java-reference constructor registers all
 * background services once, behind a static flag, and every push handler and the locale handler
 * call EnsureServicesSetUp again before resolving anything. OnCreate configures the push plugin,
 * subscribes static handlers that resolve IPushNotificationManager or IMessagingHandler from the
 * container, then starts version tracking, the cached image renderer and the global exception
 * handler. OnConfigurationChanged watches the system locale, stores it as the app culture and
 * navigates back to the main page when it changes.
 */
using System;
using System.Diagnostics;

using Core.FE.XAM.Prism.Shared.Handlers;
using Core.FE.XAM.Prism.Shared.Handlers.Abstractions;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Extensions;
using Core.FE.XAM.Prism.Shared.Extensions;
using Core.FE.XAM.Prism.Shared.ExceptionHandler;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;

using Prism.Ioc;

using Splat;

using StoreApp.Forms;
using StoreApp.Forms.Extensions;
using Xamarin.Forms;

using FFImageLoading.Forms.Platform;

namespace StoreApp.IXVANO.Droid;

using StoreApp.IXVANO.Droid.Extensions;

/// <summary>
/// Generates the manifest's application entry; LargeHeap asks Android for a bigger heap, and
/// ResizeableActivity false opts the app out of multi-window resizing.
/// </summary>
[Application(
    Label = "@string/app_name", Description = "@string/description", Icon = "@drawable/ic_launcher", Theme = "@style/OldSplashTheme",
    SupportsRtl = true, AllowBackup = true, AllowClearUserData = true,
    Debuggable = false, AllowTaskReparenting = false,
    HardwareAccelerated = true, LargeHeap = true, UsesCleartextTraffic = true, ResizeableActivity = false
)]
public sealed class MainApplication : global::Android.App.Application
{
    /// <summary>
    /// Runs when Android creates the managed peer for the Java application object, before OnCreate.
    /// Current is set first, and services are registered here so the container is ready before any
    /// activity or push callback resolves from it.
    /// </summary>
    public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) :
        base(javaReference, transfer)
    {
        Current = this;
        // Makes Splat report normal run mode instead of detecting unit-test mode.
        Splat.ModeDetector.OverrideModeDetector(Splat.ModeDetection.Mode.Run);
        EnsureServicesSetUp();
    }

    /// <summary>
    /// Set in the constructor; holds the most recently constructed application instance.
    /// </summary>
    internal new static MainApplication Current { get; private set; }
    /// <summary>
    /// Set only after registration finishes, so an exception during registration leaves it false
    /// and the next caller tries again.
    /// </summary>
    private static bool _isServicesSetUp = false;

    private static void EnsureServicesSetUp()
    {
        if (_isServicesSetUp)
            return;

        // Installs the container factory from App; ContainerLocator.Container then returns the
        // container built from it.
        ContainerLocator.SetContainerExtension(App.CreateStoreAppContainerExtension);
        // Registration runs only if the container also implements IContainerRegistry; otherwise
        // nothing is registered but the flag is still set below.
        if (ContainerLocator.Container is IContainerRegistry storeAppContainerRegistry)
        {
            Xamarin.Forms.Internals.Performance.Start(out string PerfTracingTag);
            Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Registering Services");
            storeAppContainerRegistry.RegisterBackgroundCoreServices();
            // This label is the same string MainActivity assigns to App.WhiteLabelId before
            // creating the Forms app, so the two should be kept in step.
            storeAppContainerRegistry.RegisterBackgroundStoreAppServices("IXVANO");
            storeAppContainerRegistry.RegisterBackgroundPrismServices();
            storeAppContainerRegistry.RegisterBackgroundNativeServices();
            Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Registering Services");
            Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag);
        }

        _isServicesSetUp = true;
    }

    /// <summary>
    /// Raised by the push plugin when the device token changes: a non-blank token registers the
    /// device for push, while a null, empty or whitespace token, or null event args, unregisters
    /// it.
    /// </summary>
    private static void Current_OnTokenRefresh(object source, Plugin.PushNotification.PushNotificationTokenEventArgs e)
    {
        // Services are ensured again because this static handler resolves from the container.
        EnsureServicesSetUp();
        IPushNotificationManager? pushNotificationManager = ContainerLocator.Container.Resolve<IPushNotificationManager>();
        if (!string.IsNullOrWhiteSpace(e?.Token))
            pushNotificationManager.RegisterForPush().Await();
        else
            pushNotificationManager.UnregisterForPush().Await();
    }

    private static void Current_OnNotificationError(object source, Plugin.PushNotification.PushNotificationErrorEventArgs e)
    {
    }

    /// <summary>
    /// Received, opened and deleted notifications follow one pattern: ensure services, resolve
    /// IMessagingHandler, and pass the notification's data, which is null when the event args are
    /// null.
    /// </summary>
    private static void Current_OnNotificationReceived(object source, Plugin.PushNotification.PushNotificationDataEventArgs e)
    {
        EnsureServicesSetUp();
        IMessagingHandler? messagingHandler = ContainerLocator.Container.Resolve<IMessagingHandler>();
        messagingHandler.HandleReceivedNotification(e?.Data);
    }

    /// <summary>
    /// Same pattern as a received notification, routed to the handler for tapped notifications.
    /// </summary>
    private static void Current_OnNotificationOpened(object source, Plugin.PushNotification.PushNotificationResponseEventArgs e)
    {
        EnsureServicesSetUp();
        IMessagingHandler? messagingHandler = ContainerLocator.Container.Resolve<IMessagingHandler>();
        messagingHandler.HandleTappedNotification(e?.Data);
    }

    /// <summary>
    /// Same pattern again, routed to the handler for dismissed notifications.
    /// </summary>
    private static void Current_OnNotificationDeleted(object source, Plugin.PushNotification.PushNotificationDataEventArgs e)
    {
        EnsureServicesSetUp();
        IMessagingHandler? messagingHandler = ContainerLocator.Container.Resolve<IMessagingHandler>();
        messagingHandler.HandleDeletedNotification(e?.Data);
    }

    /// <summary>
    /// Plugin settings are all assigned before PushNotificationManager.Initialize, and the event
    /// subscriptions follow it.
    /// </summary>
    private void InitializeNotificationHandlers()
    {
        Xamarin.Forms.Internals.Performance.Start(out string PerfTracingTag);
        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing Notification Handlers");
        // Notification channel
        // INFO: https://github.com/Redth/PushNotificationPlugin/blob/c21831a5b00ae79fdfe3529158facd9938fedc9a/samples/FormsSample/FormsSample.Droid/MainApplication.cs#L30-L33
        if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
        {
            // Notification channels exist only from Android 8.0 (API 26, O); on older versions the
            // channel settings are left untouched.
            Plugin.PushNotification.PushNotificationManager.DefaultNotificationChannelId = "default";
            Plugin.PushNotification.PushNotificationManager.DefaultNotificationChannelName = "Default Channel";
            Plugin.PushNotification.PushNotificationManager.DefaultNotificationChannelImportance = NotificationImportance.Max;
        }

        Plugin.PushNotification.PushNotificationManager.IconResource = 0;
        Plugin.PushNotification.PushNotificationManager.SoundUri = null;
        // Tapping a notification opens MainActivity; with ClearTop and SingleTop a running
        // instance is reused and gets the intent in OnNewIntent, where MainActivity passes it on
        // to ProcessIntent.
        Plugin.PushNotification.PushNotificationManager.NotificationActivityType = typeof(MainActivity);
        Plugin.PushNotification.PushNotificationManager.NotificationActivityFlags = ActivityFlags.ClearTop | ActivityFlags.SingleTop | ActivityFlags.IncludeStoppedPackages;
        Plugin.PushNotification.PushNotificationManager.ShouldShowWhen = true;

        Plugin.PushNotification.IPushNotificationHandler customPushNotificationHandler = new CustomPushNotificationHandler();

        Plugin.PushNotification.PushNotificationManager.Initialize(this, customPushNotificationHandler, false);
        // The handlers are static methods, so running this subscription a second time would add
        // each handler twice and fire it twice per event.
        Plugin.PushNotification.CrossPushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
        Plugin.PushNotification.CrossPushNotification.Current.OnNotificationError += Current_OnNotificationError;
        Plugin.PushNotification.CrossPushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
        Plugin.PushNotification.CrossPushNotification.Current.OnNotificationOpened += Current_OnNotificationOpened;
        Plugin.PushNotification.CrossPushNotification.Current.OnNotificationDeleted += Current_OnNotificationDeleted;
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing Notification Handlers");
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag);
    }

    /// <summary>
    /// base.OnCreate runs first, then notification handlers are set up before the remaining
    /// initialization.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        InitializeNotificationHandlers();
        Xamarin.Forms.Internals.Performance.Start(out string PerfTracingTag);

        //Enable version tracking to avoid using a hardcoded version

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing VersionTracking");
        // Records the current version and build so version history and first-launch checks can be
        // queried later.
        Xamarin.Essentials.VersionTracking.Track();
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing VersionTracking");

        //Enable cached image renderer
        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing CachedImageRenderer");
        // Registers FFImageLoading's CachedImage renderer; the true argument enables its fast
        // renderer.
        CachedImageRenderer.Init(true);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing CachedImageRenderer");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing GlobalExceptionHandler");
        GlobalExceptionHandler.HandleUnhandledExceptions();
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing GlobalExceptionHandler");
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag);
    }

    /// <summary>
    /// Last locale seen by OnConfigurationChanged; it starts null, so the first change that carries
    /// any locale is treated as new.
    /// </summary>
    private Java.Util.Locale? _oldLocale;
    /// <summary>
    /// Runs for every configuration change, such as rotation or UI mode, but only a locale change
    /// does any work; all other changes return early.
    /// </summary>
    public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
    {
        Xamarin.Forms.Internals.Performance.Start(out string PerfTracingTag);
        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Configuration Changed");
        base.OnConfigurationChanged(newConfig);
        //Get the current language settings from the configuration and check if anything changed. Otherwise we ignore the thrown event.
        Java.Util.Locale newLocale;
        // From API 24 (N) the locale list is read and its first entry is the primary locale; older
        // versions expose a single Locale. A missing or empty list gives null.
        if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
        {
            // use newer version
            if (newConfig.Locales != null && !newConfig.Locales.IsNull() && !newConfig.Locales.IsEmpty)
                newLocale = newConfig.Locales.Get(0);
            else
                newLocale = null!;
        }
        else
        {
            // use older version
            newLocale = newConfig.Locale;
        }
        // Returns early when both locales are null or both are equal. Example: old de_DE, new
        // de_DE returns; old null, new en_US continues; old en_US, new null also continues and
        // stores null.
        if ((_oldLocale.IsNull() && newLocale.IsNull()) || (!_oldLocale.IsNull() && !newLocale!.IsNull() && _oldLocale!.Equals(newLocale)))
        {
            Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Configuration Changed");
            Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag);
            return;
        }
        //Setup new locale in resource manager
        _oldLocale = newLocale;
        // The container must exist before the culture manager is resolved below.
        EnsureServicesSetUp();
        //The system's language becomes the app's language (kept as the user's choice is), then the app starts over from its main page
        if (!newLocale.IsNull())
            Xamarin.Essentials.Preferences.Set("AppCulture", newLocale!.Language + "-" + newLocale.Country);
        // When the locale is null the stored AppCulture keeps its previous value; otherwise it now
        // holds a value such as "en-US", the same key and language-country format MainActivity
        // writes on first start. The culture manager is then notified before navigation returns to
        // the main page.
        ICultureManager? cultureManager = ContainerLocator.Container.Resolve<ICultureManager>();
        cultureManager.OnCultureChanged();
        ContainerLocator.Container.Resolve<Prism.Navigation.INavigationService>().NavigateToMainPage().Await();
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Configuration Changed");
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag);
    }
}
