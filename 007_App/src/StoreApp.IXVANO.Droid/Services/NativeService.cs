using Core.FE.Services.Abstractions.Interfaces;

using Xamarin.Essentials;

namespace StoreApp.IXVANO.Droid.Services;

sealed class NativeService : INativeService
{
    private const string StoreUrl = "https://play.google.com/store/apps/details?id=";

    // not read by the app (and not readable by apps since Android 10)
    public string SerialNumber => string.Empty;

    public string Imei => string.Empty;

    public string DeviceId => string.Empty;

    public string AppIdentifier => AppInfo.PackageName;

    public double StatusBarHeight => 0;

    public void CloseApp() => MainActivity.Current?.Finish();

    public void HideKeyboard()
    {
    }

    public Task OpenStore() => Launcher.OpenAsync("market://details?id=" + AppIdentifier);

    /// <summary>The share text with the app's store link, and the share sheet's title.</summary>
    public Task<string[]> GetStoreLinks() => Task.FromResult(new[] { StoreUrl + AppIdentifier, StoreApp.Forms.App.WhiteLabelId });
}
