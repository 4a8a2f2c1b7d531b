// Stand-in for the Xamarin.FFImageLoading.Forms package (an Image that caches and downsamples what
// it loads), which is not served here: CachedImage is a Forms Image with the two extra properties
// the app sets, kept but not acted on (there is no image cache or decoder on the phone stand-in).
using Xamarin.Forms;

namespace FFImageLoading
{
    // The app imports this namespace and uses nothing from it; this empty class makes it exist.
    public static class NamespaceMarker { }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        // Shown by the real control while Source loads.
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }
    }
}
