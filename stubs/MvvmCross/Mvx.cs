// Stand-in for the MvvmCross package (not served here): only the members PrivoDor calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    /// <summary>
    /// Static entry point to the one IoC container of the process.
    /// </summary>
    public static class Mvx
    {
        private static readonly Lazy<IMvxIoCProvider> _ioCProvider = new Lazy<IMvxIoCProvider>(() => new MvxIoCProvider());

        public static IMvxIoCProvider IoCProvider => _ioCProvider.Value;
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        T Resolve<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>
    /// Singleton registrations and construction of classes through their constructor from the
    /// registered singletons.
    /// </summary>
    internal class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            lock (_lock)
            {
                _instances[typeof(TInterface)] = theObject;
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        private object Resolve(Type type)
        {
            lock (_lock)
            {
                if (_instances.TryGetValue(type, out object instance))
                    return instance;
            }
            throw new InvalidOperationException($"No registration for {type.FullName}");
        }

        private bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _instances.ContainsKey(type);
            }
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .ToArray();
            foreach (ConstructorInfo constructor in constructors)
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType)))
                {
                    object[] arguments = parameters.Select(p => Resolve(p.ParameterType)).ToArray();
                    return constructor.Invoke(arguments);
                }
            }
            throw new InvalidOperationException($"No constructor of {type.FullName} can be filled from the registered singletons");
        }
    }
}
