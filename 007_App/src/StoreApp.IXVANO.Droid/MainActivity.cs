using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Extensions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

using AndroidX.Activity;
using AndroidX.AppCompat.Widget;

using FFImageLoading;
using FFImageLoading.Config;

using Prism;
using Prism.Ioc;
using Prism.Services.Dialogs;

using Rg.Plugins.Popup;

using Sharpnado.CollectionView.Droid;

using StoreApp.Forms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AndroidApplicationInfo = Android.Content.PM.ApplicationInfo;
using AndroidBitmap = Android.Graphics.Bitmap;
using AndroidOutline = Android.Graphics.Outline;
using Android.Content.PM;

namespace StoreApp.IXVANO.Droid;

/// <summary>
/// SingleTop delivers a relaunch to OnNewIntent rather than to a new instance. The listed
/// configuration changes (rotation, dark mode, locale, layout direction) do not recreate the
/// activity, so the loaded Forms app survives them.
/// </summary>
[Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Locale | ConfigChanges.LayoutDirection)]
public sealed class MainActivity : FormsAppCompatActivity
{
    /// <summary>
    /// Set in the constructor, so it points at the most recently constructed activity even before
    /// its OnCreate runs.
    /// </summary>
    internal new static MainActivity? Current { get; private set; }

    public MainActivity()
    {
        Current = this;
    }

    /// <summary>
    /// Only one back-press flow runs at a time. A press that arrives while one is pending is
    /// dropped, not queued.
    /// </summary>
    internal async Task OnBackPressedAction()
    {
        //We use this to prevent crashes when the user is expecting exit prompt but repeatedly pressed the device's back button.
        if (Interlocked.CompareExchange(ref _isBackPressedBeingHandled, BackPressedBeingHandled, BackPressedNotBeingHandled) != BackPressedNotBeingHandled)
            return; //OnBackPressed method call is supressed while the code in OnBackPressedAction is still being handled from a previous call

        // If Application.Current is not the Forms App, the press goes straight to Prism's back
        // handling.
        if (Xamarin.Forms.Application.Current is StoreApp.Forms.App app)
        {
            (bool PromptToExit, Action? CustomAction) backButtonPressBehavior = app.PromptToExit;
            bool promptToExit = backButtonPressBehavior.PromptToExit;
            Action? customAction = backButtonPressBehavior.CustomAction;
            // The exit prompt takes precedence over a custom action, and either one replaces the
            // default back handling.
            if (promptToExit)
            {
                // Default back handling runs only when the user confirms exit; declining ends the
                // flow.
                if (await app.ShouldExit().ConfigureAwait(true))
                    await EventuallySystemHandleBackPressedAction().ConfigureAwait(true);
            }
            else if (customAction != null)
            {
                customAction.Invoke();
            }
            else
            {
                await EventuallySystemHandleBackPressedAction().ConfigureAwait(true);
            }
        }
        else
        {
            await EventuallySystemHandleBackPressedAction().ConfigureAwait(true);
        }

        // reset needs to happen regardless of whether the user selected yes or no / back, otherwise the next effort of user to go back will be suppressed by this OnBackPressedAction handling method
        Interlocked.Exchange(ref _isBackPressedBeingHandled, BackPressedNotBeingHandled);
    }

    /// <summary>
    /// Ensure that we always load the singleton instance if it exists instead of creating a redundant Forms Application instance.
    /// </summary>
    private void EnsureProperApplicationLoad()
    {
        if (StoreApp.Forms.App.Current is null)
        {
            //No current instance yet. Load the cached singleton instance if we have one.
            if (_app != null)
            {
                LoadApplication(_app);
            }
            else
            {
                //_app was never set, so let's create and load it now.
                StoreApp.Forms.App.WhiteLabelId = "IXVANO";
                // Caches the new App in the static _app, so a later activity instance reloads it
                // instead of constructing another.
                LoadApplication(_app = new StoreApp.Forms.App(new AndroidInitializer()));
            }
        }
        else
        {
            //A current instance exists. Keep the static _app in sync with it.
            if (_app == null)
            {
                // Whether _app was unset or pointed elsewhere, the running App replaces it, so
                // afterwards _app always equals App.Current.
                _app = StoreApp.Forms.App.Current;
            }
            else if (_app != StoreApp.Forms.App.Current)
            {
                _app = StoreApp.Forms.App.Current;
            }
        }
    }
    
    [DisallowNull]
    private static StoreApp.Forms.App? _app;

