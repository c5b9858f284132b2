/*
 * Builds the store app's dependency-injection setup on a Prism container registry. Extension
 * methods register the store's services and Prism framework services, each in a full variant and
 * in separate background and non-background variants. The store methods that take a white-label ID
 * pass it to four private switches. Those switches pick the application, server, license-options
 * and customization-options manager classes for that ID, and fall back to general or
 * local-emulator classes for any other value. Most other mappings are singletons, so each resolved
 * instance is shared for the life of the container. These methods only record mappings and build
 * no service while they run.
 */
using PrinoTec.Shared.Managers;
using PrinoTec.Shared.Managers.Abstractions.Interfaces;
using PrinoTec.Shared.Managers.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Managers.OnlineStore;
using PrinoTec.Shared.Services.Api;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces;
using PrinoTec.Shared.Services.Api.Abstractions.Interfaces.OnlineStore;
using PrinoTec.Shared.Services.Api.OnlineStore;
using Core.FE.Managers.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Services;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.FE.XAM.Prism.Shared.Handlers;
using Core.FE.XAM.Prism.Shared.Handlers.Abstractions;
using Core.FE.XAM.Prism.Shared.Services;
using Core.Utilities.Abstractions.Interfaces;
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Prism.Services;
using Prism.Services.Dialogs;
using Splat;
using StoreApp.Forms.Handlers;
using StoreApp.Forms.Managers;
using StoreApp.Forms.Managers.GeneralServerManagers;
using DeviceService = Core.FE.XAM.Prism.Shared.Services.DeviceService;

namespace StoreApp.Forms.Extensions
{
    public static class ContainerRegistryExtensions
    {
        /// <summary>
        /// Full registration for a single setup pass. whiteLabelId goes unchanged to all four
        /// selector methods, so the same ID picks all four manager classes: a null, which is the
        /// parameter default, or an unrecognized ID gives the general and emulator classes in every
        /// selector. Every registration after the selectors is the same for all IDs.
        /// </summary>
        public static void RegisterStoreAppServices(this IContainerRegistry containerRegistry, string whiteLabelId = null)
        {
            RegisterApplicationManager(containerRegistry, whiteLabelId);

            RegisterServerManager(containerRegistry, whiteLabelId);

            RegisterOptionsManager(containerRegistry, whiteLabelId);

            RegisterCustomizationOptionsManager(containerRegistry, whiteLabelId);

            containerRegistry.RegisterSingleton<IResourcesManager, ResourcesManager>();

            containerRegistry.RegisterSingleton<IMessagingHandler, MessagingHandler>();
            // IExceptionHandler is registered twice, once scoped and once under the name
            // "ExceptionHandler". A plain resolve returns the scoped instance, while a resolve by
            // that name goes through the separate named registration.
            containerRegistry.RegisterScoped<IExceptionHandler, ExceptionHandler>();
            containerRegistry.Register<IExceptionHandler, ExceptionHandler>("ExceptionHandler");
            containerRegistry.RegisterSingleton<IUserSettingsManager, UserSettingsManager>();

            containerRegistry.RegisterSingleton<ILogErrorService, LogErrorService>();

            // From here on, each service interface sits next to the manager that pairs with it.
            // Every one is a singleton, so all consumers share one instance once it is built.
            containerRegistry.RegisterSingleton<IOnlineStoreCustomerService, OnlineStoreCustomerService>();
            containerRegistry.RegisterSingleton<IConfigurationsService, ConfigurationsService>();
            containerRegistry.RegisterSingleton<IConfigurationsManager, ConfigurationsManager>();
            containerRegistry.RegisterSingleton<IAppVersionChecker, AppVersionChecker>();
            containerRegistry.RegisterSingleton<ISectionsService, SectionsService>();
            containerRegistry.RegisterSingleton<ISectionsManager, SectionsManager>();
            containerRegistry.RegisterSingleton<IFavoriteItemsService, FavoriteItemsService>();
            containerRegistry.RegisterSingleton<IFavoriteItemsManager, FavoriteItemsManager>();
            containerRegistry.RegisterSingleton<ICartManager, LazyCartManager>();
            containerRegistry.RegisterSingleton<IAddressesService, AddressesService>();
            containerRegistry.RegisterSingleton<IAddressesManager, AddressesManager>();
            containerRegistry.RegisterSingleton<IStateService, StateService>();
            containerRegistry.RegisterSingleton<IOnlineOrderService, OnlineOrderService>();
            containerRegistry.RegisterSingleton<IMobileConfigurationService, MobileConfigurationService>();

            // Same double registration as the exception handler: the popup service is scoped for
            // ordinary resolution, and is also reachable under the name "PagePopUpService".
            containerRegistry.RegisterScoped<IPopUpService, PrismRgPopUpService>();
            containerRegistry.Register<IPopUpService, PrismRgPopUpService>("PagePopUpService");
        }

