// Stand-in for Mono.Android: the Android API members that the app calls. Nothing is drawn; views and windows store their values.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.Util;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    /// <summary>Marks an int parameter that the binding turned into an enum.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android
{
    /// <summary>The platform's own resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 0x0102002c;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { N = 24, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device this host plays: Android 13.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>String values by key.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public bool IsEmpty => Values.Count == 0;

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value : null;

        public ICollection<string> KeySet() => Values.Keys;
    }

    /// <summary>
    /// A thread's message loop; here only the main one: a thread of its own that runs the posted work one item after the other,
    /// with a SynchronizationContext that posts to it (as Xamarin.Android installs on the main thread), so awaits continue on it.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper());
        [ThreadStatic] static Looper _threadLooper;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        Looper() => new Thread(Loop) { IsBackground = true, Name = "main" }.Start();

        /// <summary>The looper of the app's main (UI) thread; it starts when first asked for.</summary>
        public static Looper MainLooper => Main.Value;

        /// <summary>The looper of the calling thread: the main looper on the main thread, otherwise null.</summary>
        public static Looper MyLooper() => _threadLooper;

        internal void Post(Action action) => _queue.Add(action);

        void Loop()
        {
            _threadLooper = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
                action();
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>Posts work to a looper's queue.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper;

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }

    public sealed class LocaleList : Java.Lang.Object
    {
        readonly Locale[] _locales;

        public LocaleList(params Locale[] locales) => _locales = locales;

        public bool IsEmpty => _locales.Length == 0;

        public Locale Get(int index) => index < _locales.Length ? _locales[index] : null;
    }
}

namespace Android.Util
{
    public sealed class TypedValue : Java.Lang.Object { }

    public sealed class DisplayMetrics : Java.Lang.Object { }
}

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object { }

    public sealed class Outline : Java.Lang.Object { }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object { }
}

namespace Android.Telephony
{
    public enum PhoneType { None = 0, Gsm = 1, Cdma = 2, Sip = 3 }

    public sealed class TelephonyManager : Java.Lang.Object
    {
        public string SimCountryIso { get; set; }
        public string NetworkCountryIso { get; set; }
        public PhoneType PhoneType { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4, Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, LayoutDirection = 0x2000, FontScale = 0x40000000
    }

    public sealed class ApplicationInfo : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public sealed class Configuration : Java.Lang.Object
    {
        public Configuration() { }

        public Configuration(Configuration other)
        {
            FontScale = other.FontScale;
            Locale = other.Locale;
        }

        public float FontScale { get; set; } = 1f;

        /// <summary>The first of <see cref="Locales"/>; setting it sets the list to it alone.</summary>
        public Locale Locale { get; set; }

        public LocaleList Locales => Locale == null ? new LocaleList() : new LocaleList(Locale);

        public void SetLocale(Locale locale) => Locale = locale;
    }

    public sealed class Resources : Java.Lang.Object
    {
        public Resources(Configuration configuration) => Configuration = configuration;

        public Configuration Configuration { get; private set; }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration = new Configuration(config);

        /// <summary>The theme of an activity: no style resources are loaded here, so no attribute resolves.</summary>
        public sealed class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { IncludeStoppedPackages = 0x20, SingleTop = 0x20000000, ClearTop = 0x4000000 }

    public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

    public abstract class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";

        protected Context() { }

        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public abstract Resources Resources { get; }

        /// <summary>No system services on this host.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => null;

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration) => new HostContext(new Configuration(overrideConfiguration));
    }

    /// <summary>The context that this host hands to the application: the device's resources and configuration.</summary>
    sealed class HostContext : Context
    {
        public HostContext(Configuration configuration) => Resources = new Resources(configuration);

        public override Resources Resources { get; }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }

        public ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public Context BaseContext { get; private set; }

        public override Resources Resources => BaseContext?.Resources;

        protected virtual void AttachBaseContext(Context @base) => BaseContext = @base;

        internal void PerformAttach(Context @base) => AttachBaseContext(@base);
    }

    public sealed class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";

        public Intent() { }

        public Intent(string action) => Action = action;

        public string Action { get; set; }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, ForceNotFullscreen = 0x800 }

    [Flags]
    public enum SoftInput { AdjustResize = 0x10, AdjustPan = 0x20 }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class View : Java.Lang.Object { }

    public sealed class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.App
{
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    /// <summary>Marks the application class of the package (the manifest's &lt;application&gt;).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool SupportsRtl { get; set; }
        public bool AllowBackup { get; set; }
        public bool AllowClearUserData { get; set; }
        public bool Debuggable { get; set; }
        public bool AllowTaskReparenting { get; set; }
        public bool HardwareAccelerated { get; set; }
        public bool LargeHeap { get; set; }
        public bool UsesCleartextTraffic { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    /// <summary>Marks an activity (the manifest's &lt;activity&gt;); <see cref="MainLauncher"/> makes it the one the launcher starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application's context, set by the host once the application is created.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; internal set; }

        public Window Window { get; } = new Window();

        public Resources.Theme Theme { get; } = new Resources.Theme();

        public int ThemeResId { get; private set; }

        public bool IsFinishing { get; private set; }

        public void SetTheme(int resid) => ThemeResId = resid;

        /// <summary>No layout is inflated here: no view is found.</summary>
        public View FindViewById(int id) => null;

        public void Finish() => IsFinishing = true;

        /// <summary>Runs the action on the main thread: at once when called on it, otherwise posted to its queue.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
                action();
            else
                new Handler(Looper.MainLooper).Post(action);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>Without an override, back finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }
}
