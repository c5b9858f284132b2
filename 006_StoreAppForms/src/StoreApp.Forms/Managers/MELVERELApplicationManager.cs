/*
 * Supplies fixed identity values for one tenant build. Version is read from the installed app
 * package once, when the instance is created. TenantId and Environment are never assigned, so they
 * keep their default values.
 */
using Core;
using Core.Enums;
using Core.FE.Managers.Abstractions.Interfaces;
using StoreApp.Forms;
using Xamarin.Essentials;

namespace StoreApp.Forms.Managers;

public sealed class MELVERELApplicationManager : IApplicationManager
{
    public string TenantId { get; }

    public string Id { get; } = "MELVEREL";

    public BuildEnvironment Environment { get; }

    public string Version { get; } = AppInfo.VersionString;

    public string Name { get; } = "MELVEREL";

    public string AuthenticationRoute { get; } = "/NavigationPage/Page_SignIn";
}
