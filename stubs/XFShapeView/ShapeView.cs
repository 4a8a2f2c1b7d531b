// Stand-in for the XFShapeView package (a ContentView drawn as a shape), which is not served here.
// The app imports its namespace (and OutgoingViewCell.xaml declares it) but sets nothing on it, so
// ShapeView is a plain Forms ContentView.
using Xamarin.Forms;

namespace XFShapeView
{
    public class ShapeView : ContentView { }
}
