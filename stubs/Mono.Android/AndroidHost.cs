// Stand-in for Mono.Android: AndroidHost plays the Android system for one app process. It is not an Android API.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>
    /// Starts an app as Android does and then hands it what the user and the system do: back presses,
    /// new intents, configuration changes (a system-language change) and going to the background and back.
    /// All of it runs on the app's main thread (<see cref="Looper.MainLooper"/>); each call returns once it has run there.
    /// </summary>
    public sealed class AndroidHost
    {
        readonly Type _activityType;
        readonly ActivityAttribute _activityAttribute;

        AndroidHost(Application application, Type activityType)
        {
            Application = application;
            _activityType = activityType;
            _activityAttribute = activityType.GetCustomAttribute<ActivityAttribute>();
        }

        public Application Application { get; }

        /// <summary>The activity on screen; null once it finished.</summary>
        public Activity Activity { get; private set; }

        /// <summary>
        /// Creates the class marked [Application] in <paramref name="assembly"/> and runs its OnCreate, then creates
        /// the activity marked [Activity(MainLauncher = true)] and runs OnCreate(null), OnStart and OnResume.
        /// </summary>
        public static AndroidHost Launch(Assembly assembly)
        {
            AndroidHost host = null;
            OnMainThread(() => host = Start(assembly));
            return host;
        }

        static AndroidHost Start(Assembly assembly)
        {
            var types = assembly.GetTypes();
            var applicationType = types.Single(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            var activityType = types.Single(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            var withHandle = applicationType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
            var application = (Application)(withHandle != null
                ? withHandle.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                : Activator.CreateInstance(applicationType, true));
            application.PerformAttach(new HostContext(new Configuration { Locale = Java.Util.Locale.ForLanguageTag(DeviceLanguage()) }));
            Application.Context = application;
            application.OnCreate();

            var host = new AndroidHost(application, activityType);
            host.StartActivity(null);
            return host;
        }

        /// <summary>The user presses back; completes when the activity's handling (also an async one) has finished.</summary>
        public async Task PressBack()
        {
            await Operations.Run(() => Activity.OnBackPressed()).ConfigureAwait(false);
            OnMainThread(() =>
            {
                if (!Activity.IsFinishing)
                    return;
                Activity.PerformPause();
                Activity.PerformStop();
                Activity.PerformDestroy();
                Activity = null;
            });
        }

        /// <summary>An intent for the running activity (e.g. a tapped notification): it pauses, gets the intent and resumes.</summary>
        public void DeliverIntent(Intent intent) => OnMainThread(() =>
        {
            Activity.PerformPause();
            Activity.PerformNewIntent(intent);
            Activity.PerformResume();
        });

        /// <summary>
        /// The system's configuration changes (e.g. the user picks another system language): the application is told;
        /// the activity is told if it declared the change in ConfigurationChanges, otherwise it is recreated.
        /// </summary>
        public void ChangeConfiguration(Configuration newConfig) => OnMainThread(() =>
        {
            var old = Application.Resources.Configuration;
            var changes = (Equals(old.Locale, newConfig.Locale) ? 0 : ConfigChanges.Locale | ConfigChanges.LayoutDirection)
                          | (old.FontScale == newConfig.FontScale ? 0 : ConfigChanges.FontScale);
            Application.Resources.UpdateConfiguration(newConfig, Application.Resources.DisplayMetrics);
            Application.OnConfigurationChanged(newConfig);
            if (changes == 0 || Activity == null)
                return;
            if ((changes & ~(_activityAttribute?.ConfigurationChanges ?? 0)) == 0)
            {
                Activity.OnConfigurationChanged(newConfig);
                return;
            }
            Activity.PerformPause();
            Activity.PerformStop();
            Activity.PerformDestroy();
            StartActivity(new Bundle());
        });

        /// <summary>The user leaves the app (home button): the activity pauses and stops.</summary>
        public void MoveToBackground() => OnMainThread(() =>
        {
            Activity.PerformPause();
            Activity.PerformStop();
        });

        /// <summary>The user comes back to the app: the activity restarts, starts and resumes.</summary>
        public void BringToForeground() => OnMainThread(() =>
        {
            Activity.PerformRestart();
            Activity.PerformStart();
            Activity.PerformResume();
        });

        void StartActivity(Bundle savedInstanceState)
        {
            Activity = (Activity)Activator.CreateInstance(_activityType, true);
            Activity.Intent = new Intent(Intent.ActionMain);
            Activity.PerformAttach(Application.BaseContext);
            Activity.PerformCreate(savedInstanceState);
            Activity.PerformStart();
            Activity.PerformResume();
        }

        static string DeviceLanguage() => CultureInfo.CurrentUICulture.Name.Length > 0 ? CultureInfo.CurrentUICulture.Name : "en-US";

        /// <summary>Runs the call on the main thread (at once when already on it) and returns when it has run; its exception comes back.</summary>
        static void OnMainThread(Action call)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                call();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    call();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Work on the main thread that is followed into the async void operations it starts (Android's handlers are often
        /// async void): <see cref="Done"/> completes after the last one, or fails with an exception one of them throws.
        /// </summary>
        sealed class Operations : SynchronizationContext
        {
            int _pending;

            TaskCompletionSource<bool> Done { get; } = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public static Task Run(Action call)
            {
                var operations = new Operations();
                operations.Post(_ =>
                {
                    operations.OperationStarted();
                    call();
                    operations.OperationCompleted();
                }, null);
                return operations.Done.Task;
            }

            public override void OperationStarted() => Interlocked.Increment(ref _pending);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref _pending) == 0)
                    Post(_ => Done.TrySetResult(true), null);
            }

            public override void Post(SendOrPostCallback d, object state) => new Handler(Looper.MainLooper).Post(() =>
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Done.TrySetException(e);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            });
        }
    }
}
