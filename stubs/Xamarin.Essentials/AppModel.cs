// Stand-in for the Xamarin.Essentials package: app facts, preferences and the main thread.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Android.OS;

namespace Xamarin.Essentials
{
    /// <summary>Values kept for the life of the process.</summary>
    public static class Preferences
    {
        /// <summary>
        /// Values live only in memory, not in Android's shared preferences as in
        /// Xamarin.Essentials, so they are lost when the process ends.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Values = new();

        public static bool ContainsKey(string key) => Values.ContainsKey(key);

        public static string Get(string key, string defaultValue) =>
            Values.TryGetValue(key, out var value) && value is string text ? text : defaultValue;

        public static void Set(string key, string value) => Values[key] = value;

        public static void Remove(string key) => Values.TryRemove(key, out _);

        public static void Clear() => Values.Clear();
    }

    /// <summary>Android's main thread (the main looper): the delegate runs at once on it, otherwise it is posted there and the task completes when it is done.</summary>
    public static class MainThread
    {
        static bool IsMainThread => Looper.MyLooper() == Looper.MainLooper;

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
        {
            action();
            return Task.FromResult(true);
        });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => InvokeOnMainThreadAsync(() => Task.FromResult(func()));

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () =>
        {
            await funcTask().ConfigureAwait(false);
            return true;
        });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread)
                return funcTask();
            var done = new TaskCompletionSource<T>();
            new Handler(Looper.MainLooper).Post(async () =>
            {
                try
                {
                    done.SetResult(await funcTask().ConfigureAwait(false));
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet, whatever the device's network state.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class AppInfo
    {
        /// <summary>The entry assembly's name stands for the package name.</summary>
        public static string PackageName => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "StoreApp";

        /// <summary>
        /// This value and BuildString are fixed, where the library reads them from the installed
        /// package.
        /// </summary>
        public static string VersionString => "1.0.0";

        public static string BuildString => "1";

        public static void ShowSettingsUI() => Console.WriteLine("AppInfo: open the app's settings");
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Records nothing.
        /// </summary>
        public static void Track()
        {
        }

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Always Physical, even on an emulator.
        /// </summary>
        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message = null) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message = null) : base(message)
        {
        }
    }
}
