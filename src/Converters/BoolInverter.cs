using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolmeVel.Converters
{
    // True becomes false and false becomes true, both ways.
    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
