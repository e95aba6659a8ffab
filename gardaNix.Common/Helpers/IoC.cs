using System;
using System.Collections.Generic;
using System.Linq;

namespace gardaNix.Common.Helpers
{
    /// <summary>
    /// A small container: each registered type is built through its constructor with the most
    /// parameters, each parameter resolved from the container. Singletons are built once, on first use.
    /// </summary>
    public static class IoC
    {
        private static readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public static void Register<TService, TImplementation>(bool singleton = true) where TImplementation : TService
        {
            Func<object> create = () => Create(typeof(TImplementation));
            if (singleton)
            {
                var instance = new Lazy<object>(create);
                create = () => instance.Value;
            }
            lock (factories)
            {
                factories[typeof(TService)] = create;
            }
        }

        public static void RegisterInstance<TService>(TService instance)
        {
            lock (factories)
            {
                factories[typeof(TService)] = () => instance;
            }
        }

        public static T Get<T>() => (T)Get(typeof(T));

        private static object Get(Type type)
        {
            Func<object> create;
            lock (factories)
            {
                if (!factories.TryGetValue(type, out create))
                {
                    throw new InvalidOperationException($"{type.Name} is not registered.");
                }
            }
            return create();
        }

        private static object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }
    }
}
