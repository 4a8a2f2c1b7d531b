/*
 * Returns the negated bool in Convert and ConvertBack alike.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolmeVel.Helpers
{
    // Binds a bool as its opposite, both ways.
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or anything that is not a bool, counts as false, so it comes back as true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
