// Stand-in for the Xamarin.Essentials package: Platform, the Android activity's hooks. Nothing waits for them here.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public static void OnResume() { }

        public static void OnNewIntent(Intent intent) { }
    }
}
