// Stand-in for DryIoc: the container behind Prism.DryIoc, with the behaviour Prism's default rules ask for
// (last registration wins, unregistered concrete types and Lazy<T> resolved, scoped-or-singleton reuse).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace DryIoc
{
    /// <summary>DryIoc's rules object; the behaviour Prism's rules choose is built into <see cref="Container"/>.</summary>
    public sealed class Rules
    {
        public static readonly Rules Default = new Rules();
    }

    public interface IScopeContext
    {
    }

    public readonly struct ServiceRegistrationInfo
    {
        public ServiceRegistrationInfo(Type serviceType, object optionalServiceKey)
        {
            ServiceType = serviceType;
            OptionalServiceKey = optionalServiceKey;
        }

        public Type ServiceType { get; }
        public object OptionalServiceKey { get; }
    }

    public interface IRegistrator
    {
        IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations();
    }

    internal enum Reuse { Transient, Singleton, Scoped }

    internal sealed class Registration
    {
        public Type ImplementationType;
        public Func<Scope, object> Factory;
        public Reuse Reuse;
        public object Instance;
        public bool Created;
    }

    /// <summary>
    /// Registrations stay open after the first resolve (the app registers more once it has resolved some),
    /// so this is not Microsoft.Extensions.DependencyInjection's built provider; constructors are chosen and
    /// called by its ActivatorUtilities: the longest one whose parameters are all resolvable.
    /// </summary>
    public sealed class Container : IRegistrator
    {
        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();

        /// <summary>
        /// Both arguments are ignored. DryIoc builds its behaviour from the given rules and uses
        /// the scope context for ambient scopes, but this container's behaviour is fixed.
        /// </summary>
        public Container(Rules rules, IScopeContext scopeContext = null)
        {
            Root = new Scope(this);
        }

        internal Scope Root { get; }

        internal void Register(Type serviceType, string name, Registration registration)
        {
            lock (_registrations)
                _registrations[(serviceType, name)] = registration;
        }

        internal Registration Find(Type serviceType, string name)
        {
            lock (_registrations)
                return _registrations.TryGetValue((serviceType, name), out var registration) ? registration : null;
        }

        public IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations()
        {
            lock (_registrations)
                return _registrations.Keys.Select(key => new ServiceRegistrationInfo(key.Item1, key.Item2)).ToList();
        }
    }

    internal sealed class Scope : IServiceProvider, IServiceProviderIsService, IDisposable
    {
        private readonly Dictionary<Registration, object> _scoped = new Dictionary<Registration, object>();

        public Scope(Container container) => Container = container;

        public Container Container { get; }

        /// <summary>The Prism provider over this scope, handed to factory registrations.</summary>
        public Prism.Ioc.IContainerProvider Provider { get; set; }

        public object Resolve(Type type, string name, object[] args)
        {
            var registration = Container.Find(type, name);
            if (registration == null)
            {
                if (name == null && IsLazy(type))
                    return typeof(Scope).GetMethod(nameof(CreateLazy)).MakeGenericMethod(type.GetGenericArguments()).Invoke(this, null);
                if (name == null && IsConcrete(type))
                    return CreateInstance(type, args);
                // DryIoc reports a service it cannot resolve with its own ContainerException. This
                // stub throws InvalidOperationException instead, so code that catches
                // ContainerException will not see this failure here.
                throw new InvalidOperationException($"Unable to resolve {type}{(name == null ? "" : $" named '{name}'")}: it is not registered.");
            }

            switch (registration.Reuse)
            {
                case Reuse.Singleton:
                    lock (registration)
                    {
                        if (!registration.Created)
                        {
                            registration.Instance = Container.Root.Create(registration, args);
                            registration.Created = true;
                        }
                        return registration.Instance;
                    }
                case Reuse.Scoped:
                    lock (_scoped)
                    {
                        if (!_scoped.TryGetValue(registration, out var instance))
                            _scoped[registration] = instance = Create(registration, args);
                        return instance;
                    }
                default:
                    return Create(registration, args);
            }
        }

        public Lazy<T> CreateLazy<T>() => new Lazy<T>(() => (T)Resolve(typeof(T), null, Array.Empty<object>()));

        private object Create(Registration registration, object[] args) =>
            registration.Factory != null ? registration.Factory(this) : CreateInstance(registration.ImplementationType, args);

        /// <summary>As DryIoc does, an argument that no constructor parameter takes is left unused (e.g. the navigation service for a view model without one).</summary>
        private object CreateInstance(Type type, object[] args) =>
            ActivatorUtilities.CreateInstance(this, type, args.Where(arg => type.GetConstructors().Any(c => c.GetParameters().Any(p => p.ParameterType.IsInstanceOfType(arg)))).ToArray());

        private static bool IsLazy(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Lazy<>);

        private static bool IsConcrete(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string) && !IsLazy(type)
            && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

        public bool IsService(Type serviceType) =>
            Container.Find(serviceType, null) != null || IsConcrete(serviceType)
            || IsLazy(serviceType) && IsService(serviceType.GetGenericArguments()[0]);

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IServiceProviderIsService))
                return this;
            return IsService(serviceType) ? Resolve(serviceType, null, Array.Empty<object>()) : null;
        }

        public void Dispose()
        {
            lock (_scoped)
            {
                foreach (var disposable in _scoped.Values.OfType<IDisposable>())
                    disposable.Dispose();
                _scoped.Clear();
            }
        }
    }
}
