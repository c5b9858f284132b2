// Stand-in for Prism.Core (Prism.Ioc): the registration side of Prism's container abstraction.
using System;

namespace Prism.Ioc
{
    /// <summary>Registers services; a later registration of the same type (and name) replaces the earlier one.</summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterInstance(Type type, object instance, string name);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type from, Type to, string name);
        IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        IContainerRegistry Register(Type type, Func<IContainerProvider, object> factoryMethod);
        /// <summary>One instance per scope; resolved outside any scope it is one instance for the container.</summary>
        IContainerRegistry RegisterScoped(Type from, Type to);
        IContainerRegistry RegisterScoped(Type type, Func<IContainerProvider, object> factoryMethod);
        bool IsRegistered(Type type);
        bool IsRegistered(Type type, string name);
    }
}
