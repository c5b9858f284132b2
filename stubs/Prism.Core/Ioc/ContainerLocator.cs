// Stand-in for Prism.Core (Prism.Ioc.ContainerLocator): the application-wide container.
using System;

namespace Prism.Ioc
{
    public static class ContainerLocator
    {
        private static readonly object Sync = new object();
        private static Func<IContainerExtension> _factory;
        private static IContainerExtension _current;

        /// <summary>The container, created by the factory on first use.</summary>
        public static IContainerExtension Current
        {
            get
            {
                lock (Sync)
                    return _current ??= _factory?.Invoke();
            }
        }

        public static IContainerProvider Container => Current;

        /// <summary>Sets how the container is made; once a container exists it stays (the app registers into it before PrismApplication starts).</summary>
        public static void SetContainerExtension(Func<IContainerExtension> factory)
        {
            lock (Sync)
                _factory = factory;
        }
    }
}
