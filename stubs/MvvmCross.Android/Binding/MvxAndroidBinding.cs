// Stand-in for MvvmCross's Android binding layer: Android binding contexts, binding inflation of layouts, Android target bindings, BindClick.
using Android.Content;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding
{
    public static class MvxAndroidPropertyBinding
    {
        /// <summary>
        /// Names the view's click target in For(v => v.BindClick()).
        /// </summary>
        public static string BindClick(this View view) => "Click";
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxLayoutInflaterHolder
    {
        LayoutInflater LayoutInflater { get; }
    }

    internal sealed class MvxLayoutInflaterHolder : IMvxLayoutInflaterHolder
    {
        private readonly Func<LayoutInflater> inflater;

        public MvxLayoutInflaterHolder(Func<LayoutInflater> inflater)
        {
            this.inflater = inflater;
        }

        public LayoutInflater LayoutInflater => inflater();
    }

    public static class MvxBindingInflateExtensions
    {
        /// <summary>
        /// Inflates the layout and binds each view's MvxBind attribute in the owner's binding context.
        /// </summary>
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        MvvmCross.Platforms.Android.Binding.Views.IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    /// <summary>
    /// Inflates through the holder's inflater, or one for the context (the application when both are
    /// null); every view with an MvxBind attribute is bound as it is created.
    /// </summary>
    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context context;

        public MvxAndroidBindingContext(Context context, MvvmCross.Platforms.Android.Binding.Views.IMvxLayoutInflaterHolder layoutInflaterHolder)
        {
            this.context = context;
            LayoutInflaterHolder = layoutInflaterHolder;
        }

        public MvvmCross.Platforms.Android.Binding.Views.IMvxLayoutInflaterHolder LayoutInflaterHolder { get; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var source = LayoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(context ?? global::Android.App.Application.Context);
            var inflater = source.CloneInContext(source.Context);
            inflater.ViewCreated = (view, attrs) =>
            {
                var bindingText = attrs?.GetAttributeValue(null, "MvxBind");
                if (!string.IsNullOrWhiteSpace(bindingText))
                    this.BindText(view, bindingText);
            };
            return inflater.Inflate(resourceId, viewGroup, attachToRoot);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public abstract class MvxAndroidTargetBinding<TTarget, TValue> : MvxTargetBinding<TTarget, TValue> where TTarget : class
    {
        protected MvxAndroidTargetBinding(TTarget target) : base(target)
        {
        }
    }
}
