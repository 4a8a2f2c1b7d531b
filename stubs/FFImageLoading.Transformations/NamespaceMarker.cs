// Stand-in for the Xamarin.FFImageLoading.Transformations package (image effects for CachedImage),
// which is not served here. The app imports its namespace (and OutgoingViewCell.xaml declares it)
// but uses nothing from it, so this project holds only an empty class that makes the namespace exist.
namespace FFImageLoading.Transformations
{
    public static class NamespaceMarker { }
}
