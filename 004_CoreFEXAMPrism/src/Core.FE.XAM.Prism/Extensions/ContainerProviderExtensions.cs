/*
 * Walks the service registrations of the DryIoc container behind a Prism container provider; the
 * Conditional DEBUG attribute makes the compiler drop every call to it outside DEBUG builds.
 */
using System.Diagnostics.CodeAnalysis;

using DryIoc;

using Prism.DryIoc;
using Prism.Ioc;
using System.Diagnostics;

namespace Core.FE.XAM.Prism.Extensions
{
    public static class ContainerProviderExtensions
    {
        [Conditional("DEBUG")]
        [SuppressMessage("ReSharper", "UnusedVariable")]
        public static void DumpRegisteredServices([DisallowNull] this IContainerProvider containerProvider)
        {
            var container = containerProvider.GetContainer();
            var registeredServices = container.GetServiceRegistrations();
            foreach (var serviceRegistration in registeredServices)
            {
            }
        }
    }
}
