using System.Globalization;
using Android.Views;
using MvvmCross.Converters;

namespace Pridavex.Droid.Misc.MvvmCross
{
    /// <summary>
    /// true shows the view, false removes it from the layout.
    /// </summary>
    public class MvxVisibilityValueConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? ViewStates.Visible : ViewStates.Gone;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is ViewStates.Visible;
    }
}
