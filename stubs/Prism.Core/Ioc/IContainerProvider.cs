// Stand-in for Prism.Core (Prism.Ioc): the resolving side of Prism's container abstraction.
using System;

namespace Prism.Ioc
{
    /// <summary>Resolves services; a concrete class that was never registered is built with constructor injection.</summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        /// <summary>Resolves <paramref name="type"/>, handing the given instances to its constructor where their types fit.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
        /// <summary>Opens a child scope: scoped services get one instance per scope, singletons are shared.</summary>
        IScopedProvider CreateScope();
    }

    public interface IScopedProvider : IContainerProvider, IDisposable
    {
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }
}
