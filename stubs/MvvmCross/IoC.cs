// Stand-in for MvvmCross's IoC: a small container with constructor injection, singletons and lazy singletons.
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// This starts out holding a provider, unlike MvvmCross, where IoCProvider stays null until
        /// the provider is initialized during setup.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; internal set; } = new MvxIoCProvider();
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        bool TryResolve<T>(out T resolved) where T : class;
        bool CanResolve<T>() where T : class;
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterSingleton<TInterface>(TInterface o) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>
    /// Registrations are factories keyed by the requested type; registered types are constructed
    /// from their resolvable constructor parameters on each resolve.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object locker = new();
        private readonly Dictionary<Type, Func<object>> factories = new();

        /// <summary>
        /// Replaces the process-wide provider with an empty one, as a fresh application start does.
        /// </summary>
        public static IMvxIoCProvider Initialize()
        {
            Mvx.IoCProvider = new MvxIoCProvider();
            return Mvx.IoCProvider;
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (TryResolve(type, out var resolved))
                return resolved;
            // This stub throws InvalidOperationException where MvvmCross throws its
            // MvxIoCResolveException, so handlers catching that type do not match here.
            throw new InvalidOperationException($"Failed to resolve type {type.FullName}");
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> factory;
            lock (locker)
                factories.TryGetValue(type, out factory);
            resolved = factory?.Invoke();
            return factory != null;
        }

        public bool CanResolve<T>() where T : class
        {
            lock (locker)
                return factories.ContainsKey(typeof(T));
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType(Type from, Type to) => Register(from, () => IoCConstruct(to));

        public void RegisterSingleton<TInterface>(TInterface o) where TInterface : class
            => Register(typeof(TInterface), () => o);

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor, LazyThreadSafetyMode.ExecutionAndPublication);
            Register(typeof(TInterface), () => lazy.Value);
        }

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved; optional
        /// parameters that cannot be resolved take their default value.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                var usable = true;
                for (var i = 0; i < parameters.Length && usable; i++)
                {
                    if (TryResolve(parameters[i].ParameterType, out var argument))
                        arguments[i] = argument;
                    else if (parameters[i].HasDefaultValue)
                        arguments[i] = parameters[i].DefaultValue;
                    else
                        usable = false;
                }

                if (usable)
                    return constructor.Invoke(arguments);
            }

            throw new InvalidOperationException($"Failed to construct {type.FullName}: no constructor whose parameters can be resolved");
        }

        private void Register(Type type, Func<object> factory)
        {
            lock (locker)
                factories[type] = factory;
        }
    }

    public static class MvxIoCContainerExtensions
    {
        /// <summary>
        /// The instance is constructed on the first resolve and shared after that.
        /// </summary>
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc, bool overrideIfExists = true)
            where TInterface : class
            where TType : class, TInterface
        {
            if (!overrideIfExists && ioc.CanResolve<TInterface>())
                return;
            ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());
        }
    }
}
