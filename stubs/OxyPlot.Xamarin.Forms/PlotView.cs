// Stand-in for the OxyPlot.Xamarin.Forms package (the Forms control that draws an OxyPlot chart),
// which is not served here: PlotView is a Forms View holding its bindable Model (an OxyPlot.Core
// PlotModel); the phone shows its title and values as text.
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}

namespace Xamarin.Forms.OxyPlot
{
    // MainPage.xaml.cs imports this namespace and uses nothing from it; this empty class makes it exist.
    public static class NamespaceMarker { }
}
