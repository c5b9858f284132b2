/*
 * Pushes a culture onto six resource classes so that their lookups follow the selected language.
 * It can also save the culture name under the AppCulture preference. The constructor subscribes to
 * the culture manager's CultureChanged event and Dispose unsubscribes. Changes raised by that
 * event are applied but not saved.
 */
using Core.FE.Managers.Abstractions.Interfaces;
using StoreApp.Forms;
using System;
using System.Globalization;
using Xamarin.Essentials;

namespace StoreApp.Forms.Managers;

public sealed class ResourcesManager : IResourcesManager, IDisposable
{
    private readonly ICultureManager _cultureManager;

    public ResourcesManager(ICultureManager cultureManager)
    {
        _cultureManager = cultureManager;
        // Subscribed here and removed in Dispose. Without Dispose, the culture manager keeps this
        // instance reachable through the handler.
        _cultureManager.CultureChanged += CultureManager_CultureChanged;
    }

    /// <summary>
    /// Passes fromUser false so that event-driven changes are not written back to preferences.
    /// </summary>
    private void CultureManager_CultureChanged(object? sender, EventArgs? _) => UpdateResourcesCulture(fromUser: false);

    public void Dispose() => _cultureManager.CultureChanged -= CultureManager_CultureChanged;

    public void UpdateResourcesCulture(bool fromUser = true)
    {
        // Read at call time, so the culture applied is the one current when the event fires or the
        // method is called.
        var culture = _cultureManager.CurrentCulture;

        Core.Resources.AppResources.Culture = culture;

        Core.FE.Resources.AppResources.Culture = culture;

        Core.FE.XAM.Resources.AppResources.Culture = culture;

        Core.FE.XAM.Prism.Resources.AppResources.Culture = culture;

        PrinoTec.Shared.Resources.AppResources.Culture = culture;

        Resources.AppResources.Culture = culture;

        // Only a user-initiated change is persisted under AppCulture.
        if (fromUser)
            Preferences.Set("AppCulture", culture.Name);
    }

    /// <summary>
    /// Same as the overload above, but applies a culture given by the caller instead of the culture
    /// manager's current one.
    /// </summary>
    public void UpdateResourcesCulture(CultureInfo cultureInfo, bool fromUser = true)
    {
        // The throw expression runs before the first assignment, so a null culture leaves every
        // resource class unchanged.
        Core.Resources.AppResources.Culture = cultureInfo ?? throw new ArgumentNullException(nameof(cultureInfo));

        Core.FE.Resources.AppResources.Culture = cultureInfo;

        Core.FE.XAM.Resources.AppResources.Culture = cultureInfo;

        Core.FE.XAM.Prism.Resources.AppResources.Culture = cultureInfo;

        PrinoTec.Shared.Resources.AppResources.Culture = cultureInfo;

        Resources.AppResources.Culture = cultureInfo;

        if (fromUser)
            Preferences.Set("AppCulture", cultureInfo.Name);
    }
}
