// Stand-in for MvvmCross's target bindings and the registry of custom target binding factories.

namespace MvvmCross.Binding.Bindings.Target
{
    /// <summary>
    /// Sets a value on one member of a view and reports when the view changes it.
    /// </summary>
    public interface IMvxTargetBinding : IDisposable
    {
        Type TargetValueType { get; }
        MvxBindingMode DefaultMode { get; }
        void SetValue(object value);
        void SubscribeToEvents();
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>
    /// Base of typed target bindings: a value that is not a TValue arrives as default(TValue).
    /// </summary>
    public abstract class MvxTargetBinding<TTarget, TValue> : IMvxTargetBinding where TTarget : class
    {
        protected MvxTargetBinding(TTarget target)
        {
            Target = target;
        }

        protected TTarget Target { get; }

        public virtual Type TargetValueType => typeof(TValue);

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public void SetValue(object value)
        {
            if (Target != null)
                SetValueImpl(Target, value is TValue typed ? typed : default);
        }

        protected abstract void SetValueImpl(TTarget target, TValue value);

        public virtual void SubscribeToEvents()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    /// <summary>
    /// Custom target bindings keyed by view type and target name, and the target name a binding
    /// without For(...) uses for a view type. Lookups walk the view's base types, then its
    /// interfaces.
    /// </summary>
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterFactory(Type targetType, string targetName, Func<object, IMvxTargetBinding> factory);
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
        bool TryGetDefaultName(Type targetType, out string targetName);
    }

    /// <summary>
    /// A later registration for the same type and name replaces the earlier one.
    /// </summary>
    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), Func<object, IMvxTargetBinding>> factories = new();
        private readonly Dictionary<Type, string> defaultNames = new();

        public void RegisterFactory(Type targetType, string targetName, Func<object, IMvxTargetBinding> factory)
            => factories[(targetType, targetName)] = factory;

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            foreach (var type in Lineage(target.GetType()))
            {
                if (factories.TryGetValue((type, targetName), out var factory))
                {
                    binding = factory(target);
                    return binding != null;
                }
            }

            binding = null;
            return false;
        }

        public void RegisterDefaultName(Type targetType, string targetName) => defaultNames[targetType] = targetName;

        public bool TryGetDefaultName(Type targetType, out string targetName)
        {
            foreach (var type in Lineage(targetType))
            {
                if (defaultNames.TryGetValue(type, out targetName))
                    return true;
            }

            targetName = null;
            return false;
        }

        private static IEnumerable<Type> Lineage(Type type)
        {
            for (var current = type; current != null; current = current.BaseType)
                yield return current;
            foreach (var contract in type.GetInterfaces())
                yield return contract;
        }
    }

    public static class MvxTargetBindingFactoryRegistryExtensions
    {
        public static void RegisterCustomBindingFactory<TView>(this IMvxTargetBindingFactoryRegistry registry, string customName, Func<TView, IMvxTargetBinding> creator)
            where TView : class
            => registry.RegisterFactory(typeof(TView), customName, target => creator((TView)target));
    }
}
