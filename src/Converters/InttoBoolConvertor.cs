using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolmeVel.Converters
{
    // An Id is true when it belongs to a saved item (0 and up) and false for the -1 of a new row,
    // so only saved rows show their buttons.
    public class InttoBoolConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToInt64(value) >= 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as bool?) == true ? 0 : -1;
        }
    }
}
