// Stand-in for MvvmCross's DroidX swipe-refresh layout: a pull runs the bound refresh command.
using System.Windows.Input;
using Android.Content;
using Android.Util;
using AndroidX.SwipeRefreshLayout.Widget;

namespace MvvmCross.DroidX
{
    public class MvxSwipeRefreshLayout : SwipeRefreshLayout
    {
        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Refresh += (sender, args) =>
            {
                if (RefreshCommand?.CanExecute(null) == true)
                    RefreshCommand.Execute(null);
            };
        }

        public ICommand RefreshCommand { get; set; }
    }
}
