// ReSharper disable InconsistentNaming

using System.Diagnostics.CodeAnalysis;

using Prism.Ioc;

using Core.FE.Managers;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.Providers;
using Core.FE.Providers.Abstractions.Interfaces;
using Core.FE.Services;
using Core.FE.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Managers;
using Core.FE.XAM.Prism.Utilities;
using Core.FE.Utilities;
using Core.FE.Utilities.Abstractions.Interfaces;
using Core.Utilities;
using Core.Utilities.Abstractions.Interfaces;

namespace Core.FE.XAM.Prism.Extensions
{
    /// <summary>
    /// Groups the application-wide singleton bindings into three entry points: the full set, a
    /// background set that leaves out the permission handler, and a set holding only that handler.
    /// </summary>
    public static class ContainerRegistryExtensions
    {
        /// <summary>
        /// Registers every binding of the background set plus IPermissionHandler, so it matches
        /// calling RegisterBackgroundCoreServices and RegisterNonBackgroundCoreServices together;
        /// each binding is a singleton, giving one shared instance per container.
        /// </summary>
        public static void RegisterCoreServices([DisallowNull] this IContainerRegistry containerRegistry)
        {
            // Services
            containerRegistry.RegisterSingleton<IKeyManager, KeyManager>();
            containerRegistry.RegisterSingleton<INetworkManager, NetworkManager>();
            containerRegistry.RegisterSingleton<ISessionManager, SessionManager>();
            containerRegistry.RegisterSingleton<IStorageManager, StorageManager>();

            containerRegistry.RegisterSingleton<INetworkProvider, PlainHttpProvider>();
            containerRegistry.RegisterSingleton<IStorageProvider, StorageProvider>();

            containerRegistry.RegisterSingleton<IDataService, DataService>();

            // Serializer and deserializer are separate bindings, so JSON writing and reading
            // resolve as two independent singletons.
            containerRegistry.RegisterSingleton<ISerializer, JsonSerializer>();
            containerRegistry.RegisterSingleton<IDeserializer, JsonDeserializer>();
            containerRegistry.RegisterSingleton<IQueryStringSerializer, QueryStringSerializer>();
            containerRegistry.RegisterSingleton<IDictionarySerializer, DictionarySerializer>();

            containerRegistry.RegisterSingleton<IPushNotificationFactory, PushNotificationFactory>();

            // Only this method and RegisterNonBackgroundCoreServices bind IPermissionHandler; a
            // container set up through RegisterBackgroundCoreServices alone cannot resolve it from
            // these registrations.
            containerRegistry.RegisterSingleton<IPermissionHandler, XamarinEssentialsPermissionHandler>();
        }

        /// <summary>
        /// Adds only the permission handler, for use on top of RegisterBackgroundCoreServices;
        /// calling it after RegisterCoreServices registers the same binding a second time.
        /// </summary>
        public static void RegisterNonBackgroundCoreServices([DisallowNull] this IContainerRegistry containerRegistry)
        {
            // Services
            containerRegistry.RegisterSingleton<IPermissionHandler, XamarinEssentialsPermissionHandler>();
        }

        /// <summary>
        /// Registers the same managers, providers, data service, serializers and push notification
        /// factory as RegisterCoreServices, in the same order, but leaves out IPermissionHandler,
        /// so this set can be registered without the Xamarin.Essentials permission handler.
        /// </summary>
        public static void RegisterBackgroundCoreServices([DisallowNull] this IContainerRegistry containerRegistry)
        {
            // Initiates the Core.FE services registration.
            containerRegistry.RegisterSingleton<IKeyManager, KeyManager>();
            containerRegistry.RegisterSingleton<INetworkManager, NetworkManager>();
            containerRegistry.RegisterSingleton<ISessionManager, SessionManager>();
            containerRegistry.RegisterSingleton<IStorageManager, StorageManager>();

            containerRegistry.RegisterSingleton<INetworkProvider, PlainHttpProvider>();
            containerRegistry.RegisterSingleton<IStorageProvider, StorageProvider>();

            containerRegistry.RegisterSingleton<IDataService, DataService>();

            containerRegistry.RegisterSingleton<ISerializer, JsonSerializer>();
            containerRegistry.RegisterSingleton<IDeserializer, JsonDeserializer>();
            containerRegistry.RegisterSingleton<IQueryStringSerializer, QueryStringSerializer>();
            containerRegistry.RegisterSingleton<IDictionarySerializer, DictionarySerializer>();

            containerRegistry.RegisterSingleton<IPushNotificationFactory, PushNotificationFactory>();
        }
    }
}