        /// <summary>
        /// UI-side store registrations with no white-label selection. Compared with
        /// RegisterStoreAppServices, it adds IAttachImageService, ICartItemsService and
        /// ILoginManager. It leaves out the selectors, handlers and services that
        /// RegisterBackgroundStoreAppServices registers. Calling both methods covers every mapping
        /// made by RegisterStoreAppServices.
        /// </summary>
        public static void RegisterNonBackgroundStoreAppServices(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IConfigurationsService, ConfigurationsService>();
            containerRegistry.RegisterSingleton<IConfigurationsManager, ConfigurationsManager>();
            containerRegistry.RegisterSingleton<IAppVersionChecker, AppVersionChecker>();
            containerRegistry.RegisterSingleton<IAttachImageService, AttachImageService>();
            containerRegistry.RegisterSingleton<ISectionsService, SectionsService>();
            containerRegistry.RegisterSingleton<ISectionsManager, SectionsManager>();
            containerRegistry.RegisterSingleton<IFavoriteItemsService, FavoriteItemsService>();
            containerRegistry.RegisterSingleton<IFavoriteItemsManager, FavoriteItemsManager>();
            containerRegistry.RegisterSingleton<ICartItemsService, CartItemsService>();
            containerRegistry.RegisterSingleton<ICartManager, LazyCartManager>();
            containerRegistry.RegisterSingleton<IAddressesService, AddressesService>();
            containerRegistry.RegisterSingleton<IAddressesManager, AddressesManager>();
            containerRegistry.RegisterSingleton<IStateService, StateService>();
            containerRegistry.RegisterSingleton<IOnlineOrderService, OnlineOrderService>();
            containerRegistry.RegisterSingleton<IMobileConfigurationService, MobileConfigurationService>();
            containerRegistry.RegisterSingleton<ILoginManager, LoginManager>();

            // Keeps the scoped-plus-named popup pattern, so pages resolve the popup service the
            // same way as under the full registration.
            containerRegistry.RegisterScoped<IPopUpService, PrismRgPopUpService>();
            containerRegistry.Register<IPopUpService, PrismRgPopUpService>("PagePopUpService");
        }

        /// <summary>
        /// Background-side counterpart. It runs the same four white-label selectors with the same
        /// null-means-default behaviour, and registers the shared handlers and settings manager. It
        /// adds INotificationsManager, IServerService and ILogger, none of which
        /// RegisterStoreAppServices registers.
        /// </summary>
        public static void RegisterBackgroundStoreAppServices(this IContainerRegistry containerRegistry, string whiteLabelId = null)
        {
            RegisterApplicationManager(containerRegistry, whiteLabelId);

            RegisterServerManager(containerRegistry, whiteLabelId);

            RegisterOptionsManager(containerRegistry, whiteLabelId);

            RegisterCustomizationOptionsManager(containerRegistry, whiteLabelId);

            // The logger lives in Splat's locator as a lazy singleton, so the NullLogger is
            // created on the first request rather than here. The container factory below asks
            // Splat each time ILogger is resolved. Because Splat keeps one instance, container
            // consumers and Splat consumers share the same logger object.
            Locator.CurrentMutable.RegisterLazySingleton<ILogger>(() => new NullLogger());
            containerRegistry.Register<ILogger>(() => Locator.Current.GetService<ILogger>());
            containerRegistry.RegisterSingleton<IResourcesManager, ResourcesManager>();
            containerRegistry.RegisterSingleton<IMessagingHandler, MessagingHandler>();
            // Same scoped-plus-named pair as in the full registration, so exception handling
            // resolves identically in background code.
            containerRegistry.RegisterScoped<IExceptionHandler, ExceptionHandler>();
            containerRegistry.Register<IExceptionHandler, ExceptionHandler>("ExceptionHandler");
            containerRegistry.RegisterSingleton<IUserSettingsManager, UserSettingsManager>();
            containerRegistry.RegisterSingleton<INotificationsManager, NotificationsManager>();

            containerRegistry.RegisterSingleton<ILogErrorService, LogErrorService>();
            containerRegistry.RegisterSingleton<IServerService, ServerService>();
            containerRegistry.RegisterSingleton<IOnlineStoreCustomerService, OnlineStoreCustomerService>();
        }

