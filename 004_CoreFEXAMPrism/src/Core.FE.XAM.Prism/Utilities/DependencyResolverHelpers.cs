using System;
using Splat;

namespace Core.FE.XAM.Prism.Utilities
{
    /// <summary>
    /// Turns a null result for an unregistered type into an InvalidOperationException.
    /// </summary>
    public static class DependencyResolverHelpers
    {
        /// <summary>
        /// Resolves <typeparamref name="T"/>, throwing when nothing is registered for it.
        /// </summary>
        public static T GetRequiredService<T>(this IReadonlyDependencyResolver resolver)
            => resolver.GetService<T>() ?? throw new InvalidOperationException($"No service of type {typeof(T)} is registered.");
    }
}
