// Stand-in for Prism.DryIoc (Prism.DryIoc.Forms package): Prism's container abstraction over the DryIoc container.
using System;
using System.Linq;
using DryIoc;
using Prism.Ioc;

namespace Prism.DryIoc
{
    public sealed class DryIocContainerExtension : IContainerExtension
    {
        public DryIocContainerExtension(Container container)
        {
            Instance = container;
            container.Root.Provider = this;
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
        }

        /// <summary>Prism's rules for DryIoc; their behaviour is built into the container.</summary>
        public static Rules DefaultRules => Rules.Default;

        public Container Instance { get; }

        private IContainerRegistry Add(Type type, string name, Reuse reuse, Type to = null, Func<IContainerProvider, object> factory = null, object instance = null)
        {
            Instance.Register(type, name, new Registration
            {
                Reuse = reuse,
                ImplementationType = to,
                Factory = factory == null ? (Func<Scope, object>)null : scope => factory(scope.Provider),
                Instance = instance,
                Created = instance != null,
            });
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance) => Add(type, null, Reuse.Singleton, instance: instance);
        public IContainerRegistry RegisterInstance(Type type, object instance, string name) => Add(type, name, Reuse.Singleton, instance: instance);
        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, null, Reuse.Singleton, to);
        public IContainerRegistry RegisterSingleton(Type from, Type to, string name) => Add(from, name, Reuse.Singleton, to);
        public IContainerRegistry RegisterSingleton(Type type, Func<IContainerProvider, object> factoryMethod) => Add(type, null, Reuse.Singleton, factory: factoryMethod);
        public IContainerRegistry Register(Type from, Type to) => Add(from, null, Reuse.Transient, to);
        public IContainerRegistry Register(Type from, Type to, string name) => Add(from, name, Reuse.Transient, to);
        public IContainerRegistry Register(Type type, Func<IContainerProvider, object> factoryMethod) => Add(type, null, Reuse.Transient, factory: factoryMethod);
        public IContainerRegistry RegisterScoped(Type from, Type to) => Add(from, null, Reuse.Scoped, to);
        public IContainerRegistry RegisterScoped(Type type, Func<IContainerProvider, object> factoryMethod) => Add(type, null, Reuse.Scoped, factory: factoryMethod);
        public bool IsRegistered(Type type) => Instance.Find(type, null) != null;
        public bool IsRegistered(Type type, string name) => Instance.Find(type, name) != null;

        /// <summary>
        /// Resolve failures leave these overloads unwrapped; Prism's extension rethrows them as
        /// ContainerResolutionException.
        /// </summary>
        public object Resolve(Type type) => Instance.Root.Resolve(type, null, Array.Empty<object>());
        public object Resolve(Type type, string name) => Instance.Root.Resolve(type, name, Array.Empty<object>());
        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) =>
            Instance.Root.Resolve(type, null, parameters.Select(p => p.Instance).ToArray());

        public IScopedProvider CreateScope() => new ScopedProvider(new Scope(Instance));

        private sealed class ScopedProvider : IScopedProvider
        {
            private readonly Scope _scope;

            public ScopedProvider(Scope scope)
            {
                _scope = scope;
                scope.Provider = this;
            }

            public object Resolve(Type type) => _scope.Resolve(type, null, Array.Empty<object>());
            public object Resolve(Type type, string name) => _scope.Resolve(type, name, Array.Empty<object>());
            public object Resolve(Type type, params (Type Type, object Instance)[] parameters) =>
                _scope.Resolve(type, null, parameters.Select(p => p.Instance).ToArray());
            public IScopedProvider CreateScope() => new ScopedProvider(new Scope(_scope.Container));
            public void Dispose() => _scope.Dispose();
        }
    }

    public static class PrismIocExtensions
    {
        /// <summary>The DryIoc container behind a Prism container provider.</summary>
        public static Container GetContainer(this IContainerProvider containerProvider) =>
            ((DryIocContainerExtension)containerProvider.Resolve(typeof(IContainerExtension))).Instance;
    }
}
