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
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        T Resolve<T>() where T : class;
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        object Resolve(Type type);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>
    /// Singleton registrations (an instance, or a constructor run on first resolve) and
    /// construction of classes through their constructor from the registered singletons.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Func<object>> _constructors = new Dictionary<Type, Func<object>>();

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            lock (_lock)
            {
                _constructors.Remove(typeof(TInterface));
                _instances[typeof(TInterface)] = theObject;
            }
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            lock (_lock)
            {
                _instances.Remove(typeof(TInterface));
                _constructors[typeof(TInterface)] = () => theConstructor();
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Func<object> constructor;
            lock (_lock)
            {
                if (_instances.TryGetValue(type, out object instance))
                    return instance;
                if (!_constructors.TryGetValue(type, out constructor))
                    throw new InvalidOperationException($"No registration for {type.FullName}");
            }
            // The lazy singleton is built outside the lock: its constructor may resolve others.
            object created = constructor();
            lock (_lock)
            {
                if (_instances.TryGetValue(type, out object other))
                    return other;
                _constructors.Remove(type);
                _instances[type] = created;
                return created;
            }
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _instances.ContainsKey(type) || _constructors.ContainsKey(type);
            }
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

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
