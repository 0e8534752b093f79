using System;
using System.Globalization;
using Xamarin.Forms;

namespace BeldaRen.Converters
{
    /// <summary>
    /// Binds a control to the opposite of a bool, e.g. a button enabled while the page is not
    /// working.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
