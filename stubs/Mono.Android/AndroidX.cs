// Stand-in for the AndroidX bindings (Xamarin.AndroidX.Activity, Xamarin.AndroidX.AppCompat): the members that the app calls.
using System;
using Android.Runtime;

namespace AndroidX.Activity
{
    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected OnBackPressedCallback(bool enabled) => Enabled = enabled;

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity { }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.View
    {
        public int ContentInsetStart { get; private set; }
        public int ContentInsetEnd { get; private set; }

        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight)
        {
            // In this stub the start inset is always the left one; the AndroidX Toolbar swaps left
            // and right under a right-to-left layout.
            ContentInsetStart = contentInsetLeft;
            ContentInsetEnd = contentInsetRight;
        }
    }
}
