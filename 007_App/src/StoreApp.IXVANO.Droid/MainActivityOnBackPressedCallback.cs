/*
 * Android back-press callback that forwards each back press to MainActivity.OnBackPressedAction.
 * Only the constructor taking an activity sets the target; with the other constructors the field
 * stays null and a press completes without doing anything.
 */
using System.Threading.Tasks;

namespace StoreApp.IXVANO.Droid;

using System;

using AndroidX.Activity;
    
using Android.Runtime;

public sealed class MainActivityOnBackPressedCallback : OnBackPressedCallback
{
    private readonly MainActivity _activity;

    public MainActivityOnBackPressedCallback(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public MainActivityOnBackPressedCallback(bool enabled) : base(enabled)
    {
    }

    public MainActivityOnBackPressedCallback(bool enabled, MainActivity activity) : base(enabled)
    {
        this._activity = activity;
    }

    public override async void HandleOnBackPressed()
    {
        await (this._activity?.OnBackPressedAction() ?? Task.CompletedTask).ConfigureAwait(true);
    }
}
