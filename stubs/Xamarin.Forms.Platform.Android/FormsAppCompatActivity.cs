// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts a Xamarin.Forms application, and the platform inits.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows the loaded application: it becomes Application.Current; when the activity starts the application starts
    /// (OnStart, its main page appears), when it stops the application sleeps, when it starts again it resumes.
    /// </summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Application _application;
        bool _started;
        bool _stopped;

        /// <summary>The layouts for the tab bar and the toolbar; nothing is inflated here.</summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
            if (_started && !application.IsStarted)
                application.SendStart();
        }

        protected override void OnStart()
        {
            base.OnStart();
            _started = true;
            if (_application == null)
                return;
            if (!_application.IsStarted)
                _application.SendStart();
            else if (_stopped)
                _application.SendResume();
            _stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _started = false;
            _stopped = true;
            _application?.SendSleep();
        }

        /// <summary>Back goes to the application's main page first; if the page does not handle it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>Renderers and flags: nothing is drawn here. Init gives Xamarin.Forms its Android platform (the main looper).</summary>
    public static class Forms
    {
        public static void SetFlags(params string[] flags) { }

        public static void Init(Activity activity, Bundle bundle) => Device.PlatformServices = new AndroidPlatformServices();

        sealed class AndroidPlatformServices : Internals.IPlatformServices
        {
            readonly Handler _handler = new Handler(Looper.MainLooper);

            public void BeginInvokeOnMainThread(Action action) => _handler.Post(action);
        }
    }
}

namespace Xamarin
{
    /// <summary>Xamarin.Forms.Maps' Android init: no map is drawn here.</summary>
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }
}
