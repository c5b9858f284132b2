using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Providers.Abstractions.Interfaces;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Managers;

using Prism.Ioc;

using StoreApp.IXVANO.Droid.Services;

namespace StoreApp.IXVANO.Droid.Extensions;

public static class ContainerRegistryExtensions
{
    /// <summary>
    /// The Android services that the process needs before the Forms app exists (MainApplication, push events, the API stack).
    /// </summary>
    public static void RegisterBackgroundNativeServices(this IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<ICultureManager, CultureManager>();
        containerRegistry.RegisterSingleton<ICrashesService, CrashesService>();
        containerRegistry.RegisterSingleton<IPushNotificationManager, PushNotificationManager>();
        containerRegistry.RegisterSingleton<IHttpMessageHandlerFactory, HttpMessageHandlerFactory>();
        containerRegistry.RegisterSingleton<HttpTracer.Logger.ILogger, HttpTracerLogger>();
    }

    /// <summary>
    /// The Android services that need the activity (registered by the app's platform initializer).
    /// </summary>
    public static void RegisterNonBackgroundNativeServices(this IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterSingleton<INativeService, NativeService>();
    }
}
