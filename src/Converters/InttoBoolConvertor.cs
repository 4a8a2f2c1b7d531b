using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolmeVel.Converters
{
    // A number is true unless it is 0 (or missing), so rows with an Id show their buttons.
    public class InttoBoolConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToInt64(value) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as bool?) == true ? 1 : 0;
        }
    }
}
