// Stand-in for the Plugin.SegmentedControl package (a row of segments of which one is selected),
// which is not served here: SegmentedControl is a Forms View holding its options (each with its
// text) as children and the selected segment's index, telling when it changes (ValueChanged), with
// the colours the app sets kept (a text phone draws none).
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    [ContentProperty(nameof(Children))]
    public class SegmentedControl : View
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.Default);

        public static readonly BindableProperty SelectedSegmentProperty =
            BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay,
                propertyChanged: (control, old, now) => ((SegmentedControl)control).ValueChanged?.Invoke(control, new ValueChangedEventArgs { NewValue = (int)now }));

        // The user selected another segment.
        public event System.EventHandler<ValueChangedEventArgs> ValueChanged;

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }
        public int SelectedSegment { get => (int)GetValue(SelectedSegmentProperty); set => SetValue(SelectedSegmentProperty, value); }
    }

    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class ValueChangedEventArgs : System.EventArgs
    {
        public int NewValue { get; set; }
    }
}

namespace Plugin.SegmentedControl.Abstractions
{
    // CyravioChooseYourWorkoutExercisePage.ExerciseList imports this namespace and uses nothing from it; this
    // empty class makes it exist.
    public static class NamespaceMarker { }
}
