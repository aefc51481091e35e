// Stand-in for EasyLayout.Droid: constraint expressions are accepted and not solved, as nothing is laid out.
using System.Linq.Expressions;
using Android.Views;
using Android.Widget;

namespace EasyLayout.Droid
{
    public static class EasyLayout
    {
        /// <summary>
        /// Ignores the constraints, unlike EasyLayout.Droid, which turns them into the
        /// RelativeLayout's layout rules, so views keep whatever position and size they already
        /// had.
        /// </summary>
        public static void ConstrainLayout(RelativeLayout layout, Expression<Func<bool>> constraints)
        {
        }

        public static int GetCenterX(View view) => view.Left + view.Width / 2;

        public static int GetCenterY(View view) => view.Top + view.Height / 2;
    }

    public static class EasyLayoutExtensions
    {
        public static void ConstrainLayout(this RelativeLayout layout, Expression<Func<bool>> constraints)
            => EasyLayout.ConstrainLayout(layout, constraints);

        public static int GetCenterX(this View view) => EasyLayout.GetCenterX(view);

        public static int GetCenterY(this View view) => EasyLayout.GetCenterY(view);
    }
}
