using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AndroidHost = Android.App.AndroidHost;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using StoreApp.IXVANO.Droid;
using StoreServer;
using Xamarin.Forms;
using Xunit;

namespace StoreApp.Tests.App
{
    /// <summary>
    /// One app per test process (the app keeps static state): the in-process server as the app's proxy, the app
    /// launched as Android launches it, its main page shown. Tests that use it are in <see cref="AppCollection"/>.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public AppFixture()
        {
            Server = StoreServerHost.Start(0);
            // Set before the app is launched, so every request the app makes goes to the
            // in-process server, at the port it reports rather than the 0 passed in.
            HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{Server.Port}");
            Host = AndroidHost.Launch(typeof(MainActivity).Assembly);
            // Running the wait on the thread pool keeps its continuations off the constructor
            // thread's synchronization context while that thread blocks on the result.
            Task.Run(() => WaitUntil(() => Application.Current?.MainPage is NavigationPage { CurrentPage: StoreApp.Forms.MainPage { HasAppeared: true } })).GetAwaiter().GetResult();
        }

        public StoreServerHost Server { get; }

        public static AndroidHost Host { get; private set; }

        public static StoreApp.Forms.MainPage MainPage => (StoreApp.Forms.MainPage)((NavigationPage)Application.Current.MainPage).RootPage;

        /// <summary>The page on top: a popup, else the shown page of the top modal page, else of the main page.</summary>
        public static Page CurrentPage =>
            PopupNavigation.Instance.PopupStack.LastOrDefault()
            ?? PageUtilities.GetCurrentPage(Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage);

        public static T ViewModel<T>() => (T)CurrentPage.BindingContext;

        public static T Resolve<T>() => ContainerLocator.Container.Resolve<T>();

        /// <summary>Waits for a page or popup with a view model of type <typeparamref name="T"/> on top (and <paramref name="ready"/>, if given).</summary>
        public static async Task<T> Shown<T>(Func<T, bool> ready = null)
        {
            await WaitUntil(() => CurrentPage.BindingContext is T vm && (ready?.Invoke(vm) ?? true));
            return ViewModel<T>();
        }

        /// <summary>The navigation service of the page on top, as its view model has it.</summary>
        public static INavigationService NavigationService => Prism.Navigation.Xaml.Navigation.GetNavigationService(CurrentPage);

        /// <summary>
        /// Does what a person does, on the app's UI thread as a control would (sets a bound value, executes a command), through
        /// the activity's RunOnUiThread; completes when the action has finished there.
        /// </summary>
        public static Task OnUiThread(Func<Task> action)
        {
            // Continuations run asynchronously, so the awaiting test does not resume inline on the
            // UI thread when the result is set there.
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Host.Activity.RunOnUiThread(async () =>
            {
                try
                {
                    await action();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    // An exception in the action fails the returned task instead of escaping the
                    // UI thread's callback.
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Waits, as a person waits before acting on a page, until it has settled: <paramref name="settled"/> holds as the app's main thread
        /// has it, read there twice in turn: once the work already posted there has run, then what that work posted. A reload that a
        /// navigation or an event has just started reaches the page's state (loading, a command that cannot run) through such posts (the
        /// command's start, then a property raised on the main-thread scheduler), so read from another thread the page could still look settled.
        /// </summary>
        public static Task Settled(Func<bool> settled) => WaitUntil(() =>
        {
            bool Read()
            {
                var met = false;
                // Blocks until the UI thread has run the read; called from the UI thread itself,
                // this would never complete.
                OnUiThread(async () => met = settled()).Wait();
                return met;
            }
            return Read() && Read();
        });

        /// <summary>What the app writes to standard output (alerts, share sheet, browser, dialer, launcher) while <paramref name="action"/> runs.</summary>
        public static Task<string> Output(Func<Task> action) => Output(_ => action());

        /// <summary>As <see cref="Output(Func{Task})"/>; the action can read what has been written so far, to wait for it.</summary>
        public static async Task<string> Output(Func<Func<string>, Task> action)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            // The app writes from several threads; the reader below takes the same writer as its
            // lock, so it never meets a half-done write.
            var synchronized = TextWriter.Synchronized(output);
            Console.SetOut(synchronized);
            try
            {
                await action(() => { lock (synchronized) return output.ToString(); });
            }
            finally
            {
                // Restored even when the action fails, so later tests do not write into this
                // buffer.
                Console.SetOut(previous);
            }
            return output.ToString();
        }

        /// <summary>Waits for a condition on the app's state; a read that meets the app mid-update counts as not yet.</summary>
        public static async Task WaitUntil(Func<bool> condition, int seconds = 20)
        {
            bool Met() { try { return condition(); } catch (Exception) { return false; } }
            // The condition is checked before the first delay, so one that already holds returns
            // at once. With the default 20 seconds there are 50 ms steps, and the timeout comes
            // once the count passes 20000, after 401 delays. Time spent in the condition is not
            // counted.
            for (var waited = 0; !Met(); waited += 50)
            {
                if (waited > seconds * 1000)
                    throw new TimeoutException("The app did not get there in time.");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Only the server is disposed; the static app and the process-wide proxy stay as they are.
        /// </summary>
        public void Dispose() => Server.Dispose();
    }

    internal static class RunMode
    {
        /// <summary>
        /// The app sets Splat's mode to Run (MainApplication) and its view models rely on ReactiveUI's schedulers of that
        /// mode; ReactiveUI fixes them when it is first used, which another test may do first, so the mode is set at load.
        /// </summary>
        [ModuleInitializer]
        internal static void Set() => Splat.ModeDetector.OverrideModeDetector(Splat.ModeDetection.Mode.Run);
    }

    /// <summary>
    /// xUnit makes one fixture for every class in this collection and runs those classes one at a
    /// time, which the shared app, its static state and the redirected console need.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "App";
    }
}
