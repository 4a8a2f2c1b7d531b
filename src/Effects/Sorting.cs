using Xamarin.Forms;

namespace SolmeVel.Effects
{
    // Marks a list whose rows the user may drag into a new order (on the phones, by the list's
    // renderer).
    public static class Sorting
    {
        public static readonly BindableProperty IsSortableProperty =
            BindableProperty.CreateAttached("IsSortable", typeof(bool), typeof(Sorting), false);

        public static bool GetIsSortable(BindableObject view) => (bool)view.GetValue(IsSortableProperty);

        public static void SetIsSortable(BindableObject view, bool value) => view.SetValue(IsSortableProperty, value);
    }
}
