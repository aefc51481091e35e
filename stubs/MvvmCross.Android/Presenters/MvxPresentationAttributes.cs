// Stand-in for MvvmCross's Android presentation attributes and the presenter's attribute actions.
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxBasePresentationAttribute : Attribute
    {
        public Type ViewType { get; set; }

        public Type ViewModelType { get; set; }
    }

    /// <summary>
    /// The view is an activity started through an intent.
    /// </summary>
    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute
    {
    }

    /// <summary>
    /// The view is a fragment put into FragmentContentId of the activity showing
    /// ActivityHostViewModelType.
    /// </summary>
    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = global::Android.Resource.Id.Content, bool addToBackStack = false,
            int enterAnimation = int.MinValue, int exitAnimation = int.MinValue, int popEnterAnimation = int.MinValue, int popExitAnimation = int.MinValue,
            int transitionStyle = int.MinValue, Type fragmentHostViewType = null, bool isCacheableFragment = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>
    /// What the presenter does for one kind of presentation attribute.
    /// </summary>
    public class MvxPresentationAttributeAction
    {
        public Func<Type, MvxBasePresentationAttribute, MvxViewModelRequest, Task<bool>> ShowAction { get; set; }

        public Func<IMvxViewModel, MvxBasePresentationAttribute, Task<bool>> CloseAction { get; set; }
    }
}