        /// <summary>
        /// Full set of Prism framework services for a single pass.
        /// RegisterNonBackgroundPrismServices and RegisterBackgroundPrismServices together register
        /// every interface listed here, and IDeviceService appears in both of them.
        /// </summary>
        public static void RegisterPrismServices(this IContainerRegistry containerRegistry)
        {
            // IApplicationProvider maps to NullSafeApplicationProvider rather than to a Prism
            // default class. Consumers of the provider therefore get this implementation in both
            // the full and the background variants.
            containerRegistry.RegisterSingleton<IApplicationProvider, NullSafeApplicationProvider>();
            containerRegistry.RegisterSingleton<IApplicationStore, ApplicationStore>();
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IKeyboardMapper, KeyboardMapper>();
            containerRegistry.RegisterSingleton<IPageDialogService, ExtendedPageDialogService>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<IModuleCatalog, ModuleCatalog>();
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.RegisterSingleton<IModuleInitializer, ModuleInitializer>();
            // The popup plugin's extension registers ExtendedNavigationService as the navigation
            // service type, rather than a plain INavigationService mapping.
            containerRegistry.RegisterPopupNavigationService<ExtendedNavigationService>();
        }
        /// <summary>
        /// UI-side Prism services: the application store, dialogs, modules and popup-aware
        /// navigation. The event aggregator, keyboard mapper and page dialog service are left to
        /// the background variant.
        /// </summary>
        public static void RegisterNonBackgroundPrismServices(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IApplicationStore, ApplicationStore>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<IModuleCatalog, ModuleCatalog>();
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.RegisterSingleton<IModuleInitializer, ModuleInitializer>();
            containerRegistry.RegisterPopupNavigationService<ExtendedNavigationService>();
        }
        /// <summary>
        /// Background-side Prism services. Navigation here maps to EmptyNavigationService instead
        /// of the popup-aware service that the other two Prism methods register.
        /// </summary>
        public static void RegisterBackgroundPrismServices(this IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<IApplicationProvider, NullSafeApplicationProvider>();
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IKeyboardMapper, KeyboardMapper>();
            containerRegistry.RegisterSingleton<IPageDialogService, ExtendedPageDialogService>();
            // Registered both scoped and under the name "PageNavigationService", which is the name
            // Prism uses when it builds a navigation service for each page. Both routes therefore
            // yield EmptyNavigationService.
            containerRegistry.RegisterScoped<INavigationService, EmptyNavigationService>();
            containerRegistry.Register<INavigationService, EmptyNavigationService>("PageNavigationService");
        }

        /// <summary>
        /// Matches whiteLabelId exactly and case-sensitively against five fixed IDs. Any other
        /// value falls to the default branch and registers LocalTestEmulatorServerManager; that
        /// includes null from the public methods' default parameter, an empty string, or a
        /// lower-case spelling of a listed ID. All four selector methods check the same five IDs. A
        /// new label must be added to each of them, or it will get the default class in the
        /// selectors that lack it.
        /// </summary>
        private static void RegisterServerManager(IContainerRegistry containerRegistry, string whiteLabelId)
        {
            switch (whiteLabelId)
            {
                case "GALLEVO":
                    containerRegistry.RegisterSingleton<IServerManager, GALLEVOServerManager>();
                    break;
                case "MELVEREL":
                    containerRegistry.RegisterSingleton<IServerManager, MELVERELServerManager>();
                    break;
                case "ZALVETIA":
                    containerRegistry.RegisterSingleton<IServerManager, ZALVETIAServerManager>();
                    break;
                case "IXVANO":
                    containerRegistry.RegisterSingleton<IServerManager, IXVANOServerManager>();
                    break;
                case "RENVOLOR":
                    containerRegistry.RegisterSingleton<IServerManager, RENVOLORServerManager>();
                    break;
                default:
                    containerRegistry.RegisterSingleton<IServerManager, LocalTestEmulatorServerManager>();
                    break;
            }
        }

