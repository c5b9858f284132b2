using Prism.Ioc;

namespace StoreApp.Forms
{
    /// <summary>
    /// Resolves from the application's container where no constructor injection reaches (static members, collection items).
    /// </summary>
    public static class ContainerResolver
    {
        public static T Resolve<T>() => ContainerLocator.Container.Resolve<T>();
    }
}
