// Stand-in for MvvmCross's binding contexts: the data context of a view and the bindings made on it.
using MvvmCross.Binding.Bindings;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public interface IMvxBindingContext : IDisposable
    {
        object DataContext { get; set; }
        void DelayBind(Action action);
        void RegisterBinding(object target, IMvxUpdateableBinding binding);
        void ClearAllBindings();
    }

    /// <summary>
    /// Setting another data context moves every registered binding to it, then runs the actions
    /// waiting in DelayBind. Disposing clears the bindings.
    /// </summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<(object Target, IMvxUpdateableBinding Binding)> bindings = new();
        private readonly List<Action> delayedActions = new();
        private object dataContext;

        public MvxBindingContext()
        {
        }

        public object DataContext
        {
            get => dataContext;
            set
            {
                if (ReferenceEquals(dataContext, value))
                    return;

                dataContext = value;
                foreach (var (_, binding) in bindings.ToList())
                    binding.DataContext = value;
                RunDelayedActions();
            }
        }

        /// <summary>
        /// Runs the action now when there is a data context, otherwise once one is set.
        /// </summary>
        public void DelayBind(Action action)
        {
            delayedActions.Add(action);
            RunDelayedActions();
        }

        /// <summary>
        /// Keeps the binding and attaches it to the current data context.
        /// </summary>
        public void RegisterBinding(object target, IMvxUpdateableBinding binding)
        {
            bindings.Add((target, binding));
            binding.DataContext = dataContext;
        }

        public void ClearAllBindings()
        {
            var all = bindings.ToList();
            bindings.Clear();
            foreach (var (_, binding) in all)
                binding.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                ClearAllBindings();
        }

        private void RunDelayedActions()
        {
            while (dataContext != null && delayedActions.Count > 0)
            {
                var action = delayedActions[0];
                delayedActions.RemoveAt(0);
                action();
            }
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
            => new(owner);

        public static MvxFluentBindingDescription<TTarget> CreateBinding<TTarget>(this IMvxBindingContextOwner owner, TTarget target)
            where TTarget : class
            => new(owner, target);

        public static void DelayBind(this IMvxBindingContextOwner owner, Action action) => owner.BindingContext.DelayBind(action);
    }

    public static class MvxBindingContextExtensions
    {
        /// <summary>
        /// Binds a view from binding text such as "RefreshCommand RefreshCommand; Text Name":
        /// clauses split by ';', each the target member and the source path split by white space.
        /// A clause with only a source path binds the view's default target.
        /// </summary>
        public static void BindText(this IMvxBindingContext context, object target, string bindingText)
        {
            foreach (var clause in bindingText.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = clause.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var description = parts.Length == 1
                    ? new MvxBindingDescription { SourcePath = SourcePath(parts[0]) }
                    : new MvxBindingDescription { TargetName = parts[0], SourcePath = SourcePath(parts[1]) };
                context.RegisterBinding(target, new MvxFullBinding(target, description));
            }
        }

        private static string SourcePath(string text) => text == "." ? string.Empty : text;
    }
}
