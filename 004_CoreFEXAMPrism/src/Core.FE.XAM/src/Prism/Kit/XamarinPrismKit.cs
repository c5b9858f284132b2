using Prism.Ioc;

namespace XamarinKit.FrontEnd.Base.Prism
{
    /// <summary>The application's container, for helpers that are not built by it.</summary>
    public static class XamarinPrismKit
    {
        public static IContainerProvider Container => ContainerLocator.Container;
    }
}