    /// <summary>
    /// An int rather than a bool because Interlocked works on int: 0 while idle, 1 while a back
    /// press is being handled.
    /// </summary>
    private int _isBackPressedBeingHandled = BackPressedNotBeingHandled;
    private const int BackPressedNotBeingHandled = 0;
    private const int BackPressedBeingHandled = 1;
    
    /// <summary>
    /// Both menu items and the toolbar Home button run the same back-press flow, and other items go
    /// to the base. The flow's task is not awaited, so true is returned while it may still be
    /// running.
    /// </summary>
    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        if (Debugger.IsAttached) Debugger.Break();
        switch (item.ItemId)
        {
            case Resource.Id.android_backbutton_miManageApps:
                OnBackPressedAction();
                break;
            case Resource.Id.android_backbutton_miUpdate:
                OnBackPressedAction();
                break;
            case global::Android.Resource.Id.Home:
                //The home button just acts like the back button
                OnBackPressedAction();
                break;
            default:
                return base.OnOptionsItemSelected(item);
        }
        return true;
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
    {
        // Essentials must see permission results to complete its pending permission requests; the
        // base call follows.
        Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    /// <summary>
    /// async void, because the override must return void. base.OnBackPressed is never called, so
    /// leaving or popping happens only through the back-press flow.
    /// </summary>
    public override async void OnBackPressed()
    {
        await OnBackPressedAction().ConfigureAwait(true);
    }

    /// <summary>
    /// At every trim level, this drops FFImageLoading's memory cache and requests a forced full
    /// collection, which is non-blocking and non-compacting, before passing the call on.
    /// </summary>
    public override void OnTrimMemory([GeneratedEnum] global::Android.Content.TrimMemory level)
    {
        ImageService.Instance.InvalidateMemoryCache();
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, false, false);
        base.OnTrimMemory(level);
    }

    /// <summary>
    /// Pins the activity's font scale to 1. When the system scale differs from 1 by more than 0.01
    /// (for example 1.3), a context with FontScale 1 replaces the base, so text keeps its designed
    /// size. A scale of 1.005 keeps the original context.
    /// </summary>
    protected override void AttachBaseContext(Android.Content.Context? @base)
    {
        Android.Content.Context? context = null;
        //Scaling the font accordingly to the system's accessibility settings
        if (!@base.IsNull() && @base!.Resources is Android.Content.Res.Resources res && !res.IsNull() && res!.Configuration is Android.Content.Res.Configuration config && !config.IsNull() && Math.Abs(config.FontScale - 1f) > 0.01f)
        {
            Android.Content.Res.Configuration newConfig = new Android.Content.Res.Configuration(config)
            {
                FontScale = 1f
            };
            context = @base!.CreateConfigurationContext(newConfig)!;
        }
        //Otherwise, fallback to the original context
        if (context.IsNull())
            context = @base!;
        base.AttachBaseContext(context);
    }

    /// <summary>
    /// The theme and shell layouts are set before base.OnCreate, which uses them. Essentials,
    /// Forms, the controls and the App are loaded after it, and a launching push intent is
    /// processed last, once the App exists.
    /// </summary>
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        Xamarin.Forms.Internals.Performance.Start(out string PerfTracingTag);

        //Change to the correct theme when the splashscreen finishes
        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Switching/Setting Themes");
        //INFO: Found an approach here to automatically switch themes (not used by this implementation): https://stackoverflow.com/a/68112058/
        if (Theme?.ResolveAttribute(Resource.Attribute.isStoreAppMainThemeForPhone, new Android.Util.TypedValue(), true) is true)
            SetTheme(Resource.Style.MainTheme);
        // FormsAppCompatActivity inflates these tab and toolbar layouts, so they must be assigned
        // before base.OnCreate.
        TabLayoutResource = Resource.Layout.android_layout_control_shell_tabs;
        ToolbarResource = Resource.Layout.android_layout_control_shell_toolbars;
        if (FindViewById(Resource.Layout.android_layout_control_shell_toolbars) is AndroidX.AppCompat.Widget.Toolbar toolbar)
            toolbar.SetContentInsetsAbsolute(0, 0);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Switching/Setting Themes");

