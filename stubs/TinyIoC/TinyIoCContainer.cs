// Small replacement for TinyIoC (not served by any registry), written from this program's calls
// (032 SchemeFactoryMapper, 004 ApplicationServices/App/TinyIoCMvxIoCAdapter, 005/006 workflow
// states and the 004 view models). Only the members those callers use are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    /// <summary>
    /// The second argument handed to factory registrations, <c>(c, ops) =&gt; ...</c>. Resolution
    /// takes no named arguments in this program, so it is always empty.
    /// </summary>
    public sealed class NamedParameters : Dictionary<string, object>
    {
    }

    /// <summary>
    /// A container of registrations keyed by the registered type (and a name for the entries of
    /// <see cref="RegisterMultiple"/>). Registering a type again replaces the earlier entry.
    /// Type registrations are singletons unless <c>AsMultiInstance()</c> is called, factory
    /// registrations call the factory on every resolve unless <c>AsSingleton()</c> is called, and
    /// instance registrations always hand out the instance. Unregistered concrete classes are
    /// built through the constructor with the most parameters that can all be resolved.
    /// </summary>
    public class TinyIoCContainer
    {
        private static readonly TinyIoCContainer _current = new TinyIoCContainer();

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Dictionary<string, Registration>> _registrations = new Dictionary<Type, Dictionary<string, Registration>>();

        /// <summary>
        /// The process-wide container.
        /// </summary>
        public static TinyIoCContainer Current
        {
            get { return _current; }
        }

        #region Registration

        public RegisterOptions Register<RegisterType>()
            where RegisterType : class
        {
            return Register(typeof(RegisterType), typeof(RegisterType));
        }

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return Register(typeof(RegisterType), typeof(RegisterImplementation));
        }

        public RegisterOptions Register<RegisterType>(RegisterType instance)
            where RegisterType : class
        {
            return Register(typeof(RegisterType), (object)instance);
        }

        public RegisterOptions Register<RegisterType>(Func<TinyIoCContainer, NamedParameters, RegisterType> factory)
            where RegisterType : class
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));
            return Register(typeof(RegisterType), (c, ops) => factory(c, ops));
        }

        public RegisterOptions Register(Type registerType, Type registerImplementation)
        {
            CheckImplementation(registerType, registerImplementation);
            return new RegisterOptions(Add(registerType, string.Empty, Registration.ForType(registerImplementation)));
        }

        public RegisterOptions Register(Type registerType, object instance)
        {
            if (registerType == null)
                throw new ArgumentNullException(nameof(registerType));
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (!registerType.IsInstanceOfType(instance))
                throw new ArgumentException(string.Format("{0} is not a {1}.", instance.GetType(), registerType), nameof(instance));
            return new RegisterOptions(Add(registerType, string.Empty, Registration.ForInstance(instance)));
        }

        public RegisterOptions Register(Type registerType, Func<TinyIoCContainer, NamedParameters, object> factory)
        {
            if (registerType == null)
                throw new ArgumentNullException(nameof(registerType));
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));
            return new RegisterOptions(Add(registerType, string.Empty, Registration.ForFactory(factory)));
        }

        /// <summary>
        /// Registers several implementations of one type, each under its own name, for
        /// <see cref="ResolveAll{ResolveType}"/>.
        /// </summary>
        public MultiRegisterOptions RegisterMultiple<RegisterType>(IEnumerable<Type> implementationTypes)
        {
            return RegisterMultiple(typeof(RegisterType), implementationTypes);
        }

        public MultiRegisterOptions RegisterMultiple(Type registrationType, IEnumerable<Type> implementationTypes)
        {
            if (implementationTypes == null)
                throw new ArgumentNullException(nameof(implementationTypes));

            var added = new List<Registration>();
            foreach (var implementationType in implementationTypes.Distinct())
            {
                CheckImplementation(registrationType, implementationType);
                added.Add(Add(registrationType, implementationType.AssemblyQualifiedName, Registration.ForType(implementationType)));
            }
            return new MultiRegisterOptions(added);
        }

        private static void CheckImplementation(Type registerType, Type implementationType)
        {
            if (registerType == null)
                throw new ArgumentNullException(nameof(registerType));
            if (implementationType == null)
                throw new ArgumentNullException(nameof(implementationType));
            if (!registerType.IsAssignableFrom(implementationType))
                throw new ArgumentException(string.Format("{0} is not a {1}.", implementationType, registerType), nameof(implementationType));
            if (!IsConstructible(implementationType))
                throw new ArgumentException(string.Format("{0} is not a concrete class.", implementationType), nameof(implementationType));
        }

        private Registration Add(Type registerType, string name, Registration registration)
        {
            lock (_lock)
            {
                if (!_registrations.TryGetValue(registerType, out var named))
                {
                    named = new Dictionary<string, Registration>();
                    _registrations.Add(registerType, named);
                }
                named[name] = registration;
            }
            return registration;
        }

        #endregion

        #region Resolution

        public ResolveType Resolve<ResolveType>()
            where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public object Resolve(Type resolveType)
        {
            if (resolveType == null)
                throw new ArgumentNullException(nameof(resolveType));
            return Resolve(resolveType, new HashSet<Type>());
        }

        public bool TryResolve<ResolveType>(out ResolveType resolvedType)
            where ResolveType : class
        {
            object resolved;
            bool result = TryResolve(typeof(ResolveType), out resolved);
            resolvedType = resolved as ResolveType;
            return result;
        }

        public bool TryResolve(Type resolveType, out object resolvedType)
        {
            if (!CanResolve(resolveType))
            {
                resolvedType = null;
                return false;
            }
            resolvedType = Resolve(resolveType);
            return true;
        }

        public bool CanResolve<ResolveType>()
            where ResolveType : class
        {
            return CanResolve(typeof(ResolveType));
        }

        public bool CanResolve(Type resolveType)
        {
            if (resolveType == null)
                throw new ArgumentNullException(nameof(resolveType));
            return CanResolve(resolveType, new HashSet<Type>());
        }

        /// <summary>
        /// Every registration of the type: the unnamed one and the ones added by
        /// <see cref="RegisterMultiple"/>.
        /// </summary>
        public IEnumerable<ResolveType> ResolveAll<ResolveType>()
            where ResolveType : class
        {
            List<Registration> registrations;
            lock (_lock)
            {
                registrations = _registrations.TryGetValue(typeof(ResolveType), out var named)
                    ? named.Values.ToList()
                    : new List<Registration>();
            }
            return registrations.Select(r => (ResolveType)r.GetInstance(this, new HashSet<Type>())).ToList();
        }

        private object Resolve(Type resolveType, HashSet<Type> building)
        {
            var registration = Find(resolveType);
            if (registration != null)
                return registration.GetInstance(this, building);

            if (!IsConstructible(resolveType))
                throw new InvalidOperationException(string.Format("Unable to resolve {0}: it is not registered and not a concrete class.", resolveType));
            return Construct(resolveType, building);
        }

        private bool CanResolve(Type resolveType, HashSet<Type> building)
        {
            if (Find(resolveType) != null)
                return true;
            if (!IsConstructible(resolveType) || building.Contains(resolveType))
                return false;

            building.Add(resolveType);
            try
            {
                return FindConstructor(resolveType, building) != null;
            }
            finally
            {
                building.Remove(resolveType);
            }
        }

        /// <summary>
        /// The unnamed registration of the type, else a registration whose implementation is the
        /// type itself (so resolving e.g. a factory class registered with RegisterMultiple hands
        /// out the same singleton).
        /// </summary>
        private Registration Find(Type resolveType)
        {
            lock (_lock)
            {
                if (_registrations.TryGetValue(resolveType, out var named) && named.TryGetValue(string.Empty, out var registration))
                    return registration;

                foreach (var entries in _registrations.Values)
                {
                    foreach (var entry in entries.Values)
                    {
                        if (entry.ImplementationType == resolveType)
                            return entry;
                    }
                }
            }
            return null;
        }

        internal object Construct(Type implementationType, HashSet<Type> building)
        {
            if (building.Contains(implementationType))
                throw new InvalidOperationException(string.Format("Unable to resolve {0}: its constructor depends on itself.", implementationType));

            building.Add(implementationType);
            try
            {
                var constructor = FindConstructor(implementationType, building);
                if (constructor == null)
                    throw new InvalidOperationException(string.Format("Unable to resolve {0}: no constructor has parameters that can all be resolved.", implementationType));

                var arguments = constructor.GetParameters()
                    .Select(p => Resolve(p.ParameterType, building))
                    .ToArray();
                return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            finally
            {
                building.Remove(implementationType);
            }
        }

        /// <summary>
        /// The public constructor with the most parameters that can all be resolved.
        /// </summary>
        private ConstructorInfo FindConstructor(Type implementationType, HashSet<Type> building)
        {
            return implementationType.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, building)));
        }

        private static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && !type.IsArray
                && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }

        #endregion

        /// <summary>
        /// One registration: a type to build, a factory, or an instance, and its lifetime.
        /// </summary>
        internal sealed class Registration
        {
            private readonly object _instanceLock = new object();
            private readonly Func<TinyIoCContainer, NamedParameters, object> _factory;
            private object _instance;

            private Registration(Type implementationType, Func<TinyIoCContainer, NamedParameters, object> factory, object instance, bool singleton)
            {
                ImplementationType = implementationType;
                _factory = factory;
                _instance = instance;
                Singleton = singleton;
            }

            public static Registration ForType(Type implementationType)
            {
                return new Registration(implementationType, null, null, true);
            }

            public static Registration ForFactory(Func<TinyIoCContainer, NamedParameters, object> factory)
            {
                return new Registration(null, factory, null, false);
            }

            public static Registration ForInstance(object instance)
            {
                return new Registration(instance.GetType(), null, instance, true);
            }

            public Type ImplementationType { get; private set; }

            public bool Singleton { get; set; }

            public object GetInstance(TinyIoCContainer container, HashSet<Type> building)
            {
                if (!Singleton)
                    return Create(container, building);

                lock (_instanceLock)
                {
                    if (_instance == null)
                        _instance = Create(container, building);
                    return _instance;
                }
            }

            private object Create(TinyIoCContainer container, HashSet<Type> building)
            {
                if (_factory != null)
                    return _factory(container, new NamedParameters());
                if (_instance != null)
                    return _instance;
                return container.Construct(ImplementationType, building);
            }
        }
    }
}
