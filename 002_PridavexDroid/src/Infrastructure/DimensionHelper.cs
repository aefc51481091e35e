/*
 * Scales dp by screen density; for example, 16 dp at density 2.5 gives 40 px.
 */
using Android.App;

namespace Pridavex.Droid.Infrastructure
{
    public static class DimensionHelper
    {
        public static float DpToPixels(float dp) => dp * Application.Context.Resources.DisplayMetrics.Density;
    }
}
