// Stand-in for MvvmCross's bindings: a source path on the data context tied to one member of a view.
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;

namespace MvvmCross.Binding.Bindings
{
    /// <summary>
    /// A binding that follows the data context it is given.
    /// </summary>
    public interface IMvxUpdateableBinding : IDisposable
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// What to bind: the target member (null for the view type's default), the source path
    /// ("A.B", empty for the data context itself), the converter and the mode.
    /// </summary>
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }
        public string SourcePath { get; set; } = string.Empty;
        public IMvxValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public MvxBindingMode Mode { get; set; } = MvxBindingMode.Default;
    }

    /// <summary>
    /// Watches every object along the source path and pushes the value to the target whenever
    /// any of them changes; in two-way mode the target's changes are written back to the last
    /// property of the path. An unresolved path (null data context or intermediate object)
    /// leaves the target as it is. Errors while moving a value are traced, not thrown.
    /// </summary>
    public class MvxFullBinding : IMvxUpdateableBinding
    {
        private readonly MvxBindingDescription description;
        private readonly string[] path;
        private readonly IMvxTargetBinding targetBinding;
        private readonly MvxBindingMode mode;
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> subscriptions = new();
        private object dataContext;
        private bool updatingTarget;
        private bool disposed;

        public MvxFullBinding(object target, MvxBindingDescription description)
        {
            this.description = description;
            path = string.IsNullOrEmpty(description.SourcePath) ? Array.Empty<string>() : description.SourcePath.Split('.');
            targetBinding = CreateTargetBinding(target, description.TargetName ?? DefaultTargetName(target));
            mode = description.Mode == MvxBindingMode.Default ? targetBinding.DefaultMode : description.Mode;
            if (mode == MvxBindingMode.Default)
                mode = MvxBindingMode.OneWay;

            targetBinding.SubscribeToEvents();
            if (mode == MvxBindingMode.TwoWay)
                targetBinding.ValueChanged += OnTargetValueChanged;
        }

        public object DataContext
        {
            get => dataContext;
            set
            {
                dataContext = value;
                Refresh();
            }
        }

        public void Dispose()
        {
            disposed = true;
            Unsubscribe();
            targetBinding.ValueChanged -= OnTargetValueChanged;
            targetBinding.Dispose();
        }

        private static string DefaultTargetName(object target)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry)
                && registry.TryGetDefaultName(target.GetType(), out var name))
                return name;
            throw new InvalidOperationException($"No default binding target is registered for {target.GetType().FullName}");
        }

        /// <summary>
        /// A registered custom binding first, then a public event (which runs the bound command),
        /// then a public property.
        /// </summary>
        private static IMvxTargetBinding CreateTargetBinding(object target, string name)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxTargetBindingFactoryRegistry>(out var registry)
                && registry.TryCreateBinding(target, name, out var custom))
                return custom;

            var type = target.GetType();
            var targetEvent = MvxBindingReflection.FindEvent(type, name);
            if (targetEvent != null)
                return new MvxEventTargetBinding(target, targetEvent);

            var property = MvxBindingReflection.FindProperty(type, name);
            if (property != null)
            {
                var changed = MvxBindingReflection.FindEvent(type, name + "Changed")
                    ?? (name == "Text" ? MvxBindingReflection.FindEvent(type, "AfterTextChanged") : null);
                return new MvxPropertyTargetBinding(target, property, changed);
            }

            throw new InvalidOperationException($"{type.FullName} has no binding target '{name}'");
        }

        private void OnSourceChanged(string propertyName, PropertyChangedEventArgs e)
        {
            if (!disposed && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName))
                Refresh();
        }

        /// <summary>
        /// Walks the path again from the data context, re-subscribing along the way, and pushes
        /// the value to the target.
        /// </summary>
        private void Refresh()
        {
            Unsubscribe();
            if (disposed)
                return;

            var current = dataContext;
            if (current == null)
                return;

            for (var i = 0; i < path.Length; i++)
            {
                var name = path[i];
                if (current is INotifyPropertyChanged notifier)
                {
                    PropertyChangedEventHandler handler = (_, e) => OnSourceChanged(name, e);
                    notifier.PropertyChanged += handler;
                    subscriptions.Add((notifier, handler));
                }

                var property = MvxBindingReflection.FindProperty(current.GetType(), name);
                if (property == null || !property.CanRead)
                    return;

                current = property.GetValue(current);
                if (current == null && i < path.Length - 1)
                    return;
            }

            UpdateTarget(current);
        }

        private void UpdateTarget(object value)
        {
            try
            {
                if (description.Converter != null)
                    value = description.Converter.Convert(value, targetBinding.TargetValueType, description.ConverterParameter, CultureInfo.CurrentUICulture);
                value = MvxBindingReflection.Coerce(value, targetBinding.TargetValueType);
                updatingTarget = true;
                targetBinding.SetValue(value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Binding to {description.SourcePath} failed to set the target: {ex}");
            }
            finally
            {
                updatingTarget = false;
            }
        }

        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            if (updatingTarget || disposed || path.Length == 0)
                return;

            var owner = dataContext;
            for (var i = 0; i < path.Length - 1 && owner != null; i++)
                owner = MvxBindingReflection.FindProperty(owner.GetType(), path[i])?.GetValue(owner);

            var property = owner == null ? null : MvxBindingReflection.FindProperty(owner.GetType(), path[^1]);
            if (property?.SetMethod == null || !property.SetMethod.IsPublic)
                return;

            try
            {
                var value = e.Value;
                if (description.Converter != null)
                    value = description.Converter.ConvertBack(value, property.PropertyType, description.ConverterParameter, CultureInfo.CurrentUICulture);
                property.SetValue(owner, MvxBindingReflection.Coerce(value, property.PropertyType));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Binding to {description.SourcePath} failed to set the source: {ex}");
            }
        }

        private void Unsubscribe()
        {
            foreach (var (source, handler) in subscriptions)
                source.PropertyChanged -= handler;
            subscriptions.Clear();
        }
    }

    /// <summary>
    /// Sets a public property; two-way capable when the view has a change event for it, and then
    /// an unchanged value is not set again.
    /// </summary>
    internal sealed class MvxPropertyTargetBinding : IMvxTargetBinding
    {
        private readonly object target;
        private readonly PropertyInfo property;
        private readonly EventInfo changedEvent;
        private Delegate handler;

        public MvxPropertyTargetBinding(object target, PropertyInfo property, EventInfo changedEvent)
        {
            this.target = target;
            this.property = property;
            this.changedEvent = changedEvent;
        }

        public Type TargetValueType => property.PropertyType;

        public MvxBindingMode DefaultMode => changedEvent != null ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public void SetValue(object value)
        {
            if (changedEvent != null && property.CanRead && Equals(property.GetValue(target), value))
                return;
            property.SetValue(target, value);
        }

        public void SubscribeToEvents()
        {
            if (changedEvent == null || handler != null)
                return;
            handler = MvxBindingReflection.CreateHandler(changedEvent.EventHandlerType,
                () => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(property.GetValue(target))));
            changedEvent.AddEventHandler(target, handler);
        }

        public void Dispose()
        {
            if (handler != null)
                changedEvent.RemoveEventHandler(target, handler);
            handler = null;
        }
    }

    /// <summary>
    /// Holds the bound command and runs it, when it can execute, each time the view's event fires.
    /// </summary>
    internal sealed class MvxEventTargetBinding : IMvxTargetBinding
    {
        private readonly object target;
        private readonly EventInfo targetEvent;
        private Delegate handler;
        private ICommand command;

        public MvxEventTargetBinding(object target, EventInfo targetEvent)
        {
            this.target = target;
            this.targetEvent = targetEvent;
        }

        public Type TargetValueType => typeof(ICommand);

        public MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged
        {
            add { }
            remove { }
        }

        public void SetValue(object value) => command = value as ICommand;

        public void SubscribeToEvents()
        {
            if (handler != null)
                return;
            handler = MvxBindingReflection.CreateHandler(targetEvent.EventHandlerType, Fire);
            targetEvent.AddEventHandler(target, handler);
        }

        private void Fire()
        {
            var current = command;
            if (current != null && current.CanExecute(null))
                current.Execute(null);
        }

        public void Dispose()
        {
            if (handler != null)
                targetEvent.RemoveEventHandler(target, handler);
            handler = null;
        }
    }

    internal static class MvxBindingReflection
    {
        /// <summary>
        /// The most derived public instance property of that name (so a "new" property wins).
        /// </summary>
        public static PropertyInfo FindProperty(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var property = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }

            return null;
        }

        public static EventInfo FindEvent(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var found = current.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// A delegate of the event's handler type that ignores its arguments and runs the action.
        /// </summary>
        public static Delegate CreateHandler(Type handlerType, Action action)
        {
            var invoke = handlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression body = Expression.Invoke(Expression.Constant(action));
            if (invoke.ReturnType != typeof(void))
                body = Expression.Block(body, Expression.Default(invoke.ReturnType));
            return Expression.Lambda(handlerType, body, parameters).Compile();
        }

        /// <summary>
        /// Makes a value fit a member type: null becomes the default of a value type, anything
        /// becomes its text for a string, and enums and primitives are converted.
        /// </summary>
        public static object Coerce(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return type.IsValueType && underlying == type ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (underlying.IsEnum)
                return value is string text ? Enum.Parse(underlying, text) : Enum.ToObject(underlying, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
