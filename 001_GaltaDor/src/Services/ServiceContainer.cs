/*
 * Keeps a static map from type to factory, so each registered type yields one shared instance.
 * That instance is created on the first Resolve and reused afterwards; registering a type again
 * replaces its entry.
 */
using System;
using System.Collections.Generic;

namespace GaltaDor.Services
{
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        public static void Register<T>(Func<T> function)
        {
            // Lazy defers the factory call until the first resolve of this type.
            services[typeof(T)] = new Lazy<object>(() => function());
        }

        public static T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            if (services.TryGetValue(type, out Lazy<object> service))
            {
                return service.Value;
            }
            // An unregistered type throws, naming the type, instead of returning null.
            throw new KeyNotFoundException(string.Format("Service not found for type '{0}'", type));
        }
    }
}
