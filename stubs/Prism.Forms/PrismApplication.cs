// Stand-in for Prism.Forms (PrismApplicationBase, IPlatformInitializer, RegisterForNavigation), Prism.Forms.Regions'
// registration and Prism.DryIoc.Forms' PrismApplication.
using System;
using DryIoc;
using Prism.AppModel;
using Prism.Behaviors;
using Prism.Common;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Navigation.Xaml")]

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>
    /// The constructor runs Prism's start: Initialize (the container, RegisterRequiredTypes, the platform initializer's
    /// RegisterTypes, RegisterTypes, the application's navigation service), then OnInitialized.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        /// <summary>The name under which a page's own navigation service is registered.</summary>
        public const string NavigationServiceName = "PageNavigationService";

        private IContainerExtension _containerExtension;

        protected PrismApplicationBase(IPlatformInitializer platformInitializer = null)
        {
            PlatformInitializer = platformInitializer;
            Initialize();
            OnInitialized();
        }

        protected IPlatformInitializer PlatformInitializer { get; }

        public IContainerProvider Container => _containerExtension;

        /// <summary>The application's navigation service: it starts at the main page.</summary>
        protected INavigationService NavigationService { get; set; }

        /// <summary>Uses the container already in ContainerLocator when there is one, else the one <see cref="CreateContainerExtension"/> makes.</summary>
        protected virtual void Initialize()
        {
            ContainerLocator.SetContainerExtension(CreateContainerExtension);
            _containerExtension = ContainerLocator.Current;
            // Prism's page navigation service needs it; registered here too since the app's RegisterRequiredTypes leaves it out.
            if (!_containerExtension.IsRegistered(typeof(IPageBehaviorFactory)))
                _containerExtension.RegisterSingleton(typeof(IPageBehaviorFactory), typeof(PageBehaviorFactory));
            RegisterRequiredTypes(_containerExtension);
            PlatformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            NavigationService = _containerExtension.Resolve<INavigationService>(NavigationServiceName);
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IApplicationProvider, ApplicationProvider>();
            containerRegistry.RegisterSingleton<IApplicationStore, ApplicationStore>();
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IKeyboardMapper, KeyboardMapper>();
            containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<IPageBehaviorFactory, PageBehaviorFactory>();
            containerRegistry.RegisterSingleton<IModuleCatalog, ModuleCatalog>();
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.RegisterSingleton<IModuleInitializer, ModuleInitializer>();
            containerRegistry.RegisterScoped<INavigationService, PageNavigationService>();
            containerRegistry.Register<INavigationService, PageNavigationService>(NavigationServiceName);
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer)
        {
        }

        protected override IContainerExtension CreateContainerExtension() =>
            new DryIocContainerExtension(new Container(DryIocContainerExtension.DefaultRules));
    }
}

namespace Prism.Ioc
{
    public static class NavigationRegistrationExtensions
    {
        /// <summary>Registers <typeparamref name="TView"/> for navigation under <paramref name="name"/> (its type name when null).</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page =>
            RegisterForNavigation(containerRegistry, typeof(TView), null, name);

        /// <summary>As above, with <typeparamref name="TViewModel"/> made by the container as the page's BindingContext.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null) where TView : Page where TViewModel : class =>
            RegisterForNavigation(containerRegistry, typeof(TView), typeof(TViewModel), name);

        private static IContainerRegistry RegisterForNavigation(IContainerRegistry containerRegistry, Type viewType, Type viewModelType, string name)
        {
            name ??= viewType.Name;
            PageNavigationRegistry.Register(name, viewType, viewModelType);
            return containerRegistry.Register(typeof(object), viewType, name);
        }
    }

    public static class RegionRegistrationExtensions
    {
        /// <summary>The app registers region services but shows no region; nothing further is needed.</summary>
        public static IContainerRegistry RegisterRegionServices(this IContainerRegistry containerRegistry) => containerRegistry;
    }
}

namespace Prism.Regions
{
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }
}

namespace Prism.Regions.Navigation
{
    public interface INavigationContext
    {
        INavigationParameters Parameters { get; }
        Uri Uri { get; }
    }

    public interface IRegionAware
    {
        bool IsNavigationTarget(INavigationContext navigationContext);
        void OnNavigatedFrom(INavigationContext navigationContext);
        void OnNavigatedTo(INavigationContext navigationContext);
    }
}