        /// <summary>
        /// Same five-ID match as the server selector. Unmatched IDs, null among them, get
        /// GeneralApplicationManager.
        /// </summary>
        private static void RegisterApplicationManager(IContainerRegistry containerRegistry, string whiteLabelId)
        {
            switch (whiteLabelId)
            {
                case "GALLEVO":
                    containerRegistry.RegisterSingleton<IApplicationManager, GALLEVOApplicationManager>();
                    break;
                case "MELVEREL":
                    containerRegistry.RegisterSingleton<IApplicationManager, MELVERELApplicationManager>();
                    break;
                case "ZALVETIA":
                    containerRegistry.RegisterSingleton<IApplicationManager, ZALVETIAApplicationManager>();
                    break;
                case "IXVANO":
                    containerRegistry.RegisterSingleton<IApplicationManager, IXVANOApplicationManager>();
                    break;
                case "RENVOLOR":
                    containerRegistry.RegisterSingleton<IApplicationManager, RENVOLORApplicationManager>();
                    break;
                default:
                    containerRegistry.RegisterSingleton<IApplicationManager, GeneralApplicationManager>();
                    break;
            }
        }

        /// <summary>
        /// Picks the ILicenseOptionsManager singleton with the same exact, case-sensitive five-ID
        /// match. Every other value registers GeneralLicenseOptionsManager.
        /// </summary>
        private static void RegisterOptionsManager(IContainerRegistry containerRegistry, string whiteLabelId)
        {
            switch (whiteLabelId)
            {
                case "GALLEVO":
                    containerRegistry.RegisterSingleton<ILicenseOptionsManager, GALLEVOLicenseOptionsManager>();
                    break;
                case "MELVEREL":
                    containerRegistry.RegisterSingleton<ILicenseOptionsManager, MELVERELLicenseOptionsManager>();
                    break;
                case "ZALVETIA":
                    containerRegistry.RegisterSingleton<ILicenseOptionsManager, ZALVETIALicenseOptionsManager>();
                    break;
                case "IXVANO":
                    containerRegistry.RegisterSingleton<ILicenseOptionsManager, IXVANOLicenseOptionsManager>();
                    break;
                case "RENVOLOR":
                    containerRegistry.RegisterSingleton<ILicenseOptionsManager, RENVOLORLicenseOptionsManager>();
                    break;
                default:
                    containerRegistry.RegisterSingleton<ILicenseOptionsManager, GeneralLicenseOptionsManager>();
                    break;
            }
        }

        /// <summary>
        /// Picks the ICustomizationOptionsManager singleton with the same five-ID match. Unmatched
        /// or null IDs register GeneralCustomizationOptionsManager, which keeps this selector
        /// consistent with the other three general fallbacks.
        /// </summary>
        private static void RegisterCustomizationOptionsManager(IContainerRegistry containerRegistry, string whiteLabelId)
        {
            switch (whiteLabelId)
            {
                case "GALLEVO":
                    containerRegistry.RegisterSingleton<ICustomizationOptionsManager, GALLEVOCustomizationOptionsManager>();
                    break;
                case "MELVEREL":
                    containerRegistry.RegisterSingleton<ICustomizationOptionsManager, MELVERELCustomizationOptionsManager>();
                    break;
                case "ZALVETIA":
                    containerRegistry.RegisterSingleton<ICustomizationOptionsManager, ZALVETIACustomizationOptionsManager>();
                    break;
                case "IXVANO":
                    containerRegistry.RegisterSingleton<ICustomizationOptionsManager, IXVANOCustomizationOptionsManager>();
                    break;
                case "RENVOLOR":
                    containerRegistry.RegisterSingleton<ICustomizationOptionsManager, RENVOLORCustomizationOptionsManager>();
                    break;
                default:
                    containerRegistry.RegisterSingleton<ICustomizationOptionsManager, GeneralCustomizationOptionsManager>();
                    break;
            }
        }
    }
}
