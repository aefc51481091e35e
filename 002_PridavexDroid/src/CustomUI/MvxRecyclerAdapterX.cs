using System.Windows.Input;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// A recycler adapter with the row commands a list binds: selection (the item click), edit and
    /// delete.
    /// </summary>
    public class MvxRecyclerAdapterX : MvxRecyclerAdapter
    {
        public MvxRecyclerAdapterX(IMvxAndroidBindingContext bindingContext) : base(bindingContext) { }

        public ICommand SelectionChangedCommand
        {
            get => ItemClick;
            set => ItemClick = value;
        }

        public ICommand EditCommand { get; set; }

        public ICommand DeleteCommand { get; set; }
    }
}
