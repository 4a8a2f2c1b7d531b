/*
 * Both converters share Picture, which turns an id into an image file name with an optional suffix
 * and loads that file as an ImageSource. Both converters are one-way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolmeVel.Converters
{
    // A body part's id (the exercise's BodyPartId) to its picture, "BodyPart{id}.png"; no id, no
    // picture.
    public class IdToBodyPartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Picture(value, "");

        /// <summary>
        /// One-way only: binding a value back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        /// <summary>
        /// Accepts anything Convert.ToInt64 reads with the invariant culture. For example, 4 or "4"
        /// gives "BodyPart4.png", and the suffix "Transparent" gives "BodyPart4Transparent.png".
        /// </summary>
        internal static ImageSource Picture(object id, string suffix)
        {
            if (id == null)
                return null;
            try
            {
                return ImageSource.FromFile($"BodyPart{System.Convert.ToInt64(id, CultureInfo.InvariantCulture)}{suffix}.png");
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return null;
            }
        }
    }

    // The same picture faded, "BodyPart{id}Transparent.png", behind an exercise's header.
    public class IdToTransparentBodyPartConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IdToBodyPartConverter.Picture(value, "Transparent");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
