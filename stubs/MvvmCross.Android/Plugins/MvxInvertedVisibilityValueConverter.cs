// Stand-in for MvvmCross's visibility plugin: the inverted boolean to view visibility converter.
using System.Globalization;
using Android.Views;
using MvvmCross.Converters;

namespace MvvmCross.Plugin.Visibility
{
    /// <summary>
    /// false shows the view, true removes it from the layout.
    /// </summary>
    public class MvxInvertedVisibilityValueConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? ViewStates.Gone : ViewStates.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is not ViewStates.Visible;
    }
}