        //Show StatusBar, ensure the keyboard pushes the content up
        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Hiding Status Bar");
        // The window flags are set before any content exists, so the first layout already keeps
        // the status bar and resizes for the keyboard.
        if (Window is global::Android.Views.Window window)
        {
            window.ClearFlags(global::Android.Views.WindowManagerFlags.Fullscreen);
            window.AddFlags(global::Android.Views.WindowManagerFlags.ForceNotFullscreen);
            window.SetSoftInputMode(global::Android.Views.SoftInput.AdjustResize);
        }
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Hiding Status Bar");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Updating Internet Status");
        StoreApp.Forms.App.UpdateInternetStatus();
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Updating Internet Status");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Calling Base Activity");
        base.OnCreate(savedInstanceState);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Calling Base Activity");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing Xamarin Essentials");
        global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing Xamarin Essentials");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing Culture");
        // Both are resolved from the container that MainApplication filled. AppCulture is seeded
        // once from the culture manager's defaults, for example "en" + "-" + "US" gives "en-US". A
        // value already stored is kept.
        ICultureManager? cultureManager = ContainerLocator.Container.Resolve<ICultureManager>();
        IResourcesManager? resManager = ContainerLocator.Container.Resolve<IResourcesManager>();
        //Explicit language required?
        if (!Preferences.ContainsKey("AppCulture"))
            Preferences.Set("AppCulture", cultureManager!.DefaultLanguageIso2 + "-" + cultureManager!.DefaultCountryIso2);
        cultureManager.OnCultureChanged();  // Fire again to set the Culture du jour
        // Called after OnCultureChanged, so resources take the culture it has just set.
        resManager.UpdateResourcesCulture(cultureManager.CurrentCulture);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing Culture");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing Forms");
        /// Control over the sizing of view arrangements with the <see cref="CarouselView"/>  -> https://devblogs.microsoft.com/dotnet/announcing-the-net-maui-preview-apr-update/#changefit-the-carouselview-to-its-content
        /// Updated (AutoFit: BindableProperty) --> <see cref="CarouselView.AutoFitContentProperty"/> -> https://docs.microsoft.com/en-us/previous-versions/xamarin/xamarin-forms/app-fundamentals/releases/5.0.0-pre2#carouselview-autofit-mode
        global::Xamarin.Forms.Forms.SetFlags(new[] { "CarouselView_Experimental", "IndicatorView_Experimental", "MediaElement_Experimental" });
        //Init Xamarin.Forms - renderer for every provided platform (e.g. BitmapData optionsr SHELL)
        global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing Forms");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing Controls");
        // Popups, the image loader and the collection view are initialized before
        // EnsureProperApplicationLoad, so pages built by the App can use them.
        Popup.Init(this);

        //Init global configuration of image loader lib
        FFImageLoading.Config.Configuration config = new Configuration()
        {
            VerboseLogging = false,                  //Default: false
            VerbosePerformanceLogging = false,       //Default: false
            VerboseMemoryCacheLogging = false,        //Default: false
            VerboseLoadingCancelledLogging = false,   //Default: false
            Logger = null //(from .NET Standard) Implement this interface to transform ImageLoader logs to your own logging system.
        };
        ImageService.Instance.Initialize(config);

        //Initialize CollectionView package (e.g. needs all prebuilt IPointerEffect renderers to be properly initialized)
        Initializer.Initialize(false, false);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing Controls");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing Cross App");
        EnsureProperApplicationLoad();
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing Cross App");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Initializing FormsMaps");
        global::Xamarin.FormsMaps.Init(this, savedInstanceState);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Initializing FormsMaps");

        Xamarin.Forms.Internals.Performance.Start(PerfTracingTag, "Processing PushNotificationManager Intent");
        // Handles a launch caused by tapping a notification. A tap while this SingleTop activity
        // already exists arrives in OnNewIntent instead.
        Plugin.PushNotification.PushNotificationManager.ProcessIntent(this, Intent);
        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag, "Processing PushNotificationManager Intent");

        Xamarin.Forms.Internals.Performance.Stop(PerfTracingTag);
    }

    /// <summary>
    /// Hands the press to Prism's back navigation. A failed result is not rethrown, so the press
    /// ends without further action.
    /// </summary>
    private async Task EventuallySystemHandleBackPressedAction()
    {
        IBackPressedResult backPressedResult = await PrismPlatform.OnBackPressed(this).ConfigureAwait(true);
        if (backPressedResult.Success)
        {
            //Success --> Do whatever, we don't need to do anything here
            return;
        }
        else
        {
            //Failure on popping pages
            if (Debugger.IsAttached) Debugger.Break();
            Exception? ex = backPressedResult.Exception;
        }
    }

    protected override void OnResume()
    {
        base.OnResume();
        global::Xamarin.Essentials.Platform.OnResume();
    }

    /// <summary>
    /// With SingleTop, a relaunch or notification tap while this activity is on top arrives here,
    /// not in OnCreate, so the intent is also passed to Essentials and the push plugin.
    /// </summary>
    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        global::Xamarin.Essentials.Platform.OnNewIntent(intent);
        Plugin.PushNotification.PushNotificationManager.ProcessIntent(this, intent);
    }
}
