/*
 * A small dependency container built on constructor injection. Register stores a Registration
 * under the requested type and returns RegisterOptions, which edits that same Registration object
 * to change its lifetime. Resolve looks the type up, builds through Construct, and for singletons
 * caches the instance on the Registration. Construct picks a constructor by asking CanResolve
 * about each parameter, then resolves the arguments by calling Resolve recursively. One lock
 * guards the dictionary and all construction; the recursion re-enters it on the same thread, which
 * the reentrant Monitor lock allows.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace TinyIoC
{
    /// <summary>
    /// Thrown when a type cannot be resolved or its constructor fails.
    /// </summary>
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception innerException = null)
            : base("Unable to resolve type: " + type.FullName, innerException)
        {
        }
    }

    /// <summary>
    /// The members of TinyIoC's container that the app calls. A registration of an interface or
    /// abstract class is a singleton, of a concrete class multi-instance, unless AsSingleton or
    /// AsMultiInstance says otherwise. Registering a type again replaces its registration.
    /// Construction is by constructor injection, using the constructor with the most parameters
    /// that can all be resolved; unregistered concrete classes are built on demand, a new one each
    /// time.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        #region Nested types

        /// <summary>
        /// Shared between the dictionary and any RegisterOptions for it. Instance is filled only
        /// for singletons, on their first Resolve.
        /// </summary>
        internal sealed class Registration
        {
            public Type ImplementationType;
            public bool IsSingleton;
            public object Instance;
        }

        public sealed class RegisterOptions
        {
            private readonly TinyIoCContainer _container;
            private readonly Registration _registration;

            internal RegisterOptions(TinyIoCContainer container, Registration registration)
            {
                _container = container;
                _registration = registration;
            }

            public RegisterOptions AsSingleton()
            {
                lock (_container._lock)
                {
                    _registration.IsSingleton = true;
                    // Clearing Instance drops a singleton that was already built, so the next
                    // Resolve constructs a new one; AsMultiInstance does the same.
                    _registration.Instance = null;
                }

                return this;
            }

            public RegisterOptions AsMultiInstance()
            {
                lock (_container._lock)
                {
                    _registration.IsSingleton = false;
                    _registration.Instance = null;
                }

                return this;
            }
        }

        #endregion

        #region Fields

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        #endregion

        #region Register

        /// <summary>
        /// Self-registration: the type is its own implementation, and the lifetime default follows
        /// it. A concrete class registered this way is multi-instance.
        /// </summary>
        public RegisterOptions Register(Type registerType)
        {
            return Register(registerType, registerType);
        }

        public RegisterOptions Register(Type registerType, Type registerImplementation)
        {
            // The lifetime follows the registered type, not the implementation. Register<IFoo,
            // Foo> gives a singleton, while Register<Foo, Foo> gives a new Foo on each Resolve.
            var registration = new Registration
            {
                ImplementationType = registerImplementation,
                IsSingleton = registerType.IsInterface || registerType.IsAbstract
            };

            lock (_lock)
            {
                // Assigning by key replaces an earlier registration together with its cached
                // singleton. RegisterOptions returned for the old registration still edit the old
                // Registration object, which is no longer in the dictionary.
                _registrations[registerType] = registration;
            }

            return new RegisterOptions(this, registration);
        }

        public RegisterOptions Register<TRegisterType, TRegisterImplementation>()
            where TRegisterType : class
            where TRegisterImplementation : class, TRegisterType
        {
            return Register(typeof(TRegisterType), typeof(TRegisterImplementation));
        }

        /// <summary>
        /// Gives false when the type was not registered. A concrete class can still be resolved
        /// afterwards, because it is built on demand.
        /// </summary>
        public bool Unregister(Type registerType)
        {
            lock (_lock)
            {
                return _registrations.Remove(registerType);
            }
        }

        #endregion

        #region Resolve

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type resolveType)
        {
            lock (_lock)
            {
                if (_registrations.TryGetValue(resolveType, out Registration registration))
                {
                    // Multi-instance: a new object on every call, nothing cached.
                    if (!registration.IsSingleton)
                    {
                        return Construct(registration.ImplementationType);
                    }

                    if (registration.Instance == null)
                    {
                        registration.Instance = Construct(registration.ImplementationType);
                    }

                    return registration.Instance;
                }

                // For unregistered types, only concrete classes other than string and delegates
                // are built, and the result is never cached, so each call gives a new instance.
                // Interfaces, abstract classes and value types throw here.
                if (!IsConstructible(resolveType))
                {
                    throw new TinyIoCResolutionException(resolveType);
                }

                return Construct(resolveType);
            }
        }

        private bool CanResolve(Type type)
        {
            // A registered type counts as resolvable without checking that its implementation can
            // be built. A constructor can therefore be chosen whose argument then fails in
            // Resolve.
            return _registrations.ContainsKey(type) || (IsConstructible(type) && GetConstructor(type) != null);
        }

        private static bool IsConstructible(Type type)
        {
            // Because value types, string and delegates are excluded, a constructor taking an int
            // or a string qualifies only if that exact type is registered.
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
        }

        private ConstructorInfo GetConstructor(Type type)
        {
            // Only public constructors are tried, from most to fewest parameters, and the first
            // whose every parameter is resolvable wins. Among equal counts, the order from
            // GetConstructors decides. A parameterless constructor always qualifies, since All
            // over no parameters is true.
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
        }

        private object Construct(Type type)
        {
            var constructor = GetConstructor(type);

            if (constructor == null)
            {
                throw new TinyIoCResolutionException(type);
            }

            // Each argument goes through the full Resolve, so registered singletons are shared and
            // everything else is built anew.
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();

            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                // A constructor that throws arrives wrapped in TargetInvocationException. The
                // wrapper is dropped and its inner exception kept as the cause.
                throw new TinyIoCResolutionException(type, ex.InnerException);
            }
        }

        #endregion
    }
}
