// Stand-in for the Xamarin.Forms.PancakeView package (a ContentView with rounded corners, border,
// shadow and gradient background), which is not served here: PancakeView is a Forms ContentView
// that keeps the look the app sets (a text phone draws none of it), and the gradient types the app
// fills it with.
using System.Collections.ObjectModel;

namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// Unlike the package, which draws these values through its own platform renderers, this stub
    /// registers no renderer, so the values can be set, bound and read back, but the view lays out
    /// and draws as a plain ContentView.
    /// </summary>
    public class PancakeView : ContentView
    {
        static BindableProperty Create<T>(string name, T value = default) =>
            BindableProperty.Create(name, typeof(T), typeof(PancakeView), value);

        public static readonly BindableProperty HasShadowProperty = Create<bool>(nameof(HasShadow));
        public static readonly BindableProperty CornerRadiusProperty = Create<CornerRadius>(nameof(CornerRadius));
        public static readonly BindableProperty BorderThicknessProperty = Create<float>(nameof(BorderThickness));
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BackgroundGradientAngleProperty = Create<int>(nameof(BackgroundGradientAngle));
        public static readonly BindableProperty BackgroundGradientStartColorProperty = Create(nameof(BackgroundGradientStartColor), Color.Default);
        public static readonly BindableProperty BackgroundGradientEndColorProperty = Create(nameof(BackgroundGradientEndColor), Color.Default);
        public static readonly BindableProperty BackgroundGradientStopsProperty = Create<GradientStopCollection>(nameof(BackgroundGradientStops));

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public float BorderThickness { get => (float)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int BackgroundGradientAngle { get => (int)GetValue(BackgroundGradientAngleProperty); set => SetValue(BackgroundGradientAngleProperty, value); }
        public Color BackgroundGradientStartColor { get => (Color)GetValue(BackgroundGradientStartColorProperty); set => SetValue(BackgroundGradientStartColorProperty, value); }
        public Color BackgroundGradientEndColor { get => (Color)GetValue(BackgroundGradientEndColorProperty); set => SetValue(BackgroundGradientEndColorProperty, value); }
        public GradientStopCollection BackgroundGradientStops { get => (GradientStopCollection)GetValue(BackgroundGradientStopsProperty); set => SetValue(BackgroundGradientStopsProperty, value); }
    }

    public class GradientStopCollection : ObservableCollection<GradientStop> { }

    public class GradientStop
    {
        public Color Color { get; set; }
        public float Offset { get; set; }
    }
}
